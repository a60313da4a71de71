using DrameNex.Helpers;
using DrameNex.Utilities;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;

namespace DrameNex.ViewModels
{
    /// <summary>
    /// Startup view model: runs once the loading page is shown and then replaces it with the main
    /// map.
    /// </summary>
    class InitialLoadingPageViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Records this launch in the version history before anything else can fail.
            VersionTracking.Track();
            await PermissionsUtil.CheckLocationPermission();
            // The position is requested only after the permission check, so it is never asked for
            // without permission.
            if (AppStatusUtil.Current.HasLocationPerm)
            {
                await UserPosition.UpdateCurrentPositionAsync();                
            }
            // The map opens even when permission is refused or no position is found, and replaces
            // this page, so back from the map does not return to it.
            await _navigationService.NavigateAsync("/MasterDetailView/NavigationPage/MainMapPage");
        }
        public InitialLoadingPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }
    }
}
