// Stand-in for the DrameNex web API + Google geocoding endpoint: an ASP.NET minimal API over the data file data.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DrameNexServer
{
    public static class ServerStandIn
    {
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = new[] { "--hostBuilder:reloadConfigOnChange=false" },
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            var data = LoadData();
            var users = new List<StoredUser>();
            var api = app.MapGroup("/api/v1.0");

            api.MapGet("/sites", () => data.Sites.Select(s => SiteOut(data, s)));
            api.MapGet("/companies/selectivecollectors", () => data.Companies.Where(c => c.SelectiveCollection).Select(c => new
            {
                companyName = c.Name, cityLatitude = CityCoords(data, c.City)?.Lat, cityLongitude = CityCoords(data, c.City)?.Lng,
                companySelectiveCollectionInfo = c.Info, companySelectiveCollectionLink = c.Link, fileId = c.FileId
            }));
            api.MapGet("/residues", () => data.Sites.SelectMany(s => s.Residues).Distinct().OrderBy(id => id)
                .Select(id => ResidueOut(data, id)));

            api.MapPost("/user/register", (UserRegistrationDTO dto) =>
            {
                if (string.IsNullOrWhiteSpace(dto.UserEmail) || string.IsNullOrEmpty(dto.UserAccountPassword))
                    return Results.BadRequest();
                lock (users)
                {
                    if (users.Any(u => SameEmail(u.Email, dto.UserEmail)))
                        return Results.Conflict();
                    var user = new StoredUser { Name = dto.UserName, Email = dto.UserEmail.Trim(), Password = dto.UserAccountPassword, Avatar = dto.UserAvatarImage };
                    users.Add(user);
                    return Results.Ok(LoginOut(user));
                }
            });
            api.MapPost("/user/login", (UserRegistrationDTO dto) =>
            {
                lock (users)
                {
                    var user = users.FirstOrDefault(u => u.Password != null && SameEmail(u.Email, dto.UserEmail) && u.Password == dto.UserAccountPassword);
                    return user == null ? Results.NotFound() : Results.Ok(LoginOut(user));
                }
            });
            api.MapPost("/user", (UserRegistrationDTO dto) =>
            {
                if (string.IsNullOrEmpty(dto.AuthId))
                    return Results.BadRequest();
                lock (users)
                {
                    var user = users.FirstOrDefault(u => u.AuthId == dto.AuthId);
                    if (user == null)
                    {
                        if (users.Any(u => u.AuthId == null && SameEmail(u.Email, dto.UserEmail)))
                            return Results.Conflict();
                        user = new StoredUser { AuthId = dto.AuthId, Name = dto.UserName, Email = dto.UserEmail, Avatar = dto.UserAvatarImage };
                        users.Add(user);
                    }
                    return Results.Ok(LoginOut(user));
                }
            });
            api.MapPost("/user/recoverpassword", (UserRegistrationDTO dto) =>
            {
                lock (users)
                    return users.Any(u => SameEmail(u.Email, dto.UserEmail)) ? Results.Ok() : Results.NotFound();
            });

            app.MapGet("/maps/api/geocode/json", (string address) =>
            {
                // Google's geocoder resolves whole addresses, but this one reads only the text
                // before the first comma and matches it, ignoring accents and case, against the
                // cities in the data file. Anything else gives ZERO_RESULTS. A match gives a
                // single result holding only geometry.location, without the other fields Google
                // returns.
                var name = Fold((address ?? "").Split(',')[0]);
                var city = data.Cities.FirstOrDefault(c => Fold(c.Name) == name);
                if (city == null)
                    return Results.Json(new { results = new object[0], status = "ZERO_RESULTS" });
                var result = new { geometry = new { location = new { lat = city.Lat, lng = city.Lng } } };
                return Results.Json(new { results = new[] { result }, status = "OK" });
            });

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static DataFile LoadData() => JsonSerializer.Deserialize<DataFile>(
            typeof(ServerStandIn).Assembly.GetManifestResourceStream("DrameNexServer.data.json"), new JsonSerializerOptions(JsonSerializerDefaults.Web));

        // The coordinates the API serves: none for a city only the geocoder knows.
        static City CityCoords(DataFile data, string name) => data.Cities.FirstOrDefault(c => c.Name == name && !c.GeocodeOnly);

        static object ResidueOut(DataFile data, int id) =>
            new { residueId = id, residueName = data.Residues.First(r => r.Id == id).Name };

        static object SiteOut(DataFile data, SiteData s)
        {
            var city = data.Cities.FirstOrDefault(c => c.Name == s.City);
            var coords = CityCoords(data, s.City);
            var company = data.Companies.FirstOrDefault(c => c.Name == s.Company);
            // One entry per day and span, in week and time order; ids follow the site id (site 7: 701, 702, ...).
            var hours = (s.Hours ?? new List<string>()).SelectMany(h =>
            {
                var parts = h.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return Days(parts[0]).SelectMany(d => parts.Skip(1).Select(span => span.Split('-'))
                    .Select(t => (day: d, open: TimeSpan.Parse(t[0], CultureInfo.InvariantCulture), close: TimeSpan.Parse(t[1], CultureInfo.InvariantCulture))));
            }).OrderBy(h => h.day).ThenBy(h => h.open).Select((h, i) => new
            {
                businessHoursId = s.Id * 100 + i + 1, siteId = s.Id, businessHoursWeekDay = h.day,
                businessHoursOpeningTime = h.open, businessHoursClosingTime = h.close
            }).ToList();
            return new
            {
                siteId = s.Id, siteTitle = s.Title, siteAddress = s.Address, sitePosition = new { x = s.Lat, y = s.Lng },
                siteResidues = s.Residues.Select(id => ResidueOut(data, id)).ToList(),
                cityName = s.City, stateName = city?.State, countryName = city?.Country,
                cityLatitude = coords?.Lat, cityLongitude = coords?.Lng,
                company = company == null ? null : new { companyName = company.Name, companyContactName = company.ContactName, companyEmail = company.Email },
                siteContactName = s.ContactName, siteBusinessHours = hours, sitePhone = s.Phone,
                siteObservations = s.Observations, siteWebsite = s.Website, siteEmail = s.Email
            };
        }

        static IEnumerable<int> Days(string days)
        {
            foreach (var item in days.Split(','))
            {
                var ends = item.Split('-').Select(int.Parse).ToArray();
                for (int d = ends[0]; d <= ends[ends.Length - 1]; d++)
                    yield return d;
            }
        }

        static object LoginOut(StoredUser user) => new
        {
            token = Guid.NewGuid().ToString("N"),
            user = new { userName = user.Name, userEmail = user.Email, userAvatarImage = user.Avatar }
        };

        static bool SameEmail(string a, string b) => !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b)
            && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        // Lower case without accents, so "Venancio Aires" finds "Venâncio Aires".
        static string Fold(string text) => new string(text.Trim().Normalize(NormalizationForm.FormD)
            .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).Select(char.ToLowerInvariant).ToArray());
    }
}
