/*
 * Carries one calculation input: a value with its unit code, plus the molecular weight and ambient
 * temperature to compute with.
 */
namespace DalroNia.ViewModels.Calcs
{
    public class CalcParameters
    {
        public double Value { get; set; }

        public string Units { get; set; }

        public double MolecularWeight { get; set; }

        public double AmbientTemperature { get; set; }

        /// <summary>
        /// Leaves the numbers at 0 and Units null.
        /// </summary>
        public CalcParameters() { }

        /// <summary>
        /// Arguments are stored as given, with no range check.
        /// </summary>
        public CalcParameters(double value, string units, double molWeight, double ambientTemperature)
        {
            Value = value;
            Units = units;
            MolecularWeight = molWeight;
            AmbientTemperature = ambientTemperature;
        }
    }
}
