/*
 * Backs an about screen: it exposes the app version text and a set of commands that either close
 * the modal page or open fixed web addresses in a browser. Each command is built the first time
 * its property is read and is then kept in its backing field, so the view's bindings reuse one
 * instance. Only the closing command uses the navigation service passed to the constructor. The
 * link commands share no state, and each calls Browser.OpenAsync with the same launch options.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;

namespace DrameNex.ViewModels
{
    class AboutPageViewModel : BindableBase
    {
        /// <summary>
        /// Each backing field starts null and is filled by its matching property on first read.
        /// </summary>
        private DelegateCommand _closeModal;
        private DelegateCommand _openDramenexAppWebsite;
        private DelegateCommand _openDramenexCompaniesWebsite;
        private DelegateCommand _openRenbelixWebsite;
        private DelegateCommand _openDramenexFacebook;
        private DelegateCommand _openRenbelixFacebook;
        private DelegateCommand _openDramenexInstagram;
        private DelegateCommand _openDramenexLinkedin;
        private DelegateCommand _openRenbelixLinkedin;
        private INavigationService _navigationService;
        /// <summary>
        /// Rebuilt on every read from the app info, so version 1.2 with build 15 gives "versão 1.2
        /// - b15"; nothing raises a change notification for it.
        /// </summary>
        public string CurrentAppVersion =>
            "versão " + AppInfo.VersionString + " - b" + AppInfo.BuildString;

        public DelegateCommand CloseModal
        {
            // The null-coalescing assignment creates the command on the first read and returns the
            // cached one after that; every command property below repeats this pattern.
            get { return _closeModal ?? (_closeModal = new DelegateCommand(CloseModalExecute)); }
        }
        public DelegateCommand OpenDramenexAppWebsite
        {
            get { return _openDramenexAppWebsite ?? (_openDramenexAppWebsite = new DelegateCommand(OpenDramenexAppWebsiteExecute)); }
        }
        public DelegateCommand OpenDramenexCompaniesWebsite
        {
            get { return _openDramenexCompaniesWebsite ?? (_openDramenexCompaniesWebsite = new DelegateCommand(OpenDramenexCompaniesWebsiteExecute)); }
        }
        public DelegateCommand OpenRenbelixWebsite
        {
            get { return _openRenbelixWebsite ?? (_openRenbelixWebsite = new DelegateCommand(OpenRenbelixWebsiteExecute)); }
        }
        public DelegateCommand OpenDramenexFacebook
        {
            get { return _openDramenexFacebook ?? (_openDramenexFacebook = new DelegateCommand(OpenDramenexFacebookExecute)); }
        }
        public DelegateCommand OpenRenbelixFacebook
        {
            get { return _openRenbelixFacebook ?? (_openRenbelixFacebook = new DelegateCommand(OpenRenbelixFacebookExecute)); }
        }
        public DelegateCommand OpenDramenexInstagram
        {
            get { return _openDramenexInstagram ?? (_openDramenexInstagram = new DelegateCommand(OpenDramenexInstagramExecute)); }
        }
        public DelegateCommand OpenDramenexLinkedin
        {
            get { return _openDramenexLinkedin ?? (_openDramenexLinkedin = new DelegateCommand(OpenDramenexLinkedinExecute)); }
        }
        public DelegateCommand OpenRenbelixLinkedin
        {
            get { return _openRenbelixLinkedin ?? (_openRenbelixLinkedin = new DelegateCommand(OpenRenbelixLinkedinExecute)); }
        }
        /// <summary>
        /// The stored navigation service is used only by CloseModalExecute.
        /// </summary>
        public AboutPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        void CloseModalExecute()
        {
            // The returned task is discarded, so the command returns without waiting for the page
            // to close; useModalNavigation pops the modal stack rather than a navigation stack.
            _ = _navigationService.GoBackAsync(useModalNavigation: true);
        }
        /// <summary>
        /// These handlers are async void because DelegateCommand takes a plain Action, so an
        /// exception from Browser.OpenAsync goes to the synchronization context rather than back to
        /// the command.
        /// </summary>
        async void OpenDramenexAppWebsiteExecute()
        {
            // SystemPreferred uses the platform's preferred browser, and TitleMode Show shows the
            // page title; every link method repeats these options and differs only in the address
            // it opens.
            await Browser.OpenAsync("https://greenapp.example/", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
        async void OpenDramenexCompaniesWebsiteExecute()
        {
            await Browser.OpenAsync("http://greenbusiness.example/", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
        async void OpenRenbelixWebsiteExecute()
        {
            await Browser.OpenAsync("http://devstudio.example/", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
        async void OpenDramenexFacebookExecute()
        {
            await Browser.OpenAsync("https://www.facebook.com/ExampleGreenApp", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
        async void OpenRenbelixFacebookExecute()
        {
            await Browser.OpenAsync("https://www.facebook.com/ExampleDevStudio", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
        async void OpenDramenexInstagramExecute()
        {
            await Browser.OpenAsync("https://www.instagram.com/example.greenapp", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
        async void OpenDramenexLinkedinExecute()
        {
            await Browser.OpenAsync("https://www.linkedin.com/company/example-greenapp/", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
        /// <summary>
        /// Adding another link takes three parts: a backing field, a lazily built command property,
        /// and a handler like this one.
        /// </summary>
        async void OpenRenbelixLinkedinExecute()
        {
            await Browser.OpenAsync("https://www.linkedin.com/company/example-devstudio", new BrowserLaunchOptions()
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Show
            });
        }
    }
}
