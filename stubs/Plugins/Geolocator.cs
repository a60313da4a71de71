// Stand-in for Xam.Plugin.Geolocator (no registry here serves it): the position of the device stand-in
// (Xamarin.Essentials.StandInDevice.Position).
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new DeviceGeolocator();

        class DeviceGeolocator : IGeolocator
        {
            /// <summary>
            /// The timeout is ignored and the answer is immediate, while the plugin waits for a fix
            /// for up to the timeout.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
            {
                var location = StandInDevice.Position;
                if (location == null)
                    return Task.FromException<Position>(new InvalidOperationException("The device has no position."));
                return Task.FromResult(new Position { Latitude = location.Latitude, Longitude = location.Longitude });
            }
        }
    }
}
