/*
 * Holds the API base addresses as static strings. The production and geocoding addresses can be
 * replaced by environment variables, and each "v{0}" address is a format string that still needs
 * its placeholder filled.
 */
using System;

namespace DrameNex.Utilities
{
    class AppSettings
    {
        //API REF
          public static string DrameNexDBQA = "https://qa-api.example/api/v{0}";
          public static string DrameNexDBDEV = "https://api.example/api/v{0}";
          public static string DrameNexDBPRD = Environment.GetEnvironmentVariable("DRAMENEX_API") ?? "https://api.example/api/v{0}";
          public static string GoogleGeocodingAPI = Environment.GetEnvironmentVariable("GOOGLE_GEOCODING_API") ?? "https://maps.googleapis.com/maps/api/geocode/json";
    }
}
