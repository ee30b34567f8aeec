// Stand-in for Xamarin.Forms.Maps: Distance, a length kept in metres.
using System;
using System.Globalization;

namespace Xamarin.Forms.Maps
{
    public struct Distance : IEquatable<Distance>
    {
        const double MetersPerMile = 1609.344;
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Miles => Meters / MetersPerMile;

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);

        public bool Equals(Distance other) => Meters.Equals(other.Meters);

        public override bool Equals(object obj) => obj is Distance other && Equals(other);

        public override int GetHashCode() => Meters.GetHashCode();

        public static bool operator ==(Distance left, Distance right) => left.Equals(right);

        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);

        /// <summary>E.g. "482.8 km (300 mi)".</summary>
        public override string ToString() =>
            Kilometers.ToString("0.#", CultureInfo.InvariantCulture) + " km (" +
            Miles.ToString("0.#", CultureInfo.InvariantCulture) + " mi)";
    }
}
