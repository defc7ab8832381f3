// Stands in for the app's web service: chat between devices (the ConnectItHub methods for users and messages) and the chat media files.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Server
{
    public static partial class Routes
    {
        // Pictures sent in chats, by file name (a new GUID each): users of other companies see them too.
        static readonly Dictionary<string, byte[]> MediaFiles = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        static partial void MapMessaging(ServerData data)
        {
            // The chat user a connection announced (a ChatUser as the app reads it), or null.
            JsonObject ChatUserOf(string connectionId) => SignalR.Items(connectionId).TryGetValue("ChatUser", out var u) ? (JsonObject)u : null;

            IEnumerable<string> ConnectionsOf(string userId) =>
                SignalR.ConnectionIds.Where(c => ServerData.Same(ServerData.Str(ChatUserOf(c), "UserId"), userId)).ToList();

            JsonObject Offline(JsonObject user) => new JsonObject
            {
                ["ID"] = ServerData.Str(user, "UserCode"),
                ["UserId"] = ServerData.Str(user, "UserCode"),
                ["Name"] = ServerData.Str(user, "Name"),
                ["ConnectionId"] = "",
                ["DeviceId"] = "",
                ["LoggedIn"] = false,
                ["OnLine"] = false,
                ["ConnectStateTime"] = DateTime.Now,
            };

            // How everyone else should now see this user: from a connection that still has them, else offline.
            JsonObject Status(string userId)
            {
                var connection = ConnectionsOf(userId).FirstOrDefault();
                return connection != null ? ChatUserOf(connection) : Offline(data.User(userId) ?? new JsonObject { ["UserCode"] = userId, ["Name"] = userId });
            }

            void Leave(string connectionId)
            {
                var user = ChatUserOf(connectionId);
                SignalR.Items(connectionId).Remove("ChatUser");
                if (user != null)
                {
                    SignalR.CallOthers(connectionId, "UpdateUserStatus", Status(ServerData.Str(user, "UserId")));
                }
            }

            SignalR.Disconnected += id =>
            {
                if (ChatUserOf(id) is JsonObject user)
                {
                    SignalR.CallAll("UpdateUserStatus", Status(ServerData.Str(user, "UserId")));
                }
            };

            SignalR.On("AnnounceDeviceId", c => { c.Items["DeviceId"] = c.Str(0); });

            // AnnounceUser(deviceId, userId, name, isLoggedIn, group): a logged-in user is online on this connection.
            SignalR.On("AnnounceUser", c =>
            {
                c.Items["DeviceId"] = c.Str(0);
                var userId = c.Str(1);
                var loggedIn = c.Arg<bool>(3);
                var before = ChatUserOf(c.ConnectionId);
                if (before != null && (!loggedIn || !ServerData.Same(ServerData.Str(before, "UserId"), userId)))
                {
                    Leave(c.ConnectionId);
                }
                if (!loggedIn || userId == "")
                {
                    return;
                }
                var user = new JsonObject
                {
                    ["ID"] = userId,
                    ["UserId"] = userId,
                    ["DeviceId"] = c.Str(0),
                    ["ConnectionId"] = c.ConnectionId,
                    ["Name"] = c.Str(2) == "" ? ServerData.Str(data.User(userId), "Name") : c.Str(2),
                    ["LoggedIn"] = true,
                    ["OnLine"] = true,
                    ["ConnectStateTime"] = DateTime.Now,
                };
                c.Items["ChatUser"] = user;
                SignalR.CallAll("UpdateUser", user);
            });

            // The activity fields a user's device reports (company, activity, targets, warehouse).
            SignalR.On("UpdateUserStatus", c =>
            {
                var user = ChatUserOf(c.ConnectionId);
                var update = c.Arg(0) as JsonObject;
                if (user == null || update == null)
                {
                    return update;
                }
                foreach (var key in new[] { "ActiveCompany", "ActiveTarget", "ActiveSubTarget", "ActiveWarehouse", "Activity", "ActivityName" })
                {
                    var value = update.FirstOrDefault(p => ServerData.Same(p.Key, key)).Value;
                    user[key] = value?.DeepClone();
                }
                SignalR.CallOthers(c.ConnectionId, "UpdateUserStatus", user);
                return user;
            });

            // Every active user, online where a connection has them logged in.
            SignalR.On("GetUsers", c =>
            {
                var users = new JsonArray(data.ActiveUsers().Select(u => (JsonNode)Status(ServerData.Str(u, "UserCode")).DeepClone()).ToArray());
                SignalR.Call(c.ConnectionId, "ReceiveUsers", users);
                return users;
            });

            // GetMyMessages(userId, sinceTimestamp): the stored messages of the user's conversations from that time on.
            SignalR.On("GetMyMessages", c =>
            {
                var userId = c.Str(0);
                var since = c.Arg<long>(1);
                return new JsonArray(data.Rows("ChatMessages")
                    .Where(m => InGroup(m, userId) && ((long?)m["TimeStamp"] ?? 0) >= since)
                    .OrderBy(m => (long?)m["TimeStamp"] ?? 0)
                    .Select(m => m.DeepClone()).ToArray());
            });

            // A message (new, or changed: read, hidden) is stored and goes to every connection of its group.
            JsonObject Store(HubCall c, int index)
            {
                if (c.Arg(index) is not JsonObject message || ServerData.Str(message, "ID") == "")
                {
                    throw new InvalidOperationException("A message with an ID is required.");
                }
                var stored = message.DeepClone().AsObject();
                stored["UnSent"] = false;
                var old = data.Rows("ChatMessages").FirstOrDefault(m => ServerData.Same(ServerData.Str(m, "ID"), ServerData.Str(stored, "ID")));
                if (old != null)
                {
                    // Devices send their whole copy: who has read or hidden it only grows.
                    foreach (var key in new[] { "HasReadUsers", "IsHiddenUsers" })
                    {
                        stored[key] = string.Join(";", (ServerData.Str(old, key) + ";" + ServerData.Str(stored, key))
                            .Split(';', StringSplitOptions.RemoveEmptyEntries).Distinct(StringComparer.OrdinalIgnoreCase));
                    }
                    data.Root["ChatMessages"].AsArray().Remove(old);
                }
                data.AddRow("ChatMessages", stored);
                return stored;
            }

            SignalR.On("DisplayMessageMany", c =>
            {
                var message = Store(c, 0);
                var group = ServerData.Str(message, "GroupOfUsers").Split(';', StringSplitOptions.RemoveEmptyEntries);
                SignalR.Call(group.SelectMany(ConnectionsOf), "displayMessage", message);
            });

            SignalR.On("DisplayMessageSpecified", c =>
            {
                var message = Store(c, 1);
                SignalR.Call(c.Str(0), "displayMessage", message);
            });

            SignalR.On("DisplayMessageOther", c =>
            {
                var message = Store(c, 0);
                SignalR.CallOthers(c.ConnectionId, "displayMessage", message);
            });

            // Send(deviceId, text): a plain broadcast to every device.
            SignalR.On("Send", c => SignalR.CallAll("messageReceived", c.Str(0), c.Str(1)));

            // A picture for a chat: multipart/form-data with one part "filename" carrying the JPEG bytes.
            App.MapPost("/api/enterprise/{company}/SaveMediaFile/{name}", async (HttpRequest r, string company, string name) =>
            {
                lock (data)
                {
                    if (data.AuthorizedUser(r) == null)
                    {
                        return Unauthorized();
                    }
                }
                if (!MediaTypeHeaderValue.TryParse(r.ContentType, out var type) || HeaderUtilities.RemoveQuotes(type.Boundary).Value is not string boundary)
                {
                    return Done(false, "A multipart/form-data body is required.");
                }
                var reader = new MultipartReader(boundary, r.Body);
                byte[] bytes = null;
                for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
                {
                    using var copy = new MemoryStream();
                    await section.Body.CopyToAsync(copy);
                    if (bytes == null && ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var part) && HeaderUtilities.RemoveQuotes(part.Name).Value == "filename")
                    {
                        bytes = copy.ToArray();
                    }
                }
                if (bytes == null || bytes.Length == 0)
                {
                    return Done(false, $"No picture came with {name}.");
                }
                lock (data)
                {
                    MediaFiles[name] = bytes;
                }
                return Done(true, "", name);
            });

            // The picture by name; "name-s.jpg" asks for the small one of "name.jpg" (here the same picture).
            Get("/api/enterprise/{company}/GetMediaFile/{name}", r =>
            {
                var name = r.RouteValues["name"]?.ToString() ?? "";
                if (MediaFiles.TryGetValue(name, out var bytes)
                    || (name.EndsWith("-s.jpg", StringComparison.OrdinalIgnoreCase) && MediaFiles.TryGetValue(name[..^6] + ".jpg", out bytes)))
                {
                    return Results.Bytes(bytes, "image/jpeg");
                }
                return Results.NotFound();
            });
        }

        static bool InGroup(JsonObject message, string userId) =>
            ServerData.Str(message, "GroupOfUsers").Split(';', StringSplitOptions.RemoveEmptyEntries).Any(u => ServerData.Same(u, userId));
    }
}
