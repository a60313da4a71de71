/*
 * Turns a free-text address into map coordinates by calling the Google Geocoding API over HTTP and
 * reading the first result's location. The response JSON is parsed into the plain classes declared
 * below, which mirror its nested shape.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using DrameNex.Utilities;

namespace DrameNex.Service
{
    class GoogleGeocodingService
    {
        /// <summary>
        /// Sent as the key query parameter on every geocoding request.
        /// </summary>
        readonly string GoogleApiKey = "YOUR_GOOGLE_API_KEY";

        public GoogleGeocodingService()
        {

        }


        public async Task<Position?> GetCoordinatesFromAddress(string address)
        {
            // APIService.IsDataValid serves as the gate. When the site cache is not ready, no
            // request is made, and the user is shown an alert asking them to check the internet
            // connection.
            if (APIService.IsDataValid())
            {
                using var client = new HttpClient();

                // Only spaces are replaced, with plus signs; for example, "Rua A 10" becomes
                // "Rua+A+10".
                var requestUri = $"{AppSettings.GoogleGeocodingAPI}?address={address.Replace(' ', '+')}&key={GoogleApiKey}";

                try
                {
                    var result = await client.GetStringAsync(requestUri);

                    var googleGeocodingRoot = JsonConvert.DeserializeObject<GeocodingRoot>(result);

                    // With no results, FirstOrDefault yields null and the member access throws,
                    // which the catch turns into a null position.
                    var location = googleGeocodingRoot.Results.FirstOrDefault().Geometry.Location;

                    // Position takes latitude first, then longitude.
                    return new Position(location.Lat, location.Lng);
                }
                catch (Exception)
                {
                    return null;
                }

            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Acesso à internet", "Certifique-se que há conexão com a internet e tente novamente.", "OK");
                return null;
            }


        }
    }

    /// <summary>
    /// Newtonsoft.Json matches property names without regard to case, so names such as Long_name
    /// bind to the response's snake_case fields.
    /// </summary>
    public class AddressComponent
    {
        public string Long_name { get; set; }
        public string Short_name { get; set; }
        public List<string> Types { get; set; }
    }

    public class Northeast
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Southwest
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Bounds
    {
        public Northeast Northeast { get; set; }
        public Southwest Southwest { get; set; }
    }

    public class Location
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    /// <summary>
    /// Has the same shape as Northeast and is used for the viewport corners.
    /// </summary>
    public class Northeast2
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Southwest2
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class Viewport
    {
        public Northeast2 Northeast { get; set; }
        public Southwest2 Southwest { get; set; }
    }

    public class Geometry
    {
        public Bounds Bounds { get; set; }
        public Location Location { get; set; }
        public string Location_type { get; set; }
        public Viewport Viewport { get; set; }
    }

    public class Result
    {
        public List<AddressComponent> Address_components { get; set; }
        public string Formatted_address { get; set; }
        public Geometry Geometry { get; set; }
        public string Place_id { get; set; }
        public List<string> Types { get; set; }
    }

    public class GeocodingRoot
    {
        public List<Result> Results { get; set; }
        public string Status { get; set; }
    }

}
