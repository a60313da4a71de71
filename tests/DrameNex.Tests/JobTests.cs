/*
 * Drives the whole app through the PhoneHost phone. Each J test starts a phone, then acts as a
 * user would: taps, typing, camera moves and pin taps. It checks the pages, alerts, map pins and
 * the launches recorded by StandInDevice. The R tests call APIService and the site panel directly
 * to fix the rules those journeys rest on. Every test calls Start first, because the phone field
 * and all the helper properties read through it. Accounts a test logs in with are created
 * beforehand through the shared AppFixture's Register.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrameNex.Helpers;
using DrameNex.Service;
using DrameNex.Utilities;
using DrameNex.ViewModels;
using DrameNex.Views;
using PhoneHost;
using Prism;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;
using Xunit;
using Location = Xamarin.Essentials.Location;

namespace DrameNex.Tests
{
    /// <summary>
    /// One test for each thing the app does, run as a user of the phone host runs it, then the rules those rest on.
    /// </summary>
    [Collection("App")]
    [TestCaseOrderer("DrameNex.Tests.ByNameOrderer", "DrameNex.Tests")]
    public class JobTests
    {
        /// <summary>
        /// Where the phone reports the user on a normal start (J02 checks UserPosition.CurrentLat
        /// against Lat), and where most tests move the camera.
        /// </summary>
        const double Lat = -29.7160, Lon = -52.4290;
        readonly AppFixture app;
        /// <summary>
        /// xUnit builds a new instance for each test, so this stays null until Start sets it, and
        /// every helper below depends on that.
        /// </summary>
        Phone phone;

        public JobTests(AppFixture app) { this.app = app; }

        Phone Start(PhoneOptions options = null) => phone = Phone.Start(options);

        /// <summary>
        /// Walks the shell: MainPage as a MasterDetailPage, its Detail as a NavigationPage, then
        /// that page's root. Each cast throws if the shell is built otherwise.
        /// </summary>
        MainMapPage MapPage => phone.Ui(() => (MainMapPage)((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).RootPage);
        ClusteredMap Map => phone.Ui(() => MapPage.FindByName<ClusteredMap>("mapView"));
        MainMapPageViewModel MapViewModel => phone.Ui(() => (MainMapPageViewModel)MapPage.BindingContext);
        /// <summary>
        /// The siteInfoPanel view's binding context holds the shown site's fields, and its
        /// IsVisible says whether the panel is open.
        /// </summary>
        SiteInfoViewModel SiteInfo => phone.Ui(() => (SiteInfoViewModel)MapPage.FindByName<View>("siteInfoPanel").BindingContext);
        bool SiteInfoShown => phone.Ui(() => MapPage.FindByName<View>("siteInfoPanel").IsVisible);
        /// <summary>
        /// Pin tags are cast to int site ids and sorted, so assertions compare sets of sites
        /// whatever order the pins were added in. A Tag that is not a boxed int makes the cast
        /// throw.
        /// </summary>
        int[] PinSites => phone.Ui(() => Map.Pins.Select(p => (int)p.Tag).OrderBy(id => id).ToArray());
        /// <summary>
        /// Message of the most recent alert the phone recorded, or null when there has been none.
        /// </summary>
        string Alert => phone.Alerts.Select(a => a.Message).LastOrDefault();

        (double Lat, double Lon, double Km) Camera => phone.Ui(() =>
        {
            // The centre is recovered by averaging corners: latitude from near-left and far-left,
            // longitude from far-left and far-right. With the stub's symmetric region, a centre of
            // -29.716 with half-height 0.045 gives (-29.761 + -29.671) / 2 = -29.716.
            var r = Map.Region;
            return ((r.NearLeft.Latitude + r.FarLeft.Latitude) / 2, (r.FarLeft.Longitude + r.FarRight.Longitude) / 2, HaversineUtil.GetMapVisibleRadius(r));
        });

        void AssertCamera(double lat, double lon, double km)
        {
            // xUnit rounds both sides to the given digits before comparing. Position must match to
            // three decimals, the radius only to whole kilometres: a radius of 5.4 passes for 5,
            // while 5.6 rounds to 6 and fails.
            var c = Camera;
            Assert.Equal(lat, c.Lat, 3);
            Assert.Equal(lon, c.Lon, 3);
            Assert.Equal(km, c.Km, 0);
        }

        static string Photo(int width, int height)
        {
            // The name carries the size, so calls with the same size overwrite one temporary PNG.
            var path = Path.Combine(Path.GetTempPath(), $"dramenex-photo-{width}x{height}.png");
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.Teal);
                using (var file = File.Create(path))
                    bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            return path;
        }

        // The app's API on a port where nothing listens, as when the server can't be reached.
        void WithoutServer(Action action)
        {
            // Port 0 gets a free port from the system, and stopping the listener leaves it closed,
            // so calls through the swapped client fail to connect.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var connection = APIService._connection;
            APIService._connection = Refit.RestService.For<IDrameNexApi>($"http://127.0.0.1:{port}/api/v1.0");
            // The saved client comes back in finally, so later steps and tests get it even when
            // action throws.
            try { action(); }
            finally { APIService._connection = connection; }
        }

        void OpenLogin()
        {
            phone.Menu();
            phone.Tap("Entrar");
            Assert.IsType<UserLoginPage>(phone.TopPage);
        }

        void LogIn(string email, string password)
        {
            OpenLogin();
            phone.Type("E-mail", email);
            phone.Type("Senha", password);
            // The login form's submit button has the same label as the menu item, so tapping
            // Entrar again sends the form.
            phone.Tap("Entrar");
        }

        [Fact]
        public void J01_DataLoadsOnceOnlineAndMovesTheMapToTheUser()
        {
            // Starts offline with no data. It then goes online and waits up to 20 seconds for the
            // six pins and a radius within 0.1 km of 5. The screen dump serves as the failure
            // message.
            Start(new PhoneOptions { Offline = true });
            Assert.IsType<MainMapPage>(phone.TopPage);
            Assert.Empty(PinSites);
            // Each camera move while there is no data replaces the last one's wait for it.
            phone.Move(Lat, Lon, 7);
            phone.Move(Lat, Lon, 8);
            var pinLoads = 0;
            // Counts reloadResidues messages from here on. After settling, the count must be 1 or
            // 2, so the queued camera moves together cause at most two reloads.
            phone.Ui(() => MessagingCenter.Subscribe<MainMapPageViewModel>(this, "reloadResidues", sender => pinLoads++));

            phone.Online();

            Assert.True(phone.WaitUntil(() => Map.Pins.Count == 6 && Math.Abs(HaversineUtil.GetMapVisibleRadius(Map.Region) - 5) < 0.1, 20000), phone.Screen());
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, PinSites);
            AssertCamera(Lat, Lon, 5);
            phone.Settle();
            Assert.InRange(phone.Ui(() => pinLoads), 1, 2);

            phone.Offline();
            phone.Online();
            Assert.True(AppStatusUtil.Current.IsInternetConnected);
        }

        [Fact]
        public void J02_StartChecksPermissionReadsPositionAndOpensTheMap()
        {
            Start();

            Assert.True(AppStatusUtil.Current.HasLocationPerm);
            Assert.Equal(Lat, UserPosition.CurrentLat);
            Assert.IsType<MainMapPage>(phone.TopPage);
            Assert.IsType<MasterDetailView>(phone.Ui(() => Application.Current.MainPage));
            Assert.Empty(phone.Ui(() => Application.Current.MainPage.Navigation.ModalStack));
            AssertCamera(Lat, Lon, 6);
            // On the root map page Back would leave the app; the phone host refuses this with a
            // PhoneException whose message holds would close.
            Assert.Contains("would close", Assert.Throws<PhoneException>(() => phone.Back()).Message);
            // A freshly built InitialLoadingPage that is never shown is used. Its arrowCircle1
            // rotation must still change within 200 ms.
            var arrow = phone.Ui(() => new InitialLoadingPage().FindByName<VisualElement>("arrowCircle1"));
            var before = phone.Ui(() => arrow.Rotation);
            System.Threading.Thread.Sleep(200);
            Assert.NotEqual(before, phone.Ui(() => arrow.Rotation));
        }

        [Fact]
        public void J03_MapShowsTheSitesInTheVisibleRadiusWithCompanyIcons()
        {
            // UserPosition's values are static and outlive earlier tests, so they are reset first.
            // Starting without GPS then opens the map at the defaults, with a 320 km radius
            // showing sites 1 to 10.
            UserPosition.CurrentLat = UserPosition.DefaultLat;
            UserPosition.CurrentLon = UserPosition.DefaultLon;
            Start(new PhoneOptions { NoGps = true });
            AssertCamera(UserPosition.DefaultLat, UserPosition.DefaultLon, 320);
            Assert.Equal(Enumerable.Range(1, 10), PinSites);

            phone.Move(-29.6143, -52.1932, 3);
            Assert.Equal(new[] { 7, 8 }, PinSites);

            phone.Move(Lat, Lon, 6);
            // Each icon names the company's primary image. Site 4 gets a default marker instead,
            // whose stub description starts with marker #.
            var icons = phone.Ui(() => Map.Pins.ToDictionary(p => (int)p.Tag, p => p.Icon.ToString()));
            Assert.Equal("pin_belterel_primary.png", icons[1]);
            Assert.Equal("pin_welsano_primary.png", icons[2]);
            Assert.Equal("pin_norritor_primary.png", icons[3]);
            Assert.StartsWith("marker #", icons[4]);
            // Sites 5 and 6 share their coordinates in the data; one pin is moved so both show.
            Assert.Equal(6, phone.Ui(() => Map.Pins.Select(p => p.Position).Distinct().Count()));
        }

        [Fact]
        public void J04_TappingAResidueFiltersThePinsAndTappingItAgainClears()
        {
            Start();
            // The filter keeps only sites holding the residue and survives a later camera move.
            // Tapping the same residue again clears it.
            phone.Tap("vidro");
            Assert.Equal("Filtrando por vidro", MapViewModel.ResidueSelectionPanelTitle);
            Assert.Equal(new[] { 1 }, PinSites);

            phone.Move(Lat, Lon, 5);
            Assert.Equal(new[] { 1 }, PinSites);

            phone.Tap("vidro");
            Assert.Equal("O que você precisa descartar hoje?", MapViewModel.ResidueSelectionPanelTitle);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, PinSites);
        }

        [Fact]
        public void J05_TappingAPinOpensItsInfoAndTheMapOrBackClosesIt()
        {
            Start();
            phone.Pin("Ecoponto Centro");

            Assert.True(SiteInfoShown);
            var info = SiteInfo;
            var site = APIService.GetSiteById(1);
            Assert.Equal("Ecoponto Centro", info.SiteName);
            Assert.Equal("Belterel", info.SiteCompany);
            Assert.True(info.SiteAddressExists && info.SiteContactExists && info.SiteEmailExists && info.SiteWebsiteExists && info.SiteObservationsExists);
            Assert.Equal(BusinessDaysUtil.FormatBusinessHoursToString(site.SiteBusinessHours), info.SiteBusinessHours);
            var distance = HaversineUtil.DistanceBetweenTwoPoints(Lat, Lon, site.SitePosition.X, site.SitePosition.Y);
            // Kilometres are shown as whole metres: 0.4567 km becomes Math.Round(456.7, 0) = 457,
            // that is A 457 metros.
            Assert.Equal($"A {Math.Round(distance * 1000, 0)} metros", info.DistanceToSite);
            Assert.Equal(new[] { "papel", "pilhas", "plástico", "vidro" }, info.SiteResidues.Select(r => r.ResidueName));
            // The chosen pin switches to its company's accent image. Tapping it again closes the
            // panel and restores the primary image.
            Assert.Equal("pin_belterel_accent.png", phone.Ui(() => Map.Pins.First(p => (int)p.Tag == 1).Icon.ToString()));

            phone.Pin("Ecoponto Centro");
            Assert.False(SiteInfoShown);
            Assert.Equal("pin_belterel_primary.png", phone.Ui(() => Map.Pins.First(p => (int)p.Tag == 1).Icon.ToString()));

            phone.Pin("Partner School");
            phone.MapClick();
            Assert.False(SiteInfoShown);

            phone.Pin("Partner School");
            Assert.Equal("pin_norritor_accent.png", phone.Ui(() => Map.Pins.First(p => (int)p.Tag == 3).Icon.ToString()));
            phone.Back();
            Assert.False(SiteInfoShown);
            Assert.IsType<MainMapPage>(phone.TopPage);
        }

        [Fact]
        public void J06_SiteActionsOpenMapsRouteDialerWebsiteAndEmail()
        {
            Start();
            phone.Pin("Ecoponto Centro");
            var site = APIService.GetSiteById(1);

            phone.Tap("Abrir no mapa");
            Assert.StartsWith("maps -29.", StandInDevice.LastAction);
            Assert.EndsWith("Ecoponto Centro", StandInDevice.LastAction);
            phone.Tap("Como chegar");
            Assert.EndsWith("Ecoponto Centro walking", StandInDevice.LastAction);
            phone.Tap("Ligar");
            // Expected phone, website and e-mail are the stored values trimmed, so surrounding
            // spaces must not reach the launches.
            Assert.Equal("dialer " + site.SitePhone.Trim(), StandInDevice.LastAction);
            phone.Tap("Site");
            Assert.Equal("browser " + site.SiteWebsite.Trim(), StandInDevice.LastAction);
            phone.Tap("E-mail");
            Assert.Equal($"email {site.SiteEmail.Trim()} Informações sobre o EcoPonto Ecoponto Centro", StandInDevice.LastAction);
        }

        [Fact]
        public void J07_CitySearchMovesTheMapAndGeocodesCitiesWithoutCoordinates()
        {
            Start();
            phone.Tap("Cidades");
            Assert.Contains("Venâncio Aires", phone.Screen());
            // This city has coordinates, so the map centres on it with a 5 km radius. The next
            // city has none (R01 checks its null latitude) and must be geocoded.
            phone.Pick("Venâncio Aires");
            AssertCamera(-29.6143, -52.1932, 5);

            phone.Tap("Cidades");
            phone.Pick("Vera Cruz");
            AssertCamera(-29.7184, -52.5152, 5);

            // Where no site is shown the data is not valid, so the city cannot be looked up.
            phone.Move(-29.0, -51.0, 3);
            phone.Tap("Cidades");
            phone.Pick("Vera Cruz");
            Assert.Equal("Certifique-se que há conexão com a internet e tente novamente.", Alert);
            phone.Tap("OK");
            AssertCamera(-29.0, -51.0, 3);
        }

        [Fact]
        public void J08_SelectiveCollectionShowsNearCompaniesWhenZoomedIn()
        {
            Start();
            Assert.True(MapViewModel.HasSelectiveCollection);
            phone.Tap("Coleta seletiva");
            Assert.IsType<SelectiveCollectionPage>(phone.TopPage);
            Assert.Contains("Coopersul", phone.Screen());
            phone.Tap("Acessar link");
            Assert.Equal("browser https://coopersul.example/coleta-seletiva", StandInDevice.LastAction);
            phone.Tap("Abrir arquivo");
            Assert.EndsWith("/arquivoColetaSeletiva/42", StandInDevice.LastAction);
            phone.Tap("close_icon");
            Assert.IsType<MainMapPage>(phone.TopPage);

            // The flag is off both with a 40 km radius around the same centre and at a point far
            // from the companies.
            phone.Move(Lat, Lon, 40);
            Assert.False(MapViewModel.HasSelectiveCollection);
            phone.Move(-29.0, -51.0, 3);
            Assert.False(MapViewModel.HasSelectiveCollection);
        }

        [Fact]
        public void J09_SideMenuSignsInWithGoogleAndOutAgain()
        {
            // Account gives the name and e-mail, split by a semicolon, that the phone's social
            // sign-in returns.
            Start(new PhoneOptions { Account = "Maria Google;maria.google@teste.example" });
            phone.Menu();
            Assert.Contains("versão 1.0.0", phone.Screen());
            phone.Tap("Entrar com Google");

            Assert.True(Settings.IsUserLoggedIn);
            Assert.Equal("maria.google@teste.example", Settings.LoggedInUser.UserEmail);
            Assert.False(string.IsNullOrEmpty(Settings.AuthorizationToken));
            Assert.Contains("Maria Google", phone.Screen());

            phone.Tap("Sair");
            Assert.False(Settings.IsUserLoggedIn);
            Assert.Contains("Entrar com Google", phone.Screen());
        }

        [Fact]
        public void J10_LoginStoresTheUserAndClosesAndUnknownUsersAreTold()
        {
            app.Register("João Login", "joao.login@teste.example", "senha1");
            Start();
            // A wrong password gets the same not-found alert as an unknown user.
            LogIn("joao.login@teste.example", "errada");
            Assert.Equal("Usuário não encontrado.", Alert);
            phone.Tap("Ok");
            Assert.False(Settings.IsUserLoggedIn);

            // The e-mail stays typed after this failure, so only the password is retyped before
            // the successful attempt.
            WithoutServer(() => phone.Tap("Entrar"));
            Assert.Equal("Erro interno. Favor contatar suporte.", Alert);
            phone.Tap("Ok");

            phone.Type("Senha", "senha1");
            phone.Tap("Entrar");
            Assert.True(Settings.IsUserLoggedIn);
            Assert.Equal("João Login", Settings.LoggedInUser.UserName);
            Assert.False(string.IsNullOrEmpty(Settings.AuthorizationToken));
            Assert.DoesNotContain(phone.Ui(() => Application.Current.MainPage.Navigation.ModalStack), p => p is NavigationPage n && n.RootPage is UserLoginPage);
            phone.Menu();
            Assert.Contains("João Login", phone.Screen());
        }

        [Fact]
        public void J11_RegisterChecksPasswordsCropsThePhotoAndLogsIn()
        {
            Start();
            OpenLogin();
            phone.Tap("Registrar");
            Assert.IsType<UserRegisterPage>(phone.TopPage);

            phone.Type("Nome completo", "Carla Nova");
            phone.Type("E-mail", "carla.nova@teste.example");
            phone.Type("Senha", "abc123");
            phone.Type("Repita a senha", "abc124");
            phone.Tap("Registrar");
            Assert.Equal("As senhas não são iguais.", Alert);
            phone.Tap("Ok");

            // The 400 by 250 photo must come back as a 250 by 250 square, the shorter side.
            phone.Photo(Photo(400, 250));
            phone.Tap("add_icon");
            Assert.True(phone.WaitUntil(() => ((UserRegisterPageViewModel)phone.TopPage.BindingContext).IsAvatarImageVisible, 5000));
            var avatar = phone.Ui(() => ((UserRegisterPageViewModel)phone.TopPage.BindingContext).UserRegistration.UserAvatarImage);
            using (var bitmap = SKBitmap.Decode(avatar))
                Assert.Equal((250, 250), (bitmap.Width, bitmap.Height));
            Assert.Contains("[image photo]", phone.Screen());

            // The corrected repeat password registers and logs in, storing the same avatar bytes
            // on the user.
            phone.Type("Repita a senha", "abc123");
            phone.Tap("Registrar");
            Assert.True(Settings.IsUserLoggedIn);
            Assert.Equal("Carla Nova", Settings.LoggedInUser.UserName);
            Assert.Equal(avatar, Settings.LoggedInUser.UserAvatarImage);
            Assert.Empty(phone.Ui(() => Application.Current.MainPage.Navigation.ModalStack));
        }

        [Fact]
        public void J12_PrivacyPolicyShowsTheEmbeddedText()
        {
            Start();
            OpenLogin();
            phone.Tap("Registrar");
            phone.Tap("políticas de privacidade");
            Assert.IsType<PrivacyPolicyPage>(phone.TopPage);
            var html = phone.Ui(() => ((PrivacyPolicyPageViewModel)phone.TopPage.BindingContext).PrivacyPolicyHTML.Html);
            Assert.Contains("<h2>Políticas de Privacidade</h2>", html);
        }

        [Fact]
        public void J13_RecoverPasswordSendsTheLinkOrSaysTheUserIsUnknown()
        {
            app.Register("Rita Recupera", "rita.recupera@teste.example", "segredo");
            Start();
            OpenLogin();
            phone.Tap("Esqueci minha senha");
            // The e-mail field is still empty here. Only a reachable server and a known e-mail
            // give the E-mail enviado alert.
            phone.Tap("Enviar");
            Assert.Equal("Usuário não encontrado.", Alert);
            phone.Tap("Ok");

            phone.Type("E-mail", "rita.recupera@teste.example");
            WithoutServer(() => phone.Tap("Enviar"));
            Assert.Equal("Erro interno. Favor contatar suporte.", Alert);
            phone.Tap("Ok");

            phone.Tap("Enviar");
            Assert.Equal("E-mail enviado", phone.Alerts.Last().Title);
            phone.Tap("Ok");
            Assert.IsType<UserLoginPage>(phone.TopPage);
        }

        [Fact]
        public void J14_SettingsEditProfileNotificationsAndLogOff()
        {
            app.Register("Sérgio Ajustes", "sergio.ajustes@teste.example", "senha9");
            Start();
            LogIn("sergio.ajustes@teste.example", "senha9");
            phone.Menu();
            phone.Tap("Configurações");
            Assert.IsType<SettingsPage>(phone.TopPage);

            phone.Tap("Editar perfil");
            var register = (UserRegisterPageViewModel)phone.TopPage.BindingContext;
            // Edit mode reuses the register page with IsRegister false, filled from the logged-in
            // user.
            Assert.False(register.IsRegister);
            Assert.Equal("Sérgio Ajustes", register.UserRegistration.UserName);
            Assert.Contains("[Nome completo: Sérgio Ajustes]", phone.Screen());
            phone.Tap("close_icon");
            Assert.IsType<SettingsPage>(phone.TopPage);

            phone.Tap("Notificações");
            Assert.Equal("settings", StandInDevice.LastAction);

            // Logging off asks first. Não keeps the session; Sim clears the flag, the user and the
            // token.
            phone.Tap("Sair da conta");
            phone.Tap("Não");
            Assert.True(Settings.IsUserLoggedIn);
            phone.Tap("Sair da conta");
            phone.Tap("Sim");
            Assert.False(Settings.IsUserLoggedIn);
            Assert.Null(Settings.LoggedInUser);
            Assert.Null(Settings.AuthorizationToken);
            Assert.IsNotType<SettingsPage>(phone.TopPage);
        }

        [Fact]
        public void J15_AboutShowsTheVersionAndOpensEachLink()
        {
            Start();
            phone.Menu();
            phone.Tap("Sobre");
            Assert.Contains("versão 1.0.0 - b1", phone.Screen());

            // The handler is detached in finally, so launches in later tests never reach this
            // list.
            var opened = new List<string>();
            Action<string> record = opened.Add;
            StandInDevice.Launched += record;
            try
            {
                foreach (var link in new[] { "facebook", "instagram", "linkedin", "Conheça o Dramenex", "Cadaste Eco Pontos", "facebook #2", "linkedin #2", "Conheça a Renbelix" })
                    phone.Tap(link);
            }
            finally
            {
                StandInDevice.Launched -= record;
            }
            Assert.Equal(8, opened.Distinct().Count());
            Assert.All(opened, line => Assert.StartsWith("browser http", line));
            phone.Tap("close_icon");
            Assert.IsNotType<AboutPage>(phone.TopPage);
        }

        [Fact]
        public void J16_ChangeDataPageShowsTheCroppedAvatar()
        {
            Start();
            // Opens the page straight through Prism's navigation service, as a modal via the third
            // argument. Settle lets the navigation finish.
            phone.Ui(() => ((PrismApplication)Application.Current).NavigationService.NavigateAsync("NavigationPage/UserChangeDataPage", null, true));
            phone.Settle();
            Assert.IsType<UserChangeDataPage>(phone.TopPage);

            phone.Photo(Photo(300, 500));
            phone.Tap("add_icon");
            var viewModel = (UserChangeDataPageViewModel)phone.TopPage.BindingContext;
            Assert.True(phone.WaitUntil(() => viewModel.IsAvatarImageVisible, 5000));
            Assert.NotNull(viewModel.AvatarImageSource);

            phone.Tap("add_icon");
            Assert.False(viewModel.IsAvatarImageVisible);
        }

        [Fact]
        public void R01_ShownSitesAreThoseInTheRadiusAndFiltersNeedEveryResidue()
        {
            Start();
            phone.Ui(() =>
            {
                Assert.True(APIService.UpdateMapPins(new Location(Lat, Lon), 6));
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, APIService.GetAllSites().Select(s => s.SiteId).OrderBy(id => id));
                // A filter keeps sites holding every listed residue: id 2 keeps 1 to 5, adding id
                // 4 leaves 2 and 5, and an empty list keeps all six.
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, APIService.GetSitesOfResidueList(new List<int> { 2 }).Select(s => s.SiteId));
                Assert.Equal(new[] { 2, 5 }, APIService.GetSitesOfResidueList(new List<int> { 2, 4 }).Select(s => s.SiteId));
                Assert.Equal(6, APIService.GetSitesOfResidueList(new List<int>()).Count);

                var residues = APIService.GetAllResidues().Select(r => r.ResidueName).ToList();
                // Equal counts of 7 mean no residue name appears twice.
                Assert.Equal(7, residues.Distinct().Count());
                Assert.Equal(7, residues.Count);
                Assert.DoesNotContain("Medicamentos", residues);

                // A null location still returns true and leaves the six sites loaded.
                Assert.True(APIService.UpdateMapPins(null, 1));
                Assert.Equal(6, APIService.GetAllSites().Count);

                var cities = APIService.GetCitiesWithCountryInfo();
                Assert.Equal(new[] { "Santa Cruz do Sul", "Venâncio Aires", "Vera Cruz" }, cities.Select(c => c.CityName));
                Assert.Null(cities[2].CityLatitude);
            });
        }

        [Fact]
        public void R02_CompaniesAreSearchedWithinAtLeast15KmNearestFirst()
        {
            Start();
            phone.Ui(() =>
            {
                // Within 5 km one company is found. From the second point, two are returned
                // nearest first by TotalDistance. A null location returns false.
                Assert.True(APIService.UpdateCompaniesWithCollectiveSelection(new Location(Lat, Lon), 5));
                Assert.Equal(new[] { "Coopersul" }, APIService.GetAllCompaniesWithSelectiveCollection().Select(c => c.CompanyName));

                Assert.True(APIService.UpdateCompaniesWithCollectiveSelection(new Location(-29.65, -52.25), 30));
                var companies = APIService.GetAllCompaniesWithSelectiveCollection();
                Assert.Equal(new[] { "Prefeitura de Venâncio Aires", "Coopersul" }, companies.Select(c => c.CompanyName));
                Assert.True(companies[0].TotalDistance < companies[1].TotalDistance);

                Assert.False(APIService.UpdateCompaniesWithCollectiveSelection(null, 5));
            });
        }

        [Fact]
        public void R03_SiteInfoHidesMissingFieldsAndFallsBackToTheCompany()
        {
            Start();
            phone.Pin("Welsano");
            // info is read once and reused, since the panel keeps one view model whose values
            // change with each pin tap.
            var info = SiteInfo;
            Assert.False(info.SiteContactNameExists);
            Assert.False(info.SiteObservationsExists);
            Assert.Equal("coleta@welsano.example", info.SiteEmail);

            phone.Pin("Partner School");
            Assert.Equal("Ana Norri", info.SiteContactName);
            Assert.False(info.SiteContactExists);
            Assert.False(info.SiteWebsiteExists);

            phone.Pin("Supermercado");
            Assert.Equal("Supermercado Bom Preço", info.SiteName);
            Assert.False(info.SiteBusinessHoursExists);
            Assert.False(info.SiteEmailExists);
            Assert.True(info.SiteContactExists);
            Assert.False(info.SiteContactNameExists);
            Assert.False(info.SiteCompanyExists);

            // Site 4 gets a company with only an e-mail, and tapping another pin and then site 4
            // rebuilds the panel from it. The company is removed again afterwards for later tests.
            phone.Ui(() => APIService.GetSiteById(4).Company = new DrameNex.Models.Company { CompanyEmail = "loja@bompreco.example" });
            phone.Pin("Ecoponto Centro");
            phone.Pin("Supermercado");
            Assert.False(info.SiteCompanyExists);
            Assert.Equal("loja@bompreco.example", info.SiteEmail);
            phone.Ui(() => APIService.GetSiteById(4).Company = null);
        }

        [Fact]
        public void R04_WithoutLocationPermissionTheMapOpensWithoutDistances()
        {
            Start(new PhoneOptions { DenyLocation = true });
            Assert.IsType<MainMapPage>(phone.TopPage);
            Assert.False(AppStatusUtil.Current.HasLocationPerm);
            phone.Pin("Ecoponto Centro");
            Assert.Equal("Ecoponto Centro", SiteInfo.SiteName);
            Assert.Null(SiteInfo.DistanceToSite);
        }

        [Fact]
        public void R05_RegisterWithoutRepeatSkipsTheCheckAndATakenEmailIsRefused()
        {
            app.Register("Paulo Antigo", "paulo.antigo@teste.example", "x1");
            Start();
            OpenLogin();
            phone.Tap("Registrar");
            // The repeat field stays empty, so the match check is skipped and the taken e-mail is
            // refused by the server.
            phone.Type("Nome completo", "Paulo Novo");
            phone.Type("E-mail", "paulo.antigo@teste.example");
            phone.Type("Senha", "y2");
            phone.Tap("Registrar");
            Assert.Equal("E-mail já cadastrado.", Alert);
            phone.Tap("Ok");
            Assert.False(Settings.IsUserLoggedIn);
            Assert.IsType<UserRegisterPage>(phone.TopPage);
        }

        [Fact]
        public void R06_SignInWithTheEmailOfAPasswordAccountIsRefused()
        {
            app.Register("Ana Senha", "ana.senha@teste.example", "x1");
            Start(new PhoneOptions { Account = "Ana Face;ana.senha@teste.example" });
            phone.Menu();
            phone.Tap("Entrar com Facebook");
            Assert.Equal("E-mail já cadastrado.", Alert);
            Assert.False(Settings.IsUserLoggedIn);
        }
    }
}
