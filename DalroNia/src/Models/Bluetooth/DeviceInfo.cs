/*
 * Holds a device's identity, firmware version, flash size and feature and calibration flags, and
 * formats them for display. The serial number and factory ID formatters share one rule: the prefix
 * comes from FeatureFlags, with IS_ATEX checked before IS_LOGGER and SN otherwise, then the number
 * is padded to five digits. ToString combines these formatters with the flash size text.
 */
using System;
using System.Text;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Models.Bluetooth
{

	[Serializable()]
	public class DeviceInfo
	{
		#region Auto Properties

		public string Version { get; set; }

		public ushort SerialNumber { get; set; }

		public ushort FactoryID { get; set; }

		public string MACAddress { get; set; }

		public string BTMACAddress { get; set; }

		public uint FlashSize { get; set; }

		public FEATURES FeatureFlags { get; set; }

		public CAL_FLAGS CalibrationFlags { get; set; }

        public float CustomSensorHighLimit { get; set; }

        public float CustomSensorLowLimit { get; set; }

		public bool IsAdcDebug { get; set; }

		public int LCDOffsetX { get; set; }

		public int LCDOffsetY { get; set; }

		public bool IsECOMode { get; set; }

		#endregion

		#region Methods
		
		public string FlashSizeToString()
		{
			// Only the 1 MiB and 2 MiB byte counts are matched; FLASH_SIZE_4M and any other value
			// fall through to "500k".
			switch (FlashSize)
			{
				case Constants.FLASH_SIZE_8M:
					return "1Mb";
				case Constants.FLASH_SIZE_16M:
					return "2Mb";
				default:
					return "500k";
			}
		}

		public string FormattedSerialNumber()
		{
			// 0xFFFF and 0 are both treated as unset and give a placeholder; otherwise
			// SerialNumber 42 with IS_LOGGER only gives "SL00042".
			if(SerialNumber == 0xFFFF || SerialNumber == 0x0000)
			{
				if ((FeatureFlags & FEATURES.IS_ATEX) == FEATURES.IS_ATEX)
				{
					return "EXXXXXX";
				}
				else if ((FeatureFlags & FEATURES.IS_LOGGER) == FEATURES.IS_LOGGER)
				{
					return "SLXXXXX";
				}
				else
				{
					return "SNXXXXX";
				}
			}
			else
			{
				if ((FeatureFlags & FEATURES.IS_ATEX) == FEATURES.IS_ATEX)
				{
					return "EX" + SerialNumber.ToString("00000");
				}
				else if ((FeatureFlags & FEATURES.IS_LOGGER) == FEATURES.IS_LOGGER)
				{
					return "SL" + SerialNumber.ToString("00000");
				}
				else
				{
					return "SN" + SerialNumber.ToString("00000");
				}
			}
		}

		public string FormattedFactoryID()
		{
			// Uses the same unset values and prefix order as FormattedSerialNumber, but shows "Not
			// Set" instead of a placeholder.
			if (FactoryID == 0xFFFF || FactoryID == 0x0000)
			{
				return "Not Set";
			}
			else
			{
				if ((FeatureFlags & FEATURES.IS_ATEX) == FEATURES.IS_ATEX)
				{
					return "EX" + FactoryID.ToString("00000");
				}
				else if ((FeatureFlags & FEATURES.IS_LOGGER) == FEATURES.IS_LOGGER)
				{
					return "SL" + FactoryID.ToString("00000");
				}
				else
				{
					return "SN" + FactoryID.ToString("00000");
				}
			}
		}

		public override string ToString()
		{
			var builder = new StringBuilder();

			builder.AppendLine("DalroNia:        " + FormattedSerialNumber());
			builder.AppendLine("Factory ID:       " + FormattedFactoryID());
			builder.AppendLine("UID:              " + MACAddress);
			// A null or empty BT MAC shows as "Not Found".
			if (String.IsNullOrEmpty(BTMACAddress))
			{
				builder.AppendLine("BT MAC:           Not Found");
			}
			else
			{
				builder.AppendLine("BT MAC:           " + BTMACAddress);
			}
			builder.AppendLine("SW Ver:           " + Version);
			builder.AppendLine("Flash:            " + FlashSizeToString());
			builder.AppendLine("Features:         " + FeatureFlags.ToString());

			return builder.ToString();
		}

		#endregion
	}
}
