/*
 * Drives the main map screen. It sets up the map, hands the map to the view model to load pins and
 * cities, and handles pin selection by swapping the pin icon and sliding a site-info panel up over
 * a half-height map. It also runs a bottom residue-selection panel that opens and closes on taps
 * or on a debounced vertical pan of its header. IsSiteInfoOpen and SelectedPin are the shared
 * state that ties the pin, map-click, back-button and messaging handlers together. The panels are
 * moved only through TranslateTo and LayoutTo animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrameNex.Service;
using DrameNex.Utilities;
using DrameNex.ViewModels;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;
using Xamarin.Forms.Xaml;

namespace DrameNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMapPage : ContentPage
    {
        /// <summary>
        /// Owns the Rx subscription to the pan gesture, so disposing it detaches the PanUpdated
        /// handler.
        /// </summary>
        private readonly CompositeDisposable _eventSubscriptions = new CompositeDisposable();
        private readonly PanGestureRecognizer PanRecognizer = new PanGestureRecognizer();
        private readonly TapGestureRecognizer TapRecognizerResiduePanel = new TapGestureRecognizer();
        private readonly TapGestureRecognizer TapRecognizerSiteInfo = new TapGestureRecognizer();

        private bool IsSiteInfoOpen;

        /// <summary>
        /// Debounce token for MethodLocked. Each call swaps in a fresh source and cancels the
        /// previous one.
        /// </summary>
        private CancellationTokenSource _throttleCts = new CancellationTokenSource();

        /// <summary>
        /// Snapshot of the toolbar items declared in XAML. It is used to restore the toolbar after
        /// the site-info panel clears it.
        /// </summary>
        private List<ToolbarItem> DefaultToolbarItens;
        /// <summary>
        /// The pin currently shown with its accent icon, or null when none is selected.
        /// </summary>
        private Pin SelectedPin;
        private string PreviousPinLabel;
        private string PreviousPinAdress;

        /// <summary>
        /// InitializeComponent must run first, because mapView, the panels and the BindingContext
        /// cast below all come from the XAML.
        /// </summary>
        public MainMapPage()
        {
            InitializeComponent();

            InitializeMap();

            ((MainMapPageViewModel) BindingContext).InitializeMapPins(mapView);
            ((MainMapPageViewModel) BindingContext).InitializeCityList();

            InitializeObservables();

            IsSiteInfoOpen = false;

            // Other components can close the site-info panel and reset the selected pin by sending
            // these messages. Picking a city also collapses the residue panel.
            MessagingCenter.Subscribe<SiteInfoViewModel>(this, "DeselectedPin",
                sender => { DeselectedPin(true); });

            MessagingCenter.Subscribe<MainMapPageViewModel, Position>(this, "SelectedCity",
                async (sender, args) => { await CloseResidueSelectionPanel(); });

            // Taken after InitializeComponent so that it holds exactly the XAML-declared items
            // before any panel has cleared them.
            DefaultToolbarItens = ToolbarItems.ToList();
        }

        /// <summary>
        /// While site info is showing, Back closes it and returns true so the page is not popped.
        /// Otherwise the default navigation applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsSiteInfoOpen)
            {
                DeselectedPin(true);
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The closed offset depends on the main page height, so the panel is placed here rather
        /// than in the constructor, where that height may not yet be laid out.
        /// </summary>
        protected override void OnAppearing()
        {
            residueSelectionPanel.TranslationY = GetResidueListPanelClosedY();
        }

        #region Mapa + Pins

        public void InitializeMap()
        {
            mapView.UiSettings.ZoomControlsEnabled = false;
            mapView.UiSettings.CompassEnabled = false;
            mapView.UiSettings.MapToolbarEnabled = false;
            mapView.UiSettings.TiltGesturesEnabled = false;
            mapView.UiSettings.RotateGesturesEnabled = false;


            // The my-location layer and button are turned on only when AppStatusUtil reports the
            // location permission.
            if (AppStatusUtil.Current.HasLocationPerm)
            {
                mapView.MyLocationEnabled = true;
                mapView.UiSettings.MyLocationButtonEnabled = true;
            }

            mapView.PinClicked += OnPinClick;
            mapView.MapClicked += OnMapClick;

            mapView.ClusterOptions.Algorithm = ClusterAlgorithm.GridBasedClustering;
            // Automatic clustering is turned off, so the clustering of added pins is left to other
            // code. Cluster buckets take their colours from ColorUtil.ClusteringBucketColors.
            mapView.ClusterOptions.AutoClusterAfterAddingPin = false;
            mapView.ClusterOptions.SetBuckets(ColorUtil.ClusteringBucketColors);
        }

        /// <summary>
        /// Tapping the already selected pin toggles it off. Tapping a different pin first restores
        /// the old pin's icon, without closing the panel, and then selects the new one.
        /// </summary>
        private async void OnPinClick(object sender, PinClickedEventArgs e)
        {
            if (SelectedPin == e.Pin)
            {
                DeselectedPin(true);
                return;
            }

            DeselectedPin(false);

            //Limpando as informações do Pin para quando o usuario selecionar outro pin o botão de "Como chegar" e a Card de informações não aparecerem
            e.Pin.Label = null;
            e.Pin.Address = null;
            // The pin Tag holds the site id as an int. It is used to look up both the company and
            // the site title, which pick the accent icon variant.
            var siteCompany = APIService.GetCompanyFromSite((int) e.Pin.Tag);
            var siteTitle = APIService.GetSiteById((int) e.Pin.Tag).SiteTitle;

            if (siteCompany == "Belterel") e.Pin.Icon = BitmapDescriptorFactory.FromBundle("pin_belterel_accent.png");
            else if (siteCompany == "Welsano" || siteTitle.Equals("Welsano")) e.Pin.Icon = BitmapDescriptorFactory.FromBundle("pin_welsano_accent.png");
            else if (siteTitle.Equals("Partner School")) e.Pin.Icon = BitmapDescriptorFactory.FromBundle("pin_norritor_accent.png");
            else e.Pin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["color_accent"]);

            // The pin is stored before the message goes out, so a DeselectedPin triggered from
            // outside can reset this pin.
            SelectedPin = e.Pin;

            mapView.UiSettings.MyLocationButtonEnabled = false;
            MessagingCenter.Send(this, "SelectedPin", e.Pin);
            // The panel is animated in only if it is closed. Switching between pins while it is
            // open just updates its content through the SelectedPin message.
            if (IsSiteInfoOpen == false)
            {
               await OpenSiteInfoPanel();
            }
        }

        /// <summary>
        /// Restores the selected pin to its primary-colour icon and clears the selection. When
        /// hideSiteInfo is true it also slides the panel away. The PinChanged message carries
        /// !hideSiteInfo, so subscribers see true when one pin is being swapped for another and
        /// false when the selection is being dropped.
        /// </summary>
        private async void DeselectedPin(bool hideSiteInfo)
        {
            mapView.UiSettings.MyLocationButtonEnabled = true;
            MessagingCenter.Send(this, "PinChanged", !hideSiteInfo);

            if (SelectedPin != null)
            {
                try
                {
                    var siteCompany = APIService.GetCompanyFromSite((int)SelectedPin.Tag);
                    var siteTitle = APIService.GetSiteById((int)SelectedPin.Tag).SiteTitle;
                    if (siteCompany == "Belterel") SelectedPin.Icon = BitmapDescriptorFactory.FromBundle("pin_belterel_primary.png");
                    else if (siteCompany == "Welsano" || siteTitle.Equals("Welsano")) SelectedPin.Icon = BitmapDescriptorFactory.FromBundle("pin_welsano_primary.png");
                    else if (siteTitle.Equals("Partner School")) SelectedPin.Icon = BitmapDescriptorFactory.FromBundle("pin_norritor_primary.png");
                    else SelectedPin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["color_primary"]);
                }
                catch (Exception)
                {
                    // If the site lookup throws, the pin still falls back to the default primary
                    // marker, so it never keeps its accent look.
                    SelectedPin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["color_primary"]);
                }

                SelectedPin = null;
            }

            // The panel is closed only when it is actually open, so a map click with no panel
            // showing does not replay the close animation.
            if (hideSiteInfo && IsSiteInfoOpen == true)
                await CloseSiteInfoPanel();
        }

        private void OnMapClick(object sender, MapClickedEventArgs e)
        {
            DeselectedPin(true);
        }

        #endregion

        #region Observables

        private void InitializeObservables()
        {
            TapRecognizerResiduePanel.Tapped += (s, e) =>
            {
                // The tap toggles the panel. Any position other than exactly the closed offset,
                // including one partly dragged, counts as open and is closed.
                if (residueSelectionPanel.TranslationY != GetResidueListPanelClosedY())
                {
                    CloseResidueSelectionPanel();
                }
                else
                {
                    OpenResidueSelectionPanel();
                }
            };

            TapRecognizerSiteInfo.Tapped += (s, e) =>
            {
                if (IsSiteInfoOpen)
                {
                    DeselectedPin(true);
                }
            };

            // Pan updates are marshalled to the main thread, because CheckMenuPullGesture moves
            // views and MethodLocked schedules on the current synchronization context.
            _eventSubscriptions.Add(Observable.FromEventPattern<PanUpdatedEventArgs>(
                    x => PanRecognizer.PanUpdated += x,
                    x => PanRecognizer.PanUpdated -= x)
                .Subscribe(x => { Device.BeginInvokeOnMainThread(() => { CheckMenuPullGesture(x); }); }));

            residueSelectionHeader.GestureRecognizers.Add(PanRecognizer);
            residueSelectionHeader.GestureRecognizers.Add(TapRecognizerResiduePanel);

            siteInfoPanel.GestureRecognizers.Add(TapRecognizerSiteInfo);
        }

        private void CheckMenuPullGesture(EventPattern<PanUpdatedEventArgs> x)
        {
            PanUpdatedEventArgs e = x.EventArgs;

            switch (e.StatusType)
            {
                // Only Running updates are handled; Started, Completed and Canceled are ignored.
                // Each update is debounced at 2 ms, so only the last update in a burst snaps the
                // panel. The target is clamped between 0 and the closed offset, and the drag
                // direction then decides the final state. For example, with a closed offset of
                // 274.7, TranslationY 274.7 and TotalY −100, the panel moves to 174.7 and then
                // fully opens to 0.
                case GestureStatus.Running:
                    MethodLocked(async () =>
                    {
                        await residueSelectionPanel.TranslateTo(0,
                            Math.Max(0, Math.Min(GetResidueListPanelClosedY(),
                                residueSelectionPanel.TranslationY + e.TotalY)), 120, Easing.Linear);
                        if (e.TotalY > 0)
                            await CloseResidueSelectionPanel();
                        else await OpenResidueSelectionPanel();
                    }, 2);
                    break;
            }
        }

        /// <summary>
        /// Debounces the action. The new token source replaces the old one and the old one is
        /// cancelled, so an earlier pending delay ends cancelled. OnlyOnRanToCompletion then drops
        /// its continuation, and only the latest call runs, on the captured synchronization
        /// context.
        /// </summary>
        private void MethodLocked(Action method, double timeDelay = 150)
        {
            Interlocked.Exchange(ref _throttleCts, new CancellationTokenSource()).Cancel();

            Task.Delay(TimeSpan.FromMilliseconds(timeDelay), _throttleCts.Token)
                .ContinueWith(b => method.Invoke(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Gets the Y position of the residue list panel when closed.
        /// </summary>
        /// <returns>The residue list panel closed y.</returns>
        private double GetResidueListPanelClosedY()
        {
            // The open fraction grows with the screen height around a 670-unit baseline. A height
            // of 670 gives y = 0.41 and an offset of 274.7. A height of 920 gives y = 0.41 +
            // 250/2500 = 0.51 and an offset of 469.2.
            var screenHeight = Xamarin.Forms.Application.Current.MainPage.Height;
            var y = 0.41 - (6.7 * 100 - screenHeight) / 2500;
            return screenHeight * y;
        }

        #endregion

        #region Control and animation methods

        private Task OpenResidueSelectionPanel()
        {
            // The slide animation is started but not awaited, so the returned task completes at
            // once, before the panel finishes moving.
            residueSelectionPanel.TranslateTo(0, 0, 300, Easing.SinIn);
            return Task.CompletedTask;
        }

        private Task CloseResidueSelectionPanel()
        {
            residueSelectionPanel.TranslateTo(0, GetResidueListPanelClosedY(), 300, Easing.SinOut);
            return Task.CompletedTask;
        }

        private async Task OpenSiteInfoPanel()
        {
            // The panel is parked one full page height down before it is made visible, so it
            // slides up from off-screen instead of popping in at its final spot.
            siteInfoPanel.TranslationY = Xamarin.Forms.Application.Current.MainPage.Height;
            siteInfoPanel.IsVisible = true;

            // The flag is set before the animations, so a pin tap during them does not start a
            // second open.
            IsSiteInfoOpen = true;

            await Task.WhenAll(
                mapView.LayoutTo(new Rectangle(mapView.X, mapView.Y, mapView.Width, mapView.Height * 0.5), 450,
                    Easing.SinIn),
                siteInfoPanel.TranslateTo(0, 0, 300, Easing.Linear)
            );
            ToolbarItems.Clear();

            IsSiteInfoOpen = true;
        }

        private async Task CloseSiteInfoPanel()
        {
            // This reverses the open step. The map height is divided by 0.5 to double it back, and
            // the panel is slid one page height down.
            await Task.WhenAll(
                mapView.LayoutTo(new Rectangle(mapView.X, mapView.Y, mapView.Width, mapView.Height / 0.5), 150,
                    Easing.Linear),
                siteInfoPanel.TranslateTo(0, Xamarin.Forms.Application.Current.MainPage.Height, 250, Easing.Linear)
            );
            ToolbarItems.Clear();
            // The toolbar is rebuilt from the snapshot taken in the constructor, because the open
            // step cleared it.
            foreach (var toolbarItem in DefaultToolbarItens)
            {
                ToolbarItems.Add(toolbarItem);
            }

            siteInfoPanel.IsVisible = false;
            IsSiteInfoOpen = false;
        }

        #endregion

        #region Animações dos botões

        private void ProcurarCidade_Clicked(object sender, EventArgs e)
        {
            // The message is sent before the picker gets focus, so the city list can be refreshed
            // before the picker shows it.
            MessagingCenter.Send(this, "InitializeCityList");
            CidadesPicker.Focus();
        }

        private void ProcurarEcoPonto_Clicked(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
