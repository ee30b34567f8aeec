/*
 * Declares the connection states of an adapter and of a remote device, and an interface for
 * objects that expose an input stream and an output stream.
 */
namespace DalroNia.Models.Bluetooth
{
    public enum AdapterState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Off       = 10,
        TurningOn = 11,
        On        = 12,
        TurningOff= 13
    }

    public enum DeviceState
    {
        Connecting,
        Connected,
        Disconnecting,
        Disconnected
    }

    public interface ISocketStreams
    {
        System.IO.Stream mmInStream  { get; set; }
        System.IO.Stream mmOutStream { get; set; }
    }
}
