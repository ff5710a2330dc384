// Stands in for the FastTrack server: world objects, task records and uploaded files.
using System.Globalization;
using FastTrack_Mobile.Model.ApiResult;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using static FastTrackApi.State;

namespace FastTrackApi;

internal static partial class Endpoints
{
    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    public static void MapObjects(WebApplication app)
    {
        app.Map("GET", "/api/objects/{id:long}", Need.User, r => r.S.ObjectView(Find(r.S.Objects, r.Id(), "Objekt")));

        app.Map("GET", "/api/objects/byworldid/{worldId}", Need.User, r =>
            r.S.ObjectView(r.S.ByWorldId(LastSegment(r.C)) ?? throw Err(404, $"Kein Objekt mit der Welt-ID {LastSegment(r.C)}")));

        // Positions sent with object changes are accepted and not kept.
        app.Map("POST", "/api/objects", Need.User, ObjectNew);

        app.Map("PUT", "/api/objects/{id:long}/group/{groupId:long}", Need.User, r =>
        {
            var o = Find(r.S.Objects, r.Id(), "Objekt");
            var group = Find(r.S.Groups, r.Id("groupId"), "Objektgruppe");
            if (group.TypeId != o.TypeId) throw Err(409, "Die Objektgruppe ist für einen anderen Objekttyp");
            r.S.Move(o, group);
            return null;
        });

        app.Map("POST", "/api/objects/{id:long}/children/{childId:long}", Need.User, r =>
        {
            var (parent, child) = (Find(r.S.Objects, r.Id(), "Objekt"), Find(r.S.Objects, r.Id("childId"), "Objekt"));
            CheckChild(r, parent, child);
            if (!parent.Children.Contains(child.Id)) parent.Children.Add(child.Id);
            return null;
        });

        app.Map("DELETE", "/api/objects/{id:long}/children/{childId:long}", Need.User, r =>
        {
            var (parent, child) = (Find(r.S.Objects, r.Id(), "Objekt"), Find(r.S.Objects, r.Id("childId"), "Objekt"));
            CheckChild(r, parent, null);
            return parent.Children.Remove(child.Id) ? null : throw Err(404, $"Objekt {child.Id} ist kein Kind von Objekt {parent.Id}");
        });

        // A world id names one object at most.
        app.Map("POST", "/api/objects/{id:long}/worldids", Need.User, r =>
        {
            var o = Find(r.S.Objects, r.Id(), "Objekt");
            var worldId = r.Get<string>("worldId");
            if (string.IsNullOrWhiteSpace(worldId)) throw Err(400, "Welt-ID fehlt");
            if (r.S.ByWorldId(worldId) != null) throw Err(409, $"Die Welt-ID {worldId} ist bereits vergeben");
            o.WorldIds.Add(new FTApiWorldId { WorldId = worldId, Description = r.Get<string>("description") });
            return null;
        });

        app.Map("DELETE", "/api/objects/{id:long}/worldids/{worldId}", Need.User, r =>
        {
            var worldId = LastSegment(r.C);
            return Find(r.S.Objects, r.Id(), "Objekt").WorldIds.RemoveAll(w => w.WorldId == worldId) > 0 ? null
                : throw Err(404, $"Das Objekt hat die Welt-ID {worldId} nicht");
        });

        // An empty value clears it; a number parameter takes invariant-culture numbers only.
        app.Map("PUT", "/api/objects/{id:long}/parameters/{parameterId:long}", Need.User, r =>
        {
            var o = Find(r.S.Objects, r.Id(), "Objekt");
            var parameter = r.S.Types[o.TypeId].Params.FirstOrDefault(p => p.ParameterId == r.Id("parameterId"))
                ?? throw Err(404, $"Parameter {r.Id("parameterId")} gehört nicht zum Objekttyp");
            var value = r.Get<string>("value");
            if (string.IsNullOrEmpty(value)) o.Values.Remove(parameter.ParameterId);
            else if (parameter.Type == FTApiObjectTypeParameter.ParameterType.Number && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                throw Err(400, $"{value} ist keine Zahl");
            else o.Values[parameter.ParameterId] = value;
            return null;
        });

        // ---- task records: stored newest first; a starting task opens an activity record on the
        // object, an ending task finishes the open one.

        app.Map("POST", "/api/taskrecords", Need.User, r =>
        {
            var worldId = r.Get<string>("worldId");
            var o = (r.Get<long?>("objectId") is long oid ? r.S.Objects.GetValueOrDefault(oid) : null)
                ?? (string.IsNullOrEmpty(worldId) ? null : r.S.ByWorldId(worldId)) ?? throw Err(404, "Objekt nicht gefunden");
            var task = Find(r.S.Tasks, r.Get<long?>("taskId") ?? throw Err(400, "Aufgabe fehlt"), "Aufgabe");
            var attachments = r.Get<FTApiMediaAttachment[]>("attachments") ?? [];
            foreach (var a in attachments)
            {
                if (a == null || !Enum.IsDefined(a.Type)) throw Err(400, "Unbekannte Anlage");
                if (!r.S.Files.ContainsKey(a.Value)) throw Err(400, $"Datei {a.Value} wurde nicht hochgeladen");
            }
            var record = new FTApiTaskRecord
            {
                TaskRecordId = r.S.Id("taskrecord"), TaskId = task.Id, TaskName = task.Name, Time = DateTime.UtcNow,
                UserName = string.IsNullOrWhiteSpace(r.Me.FullName) ? r.Me.Name : r.Me.FullName,
                Latitude = r.Get<double?>("latitude") ?? 0, Longitude = r.Get<double?>("longitude") ?? 0, Text = r.Get<string>("text"), Attachments = attachments
            };
            o.Records.Insert(0, record);
            foreach (var activity in r.S.Activities.Values)
            {
                var open = o.Activities.FirstOrDefault(x => x.ActivityId == activity.Id && !x.Record.Finished);
                if (open != null && activity.End.Contains(task.Id))
                    (open.Record.EndRecord, open.Record.Finished) = (record, true);
                else if (open == null && activity.Start.Contains(task.Id))
                    o.Activities.Insert(0, new ActRecord
                    {
                        ActivityId = activity.Id,
                        Record = new FTApiActivityRecord { ActivityRecordId = r.S.Id("activityrecord"), ActivityName = activity.Name, StartRecord = record }
                    });
            }
            return null;
        });

        // ---- files, kept in memory; loading one needs no token (previews load it by URL)

        app.MapPost("/api/files", async (State s, HttpContext c) =>
        {
            s.Auth(c);
            if (!c.Request.HasFormContentType) throw Err(400, "Erwartet multipart/form-data");
            var file = (await c.Request.ReadFormAsync()).Files.GetFile("file") ?? throw Err(400, "Feld \"file\" fehlt");
            using var buffer = new MemoryStream();
            await file.CopyToAsync(buffer);
            var id = s.Id("file");
            var name = Path.GetFileName(string.IsNullOrEmpty(file.FileName) ? "file" + id : file.FileName);
            s.Files[id] = (name, buffer.ToArray());
            return Results.Json(new FTApiFile { FileId = id, FileName = name }, FastTrackServer.Json);
        });

        app.Map("GET", "/api/files/{id:long}", Need.Anyone, r =>
        {
            var (name, bytes) = r.S.Files.TryGetValue(r.Id(), out var f) ? f : throw Err(404, $"Datei {r.Id()} nicht gefunden");
            return Results.File(bytes, ContentTypes.TryGetContentType(name, out var type) ? type : "application/octet-stream", name);
        });
    }

    /// <summary>Creates an object (POST /api/objects); the seed makes its objects with it too.</summary>
    internal static FTApiWorldObject ObjectNew(Req r)
    {
        var name = Name(r.Get<string>("name"), "Objekt");
        var type = Find(r.S.Types, r.Get<long?>("typeId") ?? throw Err(400, "Objekttyp fehlt"), "Objekttyp");
        var group = r.Get<long?>("groupId") is long g ? Find(r.S.Groups, g, "Objektgruppe") : null;
        var parent = r.Get<long?>("parentId") is long p ? Find(r.S.Objects, p, "Objekt") : null;
        if (group != null && group.TypeId != type.Id) throw Err(409, "Die Objektgruppe ist für einen anderen Objekttyp");
        if (parent != null) CheckChild(r, parent, null);
        var worldId = r.Get<string>("worldId");
        if (!string.IsNullOrWhiteSpace(worldId) && r.S.ByWorldId(worldId) != null) throw Err(409, $"Die Welt-ID {worldId} ist bereits vergeben");
        var o = new WorldObj { Id = r.S.Id("object"), Name = name, TypeId = type.Id, GroupId = group?.Id };
        if (!string.IsNullOrWhiteSpace(worldId)) o.WorldIds.Add(new FTApiWorldId { WorldId = worldId, Description = r.Get<string>("worldIdDescription") });
        r.S.Objects.Add(o.Id, o);
        parent?.Children.Add(o.Id);
        return r.S.ObjectView(o);
    }

    /// <summary>
    /// The request's last path segment, unescaped exactly once from the raw target, so that world ids
    /// holding '/' or '%' arrive as the client escaped them.
    /// </summary>
    private static string LastSegment(HttpContext c)
    {
        var path = (c.Features.Get<IHttpRequestFeature>()?.RawTarget ?? c.Request.Path.Value).Split('?', 2)[0];
        return Uri.UnescapeDataString(path[(path.LastIndexOf('/') + 1)..]);
    }

    /// <summary>Linking needs the object-assignment right (or admin), a parent type and no cycle.</summary>
    private static void CheckChild(Req r, WorldObj parent, WorldObj child)
    {
        if (r.Me.Type != FTApiUserInfo.TYPE_ADMIN && !r.Me.Assign) throw Err(403, "Keine Berechtigung zum Verknüpfen von Objekten");
        if (!r.S.Types[parent.TypeId].IsParent) throw Err(409, "Objekte dieses Typs können keine Kinder haben");
        if (child == null) return;
        if (child == parent) throw Err(409, "Ein Objekt kann nicht mit sich selbst verknüpft werden");
        var below = new Stack<long>(child.Children);
        for (var seen = new HashSet<long>(); below.TryPop(out var id);)
        {
            if (id == parent.Id) throw Err(409, "Die Verknüpfung ergäbe einen Kreis");
            if (seen.Add(id) && r.S.Objects.TryGetValue(id, out var o)) foreach (var k in o.Children) below.Push(k);
        }
    }
}
