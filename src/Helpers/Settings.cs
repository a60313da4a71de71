/*
 * Keeps the login state across app restarts in the device's key-value settings: a flag, the
 * authorization token, and the signed-in user, saved as JSON text and rebuilt on every read.
 */
using DrameNex.Models;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace DrameNex.Helpers
{
    /// <summary>
    /// Login state kept on the device through Plugin.Settings; the user is stored as JSON.
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings => CrossSettings.Current;

        public static bool IsUserLoggedIn
        {
            get => AppSettings.GetValueOrDefault(nameof(IsUserLoggedIn), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsUserLoggedIn), value);
        }

        public static string AuthorizationToken
        {
            get => AppSettings.GetValueOrDefault(nameof(AuthorizationToken), null);
            set => AppSettings.AddOrUpdateValue(nameof(AuthorizationToken), value);
        }

        /// <summary>
        /// With nothing saved, the getter returns null, just as IsUserLoggedIn returns false and
        /// AuthorizationToken returns null. Each read deserializes again, so changes to a returned
        /// User are not saved until it is assigned back.
        /// </summary>
        public static User LoggedInUser
        {
            get
            {
                var json = AppSettings.GetValueOrDefault(nameof(LoggedInUser), null);
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<User>(json);
            }
            set => AppSettings.AddOrUpdateValue(nameof(LoggedInUser), value == null ? null : JsonConvert.SerializeObject(value));
        }
    }
}
