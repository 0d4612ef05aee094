using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// The tests share static state (the data folder, the dispatcher, the proxy), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welvavex.Tests
{
    internal static class Data
    {
        /// <summary>
        /// Points the data folder at a fresh one, reachable as a game starts, and returns it.
        /// </summary>
        public static string NewFolder()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("welvavex").FullName;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            return Application.persistentDataPath;
        }

        /// <summary>
        /// Starts the report server stand-in on a free port, storing into a fresh folder, and
        /// points the HTTP proxy at it.
        /// </summary>
        public static async Task<WebApplication> StartServer()
        {
            string store = Directory.CreateTempSubdirectory("reports").FullName;
            WebApplication server = ReportServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--store", store });
            await server.StartAsync();
            HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
            return server;
        }

        public static string Store(WebApplication server)
        {
            return server.Configuration["store"];
        }

        public static Exception Thrown()
        {
            try
            {
                throw new InvalidOperationException("thrown");
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
