/*
 * Extension helpers for units. Sensor types map to hex colour strings, pressures convert through
 * pascals using the two lookup tables, temperatures convert between Celsius and Fahrenheit codes,
 * and FormatValue picks decimal places by unit or by size. Pressure unit codes are lowercased
 * before lookup, but temperature and format codes are compared exactly, so "DEGC" is rejected by
 * ToCelsius.
 */
using System;
using System.Collections.Generic;
using static DalroNia.Models.Bluetooth.Enums;

namespace DalroNia.Models
{
    public static class Conversions
    {
        /// <summary>
        /// GREY and SILVER share one colour, and any type without its own case gets the same colour
        /// as RED.
        /// </summary>
        public static string ToColor(this SENSOR_TYPE sensorType)
        {
            switch (sensorType)
            {
                case SENSOR_TYPE.BLUE:
                    return "#0000FF";

                case SENSOR_TYPE.PURPLE:
                    return "#AC18EB";

                case SENSOR_TYPE.GREY:
                    return "#999999";

                case SENSOR_TYPE.RED:
                    return "#FF0000";

                case SENSOR_TYPE.SILVER:
                    return "#999999";

                case SENSOR_TYPE.CUSTOM:
                    return "#DD571C";

                default:
                    return "#FF0000";
            }
        }
        /// <summary>
        /// Looks up the lowercased unit, so "BarG" and "barg" both work, and an unknown unit throws
        /// before any conversion. Use it with FromPascals to change units, for example from psig to
        /// bara by way of pascals.
        /// </summary>
        public static double ToPascals(this double val, string unit)
        {
            var lwrUnit = unit.ToLower();
            if (!ConvertToPascals.ContainsKey(lwrUnit))
            {
                throw new Exception($"Unable to convert '{unit}' to 'Pa'");
            }

            return ConvertToPascals[lwrUnit](val);
        }

        public static double FromPascals(this double val, string unit)
        {
            var lwrUnit = unit.ToLower();
            if (!ConvertFromPascals.ContainsKey(lwrUnit))
            {
                throw new Exception($"Unable to convert from 'Pa' to '{unit}'");
            }

            return ConvertFromPascals[lwrUnit](val);
        }

        public static float CelsiusToFahrenheit(this float val)
        {
            return ((val * 9 / 5) + 32);
        }

        public static double CelsiusToFahrenheit(this double val)
        {
            return ((val * 9 / 5) + 32);
        }

        /// <summary>
        /// Treats val as measured in code and returns Fahrenheit: 100 with "degc" gives 212, a
        /// "degf" value is returned unchanged, and any other code throws.
        /// </summary>
        public static double ToFahrenheit(this double val, string code)
        {
            if (code == "degf")
            {
                return val;
            }

            if (code == "degc")
            {
                return (val * 9 / 5) + 32;
            }

            throw new Exception("Unknowm temperature code");
        }

        public static double FahrenheitToCelsius(this double val)
        {
            return ((val - 32) * 5 / 9);
        }

        /// <summary>
        /// The inverse of ToFahrenheit: 212 with "degf" gives 100.
        /// </summary>
        public static double ToCelsius(this double val, string code)
        {
            if (code == "degc")
            {
                return val;
            }

            if (code == "degf")
            {
                return (val - 32) * 5 / 9;
            }

            throw new Exception("Unknowm temperature code");
        }

        /// <summary>
        /// Converts a Celsius value into the target code, so for each accepted code it computes the
        /// same result as ToFahrenheit, with the meaning of code reversed.
        /// </summary>
        public static double FromCelsius(this double val, string code)
        {
            if (code == "degc")
            {
                return val;
            }

            if (code == "degf")
            {
                return (val * 9 / 5) + 32;
            }

            throw new Exception("Unknowm temperature code");
        }

        public static string FormatValue(this float val, string code)
        {
            return ((double)val).FormatValue(code);
        }

        /// <summary>
        /// Temperature and humidity codes always get one decimal. Other codes choose by size after
        /// rounding away from zero: 1234.5 gives "1235", 150.25 gives "150.3", 0.5 gives "0.50" and
        /// 0.0042 gives "0.004". Anything below 0.001, including zero, negatives and NaN, returns
        /// "&lt;0.001". The decimal separator follows the current culture.
        /// </summary>
        public static string FormatValue(this double val, string code)
        {
            if(code == "degc" || code == "degf" || code == "%rh")
            {
                return Math.Round(val, 1, MidpointRounding.AwayFromZero).ToString("0.0");
            }
            if (val >= 1000)
            {
                return Math.Round(val, 0, MidpointRounding.AwayFromZero).ToString();
            }
            if (val >= 100)
            {
                return Math.Round(val, 1, MidpointRounding.AwayFromZero).ToString("0.0");
            }
            if (val >= 0.01)
            {
                return Math.Round(val, 2, MidpointRounding.AwayFromZero).ToString("0.00");
            }
            if (val >= 0.001)
            {
                return Math.Round(val, 3, MidpointRounding.AwayFromZero).ToString("0.000");
            }

            return "<0.001";
        }

        /// <summary>
        /// One bar is 100000 Pa, and gauge units add one standard atmosphere (101325 Pa, or
        /// 14.7 psig before scaling); 1 barg gives 201325 Pa.
        /// </summary>
        public static Dictionary<string, Func<double, double>> ConvertToPascals { get; } = new Dictionary<string, Func<double, double>>
        {
            {"bara", (bara) =>
            {
                return bara * 100000;
            } },
            {"barg", (barg) =>
            {
                return barg * 100000 + Calculations.AtmosphericPressure;
            } },
            {"psia", (psia) =>
            {
                // psia is scaled by AtmosphericPressure / 14.7 rather than by a fixed
                // pascals-per-psi factor, so the result follows the value of
                // Calculations.AtmosphericPressure.
                return psia / 14.7 * Calculations.AtmosphericPressure;
            } },
            {"psig", (psig) =>
            {
                return (psig + 14.7) / 14.7 * Calculations.AtmosphericPressure;
            } },
            {"kpa", (kpa) =>
            {
                return kpa * 1000;
            } },
            {"mpa", (mpa) =>
            {
                return mpa * 1000000;
            } }
        };

        /// <summary>
        /// Each entry is the exact inverse of its ConvertToPascals entry, so a round trip returns
        /// the input; 201325 Pa gives 1 barg.
        /// </summary>
        public static Dictionary<string, Func<double, double>> ConvertFromPascals { get; } = new Dictionary<string, Func<double, double>>
        {
            {"bara", (bara) =>
            {
                return bara / 100000;
            } },
            {"barg", (barg) =>
            {
                return (barg - Calculations.AtmosphericPressure) / 100000;
            } },
            {"psia", (psia) =>
            {
                return psia / Calculations.AtmosphericPressure * 14.7;
            } },
            {"psig", (psig) =>
            {
                return (psig * 14.7 / Calculations.AtmosphericPressure) - 14.7;
            } },
            {"kpa", (kpa) =>
            {
                return kpa / 1000;
            } },
            {"mpa", (mpa) =>
            {
                return mpa / 1000000;
            } }
        };
    }
}
