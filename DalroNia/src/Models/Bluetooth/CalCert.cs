/*
 * Converts a calibration certificate between its in-memory form and a 220-byte binary file, and
 * formats it as text. ReadFromBinaryFile checks the file length and a CRC over the first 218
 * bytes, marshals the bytes into stCalCert through BinaryUtils, then maps Unix-second timestamps
 * and the readings into a new CalCert. WriteToBinaryFile builds the struct from a CalCert,
 * converts it back to bytes and writes the CRC into the last two bytes. ToString and the writer
 * both treat a reading time in 2016 or earlier as not recorded. An instance made by the
 * constructor holds twelve readings, and NumberOfPoints says how many are used.
 */
using DalroNia.Models.Bluetooth.Utils;
using System;
using System.IO;
using System.Text;
using static DalroNia.Models.Bluetooth.BinCalCertStructs;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Models.Bluetooth
{
	[Serializable()]
	public class CalCert
	{
		#region Auto Properties

		public SENSOR_TYPE SensorType { get; set; }

        public float SensorLimitHigh { get; set; }

        public float SensorLimitLow { get; set; }

		public DateTime CalDate { get; set; }

		public string InstrumentNumber { get; set; }

		public uint SensorNumber { get; set; }

		public int NumberOfPoints { get; set; }

		public Reading[] DewpointReadings { get; set; }

		public string Notes { get; set; }

		#endregion

		#region Constructors

		public CalCert()
		{
			// Epoch defaults convert to zero seconds and fail the year-above-2016 test that marks
			// a time as recorded.
			CalDate = new DateTime(1970, 1, 1);
			// Twelve slots match the struct's fixed array; NumberOfPoints stays 0 until set, so
			// ToString prints no rows.
			DewpointReadings = new Reading[12];
			for (var i = 0; i < DewpointReadings.Length; i++)
			{
				DewpointReadings[i] = new Reading() { Time = new DateTime(1970, 1, 1) };
			}

			InstrumentNumber = String.Empty;
			Notes = String.Empty;
		}

		public CalCert ShallowCopy()
		{
			// MemberwiseClone copies references only, so the copy shares the DewpointReadings
			// array and its Reading objects with the original.
			return (CalCert)this.MemberwiseClone();
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			var builder = new StringBuilder();

			builder.AppendLine("Date:              " + CalDate.ToString("dd/MM/yy HH:mm"));
			builder.AppendLine("Instrument Number: " + InstrumentNumber);
			builder.AppendLine("Sensor Number:     " + SensorNumber.ToString());
			builder.AppendLine("Sensor Type:       " + SensorType.ToString());
			builder.AppendLine("Sensor High Limit: " + SensorLimitHigh.ToString("0.0 °C DP"));
			builder.AppendLine("Sensor Low Limit:  " + SensorLimitLow.ToString("0.0 °C DP"));
			builder.AppendLine(" ");

			// The Time column header is chosen by the first reading alone, while each row below
			// decides on its own time.
			if (DewpointReadings[0].Time.Year > 2016)
			{
				builder.AppendLine("    Dewpoint    ADC        Time");
				builder.AppendLine("======================================");
			}
			else
			{
				builder.AppendLine("    Dewpoint    ADC");
				builder.AppendLine("=====================");
			}

			for (var i = 0; i < NumberOfPoints; i++)
			{
				// For reading 3 with dewpoint -40 and ADC 12345, this yields " 3:  -40.0°C :
				// 12345".
				builder.Append(String.Format("{0,2:N0}: ", i + 1) + String.Format("{0,6:0.0}°C : ", DewpointReadings[i].Dewpoint) + String.Format("{0,5:0}", DewpointReadings[i].ADCValue));
				if(DewpointReadings[i].Time.Year > 2016)
				{
					builder.Append(" : " + DewpointReadings[i].Time.ToString());
				}
				builder.Append(Environment.NewLine);
			}

			if (!String.IsNullOrEmpty(Notes))
			{
				builder.AppendLine("Notes:");
				builder.AppendLine(Notes);
			}

			return builder.ToString();
		}

		public static CalCert ReadFromBinaryFile(string fileName)
		{
            FileStream fileStream = null;

            try
			{
                fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

				// Any file that is not exactly 220 bytes is rejected before it is parsed.
				if (fileStream.Length != SIZE_OF_CALCERT)
					throw new Exception(String.Format("File length error : {0}", fileName));

				var readArray = new Byte[SIZE_OF_CALCERT];
                fileStream.Read(readArray, 0, SIZE_OF_CALCERT);

                // The stored CRC is little-endian: the low byte at offset 218 and the high byte at
                // 219 must both match.
                var checkSum = CalcChecksum(ref readArray, SIZE_OF_CALCERT - 2);
				if ((checkSum & 0xff) != readArray[SIZE_OF_CALCERT - 2] || (checkSum >> 8) != readArray[SIZE_OF_CALCERT - 1])
					throw new Exception(String.Format("checksum error : {0}", fileName));

				// Parsing happens only after the checksum has passed.
				var calCert = (stCalCert)BinaryUtils.GetObjectFromBytes(ref readArray, typeof(stCalCert));

				// Date and reading times are stored as seconds since 1970-01-01, so a stored 0
				// becomes the epoch itself.
				var bluetoothCalCert = new CalCert()
				{
					NumberOfPoints = calCert.numberOfreadings,
					CalDate = new DateTime(1970, 1, 1).AddSeconds(calCert.Date),
					SensorType = (SENSOR_TYPE)calCert.SensorType,
					SensorLimitHigh = calCert.SensorLimitHigh,
					SensorLimitLow = calCert.SensorLimitLow,
					SensorNumber = calCert.SensorNumber
				};

				// A first character of 0xFF or 0 is treated as no instrument number.
				if (calCert.InstrumentNumber[0] == 0xff || calCert.InstrumentNumber[0] == 0)
				{
					bluetoothCalCert.InstrumentNumber = String.Empty;
				}
				else
				{
					// Removes trailing NUL padding from the fixed eight-character field.
					bluetoothCalCert.InstrumentNumber = new String(calCert.InstrumentNumber).TrimEnd('\0');
				}

				for (var i = 0; i < calCert.numberOfreadings; i++)
				{
					bluetoothCalCert.DewpointReadings[i].OriginalDewpoint = calCert.Values[i].OriginalDewpoint;
					bluetoothCalCert.DewpointReadings[i].Dewpoint = calCert.Values[i].Dewpoint;
					bluetoothCalCert.DewpointReadings[i].ADCValue = calCert.Values[i].ADC;
					bluetoothCalCert.DewpointReadings[i].Time = new DateTime(1970, 1, 1).AddSeconds(calCert.Values[i].Time);
				}

				return bluetoothCalCert;
			}
			catch (Exception e)
			{
				// Any failure is rethrown as a plain Exception that carries only the message,
				// taken from the inner exception when there is one.
				throw new Exception(String.Format("Error reading file : {0}", (e.InnerException ?? e).Message));
			}
			finally
			{
				if (fileStream != null)
				{
                    fileStream.Close();
                    fileStream.Dispose();
				}
			}
		}

		public static void WriteToBinaryFile(string fileName, ref CalCert cert)
		{
            FileStream fileStream = null;

            try
			{
				// Removing an existing file first lets FileMode.CreateNew succeed instead of
				// throwing because the file already exists.
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}

                fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);

				//
				// Create a calcert object
				//

				var calCert = new stCalCert((byte)cert.NumberOfPoints);
				TimeSpan secondsSince = cert.CalDate - new DateTime(1970, 1, 1);
				// Convert.ToInt32 rounds to the nearest second and throws OverflowException for
				// dates outside the Int32 range, which the catch below rewraps.
				calCert.Date = Convert.ToInt32(secondsSince.TotalSeconds);
				calCert.SensorType = (byte)cert.SensorType;
				calCert.SensorLimitHigh = cert.SensorLimitHigh;
				calCert.SensorLimitLow = cert.SensorLimitLow;
				calCert.SensorNumber = cert.SensorNumber;
				byte[] serialNumber = System.Text.Encoding.ASCII.GetBytes(cert.InstrumentNumber);
				Array.Copy(serialNumber, 0, calCert.InstrumentNumber, 0, serialNumber.Length);

				for (var i = 0; i < calCert.numberOfreadings; i++)
				{
					calCert.Values[i].OriginalDewpoint = cert.DewpointReadings[i].OriginalDewpoint;
					calCert.Values[i].Dewpoint = cert.DewpointReadings[i].Dewpoint;
					calCert.Values[i].ADC = cert.DewpointReadings[i].ADCValue;

					// Include calibration readings time information if set.
					if(cert.DewpointReadings[i].Time.Year > 2016)
					{
						// Times in 2016 or earlier leave Time at its default 0, which reads back
						// as 1970 and so counts as not recorded.
						secondsSince = cert.DewpointReadings[i].Time - new DateTime(1970, 1, 1);
						calCert.Values[i].Time = Convert.ToInt32(secondsSince.TotalSeconds);
					}
				}

				//
				// Set the checksum
				//

				Byte[] tempArray = BinaryUtils.GetBytesFromObject(calCert);
				// The CRC covers bytes 0–217 and goes into the last two bytes low-first, the same
				// order ReadFromBinaryFile checks.
				var cs = CalcChecksum(ref tempArray, SIZE_OF_CALCERT - 2);
				tempArray[SIZE_OF_CALCERT - 2] = (byte)(cs & 0xff);
				tempArray[SIZE_OF_CALCERT - 1] = (byte)(cs >> 8);

				//
				// Write it
				//

                fileStream.Write(tempArray, 0, SIZE_OF_CALCERT);
			}
			catch (Exception e)
			{
				throw new Exception(String.Format("Error reading file : {0}", (e.InnerException ?? e).Message));
			}
			finally
			{
				if (fileStream != null)
				{
                    fileStream.Close();
                    fileStream.Dispose();
				}
			}
		}

		/// <summary>
		/// A bitwise CRC-16 with polynomial 0x1021 and a zero start value, taking each byte most
		/// significant bit first over the first byteCount bytes.
		/// </summary>
		public static UInt16 CalcChecksum(ref Byte[] dataPtr, UInt16 byteCount)
		{
			int i = 0;

			UInt16 crc = 0;
			while (byteCount-- > 0)
			{
				int extract = dataPtr[i++];
				for (int tempI = 8; tempI > 0; tempI--)
				{
					// Bit 7 of sum is the CRC's top bit XOR the current data bit, and decides
					// whether the polynomial is applied after the shift.
					int sum = (crc >> 8) ^ extract;
					crc <<= 1;
					if ((sum & 0x0080) != 0)
						crc ^= 0x1021;
					extract <<= 1;
				}
			}

			return (crc);
		}

		#endregion

		#region Nested Classes / Structs

		/// <summary>
		/// Mutable per-point record; the caller supplies Time, and only years after 2016 count as
		/// recorded.
		/// </summary>
		public class Reading
		{
			public Single Dewpoint;
			public Single OriginalDewpoint;
			public UInt32 ADCValue;
			public DateTime Time;
		}

		#endregion
	}
}
