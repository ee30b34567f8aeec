using DalroNia.Models;

namespace DalroNia.Common.Models.Bluetooth
{
    /// <summary>
    /// Framing bytes of a Bluetooth report: STX, the 64-byte length, and ETL (the ETX byte) last.
    /// </summary>
    public enum SPECIAL_CHARACTERS : byte
    {
        STX = Constants.STX,
        LEN_64 = Constants.BTH_PACKET_SIZE,
        ETL = Constants.ETX
    }
}
