using System;
using Xamarin.Forms.GoogleMaps;

namespace DrameNex.Utilities
{
    public static class HaversineUtil
    {
        private const double EarthRadiusKm = 6371;

        /// <summary>
        /// Great-circle distance in km between two points given in degrees.
        /// </summary>
        public static double DistanceBetweenTwoPoints(double lat1, double lon1, double lat2, double lon2)
        {
            var dLat = ToRadians(lat2 - lat1);
            var dLon = ToRadians(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// Distance in km from the centre of the visible region to the middle of its top edge.
        /// </summary>
        public static double GetMapVisibleRadius(VisibleRegion region)
        {
            var centerLat = (region.FarLeft.Latitude + region.NearLeft.Latitude) / 2;
            var centerLon = (region.FarLeft.Longitude + region.FarRight.Longitude) / 2;
            return DistanceBetweenTwoPoints(centerLat, centerLon, region.FarLeft.Latitude, centerLon);
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
