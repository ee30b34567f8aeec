/*
 * Defines the fixed 220-byte binary layout of a calibration certificate, which CalCert marshals to
 * and from bytes, with twelve 16-byte calibration point slots.
 */
using System;
using System.Runtime.InteropServices;

namespace DalroNia.Models.Bluetooth
{
	public class BinCalCertStructs
	{
		public const Int32 SIZE_OF_CALCERT = 220;

		[StructLayout(LayoutKind.Explicit, Pack = 1, Size = 16)]
		public struct stCalValues
		{
			[FieldOffset(0)]
			public Single Dewpoint;
			[FieldOffset(4)]
			public Single OriginalDewpoint;
			[FieldOffset(8)]
			public UInt32 ADC;
			[FieldOffset(12)]
			public Int32 Time;
		}

		/// <summary>
		/// With one byte per instrument character, the fields add up to 4+8+4+12×16+4+4+1+1+2 =
		/// 220, so checksum is the last two bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, Size = SIZE_OF_CALCERT)]
		public struct stCalCert
		{
			public Int32 Date;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public char[] InstrumentNumber;
			public UInt32 SensorNumber;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] // ALWAYS > 10 cal points
			public stCalValues[] Values;
			public float SensorLimitHigh;
			public float SensorLimitLow;
			public Byte SensorType;
			public Byte numberOfreadings;
			public UInt16 checksum;

			/// <summary>
			/// Allocates both arrays at exactly their SizeConst lengths, as by-value array
			/// marshaling expects.
			/// </summary>
			public stCalCert(Byte noOfReadings)
			{
				this.SensorNumber = 0;
				this.checksum = 0;
				SensorType = 0;
				SensorLimitLow = 0;
				SensorLimitHigh = 0;
				Date = 0;
				numberOfreadings = noOfReadings;
				InstrumentNumber = new char[8];
				Values = new stCalValues[12];
			}
		}
	}
}
