/*
 * Groups, with no behaviour of its own, one device's info, a poll reading, status registers,
 * auto-cal, calibration certificate and settings for a details report.
 */
using DalroNia.Models.Bluetooth;
using DalroNia.Models;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Common.Reports
{
    public class DeviceDetailsReportData
    {
        public DeviceInfo DeviceInfo { get; set; }

        public PollData Readings { get; set; }

        public StatusRegisters StatusRegisters { get; set; }

        public AutoCal AutoCal { get; set; }

        public CalCert CalCert { get; set; }

        public Settings Settings { get; set; }
    }
}
