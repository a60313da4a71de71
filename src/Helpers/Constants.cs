/*
 * Shared string constants. One is a message key for login-state changes; the rest are client ids,
 * redirect URLs, scopes and endpoint URLs for OAuth 2 sign-in through Google and Facebook.
 */
namespace DrameNex.Helpers
{
    /// <summary>
    /// Message name and OAuth settings. The client ids are placeholders, like the geocoding key.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// This is a static field, not a const, so code can reassign it at runtime. Every sender
        /// and listener must read the same value.
        /// </summary>
        public static string UserMessagingName = "UserStatusChanged";

        /// <summary>
        /// Each platform client id pairs with the redirect URL of the same platform below.
        /// </summary>
        public static string GoogleiOSClientId = "YOUR_GOOGLE_IOS_CLIENT_ID";
        public static string GoogleAndroidClientId = "YOUR_GOOGLE_ANDROID_CLIENT_ID";
        /// <summary>
        /// These redirects use a custom URI scheme, so the sign-in browser hands the result back to
        /// the app instead of loading a web page.
        /// </summary>
        public static string GoogleiOSRedirectUrl = "com.example.dramenex.ios:/oauth2redirect";
        public static string GoogleAndroidRedirectUrl = "com.example.dramenex.android:/oauth2redirect";
        /// <summary>
        /// Two scopes in one string, separated by a space, which is how OAuth 2 lists several
        /// scopes.
        /// </summary>
        public static string GoogleProfileScope = "https://www.googleapis.com/auth/userinfo.profile https://www.googleapis.com/auth/userinfo.email";
        public static string GoogleAuthorizeUrl = "https://accounts.google.com/o/oauth2/auth";
        public static string GoogleAccessTokenUrl = "https://www.googleapis.com/oauth2/v4/token";
        public static string GoogleUserInfoUrl = "https://www.googleapis.com/oauth2/v2/userinfo";

        /// <summary>
        /// The Facebook sign-in uses a single app id for both platforms, with a web redirect
        /// instead of a custom scheme.
        /// </summary>
        public static string FacebookClientId = "YOUR_FACEBOOK_APP_ID";
        public static string FacebookProfileScope = "email";
        public static string FacebookAuthorizeUrl = "https://www.facebook.com/dialog/oauth/";
        public static string FacebookRedirectUrl = "https://www.facebook.com/connect/login_success.html";
        public static string FacebookUserInfoUrl = "https://graph.facebook.com/me?fields=id,name,email,picture";
    }
}
