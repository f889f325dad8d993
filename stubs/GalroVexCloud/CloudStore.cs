// Stand-in for the GalroVex cloud server: the in-memory data, seeded from a JSON file. Guard every use with Lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace GalroVexCloud
{
    public class CloudStore
    {
        public readonly object Lock = new object();
        public JArray Users, Companies, Employment, Clients, Jobs, TimeClockUsers;
        public readonly JArray Bids = new JArray(), TimeEntries = new JArray();
        public readonly Dictionary<string, int> Sessions = new Dictionary<string, int>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public static CloudStore Load(string path)
        {
            var seed = (JObject)Json.Parse(File.ReadAllText(path));
            var s = new CloudStore
            {
                Users = Json.Arr(seed, "users"), Companies = Json.Arr(seed, "companies"), Employment = Json.Arr(seed, "employment"),
                Clients = Json.Arr(seed, "clients"), Jobs = Json.Arr(seed, "jobs"), TimeClockUsers = Json.Arr(seed, "timeClockUsers"),
            };
            var now = DateTime.UtcNow;
            foreach (var job in s.Jobs.OfType<JObject>()) s.PrepareSeedJob(job, now);
            return s;
        }

        // Turns a seed job (dayOffset/time and client/contact/location/service references) into a full JobDTO.
        void PrepareSeedJob(JObject job, DateTime now)
        {
            var appointment = now.Date.AddDays(Json.Int(job, "dayOffset") ?? 0)
                + TimeSpan.Parse(Json.Str(job, "time") ?? "09:00", CultureInfo.InvariantCulture);
            job.Remove("dayOffset");
            job.Remove("time");
            job["appointment"] = Json.Date(appointment);
            if (Json.Get(job, "completed")?.Type == JTokenType.Boolean)
                job["completed"] = (bool)job["completed"] ? new JValue(Json.Date(appointment.AddMinutes(Json.Int(job, "duration") ?? 60))) : JValue.CreateNull();
            job["updated"] = Json.Date(now.AddHours(-1));

            var client = Json.ById(Clients, Json.Str(job, "clientID"));
            if (client != null)
            {
                job["client"] = client.DeepClone();
                job["contact"] = Json.ById(client["contacts"], Json.Str(job, "contactID"))?.DeepClone();
                job["location"] = Json.ById(client["locations"], Json.Str(job, "locationID"))?.DeepClone();
                job.Remove("clientID"); job.Remove("contactID"); job.Remove("locationID");
            }
            var companyServices = Json.ById(Companies, Json.Str(job, "companyID"))?["services"];
            foreach (var service in Json.Arr(job, "services").OfType<JObject>())
            {
                if (Json.Str(service, "serviceID") is string serviceID)
                {
                    service["companyService"] = Json.ById(companyServices, serviceID)?.DeepClone();
                    service.Remove("serviceID");
                }
                foreach (var task in Json.Arr(service, "tasks").OfType<JObject>()) Json.Arr(task, "notes");
                Json.Arr(service, "completedTasks");
            }
            foreach (var note in Json.Arr(job, "notes").OfType<JObject>())
                if (Json.Get(note, "timeStamp") == null) note["timeStamp"] = Json.Date(now.AddHours(-2));
            var defaults = new JObject
            {
                ["createdBy"] = 2, ["due"] = null, ["startedAt"] = null, ["completed"] = null, ["isActive"] = false, ["paid"] = false,
                ["sentInvoice"] = false, ["clientApproved"] = false, ["signature"] = null, ["tasks"] = new JArray(),
                ["assignees"] = new JArray(Json.Int(job, "assignedUserID") ?? 0),
            };
            foreach (var p in defaults.Properties())
                if (Json.Get(job, p.Name) == null) job[p.Name] = p.Value.DeepClone();
        }

        public string NewSession(int userID)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            Sessions[token] = userID;
            return token;
        }

        public bool HasSession(string sessionHeader, string authorizationHeader)
        {
            var bearer = authorizationHeader?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true ? authorizationHeader.Substring(7).Trim() : null;
            return (sessionHeader != null && Sessions.ContainsKey(sessionHeader.Trim())) || (bearer != null && Sessions.ContainsKey(bearer));
        }

        public JArray EmployerDetails(int userID)
        {
            var list = new JArray();
            foreach (var e in Employment.OfType<JObject>().Where(e => Json.Int(e, "userID") == userID))
            {
                var company = Json.ById(Companies, Json.Str(e, "companyID"));
                var dto = (JObject)e.DeepClone();
                dto.Remove("userID");
                dto.Remove("companyID");
                dto.AddFirst(new JProperty("company", new JObject { ["id"] = company?["id"], ["name"] = company?["name"], ["imageURL"] = company?["imageURL"] }));
                list.Add(dto);
            }
            return list;
        }

        public IEnumerable<int> CompanyIDs(int userID) =>
            Employment.OfType<JObject>().Where(e => Json.Int(e, "userID") == userID).Select(e => Json.Int(e, "companyID") ?? 0).Distinct();

        public JObject SaveFile(byte[] bytes, string jobID, string baseUrl)
        {
            var id = Json.NewId("ATT-");
            Files[id] = bytes;
            return new JObject
            {
                ["id"] = id, ["jobID"] = jobID, ["mimeType"] = "image/jpg", ["size"] = bytes.Length, ["uploaded"] = true, ["url"] = baseUrl + "/files/" + id,
            };
        }

        // Finds a note in any job or bid.
        public JObject FindNote(string noteID) =>
            Jobs.Concat(Bids).OfType<JObject>().Select(o => Json.ById(Json.Get(o, "notes"), noteID)).FirstOrDefault(n => n != null);

        // Finds a child in owner[listName]; tasks are also looked for inside the owner's services.
        public static JObject FindChild(JObject owner, string listName, string id)
        {
            var child = Json.ById(Json.Get(owner, listName), id);
            if (child != null || listName != "tasks") return child;
            return (Json.Get(owner, "services") as JArray)?.OfType<JObject>()
                .SelectMany(s => new[] { Json.Get(s, "tasks"), Json.Get(s, "completedTasks") })
                .Select(list => Json.ById(list, id)).FirstOrDefault(t => t != null);
        }

        public static (JArray Items, bool LastPage) Page(IEnumerable<JToken> all, int page, int size)
        {
            var list = all.ToList();
            size = Math.Max(size, 1);
            page = Math.Max(page, 0);
            return (new JArray(list.Skip(page * size).Take(size).Select(t => t.DeepClone())), (page + 1) * size >= list.Count);
        }
    }
}
