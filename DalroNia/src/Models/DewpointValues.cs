/*
 * Holds one set of moisture readings as plain doubles, with no logic, validation or units, so any
 * agreement between the values rests on the code that fills them.
 */
namespace DalroNia.Models
{
    public class DewpointValues
    {
        public double DewPointAtAtmospheric { get; set; }
        public double DewPointAtLine { get; set; }
        public double PpmVolume { get; set; }
        public double PpmWeight { get; set; }
        public double AbsHumidity { get; set; }
        public double LbsPerMmscf { get; set; }
        public double VapourPressure { get; set; }
        public double RelativeHumidity { get; set; }
        public double WetBulbTemperature { get; set; }
        /// <summary>
        /// This and the following setters are internal, so only code in the same assembly can
        /// assign them, while outside code can still read them.
        /// </summary>
        public double PpbVolume { get; internal set; }
        public double PercentRh { get; internal set; }
        public double GrainsLb { get; internal set; }
        public double LbsLb { get; internal set; }
        public double GKg { get; internal set; }
    }
}
