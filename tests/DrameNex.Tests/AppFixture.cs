using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrameNex.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, with the app's settings pointed at it before anything
    /// touches APIService. All tests share one collection: the app's state is static.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public readonly WebApplication Server;
        public readonly HttpClient Http;

        public AppFixture()
        {
            Server = DrameNexServer.ServerStandIn.Start("http://127.0.0.1:0");
            var url = Server.Urls.First();
            Environment.SetEnvironmentVariable("DRAMENEX_API", url + "/api/v{0}");
            Environment.SetEnvironmentVariable("GOOGLE_GEOCODING_API", url + "/maps/api/geocode/json");
            Http = new HttpClient { BaseAddress = new Uri(url) };
        }

        /// <summary>
        /// A password account made straight on the server, for the tests that need one to exist.
        /// </summary>
        public void Register(string name, string email, string password)
        {
            var answer = Http.PostAsJsonAsync("/api/v1.0/user/register", new { userName = name, userEmail = email, userAccountPassword = password }).Result;
            answer.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            Http.Dispose();
            Server.StopAsync().Wait();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// Runs a class's tests in name order, so the data-load test meets the app before any data is loaded.
    /// </summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
            => testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
