/*
 * Backs the panel that shows the details of a site chosen on the map. The map page sends a
 * selected Pin whose Tag holds the site id. UpdatePinInfo then fetches the site, computes the
 * distance from the user when location is allowed, fills each display string together with an
 * Exists flag, and rebuilds the residue list sorted by name. Commands open the site in the maps
 * app, dial its phone, open its website or compose an e-mail, each guarded by the matching flag.
 * Closing the panel sends a deselect message back.
 */
using Prism.Commands;
using Prism.Mvvm;
using DrameNex.Models;
using DrameNex.Service;
using DrameNex.Utilities;
using DrameNex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace DrameNex.ViewModels
{
    public class SiteInfoViewModel : BindableBase
    {
        private string _siteName;
        public string SiteName
        {
            get => _siteName; 
            set => SetProperty(ref _siteName, value);
        }

        private string _siteAddress;
        public string SiteAddress
        {
            get => _siteAddress;
            set => SetProperty(ref _siteAddress, value);
        }

        /// <summary>
        /// Each Exists flag tells the view whether the text beside it has a value. When a flag is
        /// false, the text keeps whatever the previous site set, so it should be shown only
        /// together with its flag.
        /// </summary>
        private bool _siteAddressExists;
        public bool SiteAddressExists
        {
            get => _siteAddressExists;
            set => SetProperty(ref _siteAddressExists, value);
        }

        private string _siteBusinessHours;
        public string SiteBusinessHours
        {
            get => _siteBusinessHours;
            set => SetProperty(ref _siteBusinessHours, value);
        }

        private bool _siteBusinessHoursExists;
        public bool SiteBusinessHoursExists
        {
            get => _siteBusinessHoursExists;
            set => SetProperty(ref _siteBusinessHoursExists, value);
        }

        private string _siteContact;
        public string SiteContact
        {
            get => _siteContact;
            set => SetProperty(ref _siteContact, value);
        }

        private bool _siteContactExists;
        public bool SiteContactExists
        {
            get => _siteContactExists;
            set => SetProperty(ref _siteContactExists, value);
        }

        private string _siteObservations;
        public string SiteObservations
        {
            get => _siteObservations;
            set => SetProperty(ref _siteObservations, value);
        }

        private bool _siteObservationsExists;
        public bool SiteObservationsExists
        {
            get => _siteObservationsExists;
            set => SetProperty(ref _siteObservationsExists, value);
        }

        private string _siteEmail;
        public string SiteEmail
        {
            get => _siteEmail;
            set => SetProperty(ref _siteEmail, value);
        }

        private bool _siteEmailExists;
        public bool SiteEmailExists
        {
            get => _siteEmailExists;
            set => SetProperty(ref _siteEmailExists, value);
        }

        private string _siteWebsite;
        public string SiteWebsite
        {
            get => _siteWebsite;
            set => SetProperty(ref _siteWebsite, value);
        }

        private bool _siteWebsiteExists;
        public bool SiteWebsiteExists
        {
            get => _siteWebsiteExists;
            set => SetProperty(ref _siteWebsiteExists, value);
        }

        private string _siteCompany;
        public string SiteCompany
        {
            get => _siteCompany;
            set => SetProperty(ref _siteCompany, value);
        }

        private bool _siteCompanyExists;
        public bool SiteCompanyExists
        {
            get => _siteCompanyExists;
            set => SetProperty(ref _siteCompanyExists, value);
        }

        /// <summary>
        /// Set only when location permission is granted; otherwise it keeps the text from the last
        /// site for which a distance was computed.
        /// </summary>
        private string _distanceToSite;
        public string DistanceToSite
        {
            get => _distanceToSite;
            set => SetProperty(ref _distanceToSite, value);
        }

        private string _siteContactName;
        public string SiteContactName
        {
            get => _siteContactName;
            set => SetProperty(ref _siteContactName, value);
        }

        private bool _siteContactNameExists;
        public bool SiteContactNameExists
        {
            get => _siteContactNameExists;
            set => SetProperty(ref _siteContactNameExists, value);
        }

        private ObservableCollection<SelectableResidue> _siteResidues;
        public ObservableCollection<SelectableResidue> SiteResidues
        {
            get => _siteResidues;
            set => SetProperty(ref _siteResidues, value);
        }

        private DelegateCommand _openMapCommand;
        /// <summary>
        /// Each command is created on first access and then reused, so bindings always get the same
        /// instance.
        /// </summary>
        public DelegateCommand OpenMapCommand => _openMapCommand ?? (_openMapCommand = new DelegateCommand(OpenMapExecuteAsync));

        private DelegateCommand _openMapWithRouteCommand;
        public DelegateCommand OpenMapWithRouteCommand => _openMapWithRouteCommand ?? (_openMapWithRouteCommand = new DelegateCommand(OpenMapWithRouteExecuteAsync));

        private DelegateCommand _siteInfoClosedCommand;
        public DelegateCommand SiteInfoClosedCommand => _siteInfoClosedCommand ?? (_siteInfoClosedCommand = new DelegateCommand(SiteInfoClosedExecute));

        private DelegateCommand _openPhoneDialCommand;
        public DelegateCommand OpenPhoneDialCommand => _openPhoneDialCommand ?? (_openPhoneDialCommand = new DelegateCommand(OpenPhoneDialExecuteAsync));

        private DelegateCommand _openBrowserCommand;
        public DelegateCommand OpenBrowserCommand => _openBrowserCommand ?? (_openBrowserCommand = new DelegateCommand(OpenBrowserExecuteAsync));

        private DelegateCommand _openEmailCommand;
        public DelegateCommand OpenEmailCommand => _openEmailCommand ?? (_openEmailCommand = new DelegateCommand(OpenEmailExecuteAsync));

        /// <summary>
        /// The site from the last pin update, read by the map and route commands. It is null until
        /// the first pin arrives.
        /// </summary>
        private Site SelectedSite { get; set; }
        /// <summary>
        /// Refers to the same list as SelectedSite.SiteResidues, so sorting it reorders the site's
        /// own list.
        /// </summary>
        private List<Residue> SelectedSiteResidues { get; set; }

        public SiteInfoViewModel()
        {
            // Starts empty so the view has a list to bind before any pin is chosen.
            SiteResidues = new ObservableCollection<SelectableResidue>();

            // Only pins sent by MainMapPage under "SelectedPin" are handled. The same page can
            // also ask to open the current site on the map through "OpenSiteOnMap".
            MessagingCenter.Subscribe<MainMapPage, Pin>(this, "SelectedPin", async (sender, args) =>
            {
                await UpdatePinInfo(args);
            });

            MessagingCenter.Subscribe<MainMapPage>(this, "OpenSiteOnMap", (sender) =>
            {
                OpenMapExecuteAsync();
            });
        }

        /// <summary>
        /// Does all its work synchronously and returns a completed task, so the awaiting subscriber
        /// continues straight away.
        /// </summary>
        private Task UpdatePinInfo(Pin selectedPin)
        {
            // The pin's Tag is unboxed to int as the site id, so a pin must carry an int Tag.
            SelectedSite = APIService.GetSiteById((int)selectedPin.Tag);
            SelectedSiteResidues = SelectedSite.SiteResidues;

            if (AppStatusUtil.Current.HasLocationPerm){
                // SitePosition.X is passed as latitude and Y as longitude, the same order used for
                // Location in the map commands.
                double dist = HaversineUtil.DistanceBetweenTwoPoints(Helpers.UserPosition.CurrentLat,
                                               Helpers.UserPosition.CurrentLon,
                                               SelectedSite.SitePosition.X,
                                               SelectedSite.SitePosition.Y);

                // The distance is treated as kilometres: 0.4567 gives "A 457 metros", while
                // 3.14159 gives "A 3.1 kilômetros". The number format follows the current culture.
                if (dist < 1.0)
                {
                    DistanceToSite = $"A {Math.Round(dist * 1000, 0).ToString()} metros";
                }
                else
                {
                    DistanceToSite = $"A {Math.Round(dist, 1).ToString()} kilômetros";
                }
            }
                

            // A value counts as missing when it is null, blank after trimming, or exactly "-". The
            // value " - " is therefore not missing and shows as "-" after trimming. The name has
            // no flag and shows "-" when missing.
            if (SelectedSite.SiteTitle == null || SelectedSite.SiteTitle.Trim().Equals("") || SelectedSite.SiteTitle.Equals("-"))
            {
                SiteName = "-";
            }
            else
            {
                SiteName = SelectedSite.SiteTitle.Trim();
            }

            if (SelectedSite.SiteAddress == null || SelectedSite.SiteAddress.Trim().Equals("") || SelectedSite.SiteAddress.Equals("-"))
            {
                SiteAddressExists = false;
            }
            else
            {
                SiteAddressExists = true;
                SiteAddress = SelectedSite.SiteAddress.Trim();
            }

            // The site's own contact name wins, and the company contact name, where the site has a
            // company, is the fallback.
            if (SelectedSite.SiteContactName == null || SelectedSite.SiteContactName.Trim().Equals("") || SelectedSite.SiteContactName.Equals("-"))
            {
                // The ?. operator lets a site without a company fall through to showing no contact
                // name, instead of reading Company.
                if (SelectedSite.Company?.CompanyContactName == null || SelectedSite.Company.CompanyContactName.Trim().Equals("") || SelectedSite.Company.CompanyContactName.Equals("-"))
                {
                    SiteContactNameExists = false;
                }
                else
                {
                    SiteContactNameExists = true;
                    SiteContactName = SelectedSite.Company.CompanyContactName.Trim();
                }
            }
            else
            {
                SiteContactNameExists = true;
                SiteContactName = SelectedSite.SiteContactName.Trim();
            }

            // Business hours are a collection. An empty one counts as missing; otherwise
            // BusinessDaysUtil turns it into one display string.
            if (SelectedSite.SiteBusinessHours == null || SelectedSite.SiteBusinessHours == null || SelectedSite.SiteBusinessHours.Count == 0)
            {
                SiteBusinessHoursExists = false;
            }
            else
            {
                SiteBusinessHoursExists = true;
                SiteBusinessHours = BusinessDaysUtil.FormatBusinessHoursToString(SelectedSite.SiteBusinessHours);
            }

            // The phone number goes into SiteContact, which the dial command uses.
            if (SelectedSite.SitePhone == null || SelectedSite.SitePhone.Trim().Equals("") || SelectedSite.SitePhone.Equals("-"))
            {
                SiteContactExists = false;
            }
            else
            {
                SiteContactExists = true;
                SiteContact = SelectedSite.SitePhone.Trim();
            }

            if (SelectedSite.SiteObservations == null || SelectedSite.SiteObservations.Trim().Equals("") || SelectedSite.SiteObservations.Equals("-"))
            {
                SiteObservationsExists = false;
            }
            else
            {
                SiteObservationsExists = true;
                SiteObservations = SelectedSite.SiteObservations.Trim();
            }

            if (SelectedSite.SiteWebsite == null || SelectedSite.SiteWebsite.Trim().Equals("") || SelectedSite.SiteWebsite.Equals("-"))
            {
                SiteWebsiteExists = false;
            }
            else
            {
                SiteWebsiteExists = true;
                SiteWebsite = SelectedSite.SiteWebsite.Trim();
            }

            // The site e-mail wins, and the company e-mail, where the site has a company, is the
            // fallback.
            if (SelectedSite.SiteEmail == null || SelectedSite.SiteEmail.Trim().Equals("") || SelectedSite.SiteEmail.Equals("-"))
            {
                if (SelectedSite.Company?.CompanyEmail == null || SelectedSite.Company.CompanyEmail.Trim().Equals("") || SelectedSite.Company.CompanyEmail.Equals("-"))
                {
                    SiteEmailExists = false;
                }
                else
                {
                    SiteEmailExists = true;
                    SiteEmail = SelectedSite.Company.CompanyEmail.Trim();
                }
            }
            else
            {
                SiteEmailExists = true;
                SiteEmail = SelectedSite.SiteEmail.Trim();
            }

            // Only a missing company and null or blank company names hide this line; "-" is not
            // treated as missing here.
            if (SelectedSite.Company?.CompanyName == null || SelectedSite.Company.CompanyName.Trim().Equals(""))
            {
                SiteCompanyExists = false;
            }
            else
            {
                SiteCompanyExists = true;
                SiteCompany = SelectedSite.Company.CompanyName.Trim();
            }

            // Sorting uses string.CompareTo on the original names, which is culture-sensitive.
            // Names are lower-cased only afterwards, for display.
            SelectedSiteResidues.Sort((r1,r2) =>
            {
                return r1.ResidueName.CompareTo(r2.ResidueName);
            });

            // A new collection is filled and then assigned in one step, so the view gets a single
            // property change instead of one per item.
            ObservableCollection<SelectableResidue> newSiteResidues = new ObservableCollection<SelectableResidue>();

            foreach(var residue in SelectedSiteResidues)
            {
                // isSelected reflects the residues currently held in
                // ResidueSelectionViewModel.CurrentlySelectedResidues, and the colour is looked up
                // by residue id in ColorUtil.residuesWithColors.
                newSiteResidues.Add(new SelectableResidue(
                    residueId: residue.ResidueId,
                    residueName: residue.ResidueName.ToLower(),
                    isSelected: ResidueSelectionViewModel.CurrentlySelectedResidues.Contains(residue.ResidueId),
                    itemColor: ColorUtil.residuesWithColors.Find(r => r.ResidueId == residue.ResidueId).ItemColor
                    ));
            }

            SiteResidues = newSiteResidues;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Tells subscribers of "DeselectedPin" that the panel was closed. The site data stays in
        /// place until the next pin arrives.
        /// </summary>
        public void SiteInfoClosedExecute()
        {
            MessagingCenter.Send(this, "DeselectedPin");
        }

        /// <summary>
        /// Opens the platform maps app at the site, with its title as the label. An "OpenSiteOnMap"
        /// request from the map page also reaches here.
        /// </summary>
        private async void OpenMapExecuteAsync(){
            await Xamarin.Essentials.Map.OpenAsync(new Location(SelectedSite.SitePosition.X, SelectedSite.SitePosition.Y), new MapLaunchOptions
            {
                Name = SelectedSite.SiteTitle
            });
        }

        /// <summary>
        /// Same as OpenMapExecuteAsync but asks for walking directions to the site.
        /// </summary>
        private async void OpenMapWithRouteExecuteAsync(){
            await Xamarin.Essentials.Map.OpenAsync(new Location(SelectedSite.SitePosition.X, SelectedSite.SitePosition.Y), new MapLaunchOptions
            {
                Name = SelectedSite.SiteTitle,
                NavigationMode = NavigationMode.Walking
            });
        }

        /// <summary>
        /// Does nothing unless the phone is flagged present and non-empty. A failure to open the
        /// dialer is caught and ignored, so the user sees no message.
        /// </summary>
        private void OpenPhoneDialExecuteAsync(){
            if (SiteContactExists && !string.IsNullOrEmpty(SiteContact)){
                try
                {
                    PhoneDialer.Open(SiteContact);
                }
                catch (System.Exception)
                {
                    // Não foi possível discar pra esse número.
                }
            }
        }

        /// <summary>
        /// Opens the trimmed website string as given. Any exception from opening it is swallowed
        /// without a message.
        /// </summary>
        private async void OpenBrowserExecuteAsync(){
            if (SiteWebsiteExists && !string.IsNullOrEmpty(SiteWebsite)){
                try
                {
                    await Browser.OpenAsync(SiteWebsite);
                }
                catch (System.Exception)
                {
                    // Não foi possível abrir a url.
                }
            }
        }

        private async void OpenEmailExecuteAsync(){
            if (SiteEmailExists && !string.IsNullOrEmpty(SiteEmail)){
                try
                {
                    // The subject includes SiteName, which is "-" when the site has no title. The
                    // body is empty, and the only recipient is SiteEmail, which may hold the
                    // company e-mail.
                    var message = new EmailMessage
                    {
                        Body = "",
                        Subject = $"Informações sobre o EcoPonto {SiteName}",
                        To = new List<string>() { SiteEmail }
                    };
                    // ComposeAsync opens the platform mail composer; if that fails, the exception
                    // is caught and nothing is shown.
                    await Email.ComposeAsync(message);
                }
                catch (System.Exception)
                {
                    // Não foi possível abrir o compositor de email
                }
            }
        }
    }
}
