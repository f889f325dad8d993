// Stand-in for the GalroVex cloud server: the data, seeded from a JSON file and kept in memory, or in a data file
// when one is given. Guard every use with Lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalroVexCloud
{
    public class CloudStore
    {
        public readonly object Lock = new object();
        public JArray Users, Companies, Employment, Clients, Jobs, TimeClockUsers, Bids, TimeEntries;
        public Dictionary<string, int> Sessions = new Dictionary<string, int>();
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        /// <summary>
        /// Where the server was last seen, kept with the data so that a later run comes back there.
        /// </summary>
        public string BaseUrl;

        string seedFolder;

        /// <summary>
        /// A seed (seed.json) or the data file that Save wrote.
        /// </summary>
        public static CloudStore Load(string path)
        {
            var data = (JObject)Json.Parse(File.ReadAllText(path));
            var s = new CloudStore
            {
                Users = Json.Arr(data, "users"), Companies = Json.Arr(data, "companies"), Employment = Json.Arr(data, "employment"),
                Clients = Json.Arr(data, "clients"), Jobs = Json.Arr(data, "jobs"), TimeClockUsers = Json.Arr(data, "timeClockUsers"),
                Bids = Json.Arr(data, "bids"), TimeEntries = Json.Arr(data, "timeEntries"), BaseUrl = Json.Str(data, "baseUrl"),
                seedFolder = Path.GetDirectoryName(path),
            };
            if (s.BaseUrl == null)
            {
                var now = DateTime.UtcNow;
                foreach (var job in s.Jobs.OfType<JObject>()) s.PrepareSeedJob(job, now);
                return s;
            }
            // Session tokens and file ids are data, not keys: Json.Parse camel-cased them.
            var raw = JObject.Parse(File.ReadAllText(path));
            s.Sessions = raw["sessions"].ToObject<Dictionary<string, int>>();
            s.Files = raw["files"].ToObject<Dictionary<string, string>>().ToDictionary(f => f.Key, f => Convert.FromBase64String(f.Value));
            return s;
        }

        /// <summary>
        /// Writes all of the data, sessions and files included, for Load to read back.
        /// </summary>
        public void Save(string path)
        {
            var data = new JObject
            {
                ["baseUrl"] = BaseUrl, ["users"] = Users, ["companies"] = Companies, ["employment"] = Employment, ["clients"] = Clients,
                ["jobs"] = Jobs, ["timeClockUsers"] = TimeClockUsers, ["bids"] = Bids, ["timeEntries"] = TimeEntries,
                ["sessions"] = JObject.FromObject(Sessions), ["files"] = JObject.FromObject(Files.ToDictionary(f => f.Key, f => Convert.ToBase64String(f.Value))),
            };
            File.WriteAllText(path + ".new", data.ToString(Formatting.None));
            File.Move(path + ".new", path, true);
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
            {
                if (Json.Get(note, "timeStamp") == null) note["timeStamp"] = Json.Date(now.AddHours(-2));
                // A seeded attachment names a file beside the seed; its url gets the server's address at the start.
                if (Json.Get(note, "attachment") is JObject attachment && Json.Str(attachment, "file") is string file)
                {
                    var id = Json.Str(attachment, "id");
                    Files[id] = File.ReadAllBytes(Path.Combine(seedFolder, file));
                    attachment.Remove("file");
                    attachment["jobID"] = job["id"];
                    attachment["size"] = Files[id].Length;
                    attachment["uploaded"] = true;
                    attachment["url"] = "/files/" + id;
                }
            }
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
