/*
 * Tells line dewpoint apart from atmospheric dewpoint for popup view models.
 */
using DalroNia.Models.Bluetooth;

namespace DalroNia.ViewModels.Popups
{
    public enum DewpointType
    {
        Line,
        Atmospheric,
    }
}
