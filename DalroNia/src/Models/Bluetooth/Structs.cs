/*
 * Defines packed, fixed-size structs that mirror binary frames, for conversion to and from byte
 * arrays through the marshaller, as BinaryUtils does. Each 65-byte frame struct begins with an
 * Ignore byte and a Command byte, followed by its payload and a Spare tail. The 11-byte and 6-byte
 * structs are elements placed inside frames. Pack = 1 removes padding between fields, and the Size
 * attribute fixes each marshalled size even where the fields add up to less. Floats travel as
 * SafeMarshalFloat, whose four raw bytes marshal unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DalroNia.Models.Bluetooth.Utils;

namespace DalroNia.Models.Bluetooth
{
    public class Structs
    {
        #region [Floating-point]

        /// <summary>
        /// Carries a float as the four bytes BitConverter gives in the host's byte order, so the
        /// frame holds the exact bit pattern.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SafeMarshalFloat
        {
            /// <summary>
            /// SizeConst 4 makes this array occupy exactly four bytes inline in any enclosing
            /// struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] Value;

            public SafeMarshalFloat(float value)
            {
                Value = BitConverter.GetBytes(value);
            }

            /// <summary>
            /// Reads from offset 0 and needs Value to hold at least four bytes. A default instance
            /// has a null array, which BitConverter.ToSingle rejects.
            /// </summary>
            public static implicit operator float (SafeMarshalFloat value)
            {
                return BitConverter.ToSingle(value.Value, 0);
            }

            public static implicit operator SafeMarshalFloat(float value)
            {
                return new SafeMarshalFloat(value);
            }
        }

        #endregion [Floating-point]

        #region [Structures to Client]

        /// <summary>
        /// Fields total 65 bytes: three header bytes, IsEnabled, 10 telephone bytes, 24 email
        /// chars, 22 address chars and 5 spare bytes. Under the default ANSI marshalling each char
        /// takes one byte, and these sums depend on that.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stAgentInfo_1
        {
            public byte Ignore;
            public byte Command;

            public byte Packet;

            public byte IsEnabled;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] TelephoneNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public char[] Email;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public char[] Address_1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public byte[] Spare;
        }

        /// <summary>
        /// The second agent-info frame: 3 header bytes + 10 + 22 + 22 + 8 spare = 65.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stAgentInfo_2
        {
            public byte Ignore;
            public byte Command;
            public byte Packet;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] FaxNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public char[] Address_2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public char[] Address_3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] Spare;
        }

        /// <summary>
        /// Fields add up to 55 bytes (header 2, DacHigh 2, two ADC values 4 each, date 4, float 4,
        /// spare 35), and Size = 65 pads the struct to a full frame.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stAutoCal
        {
            public byte Ignore;
            public byte Command;
            public UInt16 DacHigh;
            public UInt32 AdcHigh;
            public UInt32 AdcLow;
            public Int32 AutoCalDate;
            public SafeMarshalFloat AutoCalVal;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 35)] public byte[] Spare;
        }

        /// <summary>
        /// Twenty-three single-byte fields follow the header, each at a fixed offset from 2 to 24,
        /// and 40 spare bytes follow them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stBattery
        {
            public byte Ignore;
            public byte Command;
            public byte ACC_BIAS;
            public byte AC_MSB;
            public byte AC_LSB;
            public byte FG_VCHG;
            public byte FG_IMIN;
            public byte FG_VAE;
            public byte FG_IAE;
            public byte FG_AE_40;
            public byte FG_RSNP;
            public byte FG_FULL_40_MSB;
            public byte FG_FULL_40_LSB;
            public byte FG_FULL_3040_SLOPE;
            public byte FG_FULL_2030_SLOPE;
            public byte FG_FULL_1020_SLOPE;
            public byte FG_FULL_0010_SLOPE;
            public byte FG_AE_3040_SLOPE;
            public byte FG_AE_2030_SLOPE;
            public byte FG_AE_1020_SLOPE;
            public byte FG_AE_0010_SLOPE;
            public byte FG_SE_3040_SLOPE;
            public byte FG_SE_2030_SLOPE;
            public byte FG_SE_1020_SLOPE;
            public byte FG_SE_0010_SLOPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)] public byte[] Spare;
        }

        /// <summary>
        /// The first of three certificate frames. It carries the header data and readings 1 and 2,
        /// stCalCert2 carries readings 3 to 7 and stCalCert3 carries 8 to 12, twelve in all. With
        /// Pack = 1, Date starts at offset 5 with no alignment padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stCalCert1
        {
            public byte Ignore;
            public byte Command;
            public byte Packet;
            public byte SensorType;
            public byte numberOfreadings;
            public Int32 Date;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public char[] InstrumentNumber;
            public UInt32 SensorNumber;
            public SafeMarshalFloat SensorLimitHigh;
            public SafeMarshalFloat SensorLimitLow;
            public SafeMarshalFloat Dewpoint1;
            public UInt32 ADCValue1;
            public Int32 TimeDate1;
            public SafeMarshalFloat Dewpoint2;
            public UInt32 ADCValue2;
            public Int32 TimeDate2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public byte[] Spare;
        }

        /// <summary>
        /// Three header bytes, then five 12-byte groups of dewpoint float, ADC value and timestamp
        /// (63 bytes), plus 2 spare.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stCalCert2
        {
            public byte Ignore;
            public byte Command;
            public byte Packet;
            public SafeMarshalFloat Dewpoint3;
            public UInt32 ADCValue3;
            public Int32 TimeDate3;
            public SafeMarshalFloat Dewpoint4;
            public UInt32 ADCValue4;
            public Int32 TimeDate4;
            public SafeMarshalFloat Dewpoint5;
            public UInt32 ADCValue5;
            public Int32 TimeDate5;
            public SafeMarshalFloat Dewpoint6;
            public UInt32 ADCValue6;
            public Int32 TimeDate6;
            public SafeMarshalFloat Dewpoint7;
            public UInt32 ADCValue7;
            public Int32 TimeDate7;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] Spare;
        }

        /// <summary>
        /// Same layout as stCalCert2, for readings 8 to 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stCalCert3
        {
            public byte Ignore;
            public byte Command;
            public byte Packet;
            public SafeMarshalFloat Dewpoint8;
            public UInt32 ADCValue8;
            public Int32 TimeDate8;
            public SafeMarshalFloat Dewpoint9;            
            public UInt32 ADCValue9;            
            public Int32 TimeDate9;                        
            public SafeMarshalFloat Dewpoint10;              
            public UInt32 ADCValue10;            
            public Int32 TimeDate10;                          
            public SafeMarshalFloat Dewpoint11;              
            public UInt32 ADCValue11;            
            public Int32 TimeDate11;            
            public SafeMarshalFloat Dewpoint12;              
            public UInt32 ADCValue12;
            public Int32 TimeDate12;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] Spare;
        }

        /// <summary>
        /// 3 header bytes, 50 note chars and 12 spare bytes make 65.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stCalNotes
        {
            public byte Ignore;
            public byte Command;
            public byte Length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public char[] Note;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public byte[] Spare;
        }

        /// <summary>
        /// Fifteen 32-bit values start at offset 2, so 2 + 60 + 3 = 65. Enums.CAL_TABLE_INDEX names
        /// positions in this array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stCalTable
        {
            public    byte Ignore;
            public    byte Command;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)] public UInt32[] CalValues;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] Spare;
        }

        /// <summary>
        /// The high and low limits are floats at offsets 2 and 6, so 2 + 8 + 55 = 65.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stCustomSensor
        {
            public byte Ignore;
            public byte Command;
            public SafeMarshalFloat CustomLimitHigh;
            public SafeMarshalFloat CustomLimitLow;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 55)] public byte[] Spare;
        }

        /// <summary>
        /// Eleven raw bytes; five of these make up the Data of stWriteLocationID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 11)]
        public struct stIDBytes
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)] public byte[] ID;
        }

        /// <summary>
        /// OffsetX and OffsetY are single chars, one byte each at offsets 2 and 3 under ANSI
        /// marshalling, and 61 spare bytes complete the frame.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stLCDPosition
        {
            public byte Ignore;
            public byte Command;
            public char OffsetX;
            public char OffsetY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 61)] public byte[] Spare;
        }

        /// <summary>
        /// The same 11-byte size as stIDBytes but typed as chars, so marshalling converts each byte
        /// to a char through the ANSI code page.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 11)]
        public struct stLocation
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)] public char[] ID;
        }

        /// <summary>
        /// StartIndex is a 32-bit value at offset 2 and DataCount a byte at offset 6. Fourteen
        /// float slots follow from offset 7, so 7 + 56 + 2 = 65.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stLogData
        {
            public byte Ignore;
            public byte Command;
            public UInt32 StartIndex;
            public byte DataCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public SafeMarshalFloat[] Value;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] Spare;
        }

        /// <summary>
        /// Offsets run end to end: FileIndex 2, TotalFiles 4, dataPoints 6, fileType 10, date 11,
        /// fileName 15 to 30, autoCalVal 31, autoCalDate 35, dacHigh 39, interval 41, swVersion 43
        /// to 47, sensorType 48, the main display fields 49 to 55, gasWeight 56, gasType 58, and
        /// spare bytes to 64.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stLogHeader
        {
            public byte Ignore;
            public byte Command;
            public UInt16 FileIndex;
            public UInt16 TotalFiles;
            public UInt32 dataPoints;
            public byte fileType;
            public Int32 date;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public char[] fileName;
            public SafeMarshalFloat autoCalVal;
            public Int32 autoCalDate;
            public UInt16 dacHigh;
            public UInt16 interval;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public char[] swVersion;
            public byte sensorType;

            public byte mainUnits;
            public byte mainAtmosPressure;
            public byte mainPressureUnits;
            public SafeMarshalFloat mainPressure;

            public UInt16 gasWeight;
            public byte gasType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] Spare;
        }

        /// <summary>
        /// Two 16-bit indices, two wrap flags and a 16-bit count fill offsets 2 to 9, and 55 spare
        /// bytes fill the rest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stLogStatus
        {
            public byte Ignore;
            public byte Command;
            public UInt16 snapshotIndex;
            public UInt16 quickLogIndex;
            public byte snapshotWrapped;
            public byte quickLogWrapped;
            public UInt16 userLogCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 55)] public byte[] Spare;
        }

        /// <summary>
        /// Six bytes: a 4-byte float followed directly by a 16-bit Percent, with no padding between
        /// them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 6)]
        public struct stLogValue
        {
            public SafeMarshalFloat Value;
            public UInt16 Percent;
        }

        /// <summary>
        /// Fields fill 59 bytes and 6 are spare. DateTime is at offset 4, ADCvalue 8, Sensor 12,
        /// the four floats 16 to 31 and the four 16-bit flag and status words 32 to 39.
        /// SensorStatus is at 40, MemoryPercentage 41, DiskSpace 42, and the battery voltage,
        /// current and status register 46 to 51. UpTime is at 52, then Progress, SensorFlags and
        /// AutoCalResult at 56 to 58.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stPollRead
        {
            public byte Ignore;
            public byte Command;
            public byte SequenceNumber;
            public byte BatteryStatus;
            public Int32 DateTime;
            public UInt32 ADCvalue;
            public UInt32 Sensor;
            public SafeMarshalFloat SensorDPC;
            public SafeMarshalFloat SensorMain;
            public SafeMarshalFloat SensorSub;
            public SafeMarshalFloat VirtualPressure;
            public UInt16 BluetoothErrorFlags;
            public UInt16 DeviceStatus_1;
            public UInt16 DeviceStatus_2;
            public UInt16 DeviceErrorFlags;
            public byte SensorStatus;
            public byte MemoryPercentage;
            public UInt32 DiskSpace;
            public UInt16 BatteryVoltage;
            /// <summary>
            /// The only signed 16-bit field in this frame, so its value can be negative.
            /// </summary>
            public Int16 BatteryCurrent;
            public UInt16 BatteryStatusReg;
            public UInt32 UpTime;
            public byte Progress;
            public byte SensorFlags;
            public byte AutoCalResult;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] Spare;
        }

        /// <summary>
        /// Fields fill all 65 bytes: 6-char Version at 2, SerialNumber 8, FactoryID 10, 24-char
        /// MACAddress 12, 18-char BTMACAddress 36 and FlashSize 54. Single-byte flags and offsets
        /// sit at 58 to 63 and one Unused byte at 64.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stQuery
        {
            public byte Ignore;
            public byte Command;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public char[] Version;
            public UInt16 SerialNumber;
            public UInt16 FactoryID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public char[] MACAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)] public char[] BTMACAddress;
            public UInt32 FlashSize;
            public byte FeatureFlags;
            public byte CalCertFlags;
            public byte IsADCDebug;
            public char LCDOffsetX;
            public char LCDOffsetY;
            public byte IsECOMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] Unused;
        }

        /// <summary>
        /// Five 11-char stLocation entries (55 bytes) start at offset 3, so 3 + 55 + 7 = 65.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stReadLocationID
        {
            public byte Ignore;
            public byte Command;
            public byte Packet;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public stLocation[] Data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] Spare;
        }

        /// <summary>
        /// Fields total 63 bytes, and Size = 65 pads the rest. Each display block holds a units
        /// byte, an atmospheric flag, a 16-bit unit selector and four pressures as 32-bit unsigned
        /// integers. The SPC values are also unsigned integers, unlike the float properties of the
        /// Settings class.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stSettings
        {
            public byte Ignore;
            public byte Command;
            public byte Units;
            public byte SetAtmosPressure;
            public UInt16 SetPressureUnits;
            public UInt32 Pressure_BARG;
            public UInt32 Pressure_PSIG;
            public UInt32 Pressure_KPA;
            public UInt32 Pressure_KGCM2;

            public byte SubUnits;
            public byte SubSetAtmosPressure;
            public UInt16 SubSetPressureUnits;
            public UInt32 SubPressure_BARG;
            public UInt32 SubPressure_PSIG;
            public UInt32 SubPressure_KPA;
            public UInt32 SubPressure_KGCM2;
            
            public UInt16 GasWeight;
            public byte GasType;
            public byte GasMolWeightType;
            public byte NumberDelimiter;
            public byte Language;
            public byte DateFormat;
            public UInt32 SPCMeasuredDP;
            public UInt32 SPCRequiredDP;
            public byte SPCEnabled;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public byte[] Spare;
        }

        /// <summary>
        /// LastError and Status are single bytes at offsets 2 and 3, Progress is a signed 32-bit
        /// value at 4, and 57 spare bytes follow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stStatus
        {
            public byte Ignore;
            public byte Command;
            public byte LastError;
            public byte Status;
            public Int32 Progress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 57)] public byte[] Spare;
        }

        /// <summary>
        /// A ReadWrite byte comes before Packet, so the five 11-byte stIDBytes entries start at
        /// offset 4, one byte later than in stReadLocationID; 4 + 55 + 6 = 65.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 65)]
        public struct stWriteLocationID
        {
            public byte Ignore;
            public byte Command;
            public byte ReadWrite;
            public byte Packet;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public stIDBytes[] Data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] Spare;
        }
        #endregion
    }
}
