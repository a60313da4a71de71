// Stand-in for Xamarin.Essentials 1.8 on this machine (the served package throws for every device call):
// the device state the app reads, set by the phone host and the tests, and the launches it records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Internet }
    public enum PermissionStatus { Unknown, Denied, Granted }
    public enum EnergySaverStatus { Off }
    public enum BrowserLaunchMode { SystemPreferred }
    public enum BrowserTitleMode { Show }
    public enum NavigationMode { None, Walking }    // None: the mode of options that set none

    public static class StandInDevice
    {
        static NetworkAccess network = NetworkAccess.Internet;

        public static NetworkAccess Network
        {
            get => network;
            set
            {
                if (network == value) return;
                network = value;
                Connectivity.Raise(value);
            }
        }

        public static Location Position { get; set; }
        public static PermissionStatus LocationPermission { get; set; } = PermissionStatus.Unknown;
        public static PermissionStatus LocationPermissionAnswer { get; set; } = PermissionStatus.Granted;
        public static string LastAction { get; private set; }
        public static event Action<string> Launched;

        internal static void Launch(string action)
        {
            LastAction = action;
            Launched?.Invoke(action);
        }

        internal static string Num(double d) => d.ToString(CultureInfo.InvariantCulture);
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => StandInDevice.Network;
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        internal static void Raise(NetworkAccess access) => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
    }

    /// <summary>
    /// Essentials requests the permission first and throws PermissionException if it is refused.
    /// GetLocationAsync here asks nothing and throws a plain UnauthorizedAccessException, the base
    /// of PermissionException, so a catch for PermissionException misses it.
    /// </summary>
    public static class Geolocation
    {
        // As on a phone, reading the position without the location permission fails.
        public static Task<Location> GetLocationAsync() => StandInDevice.LocationPermission == PermissionStatus.Granted
            ? Task.FromResult(StandInDevice.Position)
            : Task.FromException<Location>(new UnauthorizedAccessException("Location permission not granted"));
    }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        /// <summary>
        /// The permission type is ignored, so every permission reports and sets the one location
        /// status.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(StandInDevice.LocationPermission);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            StandInDevice.LocationPermission = StandInDevice.LocationPermissionAnswer;
            return Task.FromResult(StandInDevice.LocationPermission);
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// These are fixed values, while Essentials reads the installed package's version and
        /// build.
        /// </summary>
        public static string VersionString => "1.0.0";
        public static string BuildString => "1";
        public static void ShowSettingsUI() => StandInDevice.Launch("settings");
    }

    public static class VersionTracking
    {
        /// <summary>
        /// It records nothing, unlike Essentials, which stores the version history when Track is
        /// called.
        /// </summary>
        public static void Track() { }
    }

    public static class Battery
    {
        /// <summary>
        /// It is always Off, while Essentials can also report On or Unknown.
        /// </summary>
        public static EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Off;
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, new BrowserLaunchOptions());

        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            StandInDevice.Launch("browser " + uri);
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            var walking = options?.NavigationMode == NavigationMode.Walking ? " walking" : "";
            StandInDevice.Launch($"maps {StandInDevice.Num(location.Latitude)},{StandInDevice.Num(location.Longitude)} {options?.Name}{walking}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => StandInDevice.Launch("dialer " + number);
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            StandInDevice.Launch($"email {string.Join(",", message.To ?? new List<string>())} {message.Subject}");
            return Task.CompletedTask;
        }
    }
}
