using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DrameNex.Utilities
{
    public static class PermissionsUtil
    {
        /// <summary>
        /// Asks for the location permission when it is not granted yet, and records the outcome.
        /// </summary>
        public static async Task CheckLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            AppStatusUtil.Current.HasLocationPerm = status == PermissionStatus.Granted;
        }
    }
}
