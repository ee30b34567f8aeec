/*
 * Observable banner state for a connected device: visibility flags, latest reading, battery level
 * and unit type, plus read-only text forms of the reading and units.
 */
using static DalroNia.Models.Bluetooth.Enums;
using System.ComponentModel;

namespace DalroNia.Services
{
    public interface IDeviceBannerService : INotifyPropertyChanged
    {
        bool IsDeviceBannerVisible { get; set; }
        bool IsDeviceIconVisible { get; set; }

        float Reading { get; set; }
        byte Battery { get; set; }
        UNIT_TYPE Units { get; set; }

        string ReadingAndUnits { get; }
        string UnitsText { get; }
        string ReadingFormatted { get; }
    }
}
