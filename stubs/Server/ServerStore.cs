// Stand-in for the app's server: its data, loaded from the seed file and kept in memory.
// Every answer is computed from what is stored and what the app sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace RalsaLix.Server
{
    public class ServerStore
    {
        private readonly JsonObject _data;
        private readonly Dictionary<string, byte[]> _photos = new Dictionary<string, byte[]>();
        private int _messageSequence;

        private ServerStore(JsonObject data)
        {
            _data = data;
            foreach (var message in List("messages").OfType<JsonObject>())
                message["seq"] = ++_messageSequence;
            // Each user's key comes from the seed's name and password, so a restart of the server
            // signs no one out.
            foreach (var user in List("users").OfType<JsonObject>())
                user["authKey"] = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes((string)user["userName"] + ":" + (string)user["password"])), 0, 16);
        }

        public static ServerStore Load(string seedPath) => new ServerStore((JsonObject)JsonNode.Parse(File.ReadAllText(seedPath)));

        /// <summary>The stored items of one kind (rooms, techs, notes, messages, scans, errors, notifications, registrations, photos).</summary>
        public JsonArray List(string kind)
        {
            lock (_data)
            {
                if (_data[kind] is not JsonArray list)
                    _data[kind] = list = new JsonArray();
                return list;
            }
        }

        private static JsonObject Find(JsonArray list, string key, string value)
            => list.OfType<JsonObject>().FirstOrDefault(x => (string)x[key] == value);

        public JsonObject Signin(string userName, string password)
        {
            lock (_data)
            {
                var user = Find(List("users"), "userName", userName);
                return user == null || (string)user["password"] != password ? null : user;
            }
        }

        public JsonObject UserByKey(string key)
        {
            lock (_data)
                return string.IsNullOrEmpty(key) ? null : Find(List("users"), "authKey", key);
        }

        public JsonArray Hotels()
        {
            lock (_data)
                return (JsonArray)List("hotels").DeepClone();
        }

        public JsonArray ListOf(string kind, string hotelId)
        {
            lock (_data)
                return new JsonArray(List(kind).OfType<JsonObject>().Where(x => (string)x["hotelId"] == hotelId).Select(x => x.DeepClone()).ToArray());
        }

        /// <summary>The client's template and popup files by name, each as the text of its file.</summary>
        public JsonObject Templates(string client)
        {
            lock (_data)
            {
                var result = new JsonObject();
                if (_data["clients"]?[client]?["files"] is JsonObject files)
                    foreach (var file in files)
                        result[file.Key] = file.Value.ToJsonString();
                return result;
            }
        }

        public JsonNode AutoComplete(string hotelId)
        {
            lock (_data)
                return _data["autocomplete"]?[hotelId]?.DeepClone() ?? new JsonObject();
        }

        /// <summary>The hotel's messages after the etag the app last had, and the etag to ask with next.</summary>
        public JsonObject Messages(string hotelId, string etag)
        {
            lock (_data)
            {
                int.TryParse(etag, out var after);
                var messages = List("messages").OfType<JsonObject>().Where(x => (string)x["hotelId"] == hotelId).ToList();
                var last = messages.Select(x => (int)x["seq"]).DefaultIfEmpty(after).Max();
                return new JsonObject
                {
                    ["etag"] = Math.Max(last, after).ToString(),
                    ["updates"] = new JsonArray(messages.Where(x => (int)x["seq"] > after).Select(x => x.DeepClone()).ToArray())
                };
            }
        }

        public JsonObject AddMessages(JsonArray messages)
        {
            lock (_data)
            {
                var list = List("messages");
                foreach (var message in messages.OfType<JsonObject>().Where(x => Find(list, "id", (string)x["id"]) == null).ToList())
                {
                    message["isSynced"] = true;
                    message["seq"] = ++_messageSequence;
                    list.Add(message.DeepClone());
                }
                return new JsonObject { ["count"] = list.Count };
            }
        }

        /// <summary>
        /// A new room is added as sent; a change sets the room's fields and merges its "changes"
        /// into the room's survey json.
        /// </summary>
        public JsonObject ApplyRoomChanges(JsonArray changes)
        {
            lock (_data)
            {
                var rooms = List("rooms");
                foreach (var change in changes.OfType<JsonObject>())
                {
                    if (change["newJson"] is JsonObject newRoom && Find(rooms, "id", (string)newRoom["id"]) == null)
                        rooms.Add(newRoom.DeepClone());
                    if (change["json"] is not JsonObject edit || Find(rooms, "id", (string)change["id"]) is not JsonObject room)
                        continue;
                    foreach (var field in edit.Where(x => x.Key != "changes" && x.Key != "id"))
                        room[field.Key] = field.Value?.DeepClone();
                    var survey = (JsonObject)JsonNode.Parse((string)room["json"] ?? "{}");
                    Merge(survey, (JsonObject)edit["changes"]);
                    room["json"] = survey.ToJsonString();
                }
                return new JsonObject { ["count"] = changes.Count };
            }
        }

        private static void Merge(JsonObject target, JsonObject changes)
        {
            foreach (var item in changes)
            {
                if (item.Value is JsonObject inner && target[item.Key] is JsonObject existing)
                    Merge(existing, inner);
                else
                    target[item.Key] = item.Value?.DeepClone();
            }
        }

        /// <summary>Adds each item, or replaces the one with its id.</summary>
        public JsonObject Upsert(string kind, JsonArray items)
        {
            lock (_data)
            {
                var list = List(kind);
                foreach (var item in items.OfType<JsonObject>())
                {
                    list.Remove(Find(list, "id", (string)item["id"]));
                    item["isSynced"] = true;
                    list.Add(item.DeepClone());
                }
                return new JsonObject { ["count"] = list.Count };
            }
        }

        public JsonObject SaveNotes(JsonArray notes)
        {
            lock (_data)
            {
                var list = List("notes");
                foreach (var deleted in notes.Where(x => (bool?)x["isDeleted"] == true))
                    list.Remove(Find(list, "id", (string)deleted["id"]));
                return Upsert("notes", new JsonArray(notes.Where(x => (bool?)x["isDeleted"] != true).Select(x => x.DeepClone()).ToArray()));
            }
        }

        /// <summary>A scan is known by its scan item and start time; a later upload of it replaces the earlier.</summary>
        public JsonObject AddScans(JsonArray scans)
        {
            lock (_data)
            {
                var list = List("scans");
                foreach (var scan in scans.OfType<JsonObject>())
                {
                    list.Remove(list.OfType<JsonObject>().FirstOrDefault(x =>
                        (string)x["scanItemId"] == (string)scan["scanItemId"] && (string)x["startTimeUtc"] == (string)scan["startTimeUtc"]));
                    list.Add(scan.DeepClone());
                }
                return new JsonObject { ["count"] = list.Count };
            }
        }

        public JsonObject AddPhoto(JsonObject photo)
        {
            lock (_data)
            {
                var filename = (string)photo["filename"];
                _photos[filename] = Convert.FromBase64String((string)photo["data"]);
                photo.Remove("data");
                List("photos").Add(photo.DeepClone());
                return new JsonObject { ["filename"] = filename };
            }
        }

        public byte[] Photo(string path)
        {
            lock (_data)
                return _photos.TryGetValue(path, out var bytes) ? bytes : null;
        }

        public JsonObject Keep(string kind, JsonObject item)
        {
            lock (_data)
            {
                item["receivedUtc"] = DateTime.UtcNow.ToString("o");
                List(kind).Add(item.DeepClone());
                return new JsonObject { ["count"] = List(kind).Count };
            }
        }

        /// <summary>One registration per installation; registering again replaces it.</summary>
        public JsonObject Register(JsonObject registration)
        {
            lock (_data)
            {
                var list = List("registrations");
                list.Remove(Find(list, "installationId", (string)registration["installationId"]));
                return Keep("registrations", registration);
            }
        }
    }
}
