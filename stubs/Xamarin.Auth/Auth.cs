// Stand-in for Xamarin.Auth (no registry here serves it): sign-in completes at once as the person the device
// holds (SignInStandIn), and profile requests answer that person's profile as the provider's JSON.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public static class SignInStandIn
    {
        public static string Name { get; set; }
        public static string Email { get; set; }
    }

    public class Account
    {
        public Account(IDictionary<string, string> properties) => Properties = new Dictionary<string, string>(properties);

        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        /// <summary>
        /// Error is never raised in this stub, so a sign-in with no person arrives as Completed
        /// with no account.
        /// </summary>
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal void OnCompleted(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
    }

    public class OAuth2Authenticator : Authenticator
    {
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
            : this(clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync, isUsingNativeUI)
        {
        }

        /// <summary>
        /// Only the authorize URL is kept. The client id, scope, redirect URL and username callback
        /// are ignored, while the real authenticator uses them in the OAuth exchange.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            AuthorizeUrl = authorizeUrl;
        }

        public Uri AuthorizeUrl { get; }
    }

    public class Response
    {
        readonly string text;
        public Response(string text) => this.text = text;
        public Task<string> GetResponseTextAsync() => Task.FromResult(text);
    }

    public class OAuth2Request
    {
        readonly Uri url;
        readonly Account account;

        /// <summary>
        /// The method and parameters are dropped, and no HTTP request is made.
        /// </summary>
        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            this.url = url;
            this.account = account;
        }

        public Task<Response> GetResponseAsync()
        {
            var p = account.Properties;
            p.TryGetValue("id", out var id);
            p.TryGetValue("name", out var name);
            p.TryGetValue("email", out var email);
            object profile = url.Host.EndsWith("facebook.com")
                ? new { id, name, email, picture = new { data = new { url = "" } } }
                : new { id, name, email, picture = "" };
            return Task.FromResult(new Response(JsonSerializer.Serialize(profile)));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(Authenticator authenticator)
        {
            if (SignInStandIn.Name == null)
            {
                authenticator.OnCompleted(null);
                return;
            }
            var host = (authenticator as OAuth2Authenticator)?.AuthorizeUrl?.Host ?? "";
            var provider = host.EndsWith("facebook.com") ? "facebook" : "google";
            var email = SignInStandIn.Email ?? "";
            // The id comes from the provider and lowercased email, so the same person always gets
            // the same id, while a real id is assigned by the provider.
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(provider + ":" + email.ToLowerInvariant()));
            var id = provider + "-" + Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            authenticator.OnCompleted(new Account(new Dictionary<string, string>
            {
                ["id"] = id, ["name"] = SignInStandIn.Name, ["email"] = SignInStandIn.Email, ["access_token"] = "token-" + id
            }));
        }
    }
}
