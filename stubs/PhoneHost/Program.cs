// Stand-in phone host (the platform's part): the console start. Starts the app on the stand-in phone, prints the
// screen, then reads typed commands from stdin (one a line) and prints the screen after each, until quit or EOF.
using System;
using System.Globalization;
using System.Text;

namespace PhoneHost;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        var options = new PhoneOptions();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--at" when i + 1 < args.Length:
                    var at = args[++i].Split(',');
                    options.Latitude = double.Parse(at[0], CultureInfo.InvariantCulture);
                    options.Longitude = double.Parse(at[1], CultureInfo.InvariantCulture);
                    break;
                case "--no-gps": options.NoGps = true; break;
                case "--deny-location": options.DenyLocation = true; break;
                case "--account" when i + 1 < args.Length: options.Account = args[++i]; break;
                case "--offline": options.Offline = true; break;
                default:
                    Console.Error.WriteLine("usage: PhoneHost [--at LAT,LON] [--no-gps] [--deny-location] [--account \"NAME;EMAIL\"] [--offline]");
                    return 2;
            }
        }
        Xamarin.Essentials.StandInDevice.Launched += line => Console.WriteLine("[device] " + line);
        Phone.Error += e => Console.WriteLine("[app error] " + e.GetType().Name + ": " + e.Message);
        var phone = Phone.Start(options);
        Console.WriteLine(phone.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            Console.WriteLine("> " + line.Trim());
            try { Console.WriteLine(phone.Run(line)); }
            catch (PhoneException e) { Console.WriteLine("error: " + e.Message); }
            catch (Exception e) { Console.WriteLine("[app error] " + e.GetType().Name + ": " + e.Message); }
        }
        return 0;
    }
}
