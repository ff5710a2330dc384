// Stands in for the FastTrack server: tasks, activities, locations, object types and object groups.
using System.Text.Json;
using FastTrack_Mobile.Model.ApiResult;
using static FastTrackApi.State;

namespace FastTrackApi;

internal static partial class Endpoints
{
    public static void MapCatalog(WebApplication app)
    {
        // ---- tasks

        app.Map("GET", "/api/tasks", Need.User, r => r.S.Tasks.Values.Select(r.S.TaskView).ToList());

        app.Map("GET", "/api/tasks/{id:long}", Need.User, r => r.S.TaskView(Find(r.S.Tasks, r.Id(), "Aufgabe")));

        app.Map("POST", "/api/tasks", Need.Admin, r =>
        {
            // A new task is general until its type or group is set, so its name is checked there:
            // the app refuses a general duplicate itself.
            var task = new TaskDef { Name = Name(r.Get<string>("name"), "Aufgabe") };
            task.Id = r.S.Id("task");
            r.S.Tasks.Add(task.Id, task);
            return r.S.TaskView(task);
        });

        app.Map("DELETE", "/api/tasks/{id:long}", Need.Admin, r => { r.S.DeleteTask(Find(r.S.Tasks, r.Id(), "Aufgabe").Id); return null; });

        // A task belongs to an object group, to an object type, or (neither) is general.
        app.Map("PUT", "/api/tasks/{id:long}/group/{groupId:long}", Need.Admin, r =>
        {
            var t = Find(r.S.Tasks, r.Id(), "Aufgabe");
            var g = Find(r.S.Groups, r.Id("groupId"), "Objektgruppe");
            CheckTaskName(r.S, new TaskDef { Id = t.Id, Name = t.Name, GroupId = g.Id });
            (t.GroupId, t.TypeId) = (g.Id, null);
            return null;
        });

        app.Map("PUT", "/api/tasks/{id:long}/type/{typeId:long}", Need.Admin, r =>
        {
            var t = Find(r.S.Tasks, r.Id(), "Aufgabe");
            var type = Find(r.S.Types, r.Id("typeId"), "Objekttyp");
            CheckTaskName(r.S, new TaskDef { Id = t.Id, Name = t.Name, TypeId = type.Id });
            (t.GroupId, t.TypeId) = (null, type.Id);
            return null;
        });

        // ---- activities

        app.Map("GET", "/api/activities", Need.User, r => r.S.Activities.Values.Select(r.S.ActivityView).ToList());

        app.Map("GET", "/api/activities/{id:long}", Need.User, r => r.S.ActivityView(Find(r.S.Activities, r.Id(), "Aktivität")));

        app.Map("POST", "/api/activities", Need.Admin, r =>
        {
            var name = Name(r.Get<string>("name"), "Aktivität");
            if (r.S.Activities.Values.Any(a => Same(a.Name, name))) throw Err(409, $"Aktivität {name} existiert bereits");
            var activity = new Activity { Id = r.S.Id("activity"), Name = name };
            r.S.Activities.Add(activity.Id, activity);
            return r.S.ActivityView(activity);
        });

        app.Map("DELETE", "/api/activities/{id:long}", Need.Admin, r => { r.S.Activities.Remove(Find(r.S.Activities, r.Id(), "Aktivität").Id); return null; });

        foreach (var kind in new[] { "starting", "ending" })
        {
            List<long> Tasks(Req r)
            {
                var a = Find(r.S.Activities, r.Id(), "Aktivität");
                Find(r.S.Tasks, r.Id("taskId"), "Aufgabe");
                return kind == "starting" ? a.Start : a.End;
            }
            app.Map("POST", $"/api/activities/{{id:long}}/{kind}/{{taskId:long}}", Need.Admin, r =>
            {
                var list = Tasks(r);
                if (!list.Contains(r.Id("taskId"))) list.Add(r.Id("taskId"));
                return null;
            });
            app.Map("DELETE", $"/api/activities/{{id:long}}/{kind}/{{taskId:long}}", Need.Admin, r => { Tasks(r).Remove(r.Id("taskId")); return null; });
        }

        // ---- locations

        app.Map("GET", "/api/locations", Need.User, r => r.S.Locations.Values.ToList());

        app.Map("POST", "/api/locations", Need.Admin, r =>
        {
            var name = Name(r.Get<string>("name"), "Ort");
            double? lat = r.Get<double?>("latitude"), lon = r.Get<double?>("longitude"), radius = r.Get<double?>("radius");
            if (lat is not (>= -90 and <= 90) || lon is not (>= -180 and <= 180)) throw Err(400, "Ungültige Position");
            if (radius is not > 0) throw Err(400, "Der Radius muss größer als 0 sein");
            if (r.S.Locations.Values.Any(l => Same(l.Name, name))) throw Err(409, $"Ort {name} existiert bereits");
            var location = new FTApiLocation { LocationId = r.S.Id("location"), Name = name, Latitude = lat.Value, Longitude = lon.Value, Radius = radius.Value };
            r.S.Locations.Add(location.LocationId, location);
            return location;
        });

        app.Map("DELETE", "/api/locations/{id:long}", Need.Admin, r => { r.S.Locations.Remove(Find(r.S.Locations, r.Id(), "Ort").LocationId); return null; });

        // ---- object types

        app.Map("GET", "/api/objecttypes", Need.User, r => r.S.Types.Keys.Select(r.S.TypeShort).ToList());

        app.Map("GET", "/api/objecttypes/{id:long}", Need.User, r => r.S.TypeView(Find(r.S.Types, r.Id(), "Objekttyp")));

        app.Map("POST", "/api/objecttypes", Need.Admin, r =>
        {
            var name = Name(r.Get<string>("name"), "Objekttyp");
            if (r.S.Types.Values.Any(t => Same(t.Name, name))) throw Err(409, $"Objekttyp {name} existiert bereits");
            var type = new ObjType { Id = r.S.Id("type"), Name = name, IsParent = r.Get<bool>("isParentObject") };
            r.S.Types.Add(type.Id, type);
            return r.S.TypeShort(type.Id);
        });

        // Without force, a type that groups or objects still use stays; with force they go with it.
        app.Map("DELETE", "/api/objecttypes/{id:long}", Need.Admin, r =>
        {
            var id = Find(r.S.Types, r.Id(), "Objekttyp").Id;
            if (!r.Force && (r.S.Groups.Values.Any(g => g.TypeId == id) || r.S.Objects.Values.Any(o => o.TypeId == id)))
                throw Err(409, "Der Objekttyp wird noch von Objektgruppen oder Objekten verwendet");
            r.S.DeleteType(id);
            return null;
        });

        app.Map("POST", "/api/objecttypes/{id:long}/parameters", Need.Admin, r =>
        {
            var type = Find(r.S.Types, r.Id(), "Objekttyp");
            var name = Name(r.Get<string>("name"), "Parameter");
            if (r.Get<FTApiObjectTypeParameter.ParameterType?>("type") is not { } kind || !Enum.IsDefined(kind)) throw Err(400, "Unbekannter Parametertyp");
            var data = r.Get<string>("data");
            if (!string.IsNullOrEmpty(data)) CheckData(data);
            if (type.Params.Any(p => Same(p.Name, name))) throw Err(409, $"Parameter {name} existiert bereits");
            var parameter = new FTApiObjectTypeParameter { ParameterId = r.S.Id("parameter"), Name = name, Type = kind, Data = string.IsNullOrEmpty(data) ? null : data };
            type.Params.Add(parameter);
            return parameter;
        });

        app.Map("PUT", "/api/objecttypes/{id:long}/parameters/{parameterId:long}/data", Need.Admin, r =>
        {
            var parameter = Find(r.S.Types, r.Id(), "Objekttyp").Params.FirstOrDefault(p => p.ParameterId == r.Id("parameterId"))
                ?? throw Err(404, $"Parameter {r.Id("parameterId")} nicht gefunden");
            parameter.Data = CheckData(r.Get<string>("data"));
            return null;
        });

        // ---- object groups

        app.Map("GET", "/api/objectgroups", Need.User, r => r.S.Groups.Keys.Select(id => r.S.GroupShort(id)).ToList());

        app.Map("GET", "/api/objectgroups/{id:long}", Need.User, r =>
            r.S.GroupInfo(Find(r.S.Groups, r.Id(), "Objektgruppe"), r.Query("offset", 0), r.Query("count", -1)));

        app.Map("POST", "/api/objectgroups", Need.Admin, r =>
        {
            var name = Name(r.Get<string>("name"), "Objektgruppe");
            var type = Find(r.S.Types, r.Get<long?>("typeId") ?? throw Err(400, "Objekttyp fehlt"), "Objekttyp");
            if (r.S.Groups.Values.Any(g => Same(g.Name, name))) throw Err(409, $"Objektgruppe {name} existiert bereits");
            var group = new ObjGroup { Id = r.S.Id("group"), Name = name, TypeId = type.Id };
            r.S.Groups.Add(group.Id, group);
            return r.S.GroupShort(group.Id);
        });

        // Without force, a group holding objects stays; with force its objects are left without group.
        app.Map("DELETE", "/api/objectgroups/{id:long}", Need.Admin, r =>
        {
            var id = Find(r.S.Groups, r.Id(), "Objektgruppe").Id;
            if (!r.Force && r.S.Objects.Values.Any(o => o.GroupId == id)) throw Err(409, "Die Objektgruppe enthält noch Objekte");
            r.S.DeleteGroup(id);
            return null;
        });

        app.Map("POST", "/api/objectgroups/{id:long}/move/{toId:long}", Need.User, r =>
        {
            var from = Find(r.S.Groups, r.Id(), "Objektgruppe");
            var to = Find(r.S.Groups, r.Id("toId"), "Objektgruppe");
            if (from.TypeId != to.TypeId) throw Err(409, "Die Objektgruppen haben verschiedene Objekttypen");
            foreach (var o in r.S.Objects.Values.Where(o => o.GroupId == from.Id).ToList()) r.S.Move(o, to);
            return null;
        });

        // Links are directed: this group links to the other.
        app.Map("POST", "/api/objectgroups/{id:long}/links/{linkedId:long}", Need.Admin, r =>
        {
            var (g, linked) = (Find(r.S.Groups, r.Id(), "Objektgruppe"), Find(r.S.Groups, r.Id("linkedId"), "Objektgruppe"));
            if (g == linked) throw Err(409, "Eine Objektgruppe kann nicht mit sich selbst verknüpft werden");
            if (!g.Links.Contains(linked.Id)) g.Links.Add(linked.Id);
            return null;
        });

        app.Map("DELETE", "/api/objectgroups/{id:long}/links/{linkedId:long}", Need.Admin, r =>
        {
            Find(r.S.Groups, r.Id(), "Objektgruppe").Links.Remove(Find(r.S.Groups, r.Id("linkedId"), "Objektgruppe").Id);
            return null;
        });
    }

    /// <summary>Task names are unique within their object type and within their object group.</summary>
    private static TaskDef CheckTaskName(State s, TaskDef task) =>
        s.Tasks.Values.Any(t => t.Id != task.Id && t.TypeId == task.TypeId && t.GroupId == task.GroupId && Same(t.Name, task.Name))
            ? throw Err(409, $"Aufgabe {task.Name} existiert hier bereits") : task;

    /// <summary>List-parameter data is the category tree as a JSON object, held as a string.</summary>
    private static string CheckData(string data)
    {
        try
        {
            using var doc = JsonDocument.Parse(data ?? "");
            return doc.RootElement.ValueKind == JsonValueKind.Object ? data : throw Err(400, "Die Daten sind kein JSON-Objekt");
        }
        catch (JsonException) { throw Err(400, "Die Daten sind kein gültiges JSON"); }
    }
}
