// Stand-in for the CMS backend "MobileService V2" that ServiceClient posts to (CoreConstants.ServiceUrl), which cannot
// be had here. An ASP.NET Core program on 127.0.0.1: POST /Services/V2/api takes a ServiceRequest written with the
// project's own serializer settings (SerializerHelper.Serializer, the SharpSerializer replacement) and answers a
// ServiceResponse for every operation ServiceClient sends, computed from a data folder that it reads and writes:
//   manifest.xml                      the app manifest (AppManifestSerialization XML); lastUpdateDate says when it changed
//   <conference>/<collection>.json    the items of each manifest collection: "Id", "ModifiedAt" (UTC), "Deleted" once
//                                     deleted, and a value per manifest field. A {"en-Us": .., "ru-Ru": ..} object is
//                                     picked by the request's language, {"file": name} is read from that file of the
//                                     folder, an array of strings is joined by new lines, an array of ids is a List(long).
//                                     Keys that are no manifest field stay on the server (participants' "LoginCode",
//                                     "UserName", "Permissions"; areas' "AppointmentsAllowed").
//                                     "~/files/" in a value or the manifest stands for this service's own /files/ address.
//   files/                            files served under /files/ (images, pages); posted photos are added here
//   users.json, votes.json, messages.json, participantMessages.json, appointments.json   what the operations keep
//   GET /MobilePhotos/Image.jpg?width|height=..&file=<url>   the image resizer's address (NORTAREN_MEDIA_URL): hands back
//                                     unresized the file of files/ that the url's last segment names
//   surveyResponses.json              the answers sent to GET /v4/survey/{id}/surveyresponse, the survey service's call
//                                     (SurveyState, NORTAREN_SURVEY_URL), answered {"result_ok": true}
// Start: MobileService <port> [<dataDir>]; without a folder it uses the data folder beside the program. The chat hub
// (ChatHub.cs) listens on CoreConstants.ChatPort, or on the port NORTAREN_CHAT_PORT gives where it is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.SAL;
using QuaroLin.CMS.Nortaren.MobileService.V2.Classes;
using QuaroLin.Nortaren.DataManifest;
using Zenbedex.ZenbedexOperations.Entities;

namespace QuaroLin.CMS.Nortaren.MobileService.V2
{
    public static class MobileServiceHost
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MobileService <port> [<dataDir>]");
                Environment.Exit(2);
            }
            var dataDir = args.Length > 1 ? args[1] : Path.Combine(System.AppContext.BaseDirectory, "data");
            int chatPort;
            if (!int.TryParse(Environment.GetEnvironmentVariable("NORTAREN_CHAT_PORT"), out chatPort)) chatPort = CoreConstants.ChatPort;
            using (var app = Start(int.Parse(args[0]), dataDir, chatPort))
            {
                Console.WriteLine("MobileService: http://127.0.0.1:{0}/Services/V2/api, chat hub http://127.0.0.1:{1}/chat, data {2}", args[0], chatPort, Path.GetFullPath(dataDir));
                app.WaitForShutdown();
            }
        }

        /// <summary>
        /// Starts the service on 127.0.0.1:port over the given data folder, and the chat hub (ChatHub.cs) on chatPort
        /// unless it is 0; dispose the result to stop it.
        /// </summary>
        public static WebApplication Start(int port, string dataDir, int chatPort = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.ConfigureKestrel(o => { o.Listen(IPAddress.Loopback, port); if (chatPort != 0) o.Listen(IPAddress.Loopback, chatPort); });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var service = new ServiceBackend(dataDir);
            builder.Services.AddSingleton(service).AddSignalR();
            var app = builder.Build();

            app.MapPost("/Services/V2/api", async (HttpContext context) =>
            {
                var body = new MemoryStream();
                await context.Request.Body.CopyToAsync(body);
                body.Position = 0;
                var request = (ServiceRequest)SerializerHelper.Serializer.Deserialize(body);
                var response = service.Handle(request, context.Request.Scheme + "://" + context.Request.Host);
                var output = new MemoryStream();
                SerializerHelper.Serializer.Serialize(response, output);
                context.Response.ContentType = "application/octet-stream";
                await context.Response.Body.WriteAsync(output.ToArray());
            });
            app.MapGet("/files/{name}", (string name) =>
            {
                var path = service.FilePath(name);
                return path == null ? Results.NotFound() : Results.File(path, ContentType(path));
            });
            app.MapGet("/MobilePhotos/Image.jpg", (string file) =>
            {
                var path = service.FilePath(file);
                return path == null ? Results.NotFound() : Results.File(path, ContentType(path));
            });
            app.MapGet("/v4/survey/{id}/surveyresponse", (int id, HttpContext context) => Results.Text(service.SurveyResponse(id, context.Request.Query), "application/json"));
            if (chatPort != 0)
                app.MapHub<ChatHub>("/chat").RequireHost("*:" + chatPort);
            app.Start();
            return app;
        }

        private static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".html": return "text/html; charset=utf-8";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }

    public partial class ServiceBackend
    {
        private const string StateNew = "AwaitConfirmation";
        private const string StateApproved = "approved";
        private const string StateFinished = "Finished";

        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        private static readonly Regex LanguageKey = new Regex("^[a-z]{2}-[A-Za-z]{2}$");

        private readonly string dataDir;
        private readonly object sync = new object();

        public ServiceBackend(string dataDir)
        {
            this.dataDir = Path.GetFullPath(dataDir);
        }

        public string FilePath(string name)
        {
            var path = Path.Combine(dataDir, "files", Path.GetFileName(name));
            return File.Exists(path) ? path : null;
        }

        /// <summary>Keeps a survey's answers (the query's data[question] and data[question][option] values).</summary>
        public string SurveyResponse(int surveyId, IQueryCollection query)
        {
            lock (sync)
            {
                var data = new JsonObject();
                foreach (var pair in query.Where(o => o.Key.StartsWith("data[")))
                    data[pair.Key] = pair.Value.ToString();
                var responses = ReadArray("surveyResponses.json");
                responses.Add(new JsonObject { ["SurveyId"] = surveyId, ["Data"] = data, ["Date"] = DateTime.UtcNow.ToString("o") });
                Write("surveyResponses.json", responses);
            }
            return "{\"result_ok\":true}";
        }

        public ServiceResponse Handle(ServiceRequest request, string baseUrl)
        {
            var response = new ServiceResponse { Operation = request.Operation };
            try
            {
                lock (sync)
                {
                    new Call(this, request, response.Result, baseUrl).Run();
                }
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Result = new Dictionary<string, object> { { "Exception", e.Message }, { "Error", e.Message } };
            }
            Console.WriteLine("{0} {1}", request.Operation, response.Success ? "ok" : "failed: " + response.Result["Exception"]);
            return response;
        }

        #region Data folder

        private JsonArray ReadArray(string relativePath)
        {
            var path = Path.Combine(dataDir, relativePath);
            return File.Exists(path) ? (JsonArray)JsonNode.Parse(File.ReadAllText(path)) : new JsonArray();
        }

        private void Write(string relativePath, JsonNode node)
        {
            var path = Path.Combine(dataDir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, node.ToJsonString(WriteOptions));
        }

        private AppManifest Manifest()
        {
            return AppManifestSerialization.FromXml(File.ReadAllText(Path.Combine(dataDir, "manifest.xml")));
        }

        private static string CollectionPath(string conference, string collection)
        {
            return Path.Combine(conference, collection + ".json");
        }

        #endregion

        #region Values

        private static DateTime ToUtc(DateTime date)
        {
            return date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);
        }

        private static DateTime ToSeconds(DateTime date)
        {
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);
        }

        private static DateTime ParseUtc(JsonNode node)
        {
            return node == null
                ? DateTime.MinValue
                : DateTime.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        private static string Stamp(DateTime utc)
        {
            return utc.ToString("o", CultureInfo.InvariantCulture);
        }

        private static long NextId(JsonArray items)
        {
            return items.Count == 0 ? 1 : items.Max(o => o["Id"].GetValue<long>()) + 1;
        }

        private static bool IsDeleted(JsonNode item)
        {
            return item["Deleted"] != null && item["Deleted"].GetValue<bool>();
        }

        /// <summary>
        /// Resolves a language map to the request's language (else its first entry) and a file reference to the file's text.
        /// </summary>
        private JsonNode Resolve(JsonNode node, string language)
        {
            var obj = node as JsonObject;
            if (obj == null)
                return node;
            if (obj.Count == 1 && obj["file"] != null)
                return JsonValue.Create(File.ReadAllText(Path.Combine(dataDir, obj["file"].GetValue<string>())));
            if (obj.Count > 0 && obj.All(o => LanguageKey.IsMatch(o.Key)))
            {
                var chosen = obj.FirstOrDefault(o => string.Equals(o.Key, language, StringComparison.OrdinalIgnoreCase));
                if (chosen.Key == null && !string.IsNullOrEmpty(language) && language.Length >= 2)
                    chosen = obj.FirstOrDefault(o => o.Key.StartsWith(language.Substring(0, 2), StringComparison.OrdinalIgnoreCase));
                return Resolve(chosen.Key == null ? obj.First().Value : chosen.Value, language);
            }
            return node;
        }

        private string Text(JsonNode node, string language)
        {
            node = Resolve(node, language);
            if (node == null)
                return null;
            if (node is JsonArray)
                return string.Join("\n", node.AsArray().Select(o => Text(o, language)));
            if (node is JsonValue && node.GetValueKind() == JsonValueKind.String)
                return node.GetValue<string>();
            return node.ToJsonString();
        }

        /// <summary>
        /// An item field as the client's manifest types it.
        /// </summary>
        private object FieldValue(JsonNode node, FieldManifest field, string language)
        {
            node = Resolve(node, language);
            if (node == null)
                return null;
            switch (field.TypeString)
            {
                case "List(long)":
                    return node is JsonArray ? string.Join(" ", node.AsArray().Select(o => o.GetValue<long>())) : node.GetValue<string>();
                case "DateTime":
                    return DateTime.Parse(node.GetValue<string>(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "bool":
                    return node.GetValue<bool>();
                case "double":
                    return node.GetValue<double>();
                case "int":
                    return node.GetValue<int>();
                case "long":
                    return node.GetValue<long>();
                case "byte[]":
                    return Convert.FromBase64String(node.GetValue<string>());
                default:
                    return Text(node, language);
            }
        }

        #endregion

        /// <summary>
        /// One operation of one request; runs under the service's lock.
        /// </summary>
        private class Call
        {
            private readonly ServiceBackend service;
            private readonly ServiceRequest request;
            private readonly Dictionary<string, object> result;
            private readonly string baseUrl;

            public Call(ServiceBackend service, ServiceRequest request, Dictionary<string, object> result, string baseUrl)
            {
                this.service = service;
                this.request = request;
                this.result = result;
                this.baseUrl = baseUrl;
            }

            private string Language
            {
                get { return request.AppContext != null ? request.AppContext.Language : null; }
            }

            private Guid UserId
            {
                get { return request.AppContext != null ? request.AppContext.UserId : Guid.Empty; }
            }

            /// <summary>
            /// Points "~/files/" at this service.
            /// </summary>
            private string Local(string text)
            {
                return text == null ? null : text.Replace("~/files/", baseUrl + "/files/");
            }

            private T Param<T>(string name)
            {
                object value;
                return request.Parameters != null && request.Parameters.TryGetValue(name, out value) && value != null ? (T)value : default(T);
            }

            public void Run()
            {
                switch (request.Operation)
                {
                    case "GetNewUserId": GetNewUserId(); break;
                    case "GetAppManifest": GetAppManifest(); break;
                    case "GetCollectionChanges": GetCollectionChanges(); break;
                    case "SetUserVote": SetUserVote(); break;
                    case "GetRatingVotesCount": GetRatingVotesCount(); break;
                    case "GetRatingVotesCounts": GetRatingVotesCounts(); break;
                    case "PostParticipantMessage": PostParticipantMessage(); break;
                    case "PostNewsMessage": PostNewsMessage(); break;
                    case "PostEventComment": PostEventComment(); break;
                    case "PostCollectionItem": PostCollectionItem(); break;
                    case "GetHistoryUpdate": GetHistoryUpdate(); break;
                    case "Login": Login(); break;
                    case "Logout": Logout(); break;
                    case "GetCompatibilityWithParticipants": GetCompatibilityWithParticipants(); break;
                    case "SubscribeForPushes": SubscribeForPushes(); break;
                    case "UnsubscribeForPushes": UnsubscribeForPushes(); break;
                    case "RemoveObsoleteUser": RemoveObsoleteUser(); break;
                    case "GetAppointments": GetAppointments(); break;
                    case "GetAvailableAreas": GetAvailableAreas(); break;
                    case "MakeAppointment": MakeAppointment(); break;
                    case "AcceptAppointment": SetAppointmentStatus(StateApproved, false); break;
                    case "DeclineAppointment": SetAppointmentStatus(StateFinished, false); break;
                    case "CancelAppointment": SetAppointmentStatus(StateFinished, true); break;
                    default: throw new InvalidOperationException("Unknown operation " + request.Operation);
                }
            }

            #region Lookups

            private ConferenceManifest Conference(string name)
            {
                var conference = service.Manifest().Conferences.FirstOrDefault(o => o.InternalName == name);
                if (conference == null)
                    throw new InvalidOperationException("Unknown conference " + name);
                return conference;
            }

            private ConferenceManifest CurrentConference
            {
                get { return Conference(Param<string>("ConferenceInternalName")); }
            }

            private static EntityManifest Collection(ConferenceManifest conference, string name)
            {
                var collection = conference.Entities.FirstOrDefault(o => o.InternalName == name);
                if (collection == null)
                    throw new InvalidOperationException("Unknown collection " + name + " in " + conference.InternalName);
                return collection;
            }

            private JsonArray Items(ConferenceManifest conference, EntityManifest collection)
            {
                return service.ReadArray(CollectionPath(conference.InternalName, collection.InternalName));
            }

            private void SaveItems(ConferenceManifest conference, EntityManifest collection, JsonArray items)
            {
                service.Write(CollectionPath(conference.InternalName, collection.InternalName), items);
            }

            private static JsonObject Find(JsonArray items, long id)
            {
                return items.OfType<JsonObject>().FirstOrDefault(o => o["Id"].GetValue<long>() == id && !IsDeleted(o));
            }

            /// <summary>
            /// The item with this id in the conference's collections of a type, with its collection.
            /// </summary>
            private Tuple<EntityManifest, JsonObject> FindOfType(ConferenceManifest conference, string collectionType, long id)
            {
                foreach (var collection in conference.Entities.Where(o => o.CollectionType == collectionType))
                {
                    var item = Find(Items(conference, collection), id);
                    if (item != null)
                        return Tuple.Create(collection, item);
                }
                return null;
            }

            private void AddItem(ConferenceManifest conference, EntityManifest collection, JsonObject item)
            {
                var items = Items(conference, collection);
                item["Id"] = NextId(items);
                item["ModifiedAt"] = Stamp(DateTime.UtcNow);
                items.Add(item);
                SaveItems(conference, collection, items);
            }

            private JsonArray Users()
            {
                return service.ReadArray("users.json");
            }

            private static JsonObject FindUser(JsonArray users, Guid userId)
            {
                return users.OfType<JsonObject>().FirstOrDefault(o => o["UserId"].GetValue<string>() == userId.ToString());
            }

            private JsonObject RegisteredUser(JsonArray users)
            {
                var user = FindUser(users, UserId);
                if (user == null)
                    throw new InvalidOperationException("Unknown mobile user " + UserId);
                return user;
            }

            /// <summary>
            /// The participant this mobile user is logged in as at the conference.
            /// </summary>
            private JsonObject Me(ConferenceManifest conference)
            {
                var user = FindUser(Users(), UserId);
                var login = user == null || user["Logins"] == null ? null : user["Logins"][conference.InternalName];
                if (login == null)
                    throw new InvalidOperationException("The user is not logged in at " + conference.InternalName);
                return login.AsObject();
            }

            private static bool IsParticipant(JsonObject login, long id, string collection)
            {
                return login["ParticipantId"].GetValue<long>() == id && login["ParticipantCollection"].GetValue<string>() == collection;
            }

            #endregion

            #region Users and pushes

            private void GetNewUserId()
            {
                var users = Users();
                var userId = Guid.NewGuid();
                users.Add(new JsonObject
                {
                    ["UserId"] = userId.ToString(),
                    ["DeviceId"] = request.AppContext.DeviceId.ToString(),
                    ["Platform"] = request.AppContext.Platform,
                    ["Created"] = Stamp(DateTime.UtcNow),
                    ["PushToken"] = null,
                    ["PushConferences"] = new JsonArray(),
                    ["Logins"] = new JsonObject()
                });
                service.Write("users.json", users);
                result["UserId"] = userId;
            }

            private void SubscribeForPushes()
            {
                var users = Users();
                var user = RegisteredUser(users);
                var conference = CurrentConference.InternalName;
                user["PushToken"] = Param<string>("DevicePushToken");
                var conferences = user["PushConferences"].AsArray();
                if (!conferences.Any(o => o.GetValue<string>() == conference))
                    conferences.Add(conference);
                service.Write("users.json", users);
            }

            private void UnsubscribeForPushes()
            {
                var users = Users();
                var user = RegisteredUser(users);
                var conferences = user["PushConferences"].AsArray();
                foreach (var entry in conferences.Where(o => o.GetValue<string>() == Param<string>("ConferenceInternalName")).ToList())
                    conferences.Remove(entry);
                if (conferences.Count == 0)
                    user["PushToken"] = null;
                service.Write("users.json", users);
            }

            private void RemoveObsoleteUser()
            {
                var users = Users();
                var obsolete = FindUser(users, Param<Guid>("ObsoleteUserId"));
                if (obsolete != null)
                {
                    users.Remove(obsolete);
                    service.Write("users.json", users);
                }
                result["Removed"] = obsolete != null;
            }

            #endregion

            #region Manifest and collections

            private void GetAppManifest()
            {
                var path = Path.Combine(service.dataDir, "manifest.xml");
                var manifestDate = ToSeconds(ToUtc(service.Manifest().LastUpdateDate));
                var since = Param<DateTime?>("LastUpdateDate");
                var changed = since == null || ToSeconds(ToUtc(since.Value)) < manifestDate;
                result["Changed"] = changed;
                if (changed)
                    result["AppManifest"] = Local(File.ReadAllText(path));
            }

            private void GetCollectionChanges()
            {
                var conference = CurrentConference;
                var collection = Collection(conference, Param<string>("CollectionInternalName"));
                var since = Param<DateTime?>("LastUpdateDate");
                var sinceUtc = since.HasValue ? ToUtc(since.Value) : (DateTime?)null;
                var toDate = ToSeconds(DateTime.UtcNow);

                var deleted = new List<long>();
                var modified = new List<Dictionary<string, object>>();
                foreach (var item in Items(conference, collection).OfType<JsonObject>())
                {
                    if (sinceUtc.HasValue && ParseUtc(item["ModifiedAt"]) <= sinceUtc.Value)
                        continue;
                    if (IsDeleted(item))
                    {
                        if (sinceUtc.HasValue)
                            deleted.Add(item["Id"].GetValue<long>());
                        continue;
                    }
                    modified.Add(ToWire(conference, collection, item));
                }

                result["CollectionInternalName"] = collection.InternalName;
                result["Deleted"] = deleted;
                result["Modified"] = modified;
                result["ToDate"] = toDate;
            }

            private Dictionary<string, object> ToWire(ConferenceManifest conference, EntityManifest collection, JsonObject item)
            {
                var id = item["Id"].GetValue<long>();
                var wire = new Dictionary<string, object> { { "Id", id } };
                foreach (var field in collection.Fields)
                {
                    if (field.Name == "RatingVotesCount")
                        wire[field.Name] = VotesCount(conference.InternalName, collection.InternalName, id);
                    else if (field.Name == "RatingUserVote")
                    {
                        var own = OwnVote(Votes(), conference.InternalName, collection.InternalName, id);
                        wire[field.Name] = own != null ? own["RateValue"].GetValue<double>() : 0d;
                    }
                    else if (item.ContainsKey(field.Name))
                    {
                        var value = service.FieldValue(item[field.Name], field, Language);
                        wire[field.Name] = value is string ? Local((string)value) : value;
                    }
                }
                return wire;
            }

            #endregion

            #region Votes

            private JsonArray Votes()
            {
                return service.ReadArray("votes.json");
            }

            private int VotesCount(string conference, string collection, long itemId)
            {
                return Votes().Count(o => o["Conference"].GetValue<string>() == conference &&
                                          o["Collection"].GetValue<string>() == collection &&
                                          o["ItemId"].GetValue<long>() == itemId &&
                                          o["RateValue"].GetValue<double>() > 0);
            }

            // The asking user's vote for an item, which travels with the item as its RatingUserVote.
            private JsonObject OwnVote(JsonArray votes, string conference, string collection, long itemId)
            {
                return votes.OfType<JsonObject>().FirstOrDefault(o => o["UserId"].GetValue<string>() == UserId.ToString() &&
                                                                      o["Conference"].GetValue<string>() == conference &&
                                                                      o["Collection"].GetValue<string>() == collection &&
                                                                      o["ItemId"].GetValue<long>() == itemId);
            }

            private void SetUserVote()
            {
                RegisteredUser(Users());
                var conference = CurrentConference;
                var collection = Collection(conference, Param<string>("CollectionInternalName"));
                var itemId = Param<long>("ItemId");
                var rateValue = Param<double>("RateValue");
                var items = Items(conference, collection);
                var item = Find(items, itemId);
                if (item == null)
                    throw new InvalidOperationException("No item " + itemId + " in " + collection.InternalName);

                var votes = Votes();
                var own = OwnVote(votes, conference.InternalName, collection.InternalName, itemId);
                if (own != null)
                    votes.Remove(own);
                if (rateValue != 0)
                {
                    votes.Add(new JsonObject
                    {
                        ["UserId"] = UserId.ToString(),
                        ["Conference"] = conference.InternalName,
                        ["Collection"] = collection.InternalName,
                        ["ItemId"] = itemId,
                        ["RateValue"] = rateValue
                    });
                }
                service.Write("votes.json", votes);

                // Where the count travels with the item, the item changes for the next GetCollectionChanges.
                if (collection.Fields.Any(o => o.Name == "RatingVotesCount"))
                {
                    item["ModifiedAt"] = Stamp(DateTime.UtcNow);
                    SaveItems(conference, collection, items);
                }
                result["VotesCount"] = VotesCount(conference.InternalName, collection.InternalName, itemId);
            }

            private void GetRatingVotesCount()
            {
                var conference = CurrentConference;
                var collection = Collection(conference, Param<string>("CollectionInternalName"));
                result["VotesCount"] = VotesCount(conference.InternalName, collection.InternalName, Param<long>("ItemId"));
            }

            private void GetRatingVotesCounts()
            {
                var conference = CurrentConference;
                var collection = Collection(conference, Param<string>("CollectionInternalName"));
                var counts = new Dictionary<long, int>();
                foreach (var id in Param<List<long>>("ItemsIds") ?? new List<long>())
                    counts[id] = VotesCount(conference.InternalName, collection.InternalName, id);
                result["VotesCounts"] = counts;
            }

            #endregion

            #region Posts

            private void PostParticipantMessage()
            {
                var conference = CurrentConference;
                var participantId = Param<long>("ParticipantId");
                var participant = FindOfType(conference, "Participants", participantId);
                if (participant != null)
                {
                    var messages = service.ReadArray("participantMessages.json");
                    messages.Add(new JsonObject
                    {
                        ["Conference"] = conference.InternalName,
                        ["ParticipantId"] = participantId,
                        ["ParticipantCollection"] = participant.Item1.InternalName,
                        ["SenderName"] = Param<string>("SenderName"),
                        ["SenderEmail"] = Param<string>("SenderEmail"),
                        ["MessageText"] = Param<string>("MessageText"),
                        ["UserId"] = UserId.ToString(),
                        ["Date"] = Stamp(DateTime.UtcNow)
                    });
                    service.Write("participantMessages.json", messages);
                }
                result["Posted"] = participant != null;
            }

            private void PostEventComment()
            {
                var conference = CurrentConference;
                var eventId = Param<long>("EventId");
                var posted = FindOfType(conference, "Events", eventId) != null;
                if (posted)
                {
                    AddItem(conference, Collection(conference, "EventComments"), new JsonObject
                    {
                        ["Event"] = eventId,
                        ["MessageText"] = Param<string>("MessageText"),
                        ["Author"] = Param<string>("SenderName"),
                        ["SenderEmail"] = Param<string>("SenderEmail")
                    });
                }
                result["Posted"] = posted;
            }

            private void PostNewsMessage()
            {
                var conference = CurrentConference;
                var collection = Collection(conference, Param<string>("CollectionInternalName"));
                var item = new JsonObject
                {
                    ["PublicationDate"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                    ["Title"] = "",
                    ["Author"] = Param<string>("SenderName"),
                    ["Text"] = Param<string>("MessageText")
                };
                var image = Param<byte[]>("ImageData");
                if (image != null && image.Length > 0)
                {
                    var name = Guid.NewGuid().ToString("N") + ".jpg";
                    Directory.CreateDirectory(Path.Combine(service.dataDir, "files"));
                    File.WriteAllBytes(Path.Combine(service.dataDir, "files", name), image);
                    item["Photo"] = "~/files/" + name;
                }
                AddItem(conference, collection, item);
                result["Posted"] = true;
            }

            private void PostCollectionItem()
            {
                var conference = CurrentConference;
                var collection = Collection(conference, Param<string>("CollectionInternalName"));
                var item = new JsonObject { ["Type"] = Param<string>("Type") };
                foreach (var field in Param<Dictionary<string, object>>("Fields") ?? new Dictionary<string, object>())
                    item[field.Key] = JsonValue.Create(field.Value as string ?? Convert.ToString(field.Value, CultureInfo.InvariantCulture));
                AddItem(conference, collection, item);
                result["Posted"] = true;
            }

            #endregion

            #region Login

            private Dictionary<string, object> LoginOf(ConferenceManifest conference, string code, string userName)
            {
                foreach (var collection in conference.Entities.Where(o => o.CollectionType == "Participants"))
                {
                    var participant = Items(conference, collection).OfType<JsonObject>().FirstOrDefault(o =>
                        !IsDeleted(o) && o["LoginCode"] != null && o["LoginCode"].GetValue<string>() == code &&
                        (userName == null || (o["UserName"] != null && o["UserName"].GetValue<string>() == userName)));
                    if (participant != null)
                    {
                        return new Dictionary<string, object>
                        {
                            { "ParticipantId", participant["Id"].GetValue<long>() },
                            { "ParticipantCollection", collection.InternalName },
                            { "FirstName", service.Text(participant["FirstName"], Language) ?? string.Empty },
                            { "LastName", service.Text(participant["LastName"], Language) ?? string.Empty },
                            { "Email", service.Text(participant["Email"], Language) ?? string.Empty },
                            { "Permissions", participant["Permissions"] == null ? new List<string>() : participant["Permissions"].AsArray().Select(o => o.GetValue<string>()).ToList() }
                        };
                    }
                }
                return null;
            }

            private void Login()
            {
                var users = Users();
                var user = RegisteredUser(users);
                var code = Param<string>("Code");
                var userName = Param<string>("UserName");
                var conferenceName = Param<string>("ConferenceInternalName");
                var conferences = conferenceName != null ? new List<ConferenceManifest> { Conference(conferenceName) } : service.Manifest().Conferences;

                var found = new Dictionary<string, Dictionary<string, object>>();
                foreach (var conference in conferences)
                {
                    var participant = LoginOf(conference, code, userName);
                    if (participant != null)
                        found[conference.InternalName] = participant;
                }

                foreach (var entry in found)
                {
                    user["Logins"][entry.Key] = new JsonObject
                    {
                        ["ParticipantId"] = (long)entry.Value["ParticipantId"],
                        ["ParticipantCollection"] = (string)entry.Value["ParticipantCollection"]
                    };
                }
                service.Write("users.json", users);

                result["IsAuthenticated"] = found.Count > 0;
                if (conferenceName == null)
                    result["Participants"] = found;
                else if (found.Count > 0)
                    foreach (var value in found[conferenceName])
                        result[value.Key] = value.Value;
            }

            private void Logout()
            {
                var users = Users();
                var user = RegisteredUser(users);
                var conference = Param<string>("ConferenceInternalName");
                if (conference != null)
                    user["Logins"].AsObject().Remove(conference);
                service.Write("users.json", users);
            }

            #endregion

            #region Compatibilities and chat history

            private static HashSet<long> Tags(JsonObject participant)
            {
                var tags = participant["Tags"];
                if (tags == null)
                    return new HashSet<long>();
                return new HashSet<long>(tags is JsonArray
                    ? tags.AsArray().Select(o => o.GetValue<long>())
                    : tags.GetValue<string>().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse));
            }

            /// <summary>
            /// The share of interests (Tags) two participants have in common: |A∩B| / |A∪B|.
            /// </summary>
            private void GetCompatibilityWithParticipants()
            {
                var conference = CurrentConference;
                var login = Me(conference);
                var collection = Collection(conference, login["ParticipantCollection"].GetValue<string>());
                var items = Items(conference, collection).OfType<JsonObject>().Where(o => !IsDeleted(o)).ToList();
                var me = items.FirstOrDefault(o => o["Id"].GetValue<long>() == login["ParticipantId"].GetValue<long>());
                if (me == null)
                    throw new InvalidOperationException("The participant is gone");
                var myTags = Tags(me);

                var wanted = Param<List<long>>("Participants");
                var others = items.Where(o => o != me && (wanted == null || wanted.Count == 0 || wanted.Contains(o["Id"].GetValue<long>()))).ToList();
                var compatibilities = new List<double>();
                var participants = new List<long>();
                foreach (var other in others)
                {
                    var tags = Tags(other);
                    var union = tags.Union(myTags).Count();
                    participants.Add(other["Id"].GetValue<long>());
                    compatibilities.Add(union == 0 ? 0d : (double)tags.Intersect(myTags).Count() / union);
                }
                result["Compatibilities"] = compatibilities;
                result["Participants"] = participants;
            }

            private void GetHistoryUpdate()
            {
                var conference = CurrentConference;
                var login = Me(conference);
                var id = login["ParticipantId"].GetValue<long>();
                var collection = login["ParticipantCollection"].GetValue<string>();
                var since = ToUtc(Param<DateTime>("LastUpdateDate"));

                var messages = new List<Dictionary<string, object>>();
                foreach (var message in service.ReadArray("messages.json").OfType<JsonObject>())
                {
                    var date = ParseUtc(message["Date"]);
                    var mine = (message["SenderId"].GetValue<long>() == id && message["SenderCollection"].GetValue<string>() == collection) ||
                               (message["RecipientId"].GetValue<long>() == id && message["RecipientCollection"].GetValue<string>() == collection);
                    if (!mine || date <= since || message["ConferenceName"].GetValue<string>() != conference.InternalName)
                        continue;
                    messages.Add(new Dictionary<string, object>
                    {
                        { "ServerId", message["ServerId"].GetValue<long>() },
                        { "MessageId", message["MessageId"].GetValue<string>() },
                        { "Date", date },
                        { "Text", message["Text"].GetValue<string>() },
                        { "SenderId", message["SenderId"].GetValue<long>() },
                        { "SenderCollection", message["SenderCollection"].GetValue<string>() },
                        { "RecipientId", message["RecipientId"].GetValue<long>() },
                        { "RecipientCollection", message["RecipientCollection"].GetValue<string>() },
                        { "ConferenceName", conference.InternalName },
                        { "IsRead", message["IsRead"] != null && message["IsRead"].GetValue<bool>() }
                    });
                }
                result["Messages"] = messages;
            }

            #endregion

            #region Appointments

            private JsonArray AppointmentsStore()
            {
                return service.ReadArray("appointments.json");
            }

            private static Appointment ToAppointment(JsonNode node)
            {
                return node.Deserialize<Appointment>();
            }

            private static bool Covers(Appointment appointment, DateTime time)
            {
                return appointment.Status != StateFinished &&
                       appointment.StartDateTime <= time && time < appointment.StartDateTime.AddMinutes(appointment.Duration);
            }

            private IEnumerable<Appointment> ConferenceAppointments(ConferenceManifest conference)
            {
                return AppointmentsStore().Where(o => o["Conference"].GetValue<string>() == conference.InternalName).Select(ToAppointment);
            }

            private void GetAppointments()
            {
                var conference = CurrentConference;
                var me = Me(conference);
                result["Appointments"] = ConferenceAppointments(conference)
                    .Where(o => IsParticipant(me, o.InitiatorParticipantId, o.InitiatorCollectionName) || IsParticipant(me, o.ParticipantId, o.ParticipantCollectionName))
                    .ToList();
            }

            /// <summary>
            /// Meeting areas with no appointment at that time; none when the participant is busy then.
            /// </summary>
            private List<long> AvailableAreas(ConferenceManifest conference, DateTime time, long participantId, string participantCollection)
            {
                var appointments = ConferenceAppointments(conference).Where(o => Covers(o, time)).ToList();
                if (appointments.Any(o => (o.ParticipantId == participantId && o.ParticipantCollectionName == participantCollection) ||
                                          (o.InitiatorParticipantId == participantId && o.InitiatorCollectionName == participantCollection)))
                    return new List<long>();
                return conference.Entities.Where(o => o.CollectionType == "Areas")
                    .SelectMany(o => Items(conference, o).OfType<JsonObject>())
                    .Where(o => !IsDeleted(o) && o["AppointmentsAllowed"] != null && o["AppointmentsAllowed"].GetValue<bool>())
                    .Select(o => o["Id"].GetValue<long>())
                    .Where(id => appointments.All(a => a.AreaId != id))
                    .ToList();
            }

            /// <summary>
            /// The free start times of the day (every half hour, 9:00-18:00) with the meeting areas free then for both
            /// sides: start time → space-separated area ids.
            /// </summary>
            private void GetAvailableAreas()
            {
                var conference = CurrentConference;
                var me = Me(conference);
                var day = Param<DateTime>("Date").Date;
                var slots = new Dictionary<DateTime, string>();
                for (var time = day.AddHours(9); time < day.AddHours(18); time = time.AddMinutes(30))
                {
                    var areas = AvailableAreas(conference, time, Param<long>("ParticipantId"), Param<string>("ParticipantCollection"))
                        .Intersect(AvailableAreas(conference, time, me["ParticipantId"].GetValue<long>(), me["ParticipantCollection"].GetValue<string>())).ToList();
                    if (areas.Count > 0)
                        slots[time] = string.Join(" ", areas);
                }
                result["AvailableAreas"] = slots;
            }

            private void MakeAppointment()
            {
                var conference = CurrentConference;
                var me = Me(conference);
                var participantId = Param<long>("ParticipantId");
                var participantCollection = Param<string>("ParticipantCollection");
                var start = Param<DateTime>("StartDateTime");
                var areaId = Param<long>("AreaId");
                if (Find(Items(conference, Collection(conference, participantCollection)), participantId) == null)
                    throw new InvalidOperationException("No participant " + participantId);
                if (!AvailableAreas(conference, start, participantId, participantCollection).Contains(areaId) ||
                    !AvailableAreas(conference, start, me["ParticipantId"].GetValue<long>(), me["ParticipantCollection"].GetValue<string>()).Contains(areaId))
                    throw new InvalidOperationException("The area or the participant is not free at that time");

                var appointments = AppointmentsStore();
                var appointment = new Appointment
                {
                    Id = NextId(appointments),
                    StartDateTime = start,
                    Description = Param<string>("Description"),
                    InitiatorParticipantId = me["ParticipantId"].GetValue<long>(),
                    InitiatorCollectionName = me["ParticipantCollection"].GetValue<string>(),
                    ParticipantId = participantId,
                    ParticipantCollectionName = participantCollection,
                    Duration = Param<int>("Duration"),
                    AreaId = areaId,
                    Status = StateNew
                };
                var node = JsonSerializer.SerializeToNode(appointment).AsObject();
                node["Conference"] = conference.InternalName;
                appointments.Add(node);
                service.Write("appointments.json", appointments);
                result["AppointmentId"] = appointment.Id;
            }

            /// <summary>
            /// Accept and decline are the invited participant's; cancel is either side's.
            /// </summary>
            private void SetAppointmentStatus(string status, bool eitherSide)
            {
                var conference = CurrentConference;
                var me = Me(conference);
                var appointments = AppointmentsStore();
                var id = Param<long>("AppointmentId");
                var node = appointments.OfType<JsonObject>().FirstOrDefault(o => o["Id"].GetValue<long>() == id && o["Conference"].GetValue<string>() == conference.InternalName);
                if (node == null)
                    throw new InvalidOperationException("No appointment " + id);
                var appointment = ToAppointment(node);
                if (!IsParticipant(me, appointment.ParticipantId, appointment.ParticipantCollectionName) &&
                    !(eitherSide && IsParticipant(me, appointment.InitiatorParticipantId, appointment.InitiatorCollectionName)))
                    throw new InvalidOperationException("The appointment is not the user's to change");
                node["Status"] = status;
                service.Write("appointments.json", appointments);
                result["Status"] = status;
            }

            #endregion
        }
    }
}
