/*
 * Holds one set of polled sensor, battery, memory and uptime values, with helpers that turn uptime
 * and battery state into display text. UpTime is read as seconds and shown in days, hours and
 * minutes.
 */
using System;
using System.Text;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Models.Bluetooth
{
    public class PollData
	{
		#region Auto Properties

		public uint ADCvalue { get; set; }

		public uint Sensor { get; set; }

        public float SensorDPC { get; set; }

        public float SensorMain { get; set; }

        public float SensorSub { get; set; }

        public float VirtualPressure { get; set; }

        public byte BatteryStatus { get; set; }

		public int TimeDate { get; set; }

        public byte MemoryPercentage { get; set; }

        public uint DiskSpace { get; set; }

        public float BatteryVoltage { get; set; }

        public float BatteryCurrent { get; set; }

        public uint UpTime { get; set; }

		#endregion

		#region Methods

		public string UpTimeToString()
		{
			var builder = new StringBuilder();
			// Leftover seconds are dropped; for example 93780 s gives 1563 min, so 1 Day, then 123
			// min gives 2 Hours, then 3 Minutes.
			uint upTimeInMins = UpTime / 60;
			uint result;

			if (upTimeInMins >= (60 * 24))
			{
				result = upTimeInMins / (60 * 24);
				builder.Append((String.Format("{0} {1}", result, result > 1 ? "Days" : "Day")));
				upTimeInMins = upTimeInMins - (result * (60 * 24));
			}
			if (upTimeInMins >= 60)
			{
				result = upTimeInMins / 60;
				if (builder.ToString().Length > 0)
				{
					builder.Append((String.Format(", {0} {1}", result, result > 1 ? "Hours" : "Hour")));
				}
				else
				{
					builder.Append((String.Format("{0} {1}", result, result > 1 ? "Hours" : "Hour")));
				}
				upTimeInMins = upTimeInMins - (result * 60);
			}
			// Minutes are added when some remain, or when nothing else was written, so an uptime
			// under 60 s gives "0 Minute".
			if (upTimeInMins > 0 || builder.ToString().Length == 0)
			{
				if (builder.ToString().Length > 0)
				{
					builder.Append((String.Format(", {0} {1}", upTimeInMins, upTimeInMins > 1 ? "Minutes" : "Minute")));
				}
				else
				{
					builder.Append((String.Format("{0} {1}", upTimeInMins, upTimeInMins > 1 ? "Minutes" : "Minute")));
				}
			}
			return builder.ToString();
		}

		public string BatteryStatustoString()
		{
			// A current of zero or below counts as discharging; the voltage is shown to two
			// decimals.
			return String.Format("{0}%, {1:N2} V, {2}", BatteryStatus, BatteryVoltage, BatteryCurrent > 0f ? "Charging" : "Discharging");
		}

		#endregion
	}
}
