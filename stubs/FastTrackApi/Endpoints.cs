// Stands in for the FastTrack server: request plumbing (who may call, route values, JSON body) and
// the session, user and user-group endpoints.
using System.Text.Json;
using FastTrack_Mobile.Model.ApiResult;
using static FastTrackApi.State;
using AuthType = FastTrack_Mobile.Model.ApiResult.FTApiUserGroupAuthorization.AuthorizationType;

namespace FastTrackApi;

/// <summary>Who may call an endpoint.</summary>
internal enum Need { Anyone, User, Admin, SelfOrAdmin }

/// <summary>One request: the state, the caller and the JSON body, read by property name in any case.</summary>
internal sealed class Req(State s, HttpContext c, string body)
{
    public readonly State S = s;
    public readonly HttpContext C = c;
    public User Me;
    private JsonElement? _body;

    public long Id(string name = "id") => long.Parse((string)C.Request.RouteValues[name]);

    public bool Force => bool.TryParse(C.Request.Query["force"], out var f) && f;

    public int Query(string name, int fallback) => int.TryParse(C.Request.Query[name], out var v) ? v : fallback;

    /// <summary>A property of the JSON body; default when missing or null, 400 when of the wrong kind.</summary>
    public T Get<T>(string name)
    {
        try
        {
            _body ??= string.IsNullOrWhiteSpace(body) ? default(JsonElement) : JsonDocument.Parse(body).RootElement;
            if (_body.Value.ValueKind != JsonValueKind.Object) return default;
            foreach (var p in _body.Value.EnumerateObject())
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    return p.Value.ValueKind == JsonValueKind.Null ? default : p.Value.Deserialize<T>(FastTrackServer.Json);
            return default;
        }
        catch (Exception e) when (e is JsonException || e is InvalidOperationException) { throw Err(400, $"Ungültige Anfrage ({name}): {e.Message}"); }
    }
}

internal static partial class Endpoints
{
    public const string DefaultPassword = "fasttrack";

    /// <summary>Maps a route; the handler's answer is sent as JSON, null as an empty 200, an IResult as it is.</summary>
    private static void Map(this WebApplication app, string method, string pattern, Need need, Func<Req, object> handler) =>
        app.MapMethods(pattern, [method], async (State s, HttpContext c) =>
        {
            var r = new Req(s, c, c.Request.HasFormContentType ? null : await new StreamReader(c.Request.Body).ReadToEndAsync());
            if (need != Need.Anyone)
            {
                r.Me = s.Auth(c, need == Need.Admin);
                if (need == Need.SelfOrAdmin && r.Me.Id != r.Id() && r.Me.Type != FTApiUserInfo.TYPE_ADMIN) throw Err(403, "Nur für Administratoren");
            }
            var result = handler(r);
            return result as IResult ?? (result == null ? Results.Ok() : Results.Json(result, FastTrackServer.Json));
        });

    public static void MapSession(WebApplication app)
    {
        app.Map("GET", "/api/ping", Need.Anyone, r => null);

        app.Map("POST", "/api/login", Need.Anyone, r =>
        {
            string name = r.Get<string>("name"), password = r.Get<string>("password");
            var u = r.S.Users.Values.FirstOrDefault(x => !string.IsNullOrEmpty(name) && Same(x.Name, name) && x.Password == password)
                ?? throw Err(401, "Benutzername oder Passwort falsch");
            return new FTApiLogin { Token = r.S.Issue(u), User = r.S.UserView(u) };
        });

        app.Map("POST", "/api/token/refresh", Need.User, r =>
        {
            r.S.Tokens.Remove(r.S.Bearer(r.C));
            return new FTApiLogin { Token = r.S.Issue(r.Me), User = r.S.UserView(r.Me) };
        });

        // ---- users

        app.Map("GET", "/api/users", Need.Admin, r => r.S.Users.Values.Select(r.S.UserView).ToList());

        app.Map("GET", "/api/users/{id:long}", Need.SelfOrAdmin, r => r.S.UserView(Find(r.S.Users, r.Id(), "Benutzer")));

        app.Map("POST", "/api/users", Need.Admin, r =>
        {
            var name = Name(r.Get<string>("name"), "Benutzer");
            var groupId = r.Get<long?>("groupId");
            if (groupId is long g) Find(r.S.UserGroups, g, "Benutzergruppe");
            if (r.S.Users.Values.Any(u => Same(u.Name, name))) throw Err(409, $"Benutzer {name} existiert bereits");
            var user = new User { Id = r.S.Id("user"), Name = name, FullName = r.Get<string>("fullName")?.Trim(), Password = DefaultPassword, GroupId = groupId };
            r.S.Users.Add(user.Id, user);
            return r.S.UserView(user);
        });

        app.Map("PUT", "/api/users/{id:long}", Need.SelfOrAdmin, r => { Find(r.S.Users, r.Id(), "Benutzer").FullName = r.Get<string>("fullName")?.Trim() ?? ""; return null; });

        UserChange(app, "uprank", (r, u) => u.Type = FTApiUserInfo.TYPE_ADMIN);
        UserChange(app, "downrank", (r, u) =>
        {
            if (u.Type == FTApiUserInfo.TYPE_ADMIN && r.S.Users.Values.Count(x => x.Type == FTApiUserInfo.TYPE_ADMIN) == 1)
                throw Err(409, "Der letzte Administrator kann nicht herabgestuft werden");
            u.Type = FTApiUserInfo.TYPE_USER;
        });
        UserChange(app, "assignment/enable", (r, u) => u.Assign = true);
        UserChange(app, "assignment/disable", (r, u) => u.Assign = false);
        UserChange(app, "password/reset", (r, u) => u.Password = DefaultPassword);

        app.Map("DELETE", "/api/users/{id:long}", Need.Admin, r =>
        {
            var u = Find(r.S.Users, r.Id(), "Benutzer");
            if (u == r.Me) throw Err(409, "Der eigene Benutzer kann nicht gelöscht werden");
            r.S.Users.Remove(u.Id);
            foreach (var t in r.S.Tokens.Where(t => t.Value.UserId == u.Id).ToList()) r.S.Tokens.Remove(t.Key);
            return null;
        });

        // ---- user groups

        app.Map("GET", "/api/usergroups", Need.User, r => r.S.UserGroups.Values.Select(r.S.GroupView).ToList());

        app.Map("GET", "/api/usergroups/{id:long}", Need.User, r => r.S.GroupView(Find(r.S.UserGroups, r.Id(), "Benutzergruppe")));

        app.Map("POST", "/api/usergroups", Need.Admin, r =>
        {
            var name = Name(r.Get<string>("name"), "Benutzergruppe");
            if (r.S.UserGroups.Values.Any(g => Same(g.Name, name))) throw Err(409, $"Benutzergruppe {name} existiert bereits");
            var group = new UserGroup { Id = r.S.Id("usergroup"), Name = name, Description = "" };
            r.S.UserGroups.Add(group.Id, group);
            return r.S.GroupView(group);
        });

        app.Map("DELETE", "/api/usergroups/{id:long}", Need.Admin, r =>
        {
            var g = Find(r.S.UserGroups, r.Id(), "Benutzergruppe");
            r.S.UserGroups.Remove(g.Id);
            foreach (var u in r.S.Users.Values.Where(u => u.GroupId == g.Id)) u.GroupId = null;
            return null;
        });

        // A user is in at most one group: adding moves it.
        app.Map("POST", "/api/usergroups/{id:long}/users/{userId:long}", Need.Admin, r =>
        {
            Find(r.S.Users, r.Id("userId"), "Benutzer").GroupId = Find(r.S.UserGroups, r.Id(), "Benutzergruppe").Id;
            return null;
        });

        app.Map("PUT", "/api/usergroups/{id:long}/description", Need.Admin, r =>
        {
            Find(r.S.UserGroups, r.Id(), "Benutzergruppe").Description = r.Get<string>("description") ?? "";
            return null;
        });

        app.Map("POST", "/api/usergroups/{id:long}/authorizations/{taskId:long}/{type}", Need.Admin, r =>
        {
            var (g, a) = Authorization(r);
            if (!g.Auth.Contains(a)) g.Auth.Add(a);
            return null;
        });

        app.Map("DELETE", "/api/usergroups/{id:long}/authorizations/{taskId:long}/{type}", Need.Admin, r =>
        {
            var (g, a) = Authorization(r);
            g.Auth.Remove(a);
            return null;
        });

        app.Map("POST", "/api/usergroups/{id:long}/authorizations", Need.Admin, r =>
        {
            var g = Find(r.S.UserGroups, r.Id(), "Benutzergruppe");
            foreach (var t in r.S.Tasks.Keys)
                foreach (var a in new[] { (t, AuthType.Read), (t, AuthType.Write) })
                    if (!g.Auth.Contains(a)) g.Auth.Add(a);
            return null;
        });

        app.Map("DELETE", "/api/usergroups/{id:long}/authorizations", Need.Admin, r => { Find(r.S.UserGroups, r.Id(), "Benutzergruppe").Auth.Clear(); return null; });
    }

    private static void UserChange(WebApplication app, string action, Action<Req, User> change) =>
        app.Map("POST", $"/api/users/{{id:long}}/{action}", Need.Admin, r => { change(r, Find(r.S.Users, r.Id(), "Benutzer")); return null; });

    /// <summary>The group and the right named by the route; the type is the enum's name (Read, Write).</summary>
    private static (UserGroup Group, (long, AuthType) Right) Authorization(Req r)
    {
        var g = Find(r.S.UserGroups, r.Id(), "Benutzergruppe");
        var task = Find(r.S.Tasks, r.Id("taskId"), "Aufgabe");
        var type = (string)r.C.Request.RouteValues["type"];
        var name = Enum.GetNames<AuthType>().FirstOrDefault(n => Same(n, type)) ?? throw Err(400, $"Unbekannte Berechtigung {type}");
        return (g, (task.Id, Enum.Parse<AuthType>(name)));
    }
}
