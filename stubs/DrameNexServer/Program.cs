// Stand-in for the DrameNex web API + Google geocoding endpoint: the console start of the stand-in server.
using System;
using Microsoft.Extensions.Hosting;

namespace DrameNexServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var url = "http://127.0.0.1:5080";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls")
                    url = args[i + 1];
            }
            var app = ServerStandIn.Start(url);
            Console.WriteLine("DrameNex server stand-in listening on " + string.Join(" ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
