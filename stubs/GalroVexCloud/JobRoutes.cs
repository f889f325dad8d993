// Stand-in for the GalroVex cloud server: job, note, task, photo, signature, bid and file routes.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using static GalroVexCloud.CloudServer;

namespace GalroVexCloud
{
    public static class JobRoutes
    {
        public static void Map(WebApplication app, CloudStore s)
        {
            app.MapPost("/api/jobs/searches", async (HttpRequest req, int? _size, int? _page) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                var lastSync = Json.ParseDate(Json.Get(body, "lastSync"));
                lock (s.Lock)
                {
                    var jobs = s.Jobs.OfType<JObject>()
                        .Where(j => Json.Int(j, "assignedUserID") == Json.Int(body, "assigneeID") && Json.Int(j, "companyID") == Json.Int(body, "companyID"))
                        .Where(j => Json.ParseDate(Json.Get(j, "completed")) == null && Json.Str(j, "completed") == null)
                        .Where(j => lastSync == null || Json.ParseDate(Json.Get(j, "updated")) > lastSync)
                        .OrderBy(j => Json.ParseDate(Json.Get(j, "appointment")) ?? DateTime.MaxValue).ThenBy(j => Json.Str(j, "id"), StringComparer.Ordinal);
                    var (items, last) = CloudStore.Page(jobs, _page ?? 0, _size ?? PageSize);
                    foreach (var job in items.OfType<JObject>()) job["syncOperation"] = "update";
                    return JsonResult(new JObject { ["jobs"] = items, ["lastPage"] = last });
                }
            });

            app.MapPost("/api/jobs", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                lock (s.Lock)
                {
                    body.Remove("syncOperation");
                    Json.Set(body, "updated", Json.Date(DateTime.UtcNow));
                    return Results.Text(Json.Upsert(s.Jobs, body, "J-"));
                }
            });

            app.MapGet("/api/jobs/{jobID}", (string jobID) => { lock (s.Lock) return Found(Json.ById(s.Jobs, jobID), "job"); });

            app.MapPut("/api/jobs/{jobID}", async (HttpRequest req, string jobID) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                lock (s.Lock)
                {
                    var job = Json.ById(s.Jobs, jobID);
                    if (job == null) return NotFound("job");
                    Json.Merge(job, body, true, "syncOperation", "updated");
                    Json.Set(job, "updated", Json.Date(DateTime.UtcNow));
                    return Results.Text(jobID);
                }
            });

            app.MapPut("/api/jobs/{jobID}/schedule", (string jobID) =>
            {
                lock (s.Lock) return Json.ById(s.Jobs, jobID) == null ? NotFound("job") : Results.Text(jobID);
            });

            app.MapGet("/api/jobs/{jobID}/notes", (string jobID) =>
            {
                lock (s.Lock)
                {
                    var job = Json.ById(s.Jobs, jobID);
                    return job == null ? NotFound("job") : JsonResult(new JObject { ["notes"] = Json.Arr(job, "notes") });
                }
            });

            MapChildren(app, s, "/api/jobs", () => s.Jobs, "notes", "notes", "N-");
            MapChildren(app, s, "/api/jobs", () => s.Jobs, "tasks", "tasks", "T-");
            MapChildren(app, s, "/api/bids", () => s.Bids, "notes", "notes", "N-");
            MapChildren(app, s, "/api/bids", () => s.Bids, "jobService", "services", "JS-");

            app.MapGet("/api/notes/{noteID}", (string noteID) => { lock (s.Lock) return Found(s.FindNote(noteID), "note"); });

            app.MapPut("/api/notes/{noteID}", async (HttpRequest req, string noteID) =>
            {
                var body = await Body(req);
                lock (s.Lock)
                {
                    var note = s.FindNote(noteID);
                    if (note == null) return NotFound("note");
                    if (body != null) Json.Merge(note, body, false);
                    return Results.Text(noteID);
                }
            });

            app.MapDelete("/api/notes/{noteID}", (string noteID) =>
            {
                lock (s.Lock)
                {
                    var note = s.FindNote(noteID);
                    note?.Remove();
                    return note == null ? NotFound("note") : Results.Text(noteID);
                }
            });

            app.MapPost("/api/jobs/{jobID}/notes/{noteID}/attachments", (HttpRequest req, string jobID, string noteID) => AddPhoto(req, s, s.Jobs, jobID, noteID));
            app.MapPost("/api/bids/{bidID}/notes/{noteID}/attachments", (HttpRequest req, string bidID, string noteID) => AddPhoto(req, s, s.Bids, bidID, noteID));

            app.MapPost("/api/jobs/{jobID}/signature", async (HttpRequest req, string jobID) =>
            {
                var bytes = await ReadAttachment(req);
                if (bytes == null) return Results.Text("multipart part 'attachment' missing", statusCode: 400);
                lock (s.Lock)
                {
                    var job = Json.ById(s.Jobs, jobID);
                    if (job == null) return NotFound("job");
                    var attachment = s.SaveFile(bytes, jobID, BaseUrl(req));
                    Json.Set(job, "signature", attachment);
                    return JsonResult(attachment);
                }
            });

            app.MapDelete("/api/jobs/{jobID}/signature", (string jobID) =>
            {
                lock (s.Lock)
                {
                    var job = Json.ById(s.Jobs, jobID);
                    if (job == null) return NotFound("job");
                    if (Json.Str(Json.Get(job, "signature") as JObject, "id") is string fileID) s.Files.Remove(fileID);
                    Json.Set(job, "signature", null);
                    return Results.Text(jobID);
                }
            });

            app.MapPost("/api/bids", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                lock (s.Lock)
                {
                    body.Remove("syncOperation");
                    Json.Set(body, "updated", Json.Date(DateTime.UtcNow));
                    return Results.Text(Json.Upsert(s.Bids, body, "B-"));
                }
            });

            app.MapGet("/api/bids/{bidID}", (string bidID) => { lock (s.Lock) return Found(Json.ById(s.Bids, bidID), "bid"); });

            app.MapGet("/files/{id}", (string id) =>
            {
                lock (s.Lock) return s.Files.TryGetValue(id, out var bytes) ? Results.Bytes(bytes, "image/jpeg") : NotFound("file");
            });
        }

        // POST {prefix}/{ownerID}/{segment} and GET/PUT/DELETE {prefix}/{ownerID}/{segment}/{childID}, kept in owner[listName].
        static void MapChildren(WebApplication app, CloudStore s, string prefix, Func<JArray> owners, string segment, string listName, string idPrefix)
        {
            var route = prefix + "/{ownerID}/" + segment;
            app.MapPost(route, async (HttpRequest req, string ownerID) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                lock (s.Lock)
                {
                    var owner = Json.ById(owners(), ownerID);
                    return owner == null ? NotFound(prefix.Substring(5).TrimEnd('s')) : Results.Text(Json.Upsert(Json.Arr(owner, listName), body, idPrefix));
                }
            });
            app.MapGet(route + "/{childID}", (string ownerID, string childID) =>
            {
                lock (s.Lock) return Found(CloudStore.FindChild(Json.ById(owners(), ownerID), listName, childID), segment);
            });
            app.MapPut(route + "/{childID}", async (HttpRequest req, string ownerID, string childID) =>
            {
                var body = await Body(req);
                if (body == null) return BadBody();
                lock (s.Lock)
                {
                    var child = CloudStore.FindChild(Json.ById(owners(), ownerID), listName, childID);
                    if (child == null) return NotFound(segment);
                    Json.Merge(child, body, false);
                    return Results.Text(childID);
                }
            });
            app.MapDelete(route + "/{childID}", (string ownerID, string childID) =>
            {
                lock (s.Lock)
                {
                    var child = CloudStore.FindChild(Json.ById(owners(), ownerID), listName, childID);
                    child?.Remove();
                    return child == null ? NotFound(segment) : Results.Text(childID);
                }
            });
        }

        static async Task<IResult> AddPhoto(HttpRequest req, CloudStore s, JArray owners, string ownerID, string noteID)
        {
            var bytes = await ReadAttachment(req);
            if (bytes == null) return Results.Text("multipart part 'attachment' missing", statusCode: 400);
            lock (s.Lock)
            {
                var owner = Json.ById(owners, ownerID);
                if (owner == null) return NotFound(owners == s.Jobs ? "job" : "bid");
                var notes = Json.Arr(owner, "notes");
                var note = Json.ById(notes, noteID);
                if (note == null) notes.Add(note = new JObject { ["id"] = noteID, ["text"] = null, ["timeStamp"] = Json.Date(DateTime.UtcNow) });
                Json.Set(note, "attachment", s.SaveFile(bytes, ownerID, BaseUrl(req)));
                return JsonResult(note);
            }
        }

        // Returns the bytes of the multipart part named "attachment" (or of the first part); null if not multipart.
        static async Task<byte[]> ReadAttachment(HttpRequest req)
        {
            if (!MediaTypeHeaderValue.TryParse(req.ContentType, out var type)) return null;
            var boundary = HeaderUtilities.RemoveQuotes(type.Boundary).Value;
            if (string.IsNullOrEmpty(boundary)) return null;
            var reader = new MultipartReader(boundary, req.Body);
            byte[] first = null;
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                using var buffer = new MemoryStream();
                await section.Body.CopyToAsync(buffer);
                ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition);
                if (HeaderUtilities.RemoveQuotes(disposition?.Name ?? default).Value == "attachment") return buffer.ToArray();
                first ??= buffer.ToArray();
            }
            return first;
        }

        static string BaseUrl(HttpRequest req) => req.Scheme + "://" + req.Host;

        static IResult Found(JObject item, string what) => item == null ? NotFound(what) : JsonResult(item);
    }
}
