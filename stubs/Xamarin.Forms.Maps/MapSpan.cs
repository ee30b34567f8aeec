// Stand-in for Xamarin.Forms.Maps: MapSpan, the region a map shows (centre plus latitude/longitude extent).
using System;

namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        // Mean Earth radius used to turn a distance into degrees.
        const double EarthRadiusKm = 6371.0;

        /// <summary>A region centred on <paramref name="center"/>, spanning the given degrees in total.</summary>
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.0e-6), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.0e-6), 180.0);
        }

        public Position Center { get; }

        /// <summary>North-south extent in degrees.</summary>
        public double LatitudeDegrees { get; }

        /// <summary>East-west extent in degrees.</summary>
        public double LongitudeDegrees { get; }

        /// <summary>Distance from the centre to the nearer edge (half the smaller extent).</summary>
        public Distance Radius
        {
            get
            {
                double latKm = LatitudeDegrees * Math.PI / 180.0 * EarthRadiusKm;
                double lonKm = LongitudeDegrees * Math.PI / 180.0 * EarthRadiusKm * Math.Cos(Center.Latitude * Math.PI / 180.0);
                return Distance.FromKilometers(Math.Min(latKm, lonKm) / 2.0);
            }
        }

        /// <summary>The region of radius <paramref name="radius"/> around <paramref name="center"/>.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2.0 * radius.Kilometers / EarthRadiusKm * 180.0 / Math.PI;
            double cosLat = Math.Cos(center.Latitude * Math.PI / 180.0);
            double lonDegrees = cosLat < 1e-9 ? 180.0 : latDegrees / cosLat;
            return new MapSpan(center, latDegrees, lonDegrees);
        }

        public override string ToString() => $"centre {Center}, radius {Radius}";
    }
}
