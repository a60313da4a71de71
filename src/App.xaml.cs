/*
 * Prism application root. RegisterTypes maps each page type to a name for navigation.
 * OnInitialized then loads the app's XAML and opens InitialLoadingPage, so every later navigation
 * starts from that page.
 */
using DrameNex.Views;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        public App() : base() { }

        protected override async void OnInitialized()
        {
            // This runs before the first navigation, so resources declared in the app's XAML exist
            // before any page is created.
            InitializeComponent();
            // The name must match a page registered in RegisterTypes. RegisterForNavigation
            // without an explicit name uses the class name.
            await NavigationService.NavigateAsync("InitialLoadingPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A page left out of these calls cannot be reached by a navigation string, so a new
            // page needs its own line here.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MasterDetailView>();
            containerRegistry.RegisterForNavigation<InitialLoadingPage>();
            containerRegistry.RegisterForNavigation<MainMapPage>();
            containerRegistry.RegisterForNavigation<AboutPage>();
            containerRegistry.RegisterForNavigation<PrivacyPolicyPage>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<SelectiveCollectionPage>();
            containerRegistry.RegisterForNavigation<UserLoginPage>();
            containerRegistry.RegisterForNavigation<UserRegisterPage>();
            containerRegistry.RegisterForNavigation<UserRecoverPasswordPage>();
            containerRegistry.RegisterForNavigation<UserChangeDataPage>();
        }
    }
}
