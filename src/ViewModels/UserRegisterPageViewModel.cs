/*
 * Backs the sign-up page and the profile editing page, chosen by the "type" navigation parameter.
 * Form data collects in a UserRegistrationDTO. The avatar comes from the photo picker and is
 * resized and cropped before being stored on that DTO. Registering sends the DTO to the API, saves
 * the returned token and user in Settings, and broadcasts the user message. It then goes back with
 * "fecharTudo" so the login page closes its own modal too.
 */
using System;
using System.IO;
using System.Net;
using DrameNex.Helpers;
using DrameNex.Models;
using DrameNex.Models.DTOs;
using DrameNex.Service;
using DrameNex.Utilities;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Refit;
using Xamarin.Forms;

namespace DrameNex.ViewModels
{
	class UserRegisterPageViewModel : BindableBase, INavigationAware
	{
		#region Properties

		private bool _isRegister;

		public bool IsRegister
		{
			get { return _isRegister; }
			set { SetProperty(ref _isRegister, value); }
		}
		private bool _isAvatarImageVisible;

		public bool IsAvatarImageVisible
		{
			get { return _isAvatarImageVisible; }
			set { SetProperty(ref _isAvatarImageVisible, value); }
		}

		/// <summary>
		/// Created up front so bindings and the photo picker can set fields before any navigation.
		/// </summary>
		private UserRegistrationDTO _userRegistration = new UserRegistrationDTO();

		public UserRegistrationDTO UserRegistration
		{
			get { return _userRegistration; }
			set { SetProperty(ref _userRegistration, value); }
		}

		/// <summary>
		/// Holds the confirmation entry, which is compared with
		/// UserRegistration.UserAccountPassword before sending.
		/// </summary>
		private string _password;

		public string Password
		{
			get { return _password; }
			set { SetProperty(ref _password, value); }
		}

		#endregion

		#region Commands

		DelegateCommand _openPhotoPicker;
		public DelegateCommand OpenPhotoPicker =>
			_openPhotoPicker ?? (_openPhotoPicker = new DelegateCommand(OpenPhotoPickerExecute));

		DelegateCommand _openPrivacyPolicy;
		public DelegateCommand OpenPrivacyPolicy =>
			_openPrivacyPolicy ?? (_openPrivacyPolicy = new DelegateCommand(OpenPrivacyPolicyExecute));

		DelegateCommand _closeModal;
		public DelegateCommand CloseModal =>
			_closeModal ?? (_closeModal = new DelegateCommand(CloseModalExecute));

		DelegateCommand _userRegister;
		public DelegateCommand UserRegister =>
			_userRegister ?? (_userRegister = new DelegateCommand(UserRegisterExecute));

		#endregion

		readonly INavigationService _navigationService;
		IPageDialogService _dialogService;

		public UserRegisterPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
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
			// A missing "type" parameter gives null and falls to the default sign-up mode.
			var type = parameters.GetValue<string>("type");

			switch (type)
			{
				case "register":
					IsRegister = true;
					break;

				case "alter":
					IsRegister = false;
					// Replaces the whole DTO with the logged-in user's name, e-mail and avatar, so
					// Settings.LoggedInUser must be set in this mode. The password field stays
					// empty.
					UserRegistration = new UserRegistrationDTO()
                    {
						UserName = Settings.LoggedInUser.UserName,
						UserEmail = Settings.LoggedInUser.UserEmail,
						UserAvatarImage = Settings.LoggedInUser.UserAvatarImage
                    };
					break;

				default:
					IsRegister = true;
					break;
			}
		}

        #endregion

        #region Methods
        private void CloseModalExecute()
		{
			_navigationService.GoBackAsync(useModalNavigation: true);
		}
		private async void OpenPhotoPickerExecute()
        {

            // When picking isn't supported, the avatar and its visibility stay as they were.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                MediaFile avatar = await CrossMedia.Current.PickPhotoAsync();
                if (avatar != null)
                {
					// The stored bytes are the resized and cropped photo that this call returns.
					byte[] croppedImage = await ImageManipulationUtil.ResizeAndCropPhoto(avatar);
					
					avatar.Dispose();
					UserRegistration.UserAvatarImage = croppedImage;
					// Changing a member of the DTO raises nothing by itself, so the change is
					// raised for the whole DTO.
					RaisePropertyChanged(nameof(UserRegistration));

				}
				else
                {
					// Cancelling the picker clears any avatar chosen earlier.
					UserRegistration.UserAvatarImage = null;

                }

				IsAvatarImageVisible = (UserRegistration.UserAvatarImage != null);
			}
                
        }

		private void OpenPrivacyPolicyExecute()
		{
			_navigationService.NavigateAsync("PrivacyPolicyPage");
		}

		private async void UserRegisterExecute()
        {
			// The check runs only when the confirmation is filled. For example, an empty
			// confirmation with account password "abc" goes straight on to the request.
			if (!(String.IsNullOrEmpty(Password)) && (!Password.Equals(UserRegistration.UserAccountPassword)))
            {
				await _dialogService.DisplayAlertAsync("Erro", "As senhas não são iguais.", "Ok");
				return;
            }
			try
			{
				var result = await APIService._connection.CreateUser(UserRegistration);

				Settings.AuthorizationToken = result.Token;
				Settings.LoggedInUser = result.User;
				Settings.IsUserLoggedIn = true;
				MessagingCenter.Send(this, Constants.UserMessagingName);
				var resetParameters = new NavigationParameters();
				// The login page's OnNavigatedTo reads this value and closes its own modal, so
				// both screens go away.
				resetParameters.Add("local", "fecharTudo");
				await _navigationService.GoBackAsync(resetParameters, useModalNavigation: true);
			}

			catch (ApiException ex)
			{
				// A 409 answer is the one status that shows a message. Other API error statuses
				// end with no alert.
				if (ex.StatusCode == HttpStatusCode.Conflict)
				{
					await _dialogService.DisplayAlertAsync("Erro", "E-mail já cadastrado.", "Ok");
				}
			}
			catch (Exception)
            {
				await _dialogService.DisplayAlertAsync("Erro", "Erro interno. Favor contatar suporte.", "Ok");
			}

		}
		#endregion
	}
}
