/*
 * Wraps the server's REST API behind one shared HttpClient. Every public call goes through Request
 * or Request<T>, which serialize the body to JSON, send it through SendAsync with the bearer
 * token, and read the answer. SendAsync clears LastError before each request and fills it only
 * when the server answers with an error status, so callers can tell a refused request (LastError
 * set) from no connection (LastError null). The token is read from the application properties at
 * construction, replaced by Login or RefreshAccessToken, and written back only when
 * PersistAccessToken is called. LastError is a single field, so it describes whichever request set
 * it last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FastTrack_Mobile.Config;
using FastTrack_Mobile.Model.ApiResult;
using Newtonsoft.Json;

namespace FastTrack_Mobile.Service
{
    /// <summary>
    /// The FastTrack server's API. Every call answers null (or a null bool?) on failure; LastError
    /// then holds the server's error answer, or stays null when no answer came (offline).
    /// </summary>
    public class FTApiService
    {
        /// <summary>
        /// Lazy creates the service on first use, and the token is read from Application.Current at
        /// that moment; before the application exists, the service starts without a token.
        /// </summary>
        public static FTApiService Instance => _sharedService.Value;
        private static readonly Lazy<FTApiService> _sharedService = new Lazy<FTApiService>(() => new FTApiService());

        /// <summary>
        /// The key under which the token is kept in the application's property dictionary; both the
        /// constructor and PersistAccessToken use it.
        /// </summary>
        private const string AccessTokenKey = "AccessToken";

        /// <summary>
        /// Every request gives up after 30 seconds. The TaskCanceledException that follows is
        /// caught in SendAsync and counts as no answer.
        /// </summary>
        private readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Reads back the token that PersistAccessToken stored.
        /// </summary>
        public FTApiService()
        {
            var properties = Xamarin.Forms.Application.Current?.Properties;
            if (properties != null && properties.TryGetValue(AccessTokenKey, out var token))
            {
                // A stored value that is not a string leaves the token null.
                AccessToken = token as string;
            }
        }

        private string AccessToken { get; set; }

        /// <summary>
        /// Only says that a token is held, not that the server still accepts it; RefreshAccessToken
        /// is the call that finds out.
        /// </summary>
        public bool IsAuthorized => !string.IsNullOrEmpty(AccessToken);

        public FTApiError LastError { get; private set; }

        public void PersistAccessToken(IDictionary<string, object> properties)
        {
            // Stores null after ClearAccessToken, so a logout is written the same way as a login.
            properties[AccessTokenKey] = AccessToken;
        }

        public void ClearAccessToken()
        {
            // Forgets only the token in memory; the stored copy stays until PersistAccessToken
            // runs again.
            AccessToken = null;
        }

        #region plumbing

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content)
        {
            // Reset first, so an error from an earlier call never describes this one.
            LastError = null;
            try
            {
                // The base URL loses any trailing slash and every path starts with one, so a base
                // ending in '/' and the path '/api/ping' join with a single slash.
                var request = new HttpRequestMessage(method, ApiConfig.BaseUrl.TrimEnd('/') + path) { Content = content };
                if (IsAuthorized)
                {
                    // Added whenever a token is held, so Login and RefreshAccessToken also carry
                    // any current token.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
                }
                var response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    var body = await response.Content.ReadAsStringAsync();
                    FTApiError error = null;
                    try
                    {
                        // A JSON body is read into FTApiError, while a body that does not parse,
                        // or the literal null, leaves error null and the whole body becomes the
                        // message.
                        error = JsonConvert.DeserializeObject<FTApiError>(body);
                    }
                    catch (JsonException)
                    {
                    }
                    LastError = error ?? new FTApiError { Message = body };
                    // The HTTP status always overrides any StatusCode read from the body, so
                    // checks for 401 can rely on it.
                    LastError.StatusCode = (int)response.StatusCode;
                    return null;
                }
                // The caller owns the successful response and reads its content.
                return response;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException || e is NullReferenceException || e is UriFormatException)
            {
                // No answer: LastError stays null, so callers treat this as offline.
                Console.WriteLine(e.Message);
                return null;
            }
        }

        private static HttpContent Json(object body)
        {
            // A null body sends no content at all, rather than the JSON literal null.
            return body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Null means no answer, an error status, a body that does not parse, or a JSON null body.
        /// In the last two cases LastError stays null even though the server answered.
        /// </summary>
        private async Task<T> Request<T>(HttpMethod method, string path, object body = null) where T : class
        {
            var response = await SendAsync(method, path, Json(body));
            if (response == null)
                return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
            catch (JsonException e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        private async Task<bool?> Request(HttpMethod method, string path, object body = null)
        {
            var response = await SendAsync(method, path, Json(body));
            // Any success status answers true whatever the body holds; failures answer null, never
            // false.
            return response == null ? (bool?)null : true;
        }

        /// <summary>
        /// Null becomes an empty segment, so a null world id requests the path with nothing after
        /// the last slash.
        /// </summary>
        private static string Escape(string value) => Uri.EscapeDataString(value ?? "");

        #endregion

        #region session

        /// <summary>
        /// Logs in and keeps the token; answers the user.
        /// </summary>
        public async Task<FTApiUserInfo> Login(string name, string password)
        {
            // The anonymous object serializes with the parameter names as JSON keys, here name and
            // password.
            var login = await Request<FTApiLogin>(HttpMethod.Post, "/api/login", new { name, password });
            // An answer without a token keeps the old token and answers null, possibly with
            // LastError null.
            if (login?.Token == null)
                return null;
            AccessToken = login.Token;
            return login.User;
        }

        /// <summary>
        /// True when the server issued a new token, false when it refused the current one, null
        /// when no answer came.
        /// </summary>
        public async Task<bool?> RefreshAccessToken()
        {
            var login = await Request<FTApiLogin>(HttpMethod.Post, "/api/token/refresh");
            if (login?.Token != null)
            {
                AccessToken = login.Token;
                return true;
            }
            // Only a 401 counts as a refusal; any other error status, such as 500, answers null
            // like no connection.
            if (LastError?.StatusCode == 401)
                return false;
            return null;
        }

        /// <summary>
        /// Whether the server answers at all.
        /// </summary>
        public async Task<bool> Ping()
        {
            // An error answer still shows that the server is reachable, so a 404 or 500 gives
            // true; only no answer gives false.
            return await Request(HttpMethod.Get, "/api/ping") == true || LastError != null;
        }

        #endregion

        #region users

        public Task<List<FTApiUserInfo>> UserList() => Request<List<FTApiUserInfo>>(HttpMethod.Get, "/api/users");

        public Task<FTApiUserInfo> UserInfo(long userId) => Request<FTApiUserInfo>(HttpMethod.Get, $"/api/users/{userId}");

        /// <summary>
        /// The new user gets the default password, in the group when one is given.
        /// </summary>
        public Task<FTApiUserInfo> UserNew(string name, string fullName, long? groupId = null) =>
            Request<FTApiUserInfo>(HttpMethod.Post, "/api/users", new { name, fullName, groupId });

        /// <summary>
        /// The body carries only fullName; the user id in the path picks the user.
        /// </summary>
        public Task<bool?> UserUpdate(long userId, string fullName) => Request(HttpMethod.Put, $"/api/users/{userId}", new { fullName });

        public Task<bool?> UprankUser(long userId) => Request(HttpMethod.Post, $"/api/users/{userId}/uprank");

        public Task<bool?> DownrankUser(long userId) => Request(HttpMethod.Post, $"/api/users/{userId}/downrank");

        public Task<bool?> EnableObjectAssignmentForUser(long userId) => Request(HttpMethod.Post, $"/api/users/{userId}/assignment/enable");

        public Task<bool?> DisableObjectAssignmentForUser(long userId) => Request(HttpMethod.Post, $"/api/users/{userId}/assignment/disable");

        public Task<bool?> ResetUserPassword(long userId) => Request(HttpMethod.Post, $"/api/users/{userId}/password/reset");

        public Task<bool?> DeleteUser(long userId) => Request(HttpMethod.Delete, $"/api/users/{userId}");

        #endregion

        #region user groups

        public Task<List<FTApiUserGroup>> UserGroupList() => Request<List<FTApiUserGroup>>(HttpMethod.Get, "/api/usergroups");

        public Task<FTApiUserGroup> UserGroupInfo(long groupId) => Request<FTApiUserGroup>(HttpMethod.Get, $"/api/usergroups/{groupId}");

        public Task<FTApiUserGroup> UserGroupNew(string name) => Request<FTApiUserGroup>(HttpMethod.Post, "/api/usergroups", new { name });

        public Task<bool?> UserGroupDelete(long groupId) => Request(HttpMethod.Delete, $"/api/usergroups/{groupId}");

        public Task<bool?> UserGroupAddUser(long userId, long groupId) => Request(HttpMethod.Post, $"/api/usergroups/{groupId}/users/{userId}");

        public Task<bool?> UserGroupUpdateDescription(long groupId, string description) =>
            Request(HttpMethod.Put, $"/api/usergroups/{groupId}/description", new { description });

        /// <summary>
        /// The enum value goes into the path through ToString, so it appears by name; a value
        /// without a name appears as its number.
        /// </summary>
        public Task<bool?> UserGroupAuthorize(long groupId, long taskId, FTApiUserGroupAuthorization.AuthorizationType type) =>
            Request(HttpMethod.Post, $"/api/usergroups/{groupId}/authorizations/{taskId}/{type}");

        public Task<bool?> UserGroupUnauthorize(long groupId, long taskId, FTApiUserGroupAuthorization.AuthorizationType type) =>
            Request(HttpMethod.Delete, $"/api/usergroups/{groupId}/authorizations/{taskId}/{type}");

        /// <summary>
        /// Gives the group read and write rights on every task.
        /// </summary>
        public Task<bool?> UserGroupAuthorizeAll(long groupId) => Request(HttpMethod.Post, $"/api/usergroups/{groupId}/authorizations");

        public Task<bool?> UserGroupUnauthorizeAll(long groupId) => Request(HttpMethod.Delete, $"/api/usergroups/{groupId}/authorizations");

        #endregion

        #region tasks

        public Task<List<FTApiTask>> TaskListFull() => Request<List<FTApiTask>>(HttpMethod.Get, "/api/tasks");

        public Task<FTApiTask> TaskInfo(long taskId) => Request<FTApiTask>(HttpMethod.Get, $"/api/tasks/{taskId}");

        public Task<FTApiTask> TaskNew(string name) => Request<FTApiTask>(HttpMethod.Post, "/api/tasks", new { name });

        public Task<bool?> TaskDelete(long taskId) => Request(HttpMethod.Delete, $"/api/tasks/{taskId}");

        /// <summary>
        /// Sent as PUT with no body, because the ids in the path carry all the data.
        /// </summary>
        public Task<bool?> TaskSetObjectGroup(long taskId, long groupId) => Request(HttpMethod.Put, $"/api/tasks/{taskId}/group/{groupId}");

        public Task<bool?> TaskSetObjectType(long taskId, long typeId) => Request(HttpMethod.Put, $"/api/tasks/{taskId}/type/{typeId}");

        #endregion

        #region activities

        public Task<List<FTApiActivity>> ActivityList() => Request<List<FTApiActivity>>(HttpMethod.Get, "/api/activities");

        public Task<FTApiActivity> ActivityInfo(long activityId) => Request<FTApiActivity>(HttpMethod.Get, $"/api/activities/{activityId}");

        public Task<FTApiActivity> ActivityNew(string name) => Request<FTApiActivity>(HttpMethod.Post, "/api/activities", new { name });

        public Task<bool?> ActivityDelete(long activityId) => Request(HttpMethod.Delete, $"/api/activities/{activityId}");

        public Task<bool?> ActivityAddStartingTask(long activityId, long taskId) => Request(HttpMethod.Post, $"/api/activities/{activityId}/starting/{taskId}");

        public Task<bool?> ActivityRemoveStartingTask(long activityId, long taskId) => Request(HttpMethod.Delete, $"/api/activities/{activityId}/starting/{taskId}");

        public Task<bool?> ActivityAddEndingTask(long activityId, long taskId) => Request(HttpMethod.Post, $"/api/activities/{activityId}/ending/{taskId}");

        public Task<bool?> ActivityRemoveEndingTask(long activityId, long taskId) => Request(HttpMethod.Delete, $"/api/activities/{activityId}/ending/{taskId}");

        #endregion

        #region locations

        public Task<List<FTApiLocation>> LocationList() => Request<List<FTApiLocation>>(HttpMethod.Get, "/api/locations");

        public Task<FTApiLocation> LocationNew(string name, double latitude, double longitude, double radius) =>
            Request<FTApiLocation>(HttpMethod.Post, "/api/locations", new { name, latitude, longitude, radius });

        public Task<bool?> LocationDelete(long locationId) => Request(HttpMethod.Delete, $"/api/locations/{locationId}");

        #endregion

        #region object types

        public Task<List<FTApiObjectTypeShort>> ObjectTypeList() => Request<List<FTApiObjectTypeShort>>(HttpMethod.Get, "/api/objecttypes");

        public Task<FTApiObjectType> ObjectTypeInfo(long typeId) => Request<FTApiObjectType>(HttpMethod.Get, $"/api/objecttypes/{typeId}");

        public Task<FTApiObjectTypeShort> ObjectTypeNew(string name, bool isParentObject) =>
            Request<FTApiObjectTypeShort>(HttpMethod.Post, "/api/objecttypes", new { name, isParentObject });

        /// <summary>
        /// Without force, a type that objects or groups still use is not deleted.
        /// </summary>
        public Task<bool?> ObjectTypeDelete(long typeId, bool force) => Request(HttpMethod.Delete, $"/api/objecttypes/{typeId}?force={force}");

        /// <summary>
        /// The list data is serialized to a JSON string and then placed inside the JSON body, so it
        /// arrives as a string field; without data that field is null.
        /// </summary>
        public Task<FTApiObjectTypeParameter> ObjectTypeParameterNew(long typeId, string name, FTApiObjectTypeParameter.ParameterType type, FTApiDataCategory data = null) =>
            Request<FTApiObjectTypeParameter>(HttpMethod.Post, $"/api/objecttypes/{typeId}/parameters", new { name, type, data = data == null ? null : JsonConvert.SerializeObject(data) });

        /// <summary>
        /// Replaces a list parameter's entries with the given tree.
        /// </summary>
        public Task<bool?> ObjectTypeParameterUpdateData(long typeId, long parameterId, FTApiDataCategory data) =>
            Request(HttpMethod.Put, $"/api/objecttypes/{typeId}/parameters/{parameterId}/data", new { data = JsonConvert.SerializeObject(data) });

        #endregion

        #region object groups

        public Task<List<FTApiObjectGroupShort>> ObjectGroupList() => Request<List<FTApiObjectGroupShort>>(HttpMethod.Get, "/api/objectgroups");

        /// <summary>
        /// The group with the page of its objects from offset on, at most count of them; a negative
        /// argument means from the start and all.
        /// </summary>
        public Task<FTApiObjectGroup> ObjectGroupInfo(long groupId, int offset, int count) =>
            Request<FTApiObjectGroup>(HttpMethod.Get, $"/api/objectgroups/{groupId}?offset={offset}&count={count}");

        public Task<FTApiObjectGroupShort> ObjectGroupNew(string name, long typeId) =>
            Request<FTApiObjectGroupShort>(HttpMethod.Post, "/api/objectgroups", new { name, typeId });

        /// <summary>
        /// Without force, a group that still holds objects is not deleted.
        /// </summary>
        public Task<bool?> ObjectGroupDelete(long groupId, bool force) => Request(HttpMethod.Delete, $"/api/objectgroups/{groupId}?force={force}");

        /// <summary>
        /// The position goes along with the move; null coordinates are written as JSON null.
        /// </summary>
        public Task<bool?> ObjectGroupMoveObjects(long fromGroupId, long toGroupId, double? latitude, double? longitude) =>
            Request(HttpMethod.Post, $"/api/objectgroups/{fromGroupId}/move/{toGroupId}", new { latitude, longitude });

        public Task<bool?> ObjectGroupAddLinkedGroup(long groupId, long linkedGroupId) => Request(HttpMethod.Post, $"/api/objectgroups/{groupId}/links/{linkedGroupId}");

        public Task<bool?> ObjectGroupRemoveLinkedGroup(long groupId, long linkedGroupId) => Request(HttpMethod.Delete, $"/api/objectgroups/{groupId}/links/{linkedGroupId}");

        #endregion

        #region objects

        public Task<FTApiWorldObject> ObjectInfo(long objectId) => Request<FTApiWorldObject>(HttpMethod.Get, $"/api/objects/{objectId}");

        /// <summary>
        /// An unknown world id answers null with a 404 in LastError.
        /// </summary>
        public Task<FTApiWorldObject> ObjectInfoByWorldId(string worldId) => Request<FTApiWorldObject>(HttpMethod.Get, $"/api/objects/byworldid/{Escape(worldId)}");

        /// <summary>
        /// Loads the object again into the given instance; false when it could not be loaded.
        /// </summary>
        public async Task<bool> ObjectRefresh(FTApiWorldObject worldObject)
        {
            // Calls SendAsync directly because the answer is merged into the existing instance
            // instead of creating a new one; worldObject must not be null, since its InternalId is
            // read first.
            var response = await SendAsync(HttpMethod.Get, $"/api/objects/{worldObject.InternalId}", null);
            if (response == null)
                return false;
            // Replace makes lists and nested objects be swapped for the loaded ones instead of
            // added to, so refreshing twice does not duplicate entries.
            var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
            // A body that does not parse throws JsonException to the caller here, unlike in
            // Request<T>.
            JsonConvert.PopulateObject(await response.Content.ReadAsStringAsync(), worldObject, settings);
            return true;
        }

        /// <summary>
        /// Creates an object in the group, known under the world id, below the parent when one is
        /// given.
        /// </summary>
        public Task<FTApiWorldObject> ObjectNew(string name, long typeId, long groupId, string worldId, string worldIdDescription, long? parentId, double? latitude, double? longitude) =>
            Request<FTApiWorldObject>(HttpMethod.Post, "/api/objects", new { name, typeId, groupId, worldId, worldIdDescription, parentId, latitude, longitude });

        public Task<bool?> ObjectSetGroup(long objectId, long groupId, double? latitude, double? longitude) =>
            Request(HttpMethod.Put, $"/api/objects/{objectId}/group/{groupId}", new { latitude, longitude });

        public Task<bool?> ObjectAddChild(long objectId, long childId, double? latitude, double? longitude) =>
            Request(HttpMethod.Post, $"/api/objects/{objectId}/children/{childId}", new { latitude, longitude });

        public Task<bool?> ObjectRemoveChild(long objectId, long childId, double? latitude, double? longitude) =>
            Request(HttpMethod.Delete, $"/api/objects/{objectId}/children/{childId}", new { latitude, longitude });

        public Task<bool?> ObjectAddWorldId(long objectId, string worldId, string description, double? latitude, double? longitude) =>
            Request(HttpMethod.Post, $"/api/objects/{objectId}/worldids", new { worldId, description, latitude, longitude });

        /// <summary>
        /// EscapeDataString also escapes '/', so a world id containing a slash stays within one
        /// path segment.
        /// </summary>
        public Task<bool?> ObjectRemoveWorldId(long objectId, string worldId, double? latitude, double? longitude) =>
            Request(HttpMethod.Delete, $"/api/objects/{objectId}/worldids/{Escape(worldId)}", new { latitude, longitude });

        /// <summary>
        /// The value always travels as a string, whatever the parameter's type.
        /// </summary>
        public Task<bool?> ObjectSetParameterValue(long objectId, long parameterId, string value) =>
            Request(HttpMethod.Put, $"/api/objects/{objectId}/parameters/{parameterId}", new { value });

        /// <summary>
        /// Records a task on the object given by its id or, without one, by its world id.
        /// </summary>
        public Task<bool?> ObjectRecordTask(long? objectId, string worldId, long taskId, double latitude, double longitude, string text, FTApiMediaAttachment[] attachments) =>
            Request(HttpMethod.Post, "/api/taskrecords", new { objectId, worldId, taskId, latitude, longitude, text, attachments });

        #endregion

        #region files

        public async Task<FTApiFile> FileUpload(string filePath)
        {
            try
            {
                // The file is read whole into memory and sent in the form field file under its own
                // file name.
                var content = new MultipartFormDataContent();
                content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath));
                var response = await SendAsync(HttpMethod.Post, "/api/files", content);
                if (response == null)
                    return null;
                // A body that does not parse throws to the caller, because only IOException is
                // caught here.
                return JsonConvert.DeserializeObject<FTApiFile>(await response.Content.ReadAsStringAsync());
            }
            catch (IOException e)
            {
                // A missing or unreadable file answers null with LastError cleared, so it looks
                // the same as no connection.
                Console.WriteLine(e);
                LastError = null;
                return null;
            }
        }

        /// <summary>
        /// Where an uploaded file can be loaded from, for previews.
        /// </summary>
        public string FileUrl(long fileId) => ApiConfig.BaseUrl?.TrimEnd('/') + $"/api/files/{fileId}";

        #endregion
    }
}
