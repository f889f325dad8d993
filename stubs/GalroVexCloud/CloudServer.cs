// Stand-in for the GalroVex cloud server: starts it on 127.0.0.1 and maps the auth, user, company and time-clock routes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalroVexCloud
{
    public static class CloudServer
    {
        public const int PageSize = 10;

        /// <summary>
        /// Starts the server on the port given (0: a free one), seeded from seedPath; with a dataPath, the data
        /// (sessions and files included) is kept in that file after each change, and a later start from the same
        /// file continues it on its earlier address.
        /// </summary>
        public static async Task<(WebApplication App, string BaseUrl)> StartAsync(int port = 0, string seedPath = null, string dataPath = null)
        {
            var kept = dataPath != null && File.Exists(dataPath);
            var store = CloudStore.Load(kept ? dataPath : Path.GetFullPath(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
            if (kept) port = new Uri(store.BaseUrl).Port;
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();

            app.Use(async (ctx, next) =>
            {
                bool ok = true;
                if (ctx.Request.Path.StartsWithSegments("/api"))
                    lock (store.Lock) ok = store.HasSession(ctx.Request.Headers["X-GALROVEX-SESSION"].FirstOrDefault(), ctx.Request.Headers.Authorization.FirstOrDefault());
                if (!ok)
                {
                    ctx.Response.StatusCode = 401;
                    await ctx.Response.WriteAsync("no valid session");
                    return;
                }
                await next();
                if (dataPath != null && !HttpMethods.IsGet(ctx.Request.Method))
                    lock (store.Lock) store.Save(dataPath);
            });
            MapAccountRoutes(app, store);
            JobRoutes.Map(app, store);

            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
            lock (store.Lock)
            {
                foreach (var attachment in store.Jobs.SelectTokens("$..attachment").OfType<JObject>())
                    if (Json.Str(attachment, "url")?.StartsWith("/") == true) attachment["url"] = address + attachment["url"];
                store.BaseUrl = address;
                if (dataPath != null) store.Save(dataPath);
            }
            return (app, address);
        }

        static void MapAccountRoutes(WebApplication app, CloudStore s)
        {
            app.MapPost("/auth/login", async (HttpRequest req) =>
            {
                var body = await Body(req);
                lock (s.Lock)
                {
                    var email = Json.Str(body, "email")?.Trim();
                    var user = s.Users.OfType<JObject>().FirstOrDefault(u => string.Equals(Json.Str(u, "email"), email, StringComparison.OrdinalIgnoreCase));
                    if (user == null) return Results.Text("unknown email", statusCode: 401);
                    if (Json.Str(user, "password") != Json.Str(body, "password")) return Results.Text("wrong password", statusCode: 401);
                    var userID = Json.Int(user, "id").Value;
                    var token = s.NewSession(userID);
                    return JsonResult(new JObject
                    {
                        ["id"] = userID, ["sessionID"] = token, ["authorization"] = "Bearer " + token, ["employerDetails"] = s.EmployerDetails(userID),
                    });
                }
            });

            app.MapPost("/auth/forgotPassword", async (HttpRequest req) =>
            {
                var email = Json.Str(await Body(req), "email")?.Trim();
                lock (s.Lock)
                    return s.Users.OfType<JObject>().Any(u => string.Equals(Json.Str(u, "email"), email, StringComparison.OrdinalIgnoreCase))
                        ? Results.Text("reset email sent") : Results.Text("unknown email", statusCode: 404);
            });

            app.MapGet("/api/users/{userID:int}/employmentDetails", (int userID, int? _page) =>
            {
                lock (s.Lock)
                {
                    var (items, last) = CloudStore.Page(s.EmployerDetails(userID), _page ?? 0, PageSize);
                    return JsonResult(new JObject { ["employmentDetails"] = items, ["lastPage"] = last });
                }
            });

            app.MapGet("/api/users/{userID:int}/timeClockUsers", (int userID, int? _page) =>
            {
                lock (s.Lock)
                {
                    var companies = s.CompanyIDs(userID).ToList();
                    var users = s.TimeClockUsers.OfType<JObject>().Where(t => companies.Contains(Json.Int(t, "companyID") ?? 0))
                        .Select(t => new JObject { ["id"] = t["id"], ["firstName"] = t["firstName"], ["lastName"] = t["lastName"], ["pin"] = t["pin"] });
                    var (items, last) = CloudStore.Page(users, _page ?? 0, PageSize);
                    return JsonResult(new JObject { ["timeClockUsers"] = items, ["lastPage"] = last });
                }
            });

            app.MapGet("/api/companies/{companyID:int}/services", (int companyID) =>
            {
                lock (s.Lock)
                {
                    var company = Json.ById(s.Companies, companyID.ToString());
                    return company == null ? NotFound("company") : JsonResult(new JObject { ["services"] = Json.Arr(company, "services").DeepClone() });
                }
            });

            app.MapGet("/api/companies/{companyID:int}/clientLookup/{searchQuery}", (int companyID, string searchQuery) =>
            {
                lock (s.Lock)
                {
                    var clients = s.Clients.OfType<JObject>()
                        .Where(c => Json.Int(c, "companyID") == companyID)
                        .Where(c => searchQuery == "*" || (Json.Str(c, "name") ?? "").Contains(searchQuery, StringComparison.OrdinalIgnoreCase))
                        .Select(c => new JObject { ["id"] = c["id"], ["name"] = c["name"] });
                    return JsonResult(new JObject { ["clients"] = new JArray(clients) });
                }
            });

            app.MapGet("/api/companies/{companyID:int}/clients/{clientID}", (int companyID, string clientID) =>
            {
                lock (s.Lock)
                {
                    var client = Json.ById(s.Clients, clientID);
                    return client == null || Json.Int(client, "companyID") != companyID ? NotFound("client") : JsonResult(client);
                }
            });

            app.MapPost("/api/companies/{companyID:int}/clients", async (HttpRequest req, int companyID) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                lock (s.Lock)
                {
                    Json.Set(body, "companyID", companyID);
                    Json.Arr(body, "contacts");
                    Json.Arr(body, "locations");
                    return Results.Text(Json.Upsert(s.Clients, body, "C-"));
                }
            });

            app.MapPost("/api/timeEntries", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                lock (s.Lock) s.TimeEntries.Add(body);
                return Results.Text("ok");
            });

            app.MapGet("/api/timeEntries", () => { lock (s.Lock) return JsonResult(s.TimeEntries); });
        }

        // Reads the request body as JSON text whatever its content type; null when empty or not a JSON object.
        public static async Task<JObject> Body(HttpRequest req)
        {
            using var reader = new StreamReader(req.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return Json.Parse(text) as JObject; }
            catch (JsonException) { return null; }
        }

        public static IResult JsonResult(JToken token) => Results.Content(token.ToString(Formatting.None), "application/json");
        public static IResult NotFound(string what) => Results.Text(what + " not found", statusCode: 404);
        public static IResult BadBody() => Results.Text("missing or invalid JSON body", statusCode: 400);
    }
}
