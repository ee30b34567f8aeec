/*
 * Converts between water-vapour measures for a gas: dew point temperatures, ppm by volume and
 * weight, mg/m³, lb/MMSCF, grains/lb, lb/lb, g/kg, %RH and vapour pressure in Pa. Each public
 * entry point first turns its input into a vapour pressure in Pa. For the ideal-gas case it uses
 * the Magnus formula, and for natural gas it interpolates lookup tables in log10. It then derives
 * a dew point back from that pressure with the matching inverse and fills a DewpointValues with
 * the derived units. The two dew point entry points rescale the vapour pressure by a ratio of line
 * and barometric pressure between those steps.
 */
using System;
using DalroNia.ViewModels;
using Xamarin.Forms.Internals;

namespace DalroNia.Models {
    public static class Calculations {
        /// <summary>
        /// Three parallel tables of 27 entries, where entry i belongs to temperature LUT_START +
        /// LUT_STEP * i, so index 0 is -140 °C and index 26 is 120 °C. Calc_BucacekDPC combines
        /// MagnusVpLUT with BukacekMoleFractionLUT scaled by pressure, and Calc_BuckacekVP reads
        /// only BukacekLutAtAtmosPressure.
        /// </summary>
        public static readonly double[] MagnusVpLUT = { 3.084088e-08, 7.853304e-07, 1.308396e-05, 0.0001542324, 0.001366073, 0.009528553, 0.05432411, 0.260819, 1.080427, 3.939106, 12.84984, 38.02492, 103.261, 259.8738, 611.2, 1226.03, 2332.596, 4233.724, 7367.458, 12345.16, 19993.29, 31397.68, 47948.85, 71386.99, 103844.9, 147887.9, 206549 };
        public static readonly double[] BukacekLutAtAtmosPressure = { 1.64286188e-06, 1.07776644e-05, 6.455321e-05, 0.00038052219999999996, 0.0022340788, 0.012486229, 0.063411888, 0.28631656, 1.14644761, 4.0982963, 13.2100537, 38.794926600000004, 104.82492099999999, 262.90693300000004, 616.841845, 1235.42588, 2347.70866, 4257.28139, 7403.152459999999, 12397.87142, 20069.33047, 31505.0566, 48097.5418, 71589.2353, 104115.48869999999, 148244.467, 207012.3155 };
        public static readonly double[] BukacekMoleFractionLUT = { 1.590941e-11, 9.861667e-11, 5.07962e-10, 2.233307e-09, 8.566551e-09, 2.918999e-08, 8.968939e-08, 2.516414e-07, 6.515728e-07, 1.571086e-06, 3.555033e-06, 7.599375e-06, 1.54347e-05, 2.993469e-05, 5.568068e-05, 9.273013e-05, 0.0001491504, 0.0002324934, 0.0003522769, 0.0005202212, 0.0007504611, 0.001059725, 0.001467474, 0.001996006, 0.002670503, 0.003519043, 0.004572568 };

        /// <summary>
        /// Default total and barometric pressure in Pa, also used as a fixed value inside
        /// GetVaporPressureFromPpmV whatever barometer the caller passes.
        /// </summary>
        public const double AtmosphericPressure = 101325;
        public const double AirMolecularWeight = 29;
        public const double AmbientTemperature = 21;

        /// <summary>
        /// Limits read by the InRange helpers below; the dew point entry points throw a plain
        /// Exception when a value falls outside them.
        /// </summary>
        public const double DewPointAtmospheric_MinTemperature = -120;
        public const double DewPointAtmospheric_MaxTemperature = 20;
        public const double DewPointAtLine_MinTemperature = -200;
        public const double DewPointAtLine_MaxTemperature = 200;
        public const double Atmospheric_MinTemperature = -100;
        public const double Atmospheric_MaxTemperature = 100;

        public const double DewPointAtmospheric_MinPressure = 0.1;
        public const double DewPointAtmospheric_MaxPressure = 40000000;

        public const double DewPointAtmospheric_MinMolecularWeight = 0;
        public const double DewPointAtmospheric_MaxMolecularWeight = 300;

        public const double MinPpmV = 0.0001;
        public const double MaxPpmV = 23021;

        public const double MinSvpPa = 8.36E-25;
        public const double MaxSvpPa = 1737800;

        public const double MinLbMmscf = 0.0001;
        public const double MaxLbMmscf = 1093.1;

        public const double MinMgM3 = 0.0001;
        public const double MaxMgM3 = 17511;

        public const double MinGrainsLb = 0.001;
        public const double MaxGrainsLb = 1000;

        public const double MinLbsLb = 0.001;
        public const double MaxLbsLb = 1000;

        public const double MinRH = 0;
        public const double MaxRH = 100;

        public const double MinWetBulb = -100;

        /// <summary>
        /// Table axis: entry i covers LUT_START + LUT_STEP * i °C, and LUT_LEN equals each table's
        /// length, while the search loops stop at the literal index 26.
        /// </summary>
        public const double LUT_START = -140;
        public const double LUT_STEP = 10;
        public const int LUT_LEN = 27;

        public const double MAGNUS_0 = 611.2;
        public const double MAGNUS_W1 = 17.62;
        public const double MAGNUS_W2 = 243.12;
        public const double MAGNUS_I1 = 22.46;
        public const double MAGNUS_I2 = 272.62;

        /// <summary>
        /// Each range helper returns true when the value lies between its Min and Max constants
        /// with both ends included, so the limits themselves pass.
        /// </summary>
        public static bool DewPointAtmospheric_TemperatureInRange(double value) {
            return value >= Calculations.DewPointAtmospheric_MinTemperature && value <= Calculations.DewPointAtmospheric_MaxTemperature;
        }

        public static bool DewPointAtLine_TemperatureInRange(double value) {
            return value >= Calculations.DewPointAtLine_MinTemperature && value <= Calculations.DewPointAtLine_MaxTemperature;
        }

        public static bool DewPointAtmospheric_PressureInRange(double value) {
            return value >= Calculations.DewPointAtmospheric_MinPressure && value <= Calculations.DewPointAtmospheric_MaxPressure;
        }

        public static bool DewPointAtmospheric_MolecularWeightInRange(double value) {
            return value >= Calculations.DewPointAtmospheric_MinMolecularWeight && value <= Calculations.DewPointAtmospheric_MaxMolecularWeight;
        }

        public static bool PpmVInRange(double value) {
            return value >= Calculations.MinPpmV && value <= Calculations.MaxPpmV;
        }

        public static bool SvpPaInRange(double value) {
            return value >= Calculations.MinSvpPa && value <= Calculations.MaxSvpPa;
        }

        public static bool LbMmscfInRange(double value) {
            return value >= Calculations.MinLbMmscf && value <= Calculations.MaxLbMmscf;
        }

        public static bool MgM3InRange(double value) {
            return value >= Calculations.MinMgM3 && value <= Calculations.MaxMgM3;
        }

        /// <summary>
        /// Takes a dew point temperature in °C at barometric pressure and works out the vapour
        /// pressure the same moisture has at line pressure, plus its concentrations. A null
        /// barometerPressure falls back to AtmosphericPressure. The temperature, pressure and
        /// molecular weight checks run before any calculation and throw, so callers must catch.
        /// </summary>
        public static DewpointValues GetPressureDewPointFromAtmosphericValue(double temperature, bool naturalGas, double pressure = AtmosphericPressure, double? barometerPressure = AtmosphericPressure, double molecularWeight = AirMolecularWeight) {
            if (!DewPointAtmospheric_TemperatureInRange(temperature)) {
                throw new Exception("Temperature must be between -112 and 20 degrees Celsius");
            }
            if (!DewPointAtmospheric_PressureInRange(pressure)) {
                throw new Exception("Pressure must be between -100 and 40000000 Pa");
            }
            if (!DewPointAtmospheric_MolecularWeightInRange(molecularWeight)) {
                throw new Exception("Molecular weight must be between 0 and 300");
            }

            double vapourPressure;

            // The naturalGas flag picks the model for both the forward step here and the inverse
            // step below.
            if (!naturalGas) {
                vapourPressure = Calc_MagnusVP(temperature);
            }
            else {
                vapourPressure = Calc_BuckacekVP(temperature);
            }

            // Partial pressure scales with total pressure: compressing from 101325 Pa to 202650 Pa
            // with the default barometer doubles the vapour pressure, so 100 Pa becomes 200 Pa.
            vapourPressure *= (pressure / (barometerPressure ?? AtmosphericPressure));

            // The dew point for the rescaled vapour pressure is stored as DewPointAtAtmospheric,
            // while the input temperature is returned unchanged as DewPointAtLine.
            double dewPointAtAtmospheric;
            if (!naturalGas) {
                dewPointAtAtmospheric = Calc_MagnusDPC(vapourPressure);
            }
            else {
                dewPointAtAtmospheric = Calc_BucacekDPC(vapourPressure, pressure);
            }

            // Concentrations are taken against line pressure: 200 Pa at 202650 Pa gives about 987
            // ppm(V), and with air (29) ppm(W) is 987 * 18 / 29, about 613.
            var ppmVolume = 1000000 * vapourPressure / pressure;
            var ppmWeight = ppmVolume * (18 / molecularWeight);
            // These use the same factors as GetMgM3 and GetLbMscf, so they depend only on vapour
            // pressure, not on line pressure or gas.
            var absHumidity = (18.02 * vapourPressure) / 2.400344;
            var lbsPerMmscf = (absHumidity * (62.4219)) / 1000;

            return new DewpointValues {
                DewPointAtAtmospheric = dewPointAtAtmospheric,
                DewPointAtLine = temperature,
                PpmVolume = ppmVolume,
                PpmWeight = ppmWeight,
                AbsHumidity = absHumidity,
                LbsPerMmscf = lbsPerMmscf,
                VapourPressure = vapourPressure,
            };
        }

        /// <summary>
        /// Inverse of Calc_MagnusVP: solves the Magnus expression for temperature from ln(vp /
        /// MAGNUS_0). Vapour pressure above MAGNUS_0 means a temperature above 0 °C, so the branch
        /// matches the one Calc_MagnusVP chose; exactly 611.2 Pa gives ln 1 = 0 and so 0 °C.
        /// </summary>
        private static double Calc_MagnusDPC(double _vapourPressure) {
            if (_vapourPressure > MAGNUS_0) {
                return MAGNUS_W2 * Math.Log(_vapourPressure / MAGNUS_0) / (MAGNUS_W1 - Math.Log(_vapourPressure / MAGNUS_0));
            }
            else {
                return MAGNUS_I2 * Math.Log(_vapourPressure / MAGNUS_0) / (MAGNUS_I1 - Math.Log(_vapourPressure / MAGNUS_0));
            }
        }

        /// <summary>
        /// Magnus saturation vapour pressure in Pa for °C, as exp(ln MAGNUS_0 + a T / (b + T)). At
        /// 0 °C the second term is 0, so the result is MAGNUS_0.
        /// </summary>
        public static double Calc_MagnusVP(double _temperature) {
            if (_temperature > 0) {
                return Math.Exp(Math.Log(MAGNUS_0) + MAGNUS_W1 * _temperature / (MAGNUS_W2 + _temperature));
            }
            else {
                return Math.Exp(Math.Log(MAGNUS_0) + MAGNUS_I1 * _temperature / (MAGNUS_I2 + _temperature));
            }
        }

        /// <summary>
        /// Inverse of the natural-gas tables: finds the dew point in °C for a vapour pressure at a
        /// given total pressure. Each row's threshold is MagnusVpLUT[i] + pressure *
        /// BukacekMoleFractionLUT[i], so the curve shifts with pressure.
        /// </summary>
        public static double Calc_BucacekDPC(double _vapourPressure, double _pressure) {
            double lutVP;
            double numberAbove;
            double base10VP;
            int index = 0;

            // Searches from row 1 for the first threshold at or above the vapour pressure. Index
            // is incremented before use, so rows 1 to 26 are tested and index - 1 is always a
            // valid lower row. Pressures above row 26 stop there and are extrapolated from rows 25
            // and 26.
            do {
                index++;
                lutVP = MagnusVpLUT[index] + (_pressure * BukacekMoleFractionLUT[index]);
            } while (_vapourPressure > lutVP && index < 26);

            lutVP = Math.Log10(lutVP);
            numberAbove = Math.Log10(MagnusVpLUT[index - 1] + (_pressure * BukacekMoleFractionLUT[index - 1]));

            // Slope in °C per decade of pressure between the bracketing rows, which sit LUT_STEP
            // degrees apart.
            base10VP = LUT_STEP / (lutVP - numberAbove);

            // Interpolates from the lower row's temperature: with index 15 the lower row is at
            // -140 + 10 * 14 = 0 °C, and a vapour pressure halfway in log10 between the two
            // thresholds yields 5 °C.
            base10VP = LUT_START + LUT_STEP * (index - 1) + base10VP * (Math.Log10(_vapourPressure) - numberAbove);

            return base10VP;
        }

        /// <summary>
        /// Natural-gas saturation vapour pressure: interpolates log10 of BukacekLutAtAtmosPressure
        /// linearly in temperature, then raises 10 to the result.
        /// </summary>
        private static double Calc_BuckacekVP(double temperature) {
            int index = 0;
            double m, q;

            // Finds the first table temperature at or above the input. For 5 °C the loop passes
            // index 14 (0 °C) and stops at 15 (10 °C). Inputs at or below -130 °C stop at index 1
            // and those above 110 °C reach 26; beyond -140 or 120 °C the end segment is
            // extrapolated.
            do {
                index++;
            } while (temperature > (LUT_START + LUT_STEP * index) && index < 26);

            var lutValue1 = Math.Log10(BukacekLutAtAtmosPressure[index]);
            var lutValue2 = Math.Log10(BukacekLutAtAtmosPressure[index - 1]);

            // m is the change in log10 pressure per °C, and q the interpolated log10 pressure at
            // the input temperature.
            m = (lutValue1 - lutValue2) / LUT_STEP;

            q = lutValue2 + m * (temperature - (LUT_START + LUT_STEP * (index - 1)));

            var vapourPressure = Math.Pow(10, q);

            // Clamps the result to the MinSvpPa..MaxSvpPa range, which matters mostly for
            // extrapolated temperatures.
            if (vapourPressure > MaxSvpPa) {
                vapourPressure = MaxSvpPa;
            }
            else if (vapourPressure < MinSvpPa) {
                vapourPressure = MinSvpPa;
            }

            return vapourPressure;
        }

        /// <summary>
        /// Reverse of GetPressureDewPointFromAtmosphericValue: treats the temperature as a dew
        /// point at line pressure and scales the vapour pressure by barometer / line pressure. It
        /// reports the resulting dew point and concentrations at barometric pressure, with the
        /// wider DewPointAtLine temperature limits.
        /// </summary>
        public static DewpointValues GetAtmosphericDewPointFromLinePressure(double temperature, bool naturalGas, double pressure = AtmosphericPressure, double? barometerPressure = AtmosphericPressure, double molecularWeight = AirMolecularWeight) {

            if (!DewPointAtLine_TemperatureInRange(temperature)) {
                throw new Exception("Temperature must be between -200 and 200 degrees Celsius");
            }
            if (!DewPointAtmospheric_PressureInRange(pressure)) {
                throw new Exception("Pressure must be between -100 and 40000000 Pa");
            }
            if (!DewPointAtmospheric_MolecularWeightInRange(molecularWeight)) {
                throw new Exception("Molecular weight must be between 0 and 300");
            }

            double vapourPressure;

            if (!naturalGas) {
                vapourPressure = Calc_MagnusVP(temperature);
            }
            else {
                vapourPressure = Calc_BuckacekVP(temperature);
            }

            // At 1013250 Pa line pressure and the default barometer the factor is 0.1, so 1000 Pa
            // becomes 100 Pa.
            vapourPressure *= ((barometerPressure ?? AtmosphericPressure) / pressure);

            double dewPointAtAtmospheric;
            if (!naturalGas) {
                dewPointAtAtmospheric = Calc_MagnusDPC(vapourPressure);
            }
            else {
                // The table inverse and ppm(V) use the barometric pressure here, since the
                // rescaled vapour pressure now refers to it.
                dewPointAtAtmospheric = Calc_BucacekDPC(vapourPressure, barometerPressure ?? AtmosphericPressure);
            }

            var ppmVolume = 1000000 * vapourPressure / (barometerPressure ?? AtmosphericPressure);
            var ppmWeight = ppmVolume * (18 / molecularWeight);
            var absHumidity = (18.02 * vapourPressure) / 2.400344;
            var lbsPerMmscf = (absHumidity * (62.4219)) / 1000;

            return new DewpointValues {
                DewPointAtAtmospheric = dewPointAtAtmospheric,
                DewPointAtLine = temperature,
                PpmVolume = ppmVolume,
                PpmWeight = ppmWeight,
                AbsHumidity = absHumidity,
                LbsPerMmscf = lbsPerMmscf,
                VapourPressure = vapourPressure,
            };
        }

        /// <summary>
        /// Converts one moisture value in unitCode to every supported unit. It first turns the
        /// value into a vapour pressure in Pa, then derives all outputs from it against
        /// barometerPressure, or AtmosphericPressure when null. Only molecular weight is
        /// range-checked. An unrecognised unitCode matches no case and leaves vapourPressure at 0.
        /// </summary>
        public static DewpointValues GetConcentrationCalculations(double value, bool naturalGas, string unitCode, double molecularWeight = AirMolecularWeight, double? barometerPressure = AtmosphericPressure, double ambientTemperature = AmbientTemperature) {
            if (!DewPointAtmospheric_MolecularWeightInRange(molecularWeight)) {
                throw new Exception("Molecular weight must be between 0 and 300");
            }

            double vapourPressure = 0;

            // Codes are exact string matches: degc and degf are dew points, %rh is relative to
            // saturation at ambientTemperature, and pa is the vapour pressure itself.
            switch (unitCode) {
                case "degc":
                    if (!naturalGas) {
                        vapourPressure = Calc_MagnusVP(value);
                    } else {
                        vapourPressure = Calc_BuckacekVP(value);
                    }
                    break;
                case "degf":
                    double c = Conversions.FahrenheitToCelsius(value);
                    if (!naturalGas) {
                        vapourPressure = Calc_MagnusVP(c);
                    } else {
                        vapourPressure = Calc_BuckacekVP(c);
                    }
                    break;
                case "ppmv":
                    vapourPressure = GetVaporPressureFromPpmV(value);
                    break;
                case "ppmw":
                    // ppm(W) becomes ppm(V) by multiplying by molecularWeight / 18, the inverse of
                    // GetPpmW; with air, 613 ppm(W) gives about 988 ppm(V).
                    vapourPressure = GetVaporPressureFromPpmV(value * molecularWeight / 18);
                    break;
                case "mgm3":
                    vapourPressure = GetVaporPressureFromMgM3(value);
                    break;
                case "lbmmscf":
                    vapourPressure = GetVaporPressureFromLbMmscf(value);
                    break;
                case "ppbv":
                    // ppb(V) is divided by 1000 to reuse the ppm(V) path.
                    vapourPressure = GetVaporPressureFromPpmV(value / 1000);
                    break;
                case "pa":
                    vapourPressure = value;
                    break;
                case "%rh":
                    // For 50 %RH the vapour pressure is half the saturation pressure at
                    // ambientTemperature, using the model naturalGas selects.
                    vapourPressure = value / 100 * (naturalGas ? Calc_BuckacekVP(ambientTemperature) : Calc_MagnusVP(ambientTemperature));
                    break;
                case "grainslb":
                    vapourPressure = GetVaporPressureFromGrainsLb(value, barometerPressure ?? AtmosphericPressure);
                    break;
                case "lbslb":
                    vapourPressure = GetVaporPressureFromLbsLb(value, barometerPressure ?? AtmosphericPressure);
                    break;
                case "gkg":
                    // g/kg and lb/lb are the same mass ratio scaled by 1000, so 5 g/kg is passed
                    // on as 0.005 lb/lb.
                    vapourPressure = GetVaporPressureFromLbsLb(value / 1000, barometerPressure ?? AtmosphericPressure);
                    break;
            }


            double dewPointAtAtmospheric;
            if (!naturalGas) {
                dewPointAtAtmospheric = Calc_MagnusDPC(vapourPressure);
            }
            else {
                dewPointAtAtmospheric = Calc_BucacekDPC(vapourPressure, barometerPressure ?? AtmosphericPressure);
            }
            // ppm(V) here divides by the barometer, while GetVaporPressureFromPpmV multiplies by
            // the AtmosphericPressure constant, so a ppmv input returns unchanged only when the
            // barometer is 101325 Pa.
            var ppmVolume = GetPpmV(vapourPressure, barometerPressure ?? AtmosphericPressure);
            var ppbVolume = GetPpbV(vapourPressure, barometerPressure ?? AtmosphericPressure);
            var ppmWeight = GetPpmW(vapourPressure, barometerPressure ?? AtmosphericPressure, molecularWeight);
            var absHumidity = GetMgM3(vapourPressure);
            var lbsPerMmscf = GetLbMscf(vapourPressure);
            var percentRh = GetPercentRh(naturalGas, vapourPressure, ambientTemperature);
            var grainsLb = GetGrainsLb(vapourPressure, barometerPressure ?? AtmosphericPressure);
            var lbsLb = GetLbsLb(vapourPressure, barometerPressure ?? AtmosphericPressure);
            var gKg = GetGkg(vapourPressure, barometerPressure ?? AtmosphericPressure);

            return new DewpointValues {
                DewPointAtAtmospheric = dewPointAtAtmospheric,
                PpmVolume = ppmVolume,
                PpbVolume = ppbVolume,
                PpmWeight = ppmWeight,
                AbsHumidity = absHumidity,
                LbsPerMmscf = lbsPerMmscf,
                PercentRh = percentRh,
                GrainsLb = grainsLb,
                LbsLb = lbsLb,
                GKg = gKg,
                VapourPressure = vapourPressure,
            };
        }

        /// <summary>
        /// 1000 ppm(V) gives 1000 * 101325 / 1000000 = 101.325 Pa.
        /// </summary>
        public static double GetVaporPressureFromPpmV(double value) {
            return (value * AtmosphericPressure) / 1000000;
        }

        /// <summary>
        /// Exact inverse of GetMgM3, sharing its factors.
        /// </summary>
        public static double GetVaporPressureFromMgM3(double value) {
            return value * 2.400344 / 18.02;
        }

        /// <summary>
        /// Inverse of GetLbMscf: dividing by 62.4219 and multiplying by 1000 undoes that step, and
        /// 2.400344 / 18.02 undoes GetMgM3, both folded into 2400.344.
        /// </summary>
        public static double GetVaporPressureFromLbMmscf(double value) {
            return value / 62.4219 * 2400.344 / 18.02;
        }

        /// <summary>
        /// Solves GetGrainsLb for vapour pressure: from g = 4353.86 vp / (P - 0.378 vp) follows vp
        /// = g P / (4353.86 + 0.378 g).
        /// </summary>
        public static double GetVaporPressureFromGrainsLb(double value, double atmosphericPressure) {
            return value * atmosphericPressure / (4353.86 + 0.378 * value);
        }

        /// <summary>
        /// Multiplies by 7000, the factor GetLbsLb divides by.
        /// </summary>
        public static double GetVaporPressureFromLbsLb(double value, double atmosphericPressure) {
            return GetVaporPressureFromGrainsLb(value * 7000, atmosphericPressure);
        }

        public static double GetPpmV(double vapourPressure, double atmosphericPressure) {
            return (1000000 * vapourPressure) / atmosphericPressure;
        }

        /// <summary>
        /// A molecular weight of 0 passes the range check and makes this double division return
        /// infinity rather than throw.
        /// </summary>
        public static double GetPpmW(double vapourPressure, double atmosphericPressure, double molecularWeight) {
            return GetPpmV(vapourPressure, atmosphericPressure) * (18 / molecularWeight);
        }

        public static double GetMgM3(double vapourPressure) {
            return 18.02 * vapourPressure / 2.400344;
        }

        public static double GetLbMscf(double vapourPressure) {
            return GetMgM3(vapourPressure) * 62.4219 / 1000;
        }

        public static double GetPpbV(double vapourPressure, double atmosphericPressure) {
            return GetPpmV(vapourPressure, atmosphericPressure) * 1000;
        }

        /// <summary>
        /// The denominator shrinks as vapour pressure rises and reaches zero once 0.378 * vp equals
        /// the total pressure.
        /// </summary>
        public static double GetGrainsLb(double vapourPressure, double atmosphericPressure) {
            return vapourPressure * 4353.86 / (atmosphericPressure - 0.378 * vapourPressure);
        }

        public static double GetLbsLb(double vapourPressure, double atmosphericPressure) {
            return GetGrainsLb(vapourPressure, atmosphericPressure) / 7000;
        }

        public static double GetGkg(double vapourPressure, double atmosphericPressure) {
            return GetLbsLb(vapourPressure, atmosphericPressure) * 1000;
        }

        /// <summary>
        /// Vapour pressure as a percentage of saturation at ambientTemperature, with the same model
        /// choice as the %rh input case, so the two are inverses: 1250 Pa against a saturation
        /// pressure of 2500 Pa gives 50.
        /// </summary>
        public static double GetPercentRh(bool naturalGas, double vapourPressure, double ambientTemperature) {
            double svp = naturalGas ? Calculations.Calc_BuckacekVP(ambientTemperature) : Calculations.Calc_MagnusVP(ambientTemperature);
            return vapourPressure / svp * 100;
        }
    }
}
