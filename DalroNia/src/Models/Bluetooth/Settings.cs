/*
 * Holds a device's settings as settable properties: two display configurations, gas options and
 * device-wide options. From these it derives the active pressure per display, a date-time pattern
 * and unit labels. Each display stores one pressure per unit. The pressure getters return the one
 * named by that display's unit selector, or 0 when atmospheric pressure is set. ToString writes a
 * labelled, multi-line dump for inspection.
 */
using static DalroNia.Models.Bluetooth.Enums;
using static DalroNia.Models.Bluetooth.Utils.Checksum;

namespace DalroNia.Models.Bluetooth
{
    /// <summary>
    /// The attribute allows runtime serialization to copy the backing fields of all the
    /// auto-properties below.
    /// </summary>
    [System.Serializable]
    public class Settings
    {

        //
        // Display 1
        // 
        public UNIT_TYPE Units1 { get; set; }
        public BOOLEAN SetAtmosPressure1 { get; set; }
        public PRESSURE_UNITS SetPressureUnits1 { get; set; }

        /// <summary>
        /// Four values are stored side by side. GetPressure1 returns only the one selected by
        /// SetPressureUnits1, and the other three are kept but ignored there.
        /// </summary>
        public float Pressure_BARG1 { get; set; }
        public float Pressure_PSIG1 { get; set; }
        public float Pressure_KPA1 { get; set; }
        public float Pressure_KGCM2_1 { get; set; }

        //
        // Display 2
        // 
        public UNIT_TYPE Units2 { get; set; }
        public BOOLEAN SetAtmosPressure2 { get; set; }
        public PRESSURE_UNITS SetPressureUnits2 { get; set; }

        public float Pressure_BARG2 { get; set; }
        public float Pressure_PSIG2 { get; set; }
        public float Pressure_KPA2 { get; set; }
        public float Pressure_KGCM2_2 { get; set; }

        //
        // Gas
        //
        public decimal GasWeight { get; set; }
        public GAS_TYPE GasType { get; set; }
        public GAS_MOL_WEIGHT_TYPE GasMolWeightType { get; set; }

        //
        // Device-wide settings
        //
        public string NumberDelimiter { get; set; }
        public LANGUAGE Language { get; set; }
        public DATE_FORMAT DateFormat { get; set; }

        //
        // SPC
        // 
        public float SPCMeasuredDPC { get; set; }
        public float SPCRequiredDPC { get; set; }
        public BOOLEAN SPCEnabled { get; set; }

        /// <summary>
        /// MemberwiseClone copies each property's backing field into a new object, so reassigning a
        /// property on the copy leaves the original unchanged.
        /// </summary>
        public Settings ShallowCopy()
        {
            return (Settings)MemberwiseClone();
        }

        /// <summary>
        /// Any SetAtmosPressure1 value other than BOOLEAN.FALSE returns 0 at once. Otherwise the
        /// unit selector picks the field: with PSIG selected and Pressure_PSIG1 at 14.5, the result
        /// is 14.5 whatever the BARG, KPA and KGCM2 fields hold. An unlisted unit also yields 0, so
        /// a result of 0 does not tell which case occurred.
        /// </summary>
        public float GetPressure1()
        {
            if (SetAtmosPressure1 != BOOLEAN.FALSE)
                return 0.0f;

            switch(SetPressureUnits1)
            {
                case PRESSURE_UNITS.BARG:  return Pressure_BARG1;
                case PRESSURE_UNITS.PSIG:  return Pressure_PSIG1;
                case PRESSURE_UNITS.KPA:   return Pressure_KPA1;
                case PRESSURE_UNITS.KGCM2: return Pressure_KGCM2_1;
            }

            return 0.0f;
        }

        /// <summary>
        /// Applies the same rule as GetPressure1 but reads only the display 2 fields, so the two
        /// methods must change together when units are added.
        /// </summary>
        public float GetPressure2()
        {
            if (SetAtmosPressure2 != BOOLEAN.FALSE)
                return 0.0f;

            switch(SetPressureUnits2)
            {
                case PRESSURE_UNITS.BARG:  return Pressure_BARG2;
                case PRESSURE_UNITS.PSIG:  return Pressure_PSIG2;
                case PRESSURE_UNITS.KPA:   return Pressure_KPA2;
                case PRESSURE_UNITS.KGCM2: return Pressure_KGCM2_2;
            }

            return 0.0f;
        }

        /// <summary>
        /// DATE_FORMAT.DD_MM_YY returns the day-first pattern and every other value returns the
        /// month-first pattern; callers see that result, not the enum name.
        /// </summary>
        public string GetDateFormat()
        {
            // Both strings are .NET custom format patterns. HH is the 24-hour hour, and each '/'
            // is replaced by the current culture's date separator when a date is formatted.
            if(DateFormat == DATE_FORMAT.DD_MM_YY)
                return "HH:mm dd/MM/yy";
            else
                return "HH:mm MM/dd/yy";
        }

        /// <summary>
        /// Any UNIT_TYPE value not listed below falls back to "°C", the same text as CTD.
        /// </summary>
        public string Units1_ToString()
        {
            switch(Units1)
            {
                case UNIT_TYPE.CTD:   return "°C";
                case UNIT_TYPE.FTD:       return "°F";
                case UNIT_TYPE.PPMV:      return "ppm(V)";
                case UNIT_TYPE.PPMW:      return "ppm(W)";
                case UNIT_TYPE.GM3:       return "g/m³";
                case UNIT_TYPE.LBMMSCF:   return "lb/MMSCF";
            }

            return "°C";
        }
        
        /// <summary>
        /// Mirrors Units1_ToString for Units2, including the "°C" fallback.
        /// </summary>
        public string Units2_ToString()
        {
            switch(Units2)
            {
                case UNIT_TYPE.CTD:   return "°C";
                case UNIT_TYPE.FTD:       return "°F";
                case UNIT_TYPE.PPMV:      return "ppm(V)";
                case UNIT_TYPE.PPMW:      return "ppm(W)";
                case UNIT_TYPE.GM3:       return "g/m³";
                case UNIT_TYPE.LBMMSCF:   return "lb/MMSCF";
            }

            return "°C";
        }

        /// <summary>
        /// Numbers are formatted with the current culture, so the decimal mark in this dump can
        /// differ between machines.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();

            str.AppendLine("Display 1 Units:       " + Units1.ToString());
            str.AppendLine("Display 1 Atmos Press: " + SetAtmosPressure1.ToString());
            str.AppendLine("Display 1 Press Units: " + SetPressureUnits1.ToString());
            str.AppendLine("Display 1 BARG:        " + Pressure_BARG1.ToString());
            str.AppendLine("Display 1 PSIG:        " + Pressure_PSIG1.ToString());
            str.AppendLine("Display 1 KPA:         " + Pressure_KPA1.ToString());
            str.AppendLine("Display 1 KGCM2:       " + Pressure_KGCM2_1.ToString());

            // Writes a line holding a single space to separate the display blocks.
            str.AppendLine(" ");

            str.AppendLine("Display 2 Units:       " + Units2.ToString());
            str.AppendLine("Display 2 Atmos Press: " + SetAtmosPressure2.ToString());
            str.AppendLine("Display 2 Press Units: " + SetPressureUnits2.ToString());
            str.AppendLine("Display 2 BARG:        " + Pressure_BARG2.ToString());
            str.AppendLine("Display 2 PSIG:        " + Pressure_PSIG2.ToString());
            str.AppendLine("Display 2 KPA:         " + Pressure_KPA2.ToString());
            str.AppendLine("Display 2 KGCM2:       " + Pressure_KGCM2_2.ToString());

            str.AppendLine(" ");

            str.AppendLine("Gas Type:              " + GasType.ToString());
            str.AppendLine("Gas Weight:            " + GasWeight.ToString());
            str.AppendLine("Numeric Delim:         " + NumberDelimiter);
            str.AppendLine("Language:              " + Language.ToString());
            str.AppendLine("Date Format:           " + DateFormat.ToString());

            str.AppendLine("SPC Read:              " + SPCMeasuredDPC.ToString());
            str.AppendLine("SPC Reference:         " + SPCRequiredDPC.ToString());
            str.AppendLine("SPC Enabled:           " + SPCEnabled.ToString());

            return str.ToString();
        }
    }
}
