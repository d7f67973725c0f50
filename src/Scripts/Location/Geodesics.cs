using System;

namespace Geoglyph.Location
{
    /// <summary>
    /// Distances on the earth's surface (a sphere of 6371 km).
    /// </summary>
    public static class Geodesics
    {
        private const double EarthRadius = 6371000;
        private const double Radian = Math.PI / 180;

        /// <summary>Metres per degree of latitude.</summary>
        public static float MeterPerLatitude()
        {
            return (float)(EarthRadius * Radian);
        }

        /// <summary>Metres per degree of longitude at the latitude.</summary>
        public static float MeterPerLongtitude(float latitude)
        {
            return (float)(EarthRadius * Radian * Math.Cos(latitude * Radian));
        }

        /// <summary>The great-circle distance in metres (haversine).</summary>
        public static float GeodeticDistance(LocationData a, LocationData b)
        {
            double sinLat = Math.Sin((b.latitude - a.latitude) * Radian / 2);
            double sinLon = Math.Sin((b.longitude - a.longitude) * Radian / 2);
            double h = sinLat * sinLat + Math.Cos(a.latitude * Radian) * Math.Cos(b.latitude * Radian) * sinLon * sinLon;
            return (float)(2 * EarthRadius * Math.Asin(Math.Sqrt(h)));
        }
    }
}
