using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using GalroVex.Cloud;
using GalroVex.Cloud.Request;

namespace GalroVex.Tests
{
    /// <summary>
    /// The stand-in cloud server, started once per test run on a free loopback port.
    /// </summary>
    public static class TestCloud
    {
        public const string WorkerEmail = "worker@example.com";
        public const string WorkerPassword = "worker-pass";
        public const int WorkerId = 1;
        public const int CompanyId = 1;

        static Task<string> _start;
        static readonly object Gate = new object();

        public static Task<string> StartAsync()
        {
            lock (Gate)
                return _start ?? (_start = Start());
        }

        static async Task<string> Start()
        {
            var server = await GalroVexCloud.CloudServer.StartAsync();
            return server.BaseUrl;
        }

        /// <summary>
        /// The app's cloud client on the stand-in, from the app's container.
        /// </summary>
        public static async Task<IGalroVexCloud> ClientAsync()
        {
            await TestApp.InitAsync();
            return Core.IoC.Resolve<IGalroVexCloud>();
        }

        /// <summary>
        /// Signs the worker in; every later request carries the session.
        /// </summary>
        public static async Task<IGalroVexCloud> SignedInClientAsync()
        {
            var client = await ClientAsync();
            var login = await client.Login(new LoginRequest { Email = WorkerEmail, Password = WorkerPassword });
            AuthorizationHttpClientHandler.SessionToken = login.SessionID;
            AuthorizationHttpClientHandler.Authorization = login.Authorization;
            AuthorizationHttpClientHandler.CompanyID = CompanyId;
            return client;
        }
    
        /// <summary>
        /// The time entries the stand-in has received (a route of the stand-in, for inspection).
        /// </summary>
        public static async Task<JArray> TimeEntriesAsync(string baseUrl)
        {
            using (var http = new HttpClient { BaseAddress = new Uri(baseUrl) })
            {
                var login = JObject.Parse(await (await http.PostAsync("/auth/login", new StringContent("{\"email\":\"" + WorkerEmail + "\",\"password\":\"" + WorkerPassword + "\"}"))).Content.ReadAsStringAsync());
                http.DefaultRequestHeaders.Add(AuthorizationHttpClientHandler.SessionHeader, (string)login["sessionID"]);
                return JArray.Parse(await http.GetStringAsync("/api/timeEntries"));
            }
        }
    }
}
