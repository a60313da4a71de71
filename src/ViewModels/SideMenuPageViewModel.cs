/*
 * Drives the side menu. It shows the login state and current user from the shared Settings, and
 * starts regular, Google or Facebook login or opens the settings and about pages. OAuth login
 * builds one OAuth2Authenticator for the chosen provider and presents it. On success it fetches
 * the provider profile and an optional avatar, registers the user with the API, and stores the
 * returned token and user. The constructor subscribes to the user message from the login, register
 * and settings view models, so changes they make to Settings reach the menu through
 * RefreshUserStatus.
 */
using Xamarin.Forms;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;
using Refit;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DrameNex.Models.DTOs;
using DrameNex.Service;
using DrameNex.Models;
using DrameNex.Views;
using DrameNex.Helpers;

namespace DrameNex.ViewModels
{

    class SideMenuPageViewModel : BindableBase
    {
        private INavigationService _navigationService;
        private IPageDialogService _dialogService;
        /// <summary>
        /// Version string of the installed app, read on each get.
        /// </summary>
        public string CurrentAppVersion => AppInfo.VersionString;

        public bool IsUserLoggedIn
        {
            get => Settings.IsUserLoggedIn;
            set
            {
                if (Settings.IsUserLoggedIn == value) return;
                Settings.IsUserLoggedIn = value;
                RaisePropertyChanged();
            }
        }
        public User LoggedInUser
        {
            get => Settings.LoggedInUser;
            set
            {
                Settings.LoggedInUser = value;
                RaisePropertyChanged();
            }
        }

        private DelegateCommand _regularLogin;
        public DelegateCommand RegularLogin => _regularLogin ?? (_regularLogin = new DelegateCommand(RegularLoginExecute));

        private DelegateCommand<string> _oAuthLogin;
        public DelegateCommand<string> OAuthLogin => _oAuthLogin ?? (_oAuthLogin = new DelegateCommand<string>(OAuthLoginExecute));

        private DelegateCommand _fakeLoginLogout;
        public DelegateCommand FakeLoginLogout => _fakeLoginLogout ?? (_fakeLoginLogout = new DelegateCommand(FakeLoginLogoutExecute));

        private DelegateCommand _openSettingsPage;
        public DelegateCommand OpenSettingsPage => _openSettingsPage ?? (_openSettingsPage = new DelegateCommand(OpenSettingsPageExecute));

        private DelegateCommand _openAboutPage;
        public DelegateCommand OpenAboutPage => _openAboutPage ?? (_openAboutPage = new DelegateCommand(OpenAboutPageExecute));

        public SideMenuPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            // Each sender type needs its own subscription. All three only re-raise the bound
            // properties, because the senders write Settings directly.
            MessagingCenter.Subscribe<UserLoginPageViewModel>(this, Constants.UserMessagingName, (sender) =>
            {
                RefreshUserStatus();
            });
            MessagingCenter.Subscribe<UserRegisterPageViewModel>(this, Constants.UserMessagingName, (sender) =>
            {
                RefreshUserStatus();
            });
            MessagingCenter.Subscribe<SettingsPageViewModel>(this, Constants.UserMessagingName, (sender) =>
            {
                RefreshUserStatus();
            });
        }

        /// <summary>
        /// The properties read straight from Settings and keep no copy here, so bindings update
        /// only when these names are raised.
        /// </summary>
        void RefreshUserStatus()
        {
            RaisePropertyChanged(nameof(IsUserLoggedIn));
            RaisePropertyChanged(nameof(LoggedInUser));
            RaisePropertyChanged("AuthorizationToken");
        }

        void RegularLoginExecute()
        {
            _navigationService.NavigateAsync("NavigationPage/UserLoginPage", null, true);
        }

        /// <summary>
        /// whichOne is compared case-sensitively against "google" and "facebook". Google uses the
        /// native UI with a client id and redirect URL chosen for iOS or Android and no client
        /// secret; Facebook uses the non-native UI.
        /// </summary>
        void OAuthLoginExecute(string whichOne)
        {
            string clientId = null, redirectUrl = null;
            OAuth2Authenticator authenticator = null;
            if (whichOne.Equals("google"))
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        clientId = Constants.GoogleiOSClientId;
                        redirectUrl = Constants.GoogleiOSRedirectUrl;
                        break;
                    case Device.Android:
                        clientId = Constants.GoogleAndroidClientId;
                        redirectUrl = Constants.GoogleAndroidRedirectUrl;
                        break;
                }
                authenticator = new OAuth2Authenticator(
                    clientId: clientId,
                    clientSecret: null,
                    scope: Constants.GoogleProfileScope,
                    authorizeUrl: new Uri(Constants.GoogleAuthorizeUrl),
                    redirectUrl: new Uri(redirectUrl),
                    accessTokenUrl: new Uri(Constants.GoogleAccessTokenUrl),
                    getUsernameAsync: null,
                    isUsingNativeUI: true);

                authenticator.Completed += OnAuthCompleted;
            }
            else if (whichOne.Equals("facebook"))
            {
                authenticator = new OAuth2Authenticator(
                    clientId: Constants.FacebookClientId,
                    scope: Constants.FacebookProfileScope,
                    authorizeUrl: new Uri(Constants.FacebookAuthorizeUrl),
                    redirectUrl: new Uri(Constants.FacebookRedirectUrl),
                    getUsernameAsync: null,
                    isUsingNativeUI: false);

                authenticator.Completed += OnAuthCompleted;
            }

            // The error handler is attached here for either provider, while Completed is attached
            // inside each branch. Both are removed again in OnAuthCompleted or OnAuthError.
            authenticator.Error += OnAuthError;
            // The authenticator is stored in the static AuthenticationState before the presenter
            // starts, so it is already set when the login UI appears.
            AuthenticationState.Authenticator = authenticator;
            var presenter = new OAuthLoginPresenter();
            presenter.Login(authenticator);
        }

        /// <summary>
        /// Handles the result of either provider's login. When IsAuthenticated is false, nothing
        /// happens beyond unhooking the handlers.
        /// </summary>
        async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                // Unhooking both handlers stops this view model from getting further events from
                // this authenticator instance.
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }

            if (e.IsAuthenticated)
            {
                // The profile request and the avatar download are inside the try as well, so a
                // network failure there shows the error instead of escaping this handler.
                try
                {
                    UserRegistrationDTO newUser = null;
                    byte[] profileImage = null;
                    if (authenticator.AuthorizeUrl.Host == "www.facebook.com")
                    {
                        var request = new OAuth2Request("GET", new Uri(Constants.FacebookUserInfoUrl), null, e.Account);
                        var response = await request.GetResponseAsync();
                        if (response != null)
                        {
                            FacebookResponse fbResponse = JsonConvert.DeserializeObject<FacebookResponse>(await response.GetResponseTextAsync());
                            // The avatar is downloaded only when the profile has a picture URL;
                            // otherwise UserAvatarImage stays null.
                            if (!String.IsNullOrEmpty(fbResponse.Picture.Data.Url)){
                                profileImage = await OAuthUserImage(fbResponse.Picture.Data.Url);
                            }
 
                            // LoginType is false for Facebook and true for Google.
                            newUser = new UserRegistrationDTO
                            {
                                LoginType = false,
                                AuthId = fbResponse.Id,
                                UserName = fbResponse.Name,
                                UserEmail = fbResponse.Email,
                                UserAvatarImage = profileImage
                            };
                        }
                    }
                    else
                    {
                        var request = new OAuth2Request("GET", new Uri(Constants.GoogleUserInfoUrl), null, e.Account);
                        var response = await request.GetResponseAsync();
                        if (response != null)
                        {
                            GoogleResponse gResponse = JsonConvert.DeserializeObject<GoogleResponse>(await response.GetResponseTextAsync());
                            if (!String.IsNullOrEmpty(gResponse.Picture))
                            {
                                profileImage = await OAuthUserImage(gResponse.Picture);
                            }
                            newUser = new UserRegistrationDTO
                            {
                                LoginType = true,
                                AuthId = gResponse.Id,
                                UserName = gResponse.Name,
                                UserEmail = gResponse.Email,
                                UserAvatarImage = profileImage
                            };
                        }
                    }

                    // The API returns a token and a user. The token is stored first, then the two
                    // properties are set, and RefreshUserStatus raises all three names once more.
                    var oauthRes = await APIService._connection.CreateOAuthUser(newUser);
                    Settings.AuthorizationToken = oauthRes.Token;
                    LoggedInUser = oauthRes.User;
                    IsUserLoggedIn = true;
                    RefreshUserStatus();
                }
                catch (ApiException ex)
                {
                    // Only a 409 Conflict from the API shows a message, the duplicate e-mail
                    // alert; other API status codes end without any message.
                    if (ex.StatusCode == HttpStatusCode.Conflict)
                        await _dialogService.DisplayAlertAsync("Erro", "E-mail já cadastrado.", "Ok");
                }
                catch (Exception)
                {
                    // Any other exception, including a failed profile request, JSON parsing or
                    // avatar download, shows a generic error.
                    await _dialogService.DisplayAlertAsync("Erro", "Erro interno. Favor contatar suporte.", "Ok");
                }
            }
        }

        /// <summary>
        /// On an error the handlers are removed the same way as on completion, and nothing is shown
        /// to the user.
        /// </summary>
        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            if (sender is OAuth2Authenticator authenticator)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
        }

        /// <summary>
        /// Returns the raw downloaded bytes with no format or size check; the download does not
        /// hold up the UI thread.
        /// </summary>
        private async Task<byte[]> OAuthUserImage(string url)
        {
            // The await completes inside the using block, so the WebClient is disposed only after
            // the download has finished.
            using (var webClient = new System.Net.WebClient())
            {
                return await webClient.DownloadDataTaskAsync(url);
            }
        }

        /// <summary>
        /// Clears the login flag and the user but leaves Settings.AuthorizationToken as it is,
        /// unlike the log-off on the settings page.
        /// </summary>
        void FakeLoginLogoutExecute()
        {
            IsUserLoggedIn = false;
            LoggedInUser = null;
            RefreshUserStatus();
        }

        void OpenSettingsPageExecute()
        {
            // The settings and about pages open modally inside their own navigation page, like the
            // login page.
            _navigationService.NavigateAsync("NavigationPage/SettingsPage", null, true);
        }

        void OpenAboutPageExecute()
        {
            _navigationService.NavigateAsync("NavigationPage/AboutPage", null, true);
        }
    }
}
