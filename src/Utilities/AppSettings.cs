namespace DrameNex.Utilities
{
    class AppSettings
    {
        //API REF
          public static string DrameNexDBQA = "https://qa-api.example/api/v{0}";
          public static string DrameNexDBDEV = "https://api.example/api/v{0}";
          public static string DrameNexDBPRD = "https://api.example/api/v{0}";
    }
}
