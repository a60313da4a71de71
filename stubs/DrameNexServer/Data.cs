// Stand-in for the DrameNex web API + Google geocoding endpoint: the shape of its data file (data.json) and of the user posts.
using System.Collections.Generic;

namespace DrameNexServer
{
    record DataFile(List<City> Cities, List<ResidueData> Residues, List<CompanyData> Companies, List<SiteData> Sites);

    // GeocodeOnly: only the geocoder knows this city's coordinates; its sites and companies carry none.
    record City(string Name, string State, string Country, decimal Lat, decimal Lng, bool GeocodeOnly);

    record ResidueData(int Id, string Name);

    record CompanyData(string Name, string ContactName, string Email, bool SelectiveCollection, string City, string Info,
        string Link, int? FileId);

    // Hours: "days span span...", days "1-5" or "1,3,5" (0 = Sunday), spans "08:00-12:00".
    record SiteData(int Id, string Title, string Address, double Lat, double Lng, string City, string Company, List<int> Residues,
        string ContactName, string Phone, string Email, string Website, string Observations, List<string> Hours);

    record UserRegistrationDTO(string AuthId, string UserName, string UserEmail, byte[] UserAvatarImage,
        string UserAccountPassword);

    class StoredUser
    {
        public string AuthId, Name, Email, Password;
        public byte[] Avatar;
    }
}
