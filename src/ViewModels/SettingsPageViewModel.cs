/*
 * Backs the settings screen, which is opened modally. It exposes the login state and user kept in
 * the shared Settings, and offers commands to edit the profile, open the platform settings page,
 * log off and close the screen. Log-off clears the stored login, broadcasts the user message so
 * subscribers such as the side menu refresh, and then closes the screen.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using DrameNex.Helpers;
using DrameNex.Models;
using DrameNex.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrameNex.ViewModels
{
    class SettingsPageViewModel : BindableBase
    {
        public bool IsUserLoggedIn
        {
            get => Settings.IsUserLoggedIn;
            set
            {
                // An equal value returns early, so no change notification is raised when nothing
                // changed.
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
                // Unlike IsUserLoggedIn, this raises a notification on every set, even when the
                // same user is assigned again.
                Settings.LoggedInUser = value;
                RaisePropertyChanged();
            }
        }

        private DelegateCommand _openUserPage;
        public DelegateCommand OpenUserPage => _openUserPage ?? (_openUserPage = new DelegateCommand(OpenUserPageExecute));

        private DelegateCommand _openNotificationsSettings;
        public DelegateCommand OpenNotificationSettings => _openNotificationsSettings ?? (_openNotificationsSettings = new DelegateCommand(OpenNotificationSettingsExecute));

        private DelegateCommand _logoffAccount;
        public DelegateCommand LogoffAccount => _logoffAccount ?? (_logoffAccount = new DelegateCommand(LogoffAccountExecute));

        private DelegateCommand _closeModal;
        public DelegateCommand CloseModal => _closeModal ?? (_closeModal = new DelegateCommand(CloseModalExecute));

        private INavigationService _navigationService;
        private IPageDialogService _dialogService;

        public SettingsPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
        }

        void OpenUserPageExecute()
        {
            // Passes type=alter in the query string and uses modal navigation, the same way the
            // screen itself is closed.
            _navigationService.NavigateAsync("NavigationPage/UserRegisterPage?type=alter", null, true);
        }

        void OpenNotificationSettingsExecute()
        {
            AppInfo.ShowSettingsUI();
        }

        async void LogoffAccountExecute()
        {
            var result = await _dialogService.DisplayAlertAsync("Sair", "Tem certeza que deseja sair da sua conta?", "Sim", "Não");
            // Only a yes answer (true) logs off; no leaves everything as it is. Settings is
            // cleared before the message is sent, so subscribers that re-read Settings see the
            // logged-off state.
            if (result)
            {
                Settings.IsUserLoggedIn = false;
                Settings.LoggedInUser = null;
                Settings.AuthorizationToken = null;
                MessagingCenter.Send(this, Constants.UserMessagingName);
                CloseModalExecute();
            }
        }

        private void CloseModalExecute()
        {
            _navigationService.GoBackAsync(null, true);
        }

    }
}
