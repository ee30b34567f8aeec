/*
 * Shared constants: lowercase unit and gas code strings, flash and payload sizes, device
 * identifiers, packet framing bytes and fault-bit description tables.
 */
using DalroNia.Models.Bluetooth.Utils;
using System;

namespace DalroNia.Models
{
    public static class Constants
    {
        #region Pressure Units

        /// <summary>
        /// Absolute and gauge pressure are kept as separate codes.
        /// </summary>
        public const string BarACode = "bara";
        public const string BarGCode = "barg";
        public const string PsiACode = "psia";
        public const string PsiGCode = "psig";
        public const string KpaCode = "kpa";
        public const string MpaCode = "mpa";
        public const string PaCode = "pa";

        #endregion

        #region Dewpoint Units

        /// <summary>
        /// Codes are lowercase, so any comparison with them depends on the input's case.
        /// </summary>
        public const string DegCCode = "degc";
        public const string DegFCode = "degf";

        #endregion

        #region VMF Units

        public const string PpmVCode = "ppmv";
        public const string PpbVCode = "ppbv";
        public const string PpmWCode = "ppmw";
        public const string MgM3Code = "mgm3";
        public const string LbMmscfCode = "lbmmscf";

        #endregion

        #region RH Units

        public const string PercentRhCode = "%rh";

        #endregion

        public const string GrainsLbCode = "grainslb";
        public const string LbsLbCode = "lbslb";
        public const string GKgCode = "gkg";

        /// <summary>
        /// Gas names share the same lowercase convention as the unit codes.
        /// </summary>
        public const string Air = "air";
        public const string Nitrogen = "nitrogen";
        public const string Argon = "argon";
        public const string Sf6 = "sf6";
        public const string Oxygen = "oxygen";
        public const string Hydrogen = "hydrogen";
        public const string Co2 = "co2";

        /// <summary>
        /// 4096 bytes, the erase and write unit assumed for flash.
        /// </summary>
        public const UInt32 FLASH_SECTOR_SIZE = 4096;   // 4K sectors
        public const Byte MAX_PAYLOAD_SIZE = 56;        // single buffer size

        /// <summary>
        /// The bootloader and SADPMINI entries share one VID value and differ only in PID.
        /// </summary>
        public const int BOOTLOADER_VID = 0x04D8;
        public const int BOOTLOADER_PID = 0x3D;

        public const int SADPMINI_VID = 0x04D8;
        public const int SADPMINI_PID = 0xFB78;

        /// <summary>
        /// These byte counts are the values DeviceInfo.FlashSizeToString matches against.
        /// </summary>
        public const int FLASH_SIZE_4M = 524288;   // 512Kb
        /// <summary>
        /// Powers of two: 524288 = 512×1024, 1048576 = 1024×1024 and 2097152 = 2×1024×1024 bytes.
        /// </summary>
        public const int FLASH_SIZE_8M = 1048576;   // 1Mb
        public const int FLASH_SIZE_16M = 2097152;   // 2Mb
        public const int LOG_HEADER_SIZE = 56;   // *Bytes
        public const int LOG_DATA_SIZE = 6;   // *Bytes

        /// <summary>
        /// Percentage thresholds, on the same 0–100 scale as PollData.BatteryStatus and
        /// MemoryPercentage.
        /// </summary>
        public const byte BATTERY_LOW_THRESHOLD = 5;
        public const byte MEMORY_LOW_THRESHOLD = 5;    

        /// <summary>
        /// An upper bound on the number of points a debug log file can take.
        /// </summary>
        public const int MAX_DEBUG_LOG_FILE_POINTS = 10000;

        /// <summary>
        /// ASCII start-of-text and end-of-text control bytes, used to frame packets.
        /// </summary>
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte BTH_PACKET_SIZE = 64;

        /// <summary>
        /// The entry at index i describes mask 1 &lt;&lt; i, as each entry's prefix shows; eight
        /// entries cover a one-byte register.
        /// </summary>
        public static readonly String[] SensorFaultTableText = new String[]
        {
            "0x01 : Open Circuit",
            "0x02 : Short Circuit",
            "0x04 : AutoCal Required",
            "0x08 : Zero Required",
            "0x10 : N/A",
            "0x20 : N/A",
            "0x40 : N/A",
            "0x80 : N/A"
        };

        /// <summary>
        /// Sixteen entries, one per bit of a 16-bit fault word, with unused bits marked "N/A".
        /// </summary>
        public static readonly String[] BluetoothFaultTableText = new String[]
        {
            "0x0001 : Initialisation Error",
            "0x0002 : Read Error",
            "0x0004 : Pairing Error",
            "0x0008 : Authorizing Error",
            "0x0010 : Connecting Error",
            "0x0020 : Disconnect Error",
            "0x0040 : No Buffer Available",
            "0x0080 : RX Buffer Overrun",
            "0x0100 : TX Buffer Overrun",
            "0x0200 : N/A",
            "0x0400 : N/A",
            "0x0800 : N/A",
            "0x1000 : N/A",
            "0x2000 : N/A",
            "0x4000 : N/A",
            "0x8000 : N/A"
        };

        /// <summary>
        /// Follows the same index-equals-bit-position layout as the other fault tables, over
        /// sixteen bits.
        /// </summary>
        public static readonly String[] DeviceFaultTableText = new String[]
        {
            "0x0001 : Config Restore",
            "0x0002 : Factory Restore",
            "0x0004 : File Data Restore",
            "0x0008 : License Restore",
            "0x0010 : Location Restore",
            "0x0020 : E2prom Checksum Error",
            "0x0040 : E2prom RD/WR Error",
            "0x0080 : ADC Error",
            "0x0100 : Battery RD/WR Error",
            "0x0200 : SPI Flash Error",
            "0x0400 : File Open/Close Error",
            "0x0800 : File System Init Error",
            "0x1000 : SDCard Error",
            "0x2000 : RTC Clock Error",
            "0x4000 : Calibration Error",
            "0x8000 : N/A"
        };

    }
}
