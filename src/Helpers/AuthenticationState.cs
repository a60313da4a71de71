using Xamarin.Auth;

namespace DrameNex.Helpers
{
    /// <summary>
    /// The authenticator of the sign-in in progress.
    /// </summary>
    public static class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
}
