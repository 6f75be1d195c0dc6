// Replacement for the outside ISO_Classes library, which no registry serves here: only the
// members that BraleLia calls, each doing the real work.
using System;
using System.Globalization;

namespace ISO_Classes
{
    public class Coordinate
    {
        const double EarthRadiusNM = 3440.065;

        /// <summary>Latitude in decimal degrees, south negative.</summary>
        public float Latitude { get; set; }

        /// <summary>Longitude in decimal degrees, west negative.</summary>
        public float Longitude { get; set; }

        public Coordinate()
        {
        }

        public Coordinate(float latitude, float longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// The great-circle distance (haversine) to another position, in nautical miles.
        /// </summary>
        public double DistanceNM(Coordinate other)
        {
            double lat1 = ToRadians(Latitude), lat2 = ToRadians(other.Latitude);
            double sinLat = Math.Sin((lat2 - lat1) / 2);
            double sinLon = Math.Sin(ToRadians(other.Longitude - Longitude) / 2);
            double a = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
            return 2 * EarthRadiusNM * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>
        /// Sets the position from an ISO 6709 string "+DDMMSS.ss-DDDMMSS.ss/": sign, degrees,
        /// minutes and seconds, latitude first.
        /// </summary>
        public void ParseIsoString(string iso)
        {
            int longitudeStart = iso.IndexOfAny(new[] { '+', '-' }, 1);
            Latitude = (float)ParseDegrees(iso.Substring(0, longitudeStart), 2);
            Longitude = (float)ParseDegrees(iso.Substring(longitudeStart).TrimEnd('/'), 3);
        }

        static double ParseDegrees(string part, int degreeDigits)
        {
            double degrees = int.Parse(part.Substring(1, degreeDigits), CultureInfo.InvariantCulture);
            double minutes = int.Parse(part.Substring(1 + degreeDigits, 2), CultureInfo.InvariantCulture);
            double seconds = double.Parse(part.Substring(3 + degreeDigits), CultureInfo.InvariantCulture);
            double value = degrees + minutes / 60 + seconds / 3600;
            return part[0] == '-' ? -value : value;
        }

        static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
