using System;
using System.Threading.Tasks;
using Plugin.Geolocator;

namespace DrameNex.Helpers
{
    /// <summary>
    /// The user's last known position; until one is read it stays on the default position.
    /// </summary>
    public static class UserPosition
    {
        public const double DefaultLat = -30.0346;
        public const double DefaultLon = -51.2177;

        public static double CurrentLat { get; set; } = DefaultLat;
        public static double CurrentLon { get; set; } = DefaultLon;

        /// <summary>
        /// A failed read leaves the last position as it was.
        /// </summary>
        public static async Task UpdateCurrentPositionAsync()
        {
            try
            {
                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                CurrentLat = position.Latitude;
                CurrentLon = position.Longitude;
            }
            catch (Exception)
            {
            }
        }

        public static bool IsUserOnDefaultPosition()
        {
            return CurrentLat == DefaultLat && CurrentLon == DefaultLon;
        }
    }
}
