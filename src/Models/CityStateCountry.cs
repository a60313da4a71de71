/*
 * Carries one city's name, state, country and optional coordinates, as
 * APIService.GetCitiesWithCountryInfo builds them from site data.
 */
namespace DrameNex.Models
{
    public class CityStateCountry
    {
        public string CityName { get; set; }
        public string StateName { get; set; }
        public string CountryName { get; set; }
        public decimal? CityLatitude { get; set; }
        public decimal? CityLongitude { get; set; }
    }
}
