// Stand-in for Xamarin.Forms.Maps: Position, a latitude/longitude pair in degrees.
using System;
using System.Globalization;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Holds a latitude and longitude in degrees and compares them field by field; latitude is
    /// clamped to ±90 and a longitude outside ±180 is wrapped, so 190 gives (190 + 180) % 360 - 180
    /// = -170.
    /// </summary>
    public struct Position : IEquatable<Position>
    {
        /// <summary>Latitude is clamped to -90..90; longitude is wrapped into -180..180.</summary>
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude;
            if (longitude < -180.0 || longitude > 180.0)
            {
                double wrapped = (longitude + 180.0) % 360.0;
                if (wrapped < 0) wrapped += 360.0;
                Longitude = wrapped - 180.0;
            }
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        /// <summary>E.g. "53.798328, -1.768808".</summary>
        public override string ToString() =>
            Latitude.ToString("0.######", CultureInfo.InvariantCulture) + ", " +
            Longitude.ToString("0.######", CultureInfo.InvariantCulture);
    }
}
