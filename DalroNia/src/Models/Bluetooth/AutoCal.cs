/*
 * Holds auto-calibration results (a DAC value, two ADC values, a date and a value) and renders
 * them as a short text block.
 */
using System;
using System.Text;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Models.Bluetooth
{

	[Serializable()]
	public class AutoCal
	{
		public UInt16 DacHigh { get; set; }

		public UInt32 AdcHigh { get; set; }

		public UInt32 AdcLow { get; set; }

		public DateTime AutoCalDate { get; set; }

		public Single AutoCalVal { get; set; }

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			// The date is written day-first to the minute, and only date, value and DacHigh are
			// printed; AdcHigh and AdcLow are left out.
			builder.AppendLine("AutoCal Date:     " + AutoCalDate.ToString("dd/MM/yy HH:mm"));
			builder.AppendLine("AutoCal Value:    " + AutoCalVal.ToString());
			builder.AppendLine("DAC High:         " + DacHigh.ToString());

			return builder.ToString();
		}
	}
}
