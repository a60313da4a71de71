/*
 * Backs the password recovery page. It sends only the bound e-mail, wrapped in a registration DTO,
 * to the API's recovery call. On success it tells the user a link was sent and goes back. An
 * unknown e-mail and any non-API failure each show an error alert.
 */
using System.Net;
using DrameNex.Models.DTOs;
using DrameNex.Service;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Refit;

namespace DrameNex.ViewModels
{
	class UserRecoverPasswordPageViewModel : BindableBase
	{
        #region StringProperties

        private string _userEmail;

		public string UserEmail
        {
			get { return _userEmail; }
			set { SetProperty(ref _userEmail, value); }
        }

        #endregion

        #region Commands

        private DelegateCommand _sendPasswordRecoveryEmail;

        public DelegateCommand SendPasswordRecoveryEmail =>
            _sendPasswordRecoveryEmail ?? (_sendPasswordRecoveryEmail = new DelegateCommand(SendPasswordRecoveryEmailExecute));

        #endregion

        INavigationService _navigationService;
        IPageDialogService _dialogService;

		public UserRecoverPasswordPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
		{
            _navigationService = navigationService;
            _dialogService = dialogService;
        }

        private async void SendPasswordRecoveryEmailExecute()
        {
            try
            {
                // Only UserEmail is filled; every other field of the DTO stays at its default.
                await APIService._connection.RecoverPassword(new UserRegistrationDTO() { UserEmail = this.UserEmail });
                await _dialogService.DisplayAlertAsync("E-mail enviado", "Enviamos um link de recuperação de senha para o seu e-mail.", "Ok");
                // Runs only after the success alert is awaited, so the page leaves after the user
                // closes it.
                await _navigationService.GoBackAsync();
            }
            catch (ApiException ex)
            {
                // As in the login, an unknown e-mail (404) is the only answer that shows a message.
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    await _dialogService.DisplayAlertAsync("Erro", "Usuário não encontrado.", "Ok");
                }
            }
            catch (System.Exception)
            {
                // Failures that are not API answers, such as a lost connection, land here.
                await _dialogService.DisplayAlertAsync("Erro", "Erro interno. Favor contatar suporte.", "Ok");
            }
        }
    }
}
