/*
 * Backs the login page. Email and password are bound from the view. Commands close the modal, open
 * the sign-up or password recovery pages, or log in. A successful login stores the token, the user
 * and the logged-in flag in Settings, broadcasts the user message, and goes back. When the page is
 * navigated to with "local" set to "fecharTudo", it closes its own modal as well, so a finished
 * sign-up also dismisses the login screen.
 */
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using DrameNex.Models;
using Xamarin.Forms;
using DrameNex.Helpers;
using DrameNex.Service;
using DrameNex.Models.DTOs;
using System;
using Refit;
using System.Net;

namespace DrameNex.ViewModels
{
	class UserLoginPageViewModel : BindableBase, INavigationAware
	{
		#region stringProperties
		private string _userEmail;

		public string UserEmail
		{
			get { return _userEmail; }
			set { SetProperty(ref _userEmail, value); }
		}
		private string _userPassword;

		public string UserPassword
		{
			get { return _userPassword; }
			set { SetProperty(ref _userPassword, value); }
		}

		#endregion

		#region BoolProperties

		/// <summary>
		/// Reads and writes Settings directly, so the value outlives this view model. A change is
		/// raised only when the value actually differs.
		/// </summary>
		public bool IsUserLoggedIn
		{
			get { return Settings.IsUserLoggedIn; }
			set
			{
				if (Settings.IsUserLoggedIn != value)
				{
					Settings.IsUserLoggedIn = value;
					RaisePropertyChanged(nameof(IsUserLoggedIn));
				}
			}
		}
		#endregion

		#region UserProperties
		/// <summary>
		/// Unlike IsUserLoggedIn, this raises a change on every set, even when the user is the
		/// same.
		/// </summary>
		public User LoggedInUser
		{
			get { return Settings.LoggedInUser; }
			set
			{
				Settings.LoggedInUser = value;
				RaisePropertyChanged(nameof(LoggedInUser));
			}
		}
		#endregion

		#region Commands
		DelegateCommand _closeModal;
		/// <summary>
		/// Each command is created on first read and reused afterwards.
		/// </summary>
		public DelegateCommand CloseModal =>
			_closeModal ?? (_closeModal = new DelegateCommand(CloseModalExecute));

		DelegateCommand _openRegisterPage;
		public DelegateCommand OpenRegisterPage =>
			_openRegisterPage ?? (_openRegisterPage = new DelegateCommand(OpenRegisterPageExecute));

		DelegateCommand _userLogin;
		public DelegateCommand UserLogin =>
			_userLogin ?? (_userLogin = new DelegateCommand(UserLoginExecute));


		DelegateCommand _openRecoverPasswordPage;

		public DelegateCommand OpenRecoverPasswordPage =>
			_openRecoverPasswordPage ?? (_openRecoverPasswordPage = new DelegateCommand(OpenRecoverPasswordPageExecute));

		#endregion

		INavigationService _navigationService;
		IPageDialogService _dialogService;

		public UserLoginPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
		{
			this._navigationService = navigationService;
			this._dialogService = dialogService;

		}

		#region Navigation Methods

		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			var local = parameters["local"];

			// The parameter comes back as an object, and the string comparison goes through
			// Equals. The sign-up page sends this value after creating an account.
			if (local != null && local.Equals("fecharTudo"))
				_navigationService.GoBackAsync(useModalNavigation: true);
		}

        #endregion

        #region Methods
		private void CloseModalExecute()
		{
			_navigationService.GoBackAsync(useModalNavigation: true);
		}

		private void OpenRegisterPageExecute()
		{
			// The "type=register" query is read by the sign-up page's OnNavigatedTo to choose
			// sign-up mode.
			_navigationService.NavigateAsync($"NavigationPage/UserRegisterPage?type=register", useModalNavigation: true);
		}
        private async void UserLoginExecute()
        {
			try
			{
				var result = await APIService._connection.LoginUser(new UserRegistrationDTO() { UserEmail = this.UserEmail, UserAccountPassword = this.UserPassword });

				// The session is stored before the message is sent, so listeners already see the
				// logged-in user.
				Settings.AuthorizationToken = result.Token;
				Settings.LoggedInUser = result.User;
				Settings.IsUserLoggedIn = true;
				MessagingCenter.Send(this, Constants.UserMessagingName);
				await _navigationService.GoBackAsync();

				
			}

			catch (ApiException ex)
            {
				// Any other API error status ends with no alert at all.
				if (ex.StatusCode == HttpStatusCode.NotFound)
                {
					await _dialogService.DisplayAlertAsync("Erro", "Usuário não encontrado.", "Ok");
                }
            }
			catch (Exception)
			{
				// A failure outside the API answer, such as no connection, is shown too.
				await _dialogService.DisplayAlertAsync("Erro", "Erro interno. Favor contatar suporte.", "Ok");
			}
		}

		private void OpenRecoverPasswordPageExecute()
		{
			// Pushes the recovery page onto the current stack instead of opening it as a modal.
			this._navigationService.NavigateAsync("UserRecoverPasswordPage");
		}
		#endregion
	}
}
