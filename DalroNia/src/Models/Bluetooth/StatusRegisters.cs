/*
 * Groups a device's five status and error registers. ToString prints them in hex in the order
 * DeviceStatus1, DeviceStatus2, SensorStatus, BluetoothErrors, DeviceErrors, which is not their
 * declaration order.
 */
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Models.Bluetooth
{
    public class StatusRegisters
    {
        public SENSOR_STATUS SensorStatus { get; set; }
        public BTH_ERRORS BluetoothErrors { get; set; }
        public DEVICE_STATUS_1 DeviceStatus1 { get; set; }
        public DEVICE_STATUS_2 DeviceStatus2 { get; set; }
        public DEVICE_ERRORS DeviceErrors { get; set; }

        public override string ToString()
        {
            return string.Format("{0:X} {1:X} {2:X} {3:X} {4:X}", DeviceStatus1, DeviceStatus2, SensorStatus, BluetoothErrors, DeviceErrors);
        }
    }
}
