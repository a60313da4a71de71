using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace DrameNex.ViewModels
{
	/// <summary>
	/// Backs the password recovery page; the page binds UserEmail and triggers
	/// SendPasswordRecoveryEmail.
	/// </summary>
	class UserRecoverPasswordPageViewModel : BindableBase
	{
        #region StringProperties

        private string _userEmail;

		/// <summary>
		/// SetProperty raises PropertyChanged only when the new e-mail differs from the stored one.
		/// </summary>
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

		public UserRecoverPasswordPageViewModel(INavigationService navigationService)
		{
            _navigationService = navigationService;
        }

        private void SendPasswordRecoveryEmailExecute()
        {
            
        }
    }
}
