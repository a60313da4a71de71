/*
 * The data of one site as it arrives: address, position, the residues it takes, its city, company,
 * opening hours and contact details. SitePosition holds the site's own coordinates.
 */
using System.Collections.Generic;

namespace DrameNex.Models
{
    public class Site
    {
        public int SiteId { get; set; }
        public string SiteTitle { get; set; }
        public string SiteAddress { get; set; }
        public SitePosition SitePosition { get; set; }
        public List<Residue> SiteResidues { get; set; }
        public string CityName { get; set; }
        public string StateName { get; set; }
        public string CountryName { get; set; }
        /// <summary>
        /// The city coordinates are nullable, so a site may come without them. The site's own
        /// position is kept separately in SitePosition.
        /// </summary>
        public decimal? CityLatitude { get; set; }
        public decimal? CityLongitude { get; set; }
        public Company Company { get; set; }
        public string SiteContactName { get; set; }
        public List<BusinessHours> SiteBusinessHours { get; set; }
        public string SitePhone { get; set; }
        public string SiteObservations { get; set; }
        public string SiteWebsite { get; set; }
        public string SiteEmail { get; set; }
    }

    /// <summary>
    /// X is the latitude and Y the longitude.
    /// </summary>
    public class SitePosition
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
