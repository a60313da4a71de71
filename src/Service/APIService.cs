/*
 * Keeps a static, in-memory cache of the sites and selective-collection companies fetched from the
 * DrameNex REST API, and answers map and list queries from it. LoadInitialData fills the full
 * lists. UpdateMapPins then narrows SitesWithResiduesList to sites near a location and rebuilds
 * ResidueList from them, while UpdateCompaniesWithCollectiveSelection narrows companies by
 * distance and sorts them. Most getters check IsDataValid first and return an empty list or null
 * when it fails. All state is static and shared by every caller, and each update replaces a
 * filtered list rather than merging into it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using DrameNex.Models;
using System.Linq;
using Xamarin.Forms.GoogleMaps;
using DrameNex.Utilities;
using Refit;
using DrameNex.Models.DTOs;

namespace DrameNex.Service
{
    class APIService
    {
        private static List<Site> AllSitesWithResiduesList { get; set; }
        public static List<Site> SitesWithResiduesList { get; set; }
        private static List<CompanyDTO> AllCompaniesWithSellectiveCollection { get; set; }
        private static List<CompanyDTO> CompaniesWithSellectiveCollection { get; set; }
        public static List<Residue> ResidueList { get; set; }

        private static readonly string _apiVersion = "1.0";

        /// <summary>
        /// The Refit client is created once, at type initialization. _apiVersion is substituted
        /// into the AppSettings.DrameNexDBPRD format string to form the base address for every
        /// IDrameNexApi call.
        /// </summary>
        public static IDrameNexApi _connection = RestService.For<IDrameNexApi>(string.Format(AppSettings.DrameNexDBPRD, _apiVersion));

        /// <summary>
        /// Any failure is swallowed, so callers can tell it failed only because
        /// HasLoadedInitialData stays unset.
        /// </summary>
        public static async Task LoadInitialData()
        {
            try
            {
                if (await LoadSitesAndSiteResidues())
                {
                    AppStatusUtil.Current.HasLoadedInitialData = true;
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool IsDataValid()
        {
            // ResidueList is built only by LoadResidues. So right after loading, this stays false
            // until UpdateMapPins or GetAllResidues has run, and it is also false when the sites
            // in view carry no residues.
            if (ResidueList != null && AllSitesWithResiduesList != null && ResidueList.Count > 0 && AllSitesWithResiduesList.Count > 0)
            {
                return true;

            }
            else
            {
                return false;
            }
        }

        private static bool LoadResidues()
        {
            try
            {
                // Flattens the residues of every site in view and keeps one per ResidueName. All
                // entries in a group share that name, so the ordering keeps encounter order and
                // the first-seen residue wins. Example: sites A{Paper, Glass} and B{Glass, Metal}
                // give Paper, Glass (from A), Metal.
                ResidueList = SitesWithResiduesList
                .SelectMany(s => s.SiteResidues).ToList()
                .GroupBy(res => res.ResidueName,
                        (key, res) => res.OrderBy(r => r.ResidueName).First()).ToList();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static async Task<bool> LoadSitesAndSiteResidues()
        {
            try
            {
                // One token with a 10000 ms deadline covers both requests, so they share a single
                // 10-second budget. Companies are fetched first, and a failure or timeout there
                // skips the site request.
                var tokenSouce = new CancellationTokenSource();
                tokenSouce.CancelAfter(10000);

                AllCompaniesWithSellectiveCollection = await _connection.GetCompaniesWithSelectiveCollection(tokenSouce.Token);

                AllSitesWithResiduesList = await _connection.GetSites(tokenSouce.Token);

                SitesWithResiduesList = AllSitesWithResiduesList.ToList<Site>();

                return true;
            }
            catch (Exception)
            {
                // On failure the view is reset from whatever full list is already held, which may
                // come from an earlier successful call.
                if (AllSitesWithResiduesList != null)
                {
                    SitesWithResiduesList = AllSitesWithResiduesList.ToList<Site>();
                }

                return false;
            }
        }

        /// <summary>
        /// Rebuilds the view as the sites whose Haversine distance from location is under radius,
        /// then rebuilds ResidueList to match. A null location changes nothing and still returns
        /// true. False means an exception, such as no full list having been loaded.
        /// </summary>
        public static bool UpdateMapPins(Xamarin.Essentials.Location location, double radius)
        {
            try
            {

                if (location != null)

                {
                    List<Site> AuxList = AllSitesWithResiduesList.ToList<Site>();
                    SitesWithResiduesList = new List<Site>();

                    AuxList.RemoveAll(x => SitesWithResiduesList.Any(y => y.SiteId == x.SiteId));

                    foreach (var site in AuxList)
                    {
                        // SitePosition.X is passed as latitude and Y as longitude, the same
                        // mapping the position lookups below use. The test is strict, so a site
                        // exactly at radius is left out.
                        if (HaversineUtil.DistanceBetweenTwoPoints(location.Latitude, location.Longitude, site.SitePosition.X, site.SitePosition.Y) < radius)
                        {
                            SitesWithResiduesList.Add(site);
                        }
                    }

                    LoadResidues();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        public static bool UpdateCompaniesWithCollectiveSelection(Xamarin.Essentials.Location location, double radius)
        {
            try
            {
                if (location == null)
                {
                    return false;
                }

                // The radius has a floor of 15: a requested 5 becomes 15, while 20 stays 20.
                radius = radius <= 15 ? 15 : radius;

                CompaniesWithSellectiveCollection = new List<CompanyDTO>();

                foreach (var comp in AllCompaniesWithSellectiveCollection)
                {                   
                    // Companies that lack either city coordinate are skipped. TotalDistance is
                    // written onto the objects shared with the full list.
                    if (comp.CityLatitude != null && comp.CityLongitude != null)
                    {
                        var distance = HaversineUtil.DistanceBetweenTwoPoints(location.Latitude, location.Longitude, (double)comp.CityLatitude, (double)comp.CityLongitude);
                        comp.TotalDistance = (decimal)distance;

                        CompaniesWithSellectiveCollection.Add(comp);
                    }
                }

                // Keeps companies strictly closer than radius, nearest first. For example,
                // distances 12, 3 and 18 with radius 15 give 3, 12.
                CompaniesWithSellectiveCollection = CompaniesWithSellectiveCollection
                    .Where(c => c.TotalDistance < (decimal)radius)
                    .OrderBy(c => c.TotalDistance).ToList();

                return true;
            }
            catch (Exception)
            {
            }

            return false;

        }

        public static List<Site> GetSitesOfResidueList(List<int> residueIdList)
        {
            if (IsDataValid())
            {
                // A site qualifies only if it offers every requested residue id. For ids [1, 3], a
                // site with 1, 2, 3 is kept and one with 1, 2 is not. An empty id list matches
                // every site in view.
                return SitesWithResiduesList.Where(s => residueIdList.All(currentid => s.SiteResidues.Any(siteres => siteres.ResidueId == currentid))).ToList();
            }

            return new List<Site>();
        }
        public static List<Site> GetAllSites()
        {
            if (IsDataValid())
            {
                return SitesWithResiduesList;
            }

            return new List<Site>();
        }

        public static List<CompanyDTO> GetAllCompaniesWithSelectiveCollection()
        {
            if (CompaniesWithSellectiveCollection == null)
            {
                return new List<CompanyDTO>();
            }

            return CompaniesWithSellectiveCollection;
        }

        public static List<Residue> GetAllResidues()
        {
            // Rebuilding first lets this succeed right after loading; the result is a new list
            // sorted by name.
            LoadResidues();
            if (IsDataValid())
            {
                return ResidueList.OrderBy(r => r.ResidueName).ToList();
            }

            return new List<Residue>();
        }


        public static List<string> GetAllCities()
        {
            if (IsDataValid())
            {
                return SitesWithResiduesList.Select(s => s.CityName).Distinct().ToList();
            }

            return new List<string>();
        }

        public static List<CityStateCountry> GetCitiesWithCountryInfo()
        {
            // Reads the full site list rather than the view and skips IsDataValid, so it works
            // right after loading. Sites with a null or empty city name are dropped, and each city
            // takes its state, country and coordinates from its first site.
            if (AllSitesWithResiduesList != null)
            {
                var citiesWithCountryInfo = AllSitesWithResiduesList
                    .Where(s => (s.CityName != null && s.CityName != ""))
                    .GroupBy(s => s.CityName)
                    .Select(g => new CityStateCountry
                    {
                        CityName = g.First().CityName,
                        StateName = g.First().StateName,
                        CountryName = g.First().CountryName,
                        CityLatitude = g.First().CityLatitude,
                        CityLongitude = g.First().CityLongitude
                    }).ToList();



                citiesWithCountryInfo.Sort((c1, c2) => c1.CityName.CompareTo(c2.CityName));

                return citiesWithCountryInfo;
            }

            return new List<CityStateCountry>();
        }

        public static List<Residue> GetResiduesOfSiteByPosition(Position pos)
        {
            if (IsDataValid())
            {
                // First throws InvalidOperationException when no site in view matches both
                // coordinates exactly.
                return SitesWithResiduesList.First(site => site.SitePosition.X == pos.Latitude && site.SitePosition.Y == pos.Longitude).SiteResidues;
            }

            return new List<Residue>();
        }

        public static List<Residue> GetResiduesOfSiteById(int id)
        {
            if (IsDataValid())
            {
                return SitesWithResiduesList.First(site => site.SiteId == id).SiteResidues;
            }

            return new List<Residue>();
        }

        public static Site GetSiteByPosition(Position pos)
        {
            if (IsDataValid())
            {
                return SitesWithResiduesList.First(site => site.SitePosition.X == pos.Latitude && site.SitePosition.Y == pos.Longitude);
            }

            return null;
        }

        public static Site GetSiteById(int id)
        {
            if (IsDataValid())
            {
                return SitesWithResiduesList.FirstOrDefault(site => site.SiteId == id);
            }
            return null;
        }

        public static string GetCompanyFromSite(int id)
        {
            if (IsDataValid())
            {
                return SitesWithResiduesList.FirstOrDefault(site => site.SiteId == id)?.Company?.CompanyName;
            }
            return null;
        }
    }
}
