/*
 * Keeps a clustered Google map in step with the sites returned by APIService. Each time the camera
 * stops, it asks APIService to refresh the sites around the visible centre. It then replaces the
 * map's pins with either all sites or only those for the selected residues, and shows or hides a
 * selective-collection button based on zoom level and API data. Other view models and the page
 * drive it through MessagingCenter: residue picks push site lists and the panel title, the page
 * reports pin clicks and asks for the city list, and a status utility sends the user's position.
 * The map is static and must be handed over through InitializeMapPins before any method that moves
 * or edits it runs.
 */
using DrameNex.Helpers;
using DrameNex.Models;
using DrameNex.Service;
using DrameNex.Utilities;
using DrameNex.Views;
using Plugin.Geolocator;
using Plugin.Settings;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;

namespace DrameNex.ViewModels
{
	class MainMapPageViewModel : Prism.Mvvm.BindableBase, INavigationAware, INavigatedAware
	{
        /// <summary>
        /// Set only from the page's "PinChanged" message; while it is true, CameraIdled leaves the
        /// current pins untouched.
        /// </summary>
        private bool HasClickedPin;
        /// <summary>
        /// True when the last "SelectedResidue" message carried a non-empty name; CameraIdled uses
        /// it to choose between all sites and the sites of
        /// ResidueSelectionViewModel.CurrentlySelectedResidues.
        /// </summary>
        private bool HasSelectedResidue;
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }
        private bool _hasSelectiveCollection;
        public bool HasSelectiveCollection
        {
            get { return _hasSelectiveCollection; }
            set { SetProperty(ref _hasSelectiveCollection, value); }
        }
        private ObservableCollection<CityStateCountry> _cityStateCountryList;
        public ObservableCollection<CityStateCountry> CityStateCountryList
        {
            get { return _cityStateCountryList; }
            set { SetProperty(ref _cityStateCountryList, value); }
        }
        private CityStateCountry _selectedCity;
        public CityStateCountry SelectedCity
        {
            get { return _selectedCity; }
            set { SetProperty(ref _selectedCity, value); }
        }
        private string _residueSelectionPanelTitle;
        public string ResidueSelectionPanelTitle
        {
            get { return _residueSelectionPanelTitle; }
            set { SetProperty(ref _residueSelectionPanelTitle, value); }
        }
        /// <summary>
        /// Static, so every instance of this view model shares the one map last passed to
        /// InitializeMapPins. SetLocation, LoadPins and CameraIdled all dereference it.
        /// </summary>
        private static ClusteredMap Map { get; set; }
        public DelegateCommand _citySelected;
        public DelegateCommand CitySelected => _citySelected ?? (_citySelected = new DelegateCommand(CitySelectedExecute));
        DelegateCommand _openSelectiveCollectionPage;
        public DelegateCommand OpenSelectiveCollectionPageClicked => _openSelectiveCollectionPage ?? (_openSelectiveCollectionPage = new DelegateCommand(OpenSelectiveCollectionPage));
        private GoogleGeocodingService GeocodingAPI;
        /// <summary>
        /// Holds the source created by the newest CameraIdled call, so the next call can cancel
        /// that call's retry loop.
        /// </summary>
        private CancellationTokenSource CameraIdledCancellation;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Cleared after the first OnNavigatedTo, so later returns to the page keep the current
        /// view and pins.
        /// </summary>
        bool IsFirstLoad = true;
        public MainMapPageViewModel(INavigationService navigationService)
		{
            _navigationService = navigationService;
            #region MessageCenter Subscribes
            //Associa ao evento de Residue Selection
            MessagingCenter.Subscribe<ResidueSelectionViewModel, List<Site>>(this, "LoadPinListOnMap",
                async (sender, args) => { await LoadPins(args); });
            //Associa ao evento de side menu
            MessagingCenter.Subscribe<SideMenuPageViewModel>(this, "OpenLoginPage", (sender) => { _navigationService.NavigateAsync("UserLoginPage"); });
            //Associa ao evento de seleção do resíduo
            MessagingCenter.Subscribe<ResidueSelectionViewModel, string>(this, "SelectedResidue", (sender, selectedResidue) =>
            {
                // ResidueSelectionViewModel sends an empty name when no residue is selected, so
                // the title goes back to the default prompt and filtering stops.
                if (selectedResidue == "")
                {
                    ResidueSelectionPanelTitle = "O que você precisa descartar hoje?";
                    HasSelectedResidue = false;
                }
                else
                {
                    ResidueSelectionPanelTitle = $"Filtrando por {selectedResidue}";
                    HasSelectedResidue = true;
                }
            });
            //Associa ao evento de pin change
            MessagingCenter.Subscribe<MainMapPage, bool>(this, "PinChanged", (MainMapPage sender, bool status) => { HasClickedPin = status; });
            //Associa ao evento de obter posição do usuário
            MessagingCenter.Subscribe<AppStatusUtil, Position>(this, "SetLocation",
                (sender, pos) => { SetLocation(pos, 5); });
            //Associa ao evento de inicializar a lista de cidades
            MessagingCenter.Subscribe<MainMapPage>(this, "InitializeCityList", (MainMapPage sender) => { InitializeCityList(); });
            #endregion

            IsBusy = false;
            ResidueSelectionPanelTitle = "O que você precisa descartar hoje?";
            GeocodingAPI = new GoogleGeocodingService();
        }

        public void InitializeMapPins(ClusteredMap map)
        {
            // Must run before OnNavigatedTo, because ChangeMapInitialPosition and LoadPins use
            // Map. The handler is attached on each call.
            Map = map;
            Map.CameraIdled += CameraIdled; //Carrega os novos Pins quando move o mapa
        }

        private async void CameraIdled(object sender, CameraIdledEventArgs e)
        {
            IsBusy = true;
            CameraPosition p = e.Position;
            // The same radius feeds both the pin update and the selective-collection query, so
            // both cover the area currently on screen.
            double radiusInKm = HaversineUtil.GetMapVisibleRadius(Map.Region);
            // This retries every 200 ms until the pin update for the visible area succeeds. It has
            // no attempt limit, so IsBusy stays true while the retries continue; the next camera
            // move cancels it and retries for its own area instead.
            CameraIdledCancellation?.Cancel();
            // Each call gets its own source, and its loop checks only that token after each delay,
            // so a newer camera stop ends the older loop.
            CancellationTokenSource cancellationTokenSource = CameraIdledCancellation = new CancellationTokenSource();
            CancellationToken ct = cancellationTokenSource.Token;
            while (!APIService.UpdateMapPins(new Location(p.Target.Latitude, p.Target.Longitude), radiusInKm))
            {
                await Task.Delay(200);
                if (ct.IsCancellationRequested)
                    return;
            }
            // When a pin is clicked, neither branch runs and the pins already on the map stay as
            // they are.
            if (!HasClickedPin && !HasSelectedResidue)
                await LoadPins(APIService.GetAllSites());
            else if (!HasClickedPin && HasSelectedResidue)
                await LoadPins(APIService.GetSitesOfResidueList(ResidueSelectionViewModel.CurrentlySelectedResidues));

            // Sent after the pins are loaded, so the residue list is rebuilt from the refreshed
            // site data.
            MessagingCenter.Send(this, "reloadResidues"); //devido aos pontos estarem disponíveis no app, os resíduos precisam ser recalculados

            if (p.Zoom > 10) //zoom de 10 significa +~ 16km de distância
            {
                // Only checked when zoomed in past 10. The button shows when the update succeeds
                // and at least one company comes back; a failed update or a wider view hides it.
                if (APIService.UpdateCompaniesWithCollectiveSelection(new Location(p.Target.Latitude, p.Target.Longitude), radiusInKm))
                    HasSelectiveCollection = APIService.GetAllCompaniesWithSelectiveCollection().Count > 0;
                else
                    HasSelectiveCollection = false;
            }
            else
                HasSelectiveCollection = false;
            IsBusy = false;
        }

        private async Task LoadPins(List<Site> siteList)
        {
            List<Pin> pinList = new List<Pin>();
            List<double> latitudes = new List<double>();
            List<double> longitudes = new List<double>();

            // The pins are built inside Task.Run, and Map.Pins is changed only after the await
            // returns.
            await Task.Run(() => {
                BitmapDescriptor defaultPinIcon = BitmapDescriptorFactory.DefaultMarker((Color)App.Current.Resources["color_primary"]);
                BitmapDescriptor belterelPinIcon = BitmapDescriptorFactory.FromBundle("pin_belterel_primary.png");
                BitmapDescriptor welsanoPinIcon = BitmapDescriptorFactory.FromBundle("pin_welsano_primary.png");
                BitmapDescriptor norriTorPinIcon = BitmapDescriptorFactory.FromBundle("pin_norritor_primary.png");
                foreach (Site site in siteList)
                {
                    // Sites that share exact coordinates with an earlier pin are moved south by
                    // 0.00005 degrees of latitude until they are unique; for example, three sites
                    // at (-23.5, -46.6) end up at -23.5, -23.50005 and -23.5001. The site object
                    // itself is changed.
                    while (pinList.Any(p => p.Position.Latitude == site.SitePosition.X && p.Position.Longitude == site.SitePosition.Y))
                    {
                        site.SitePosition.X -= 0.00005;
                    }
                    // The icon is chosen by company name first, then by site title; every other
                    // site gets the default marker tinted with the color_primary resource.
                    var pin = new Pin
                    {
                        Tag = site.SiteId,
                        Label = site.SiteTitle,
                        Address = site.SiteAddress,
                        Position = new Position(site.SitePosition.X, site.SitePosition.Y),
                        Type = PinType.Place,
                        Icon = site.Company?.CompanyName == "Belterel"
                                ? belterelPinIcon
                                : site.Company?.CompanyName == "Welsano" || site.SiteTitle.Equals("Welsano")
                                        ? welsanoPinIcon
                                        : site.SiteTitle.Equals("Partner School")
                                            ? norriTorPinIcon
                                            : defaultPinIcon
                    };

                    if (site.CityName != null && site.CityName != "" && site.CityName != " ")
                    {

                        latitudes.Add(pin.Position.Latitude);
                        longitudes.Add(pin.Position.Longitude);

                    }
                    pinList.Add(pin);
                }

            });


            // Instead of clearing the map, pins missing from the new list are removed and new ones
            // not already present are added. The ToList snapshots are needed because Except is
            // lazy and Map.Pins changes inside each loop.
            foreach (Pin oldPin in Map.Pins.Except(pinList).ToList())
            {
                Map.Pins.Remove(oldPin);
            }

            foreach (Pin newPin in pinList.Except(Map.Pins).ToList())
            {
                Map.Pins.Add(newPin);
            }
            // Regroups the clusters after the pin set changes; the city list is then refreshed on
            // every pin load.
            Map.Cluster();
            InitializeCityList();
        }

        private void CalculateMapZoomDistance(List<double> latitudes, List<double> longitudes)
        {
            if (UserPosition.IsUserOnDefaultPosition())
            {
                var minLatitude = latitudes.Min();
                var maxLatitude = latitudes.Max();

                var minLongitude = longitudes.Min();
                var maxLongitude = longitudes.Max();

                var centerLatitude = (minLatitude + maxLatitude) / 2;
                var centerLongitude = (minLongitude + maxLongitude) / 2;

                double distanceInKm = HaversineUtil.DistanceBetweenTwoPoints(minLatitude, minLongitude, maxLatitude, maxLongitude);

                SetLocation(new Position(centerLatitude, centerLongitude), distanceInKm / 2);
            }
            else
            {
                List<double> distancesFromUser = new List<double>();
                for (int i = 0; i < latitudes.Count; i++)
                {
                    distancesFromUser.Add(HaversineUtil.DistanceBetweenTwoPoints(latitudes[i], longitudes[i],
                                                                                UserPosition.CurrentLat, UserPosition.CurrentLon));
                }

                var found = false;
                int zoomDistanceInKm = 0;
                while (!found)
                {
                    zoomDistanceInKm++;
                    if (distancesFromUser.Any(distance => distance < zoomDistanceInKm))
                        found = true;
                }
                SetLocation(new Position(UserPosition.CurrentLat, UserPosition.CurrentLon), zoomDistanceInKm);

            }

        }

        private void SetLocation(Position pos, double zoomKmDistance)
        {
            // zoomKmDistance is the radius of the visible span around pos, not its width.
            Map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromKilometers(zoomKmDistance)));
        }

        public void InitializeCityList()
        {
            // Replaces the whole collection, so bound views receive a new list rather than
            // item-by-item changes.
            CityStateCountryList = new ObservableCollection<CityStateCountry>(APIService.GetCitiesWithCountryInfo());
        }


        private void ChangeMapInitialPosition()
        {
            // Uses a 320 km radius while the user is still at the default position, and 6 km
            // around a real user position.
            var zoomDistance = UserPosition.IsUserOnDefaultPosition() ? 320 : 6;
            SetLocation(new Position(UserPosition.CurrentLat, UserPosition.CurrentLon), zoomDistance);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if(IsFirstLoad)
            {
                // The map is positioned before the pins load, and only all sites are shown at
                // first, whatever residue filter exists.
                ChangeMapInitialPosition();
                await LoadPins(APIService.GetAllSites());
                InitializeCityList();
                IsFirstLoad = false;
            }
        }

        private async void CitySelectedExecute()
        {
            if (SelectedCity != null)
            {
                IsBusy = true;
                // The coordinates go through ToString and TryParse, so any value whose text parses
                // as a double is accepted. If either value fails, the city is geocoded from its
                // "City, State, Country" text instead.
                if (double.TryParse(SelectedCity.CityLatitude.ToString(), out double lat) &&
                    double.TryParse(SelectedCity.CityLongitude.ToString(), out double lon))
                {
                    // The city message is sent before the map moves; both branches use a 5 km
                    // radius.
                    MessagingCenter.Send(this, "SelectedCity", new Position(lat, lon));
                    SetLocation(new Position(lat, lon), 5);
                }
                else
                {
                    var latLon = await GeocodingAPI.GetCoordinatesFromAddress($"{SelectedCity.CityName}, {SelectedCity.StateName}, {SelectedCity.CountryName}");
                    // When geocoding returns null, the map stays where it is and only the busy
                    // flag is cleared.
                    if(latLon != null)
                    {
                        MessagingCenter.Send(this, "SelectedCity", new Position(latLon.Value.Latitude, latLon.Value.Longitude));
                        SetLocation(new Position(latLon.Value.Latitude, latLon.Value.Longitude), 5);
                    }              
                }
                IsBusy = false;
                // The selection is reset after each run, whatever the outcome.
                SelectedCity = null;
            }
        }

        private void OpenSelectiveCollectionPage()
        {
            // Opens the page modally, wrapped in a NavigationPage.
            _navigationService.NavigateAsync("NavigationPage/SelectiveCollectionPage", useModalNavigation: true);
        }
    }
}
