// Stands in for the FastTrack server: its in-memory store, seeded from a JSON file, and the rules
// that several endpoints share (tokens, wire views, moving objects, cascading deletes).
using System.Security.Cryptography;
using System.Text.Json;
using FastTrack_Mobile.Model.ApiResult;
using AuthType = FastTrack_Mobile.Model.ApiResult.FTApiUserGroupAuthorization.AuthorizationType;

namespace FastTrackApi;

internal class User { public long Id; public string Name, Password, FullName; public int Type; public bool Assign; public long? GroupId; }
internal class UserGroup { public long Id; public string Name, Description; public List<(long TaskId, AuthType Type)> Auth = []; }
internal class TaskDef { public long Id; public string Name; public long? TypeId, GroupId; public bool Editable = true; }
internal class Activity { public long Id; public string Name; public List<long> Start = [], End = []; }
internal class ObjType { public long Id; public string Name; public bool IsParent; public List<FTApiObjectTypeParameter> Params = []; }
internal class ObjGroup { public long Id; public string Name; public long TypeId; public List<long> Links = []; }
internal class ActRecord { public long ActivityId; public FTApiActivityRecord Record; }
internal class WorldObj
{
    public long Id, TypeId; public long? GroupId; public string Name, Description;
    public List<FTApiWorldId> WorldIds = []; public List<long> Children = [];
    public List<FTApiTaskRecord> Records = []; public List<ActRecord> Activities = [];
    public SortedDictionary<long, string> Values = [];
}

internal class State
{
    public readonly SemaphoreSlim Gate = new(1, 1);
    public readonly TimeSpan TokenLifetime;
    public readonly Dictionary<string, (long UserId, DateTime Expires)> Tokens = [];
    public readonly SortedDictionary<long, User> Users = [];
    public readonly SortedDictionary<long, UserGroup> UserGroups = [];
    public readonly SortedDictionary<long, TaskDef> Tasks = [];
    public readonly SortedDictionary<long, Activity> Activities = [];
    public readonly SortedDictionary<long, FTApiLocation> Locations = [];
    public readonly SortedDictionary<long, ObjType> Types = [];
    public readonly SortedDictionary<long, ObjGroup> Groups = [];
    public readonly SortedDictionary<long, WorldObj> Objects = [];
    public readonly Dictionary<long, (string Name, byte[] Bytes)> Files = [];
    private readonly Dictionary<string, long> _ids = [];

    public State(string seedPath, TimeSpan tokenLifetime)
    {
        TokenLifetime = tokenLifetime;
        if (!File.Exists(seedPath)) throw new FileNotFoundException("seed file not found: " + seedPath);
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(FastTrackServer.Json) { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) ?? new Seed();
        foreach (var g in seed.UserGroups ?? [])
            UserGroups.Add(Id("usergroup", g.GroupId), new UserGroup { Id = _ids["usergroup"], Name = g.Name, Description = g.Description });
        foreach (var t in seed.Tasks ?? [])
            Tasks.Add(Id("task", t.TaskId), new TaskDef { Id = _ids["task"], Name = t.Name, Editable = t.EditableInApp });
        foreach (var u in seed.Users ?? [])
        {
            if (u.GroupId != null && !UserGroups.ContainsKey(u.GroupId.Value)) throw new ArgumentException($"seed: user {u.Name} names unknown group {u.GroupId}");
            Users.Add(Id("user", u.UserId), new User { Id = _ids["user"], Name = u.Name, Password = u.Password, FullName = u.FullName, Type = u.Type, Assign = u.ObjectAssignmentEnabled, GroupId = u.GroupId });
        }
        foreach (var t in seed.ObjectTypes ?? [])
            Types.Add(Id("type", t.TypeId), new ObjType { Id = _ids["type"], Name = t.Name, IsParent = t.IsParentObject });
        foreach (var g in seed.ObjectGroups ?? [])
        {
            if (!Types.ContainsKey(g.TypeId)) throw new ArgumentException($"seed: object group {g.Name} names unknown type {g.TypeId}");
            Groups.Add(Id("group", g.GroupId), new ObjGroup { Id = _ids["group"], Name = g.Name, TypeId = g.TypeId });
        }
        // Objects are made by the server's own POST /api/objects, as an admin makes them, and then
        // get their description, which no call writes.
        foreach (var o in seed.Objects ?? [])
        {
            var r = new Req(this, null, JsonSerializer.Serialize(o)) { Me = new User { Type = FTApiUserInfo.TYPE_ADMIN } };
            try { Objects[Endpoints.ObjectNew(r).InternalId].Description = r.Get<string>("description"); }
            catch (ApiError e) { throw new ArgumentException("seed: " + e.Message); }
        }
    }

    private class Seed
    {
        public List<FTApiUserGroup> UserGroups { get; set; }
        public List<SeedUser> Users { get; set; }
        public List<FTApiTask> Tasks { get; set; }
        public List<FTApiObjectTypeShort> ObjectTypes { get; set; }
        public List<SeedObjGroup> ObjectGroups { get; set; }
        public List<JsonElement> Objects { get; set; }
    }

    private class SeedUser : FTApiUserInfo { public string Password { get; set; } public long? GroupId { get; set; } }

    private class SeedObjGroup : FTApiObjectGroupShort { public long TypeId { get; set; } }

    /// <summary>The next id of a kind; a wanted (seeded) id is taken when given.</summary>
    public long Id(string kind, long? wanted = null)
    {
        var last = _ids.GetValueOrDefault(kind);
        var id = wanted > 0 ? wanted.Value : last + 1;
        _ids[kind] = Math.Max(last, id);
        return id;
    }

    public static ApiError Err(int status, string message) => new(status, message);
    public static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    public static string Name(string name, string what) => string.IsNullOrWhiteSpace(name) ? throw Err(400, what + ": Name fehlt") : name.Trim();

    public static T Find<T>(SortedDictionary<long, T> map, long id, string what) =>
        map.TryGetValue(id, out var v) ? v : throw Err(404, $"{what} {id} nicht gefunden");

    // ---- tokens

    public string Issue(User u)
    {
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        Tokens[token] = (u.Id, DateTime.UtcNow + TokenLifetime);
        return token;
    }

    public string Bearer(HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : null;
    }

    /// <summary>The logged-in user of the request; 401 without a valid token, 403 when admin is needed.</summary>
    public User Auth(HttpContext c, bool admin = false)
    {
        var token = Bearer(c);
        if (token == null || !Tokens.TryGetValue(token, out var t)) throw Err(401, "Nicht angemeldet");
        if (t.Expires < DateTime.UtcNow || !Users.TryGetValue(t.UserId, out var u))
        {
            Tokens.Remove(token);
            throw Err(401, "Anmeldung abgelaufen");
        }
        if (admin && u.Type != FTApiUserInfo.TYPE_ADMIN) throw Err(403, "Nur für Administratoren");
        return u;
    }

    // ---- wire views

    public FTApiUserGroup GroupLight(UserGroup g) => g == null ? null : new() { GroupId = g.Id, Name = g.Name, Description = g.Description };

    public FTApiUserInfo UserView(User u) => new()
    {
        UserId = u.Id, Name = u.Name, FullName = u.FullName, Type = u.Type, ObjectAssignmentEnabled = u.Assign,
        Group = GroupLight(u.GroupId is long g ? UserGroups.GetValueOrDefault(g) : null)
    };

    public FTApiUserGroup GroupView(UserGroup g)
    {
        var v = GroupLight(g);
        v.Users = Users.Values.Where(u => u.GroupId == g.Id).Select(UserView).ToList();
        v.Authorizations = g.Auth.Where(a => Tasks.ContainsKey(a.TaskId))
            .Select(a => new FTApiUserGroupAuthorization { Task = TaskShort(Tasks[a.TaskId]), Type = a.Type }).ToList();
        return v;
    }

    public FTApiObjectTypeShort TypeShort(long id) => Types.TryGetValue(id, out var t) ? new() { TypeId = t.Id, Name = t.Name, IsParentObject = t.IsParent } : null;

    public FTApiObjectType TypeView(ObjType t) => new() { TypeId = t.Id, Name = t.Name, IsParentObject = t.IsParent, Parameters = t.Params.ToArray() };

    public FTApiObjectGroupShort GroupShort(long? id) =>
        id is long i && Groups.TryGetValue(i, out var g) ? new() { GroupId = g.Id, Name = g.Name, Type = TypeShort(g.TypeId) } : null;

    public FTApiTaskShort TaskShort(TaskDef t) => new() { TaskId = t.Id, Name = t.Name, Type = t.TypeId is long ty ? TypeShort(ty) : null, Group = GroupShort(t.GroupId) };

    public FTApiTask TaskView(TaskDef t) => new() { TaskId = t.Id, Name = t.Name, Type = t.TypeId is long ty ? TypeShort(ty) : null, Group = GroupShort(t.GroupId), EditableInApp = t.Editable };

    public FTApiActivity ActivityView(Activity a) => new()
    {
        ActivityId = a.Id, Name = a.Name,
        StartingTasks = a.Start.Where(Tasks.ContainsKey).Select(id => TaskView(Tasks[id])).ToList(),
        EndingTasks = a.End.Where(Tasks.ContainsKey).Select(id => TaskView(Tasks[id])).ToList()
    };

    public FTApiWorldObjectChild ChildView(WorldObj o) => new() { InternalId = o.Id, Name = o.Name, Type = TypeShort(o.TypeId) };

    public FTApiObjectGroup GroupInfo(ObjGroup g, int offset, int count)
    {
        var objects = Objects.Values.Where(o => o.GroupId == g.Id).ToList();
        var page = objects.Skip(Math.Max(0, offset));
        return new FTApiObjectGroup
        {
            GroupId = g.Id, Name = g.Name, Type = TypeShort(g.TypeId),
            Links = g.Links.Select(l => GroupShort(l)).Where(l => l != null).ToList(),
            LinkingObjectGroupIds = Groups.Values.Where(x => x.Links.Contains(g.Id)).Select(x => x.Id).ToList(),
            Objects = (count < 0 ? page : page.Take(count)).Select(ChildView).ToList(),
            ObjectCount = objects.Count
        };
    }

    public FTApiWorldObject ObjectView(WorldObj o) => new()
    {
        InternalId = o.Id, Name = o.Name, Description = o.Description, Type = TypeShort(o.TypeId), Group = GroupShort(o.GroupId),
        WorldIds = o.WorldIds.Select(w => new FTApiWorldId { WorldId = w.WorldId, Description = w.Description }).ToArray(),
        Parents = Objects.Values.Where(p => p.Children.Contains(o.Id)).Select(p => new FTApiWorldObjectParent { InternalId = p.Id, Name = p.Name, Type = TypeShort(p.TypeId) }).ToArray(),
        Children = o.Children.Where(Objects.ContainsKey).Select(id => ChildView(Objects[id])).ToArray(),
        TaskRecords = o.Records.ToArray(),
        ActivityRecords = o.Activities.Select(a => a.Record).ToList(),
        ParameterValues = o.Values.Select(v => new FTApiParameterValue { ParameterId = v.Key, Value = v.Value }).ToList()
    };

    // ---- objects

    public WorldObj ByWorldId(string worldId) => Objects.Values.FirstOrDefault(o => o.WorldIds.Any(w => w.WorldId == worldId));

    /// <summary>
    /// Moves the object into the group. Its children that sit in a group linked from the old group
    /// follow into the group linked from the new one that has the same type (and so on down).
    /// </summary>
    public void Move(WorldObj o, ObjGroup to, HashSet<long> seen = null)
    {
        seen ??= [];
        if (!seen.Add(o.Id)) return;
        var from = o.GroupId is long f ? Groups.GetValueOrDefault(f) : null;
        o.GroupId = to.Id;
        if (from == null || from.Id == to.Id) return;
        foreach (var child in o.Children.Where(Objects.ContainsKey).Select(id => Objects[id]).ToList())
        {
            if (child.GroupId is not long cg || !from.Links.Contains(cg) || !Groups.TryGetValue(cg, out var childGroup)) continue;
            var target = to.Links.Where(Groups.ContainsKey).Select(l => Groups[l]).FirstOrDefault(l => l.TypeId == childGroup.TypeId);
            if (target != null) Move(child, target, seen);
        }
    }

    // ---- cascading deletes

    public void DeleteTask(long id)
    {
        Tasks.Remove(id);
        foreach (var g in UserGroups.Values) g.Auth.RemoveAll(a => a.TaskId == id);
        foreach (var a in Activities.Values) { a.Start.Remove(id); a.End.Remove(id); }
    }

    public void DeleteGroup(long id)
    {
        Groups.Remove(id);
        foreach (var g in Groups.Values) g.Links.Remove(id);
        foreach (var o in Objects.Values.Where(o => o.GroupId == id)) o.GroupId = null;
        foreach (var t in Tasks.Values.Where(t => t.GroupId == id).ToList()) DeleteTask(t.Id);
    }

    public void DeleteType(long id)
    {
        foreach (var g in Groups.Values.Where(g => g.TypeId == id).ToList()) DeleteGroup(g.Id);
        foreach (var t in Tasks.Values.Where(t => t.TypeId == id).ToList()) DeleteTask(t.Id);
        var gone = Objects.Values.Where(o => o.TypeId == id).Select(o => o.Id).ToHashSet();
        foreach (var o in gone) Objects.Remove(o);
        foreach (var o in Objects.Values) o.Children.RemoveAll(gone.Contains);
        Types.Remove(id);
    }
}
