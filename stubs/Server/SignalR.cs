// Stands in for the web service's SignalR 2 endpoint (/signalr: negotiate, connect, reconnect, start, send, poll, ping, abort) as Microsoft.AspNet.SignalR.Client 2.4.2 speaks it, with a registry of hub methods the job files fill.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace Server
{
    // One hub method call from a client: who called, with what arguments.
    public class HubCall
    {
        public string ConnectionId { get; init; }
        public string Hub { get; init; }
        public JsonArray Args { get; init; }
        public HttpRequest Request { get; init; }

        // Values kept for this connection as long as it lives (device id, user ...).
        public Dictionary<string, object> Items => SignalR.Items(ConnectionId);

        public JsonNode Arg(int i) => i < Args.Count ? Args[i] : null;
        public string Str(int i) => Arg(i) is JsonValue v ? v.ToString() : Arg(i)?.ToJsonString() ?? "";
        public T Arg<T>(int i) => Arg(i) == null ? default : Arg(i).Deserialize<T>(SignalR.Json);
    }

    public static class SignalR
    {
        // The hub the app's SignalRService creates its proxy for.
        public const string HubName = "ConnectItHub";

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true };

        // Hub methods by name (case-insensitive, as the client sends them). The handler's result goes back to the
        // caller as the invocation's result (null for none); an exception goes back as the invocation's error.
        // Handlers run under the ServerData lock, like the REST paths.
        static readonly Dictionary<string, Func<HubCall, object>> Methods = new Dictionary<string, Func<HubCall, object>>(StringComparer.OrdinalIgnoreCase);

        public static void On(string method, Func<HubCall, object> handler) => Methods[method] = handler;

        public static void On(string method, Action<HubCall> handler) => Methods[method] = c => { handler(c); return null; };

        // Raised (under the data lock) when a connection ends: the client aborted it or its transport stayed away.
        public static event Action<string> Disconnected;

        class Connection
        {
            public string Id;
            public string Hub = HubName;
            public Channel<string> Outbox = Channel.CreateUnbounded<string>();
            public Dictionary<string, object> Items = new Dictionary<string, object>();
            public int Transports;
            public DateTime LeftAt;
        }

        static readonly ConcurrentDictionary<string, Connection> Connections = new ConcurrentDictionary<string, Connection>();
        static long _messageId;
        static ServerData Data;

        public static IEnumerable<string> ConnectionIds => Connections.Keys;

        public static bool IsConnected(string connectionId) => connectionId != null && Connections.ContainsKey(connectionId);

        static Connection _ending;

        public static Dictionary<string, object> Items(string connectionId) =>
            Connections.TryGetValue(connectionId ?? "", out var c) ? c.Items
            : _ending?.Id == connectionId ? _ending.Items : new Dictionary<string, object>();

        // Calls a client method on one connection, on some, or on all.
        public static void Call(string connectionId, string method, params object[] args)
        {
            if (Connections.TryGetValue(connectionId ?? "", out var c))
            {
                var invocation = new JsonObject { ["H"] = c.Hub, ["M"] = method, ["A"] = JsonSerializer.SerializeToNode(args, Json) };
                var message = new JsonObject { ["C"] = "d-" + Interlocked.Increment(ref _messageId), ["M"] = new JsonArray(invocation) };
                c.Outbox.Writer.TryWrite(message.ToJsonString());
            }
        }

        public static void Call(IEnumerable<string> connectionIds, string method, params object[] args)
        {
            foreach (var id in connectionIds.Distinct().ToList())
            {
                Call(id, method, args);
            }
        }

        public static void CallAll(string method, params object[] args) => Call(Connections.Keys, method, args);

        public static void CallOthers(string exceptConnectionId, string method, params object[] args) =>
            Call(Connections.Keys.Where(k => k != exceptConnectionId), method, args);

        static string Token(HttpRequest r) => r.Query["connectionToken"].ToString();

        static void End(string id)
        {
            if (Connections.TryRemove(id, out var c))
            {
                c.Outbox.Writer.TryComplete();
                lock (Data)
                {
                    // The ended connection's Items stay readable while its handlers run.
                    _ending = c;
                    try
                    {
                        Disconnected?.Invoke(id);
                    }
                    finally
                    {
                        _ending = null;
                    }
                }
            }
        }

        public static void Map(WebApplication app, ServerData data)
        {
            Data = data;

            app.MapGet("/signalr/negotiate", (HttpRequest r) =>
            {
                var id = Guid.NewGuid().ToString();
                var hub = HubName;
                try
                {
                    // Any hub name in connectionData is accepted and kept here. ASP.NET SignalR 2
                    // answers a negotiate that names a hub it does not know with an error.
                    hub = JsonNode.Parse(r.Query["connectionData"].ToString())?[0]?["Name"]?.ToString() ?? HubName;
                }
                catch (JsonException)
                {
                }
                // This stub registers the connection already at negotiate, and the token is the
                // bare id. In ASP.NET SignalR 2 the connection token is a protected string that
                // carries the connection id and the user, and the connection comes into being only
                // at connect.
                Connections[id] = new Connection { Id = id, Hub = hub, LeftAt = DateTime.Now };
                // TryWebSockets is fixed at false, so a client never attempts WebSockets and picks
                // server-sent events or long polling. ASP.NET SignalR 2 sets it to true where the
                // host supports WebSockets.
                return Results.Json(new JsonObject
                {
                    ["Url"] = "/signalr",
                    ["ConnectionToken"] = id,
                    ["ConnectionId"] = id,
                    ["KeepAliveTimeout"] = 20.0,
                    ["DisconnectTimeout"] = 30.0,
                    ["ConnectionTimeout"] = 110.0,
                    ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = r.Query["clientProtocol"].ToString(),
                    ["TransportConnectTimeout"] = 5.0,
                    ["LongPollDelay"] = 0.0,
                });
            });

            // Server-sent events: "initialized", then each message as it is queued, and a keep-alive now and then.
            async Task Stream(HttpContext context)
            {
                if (!Connections.TryGetValue(Token(context.Request), out var c))
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                if (context.Request.Query["transport"] == "longPolling")
                {
                    await Poll(context, c, context.Request.Path.Value.EndsWith("/connect"));
                    return;
                }
                Interlocked.Increment(ref c.Transports);
                try
                {
                    context.Response.ContentType = "text/event-stream";
                    await context.Response.WriteAsync("data: initialized\n\n");
                    if (context.Request.Path.Value.EndsWith("/connect"))
                    {
                        var init = new JsonObject { ["C"] = "d-" + Interlocked.Increment(ref _messageId), ["S"] = 1, ["M"] = new JsonArray() };
                        await context.Response.WriteAsync("data: " + init.ToJsonString() + "\n\n");
                    }
                    await context.Response.Body.FlushAsync();
                    var aborted = context.RequestAborted;
                    while (!aborted.IsCancellationRequested)
                    {
                        string message;
                        using (var wait = CancellationTokenSource.CreateLinkedTokenSource(aborted))
                        {
                            wait.CancelAfter(TimeSpan.FromSeconds(10));
                            try
                            {
                                message = await c.Outbox.Reader.ReadAsync(wait.Token);
                            }
                            catch (OperationCanceledException)
                            {
                                message = "{}";
                            }
                            catch (ChannelClosedException)
                            {
                                break;
                            }
                        }
                        await context.Response.WriteAsync("data: " + message + "\n\n", aborted);
                        await context.Response.Body.FlushAsync(aborted);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (IOException)
                {
                }
                finally
                {
                    Left(c);
                }
            }

            // Long polling: the connect answers at once; each poll waits for messages up to a while.
            async Task Poll(HttpContext context, Connection c, bool connect)
            {
                Interlocked.Increment(ref c.Transports);
                try
                {
                    var messages = new JsonArray();
                    if (!connect)
                    {
                        using var wait = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
                        // A poll here gives up after 20 seconds with an empty reply. ASP.NET
                        // SignalR 2 holds a long poll open up to its connection timeout, which the
                        // negotiate reply above gives as 110 seconds.
                        wait.CancelAfter(TimeSpan.FromSeconds(20));
                        try
                        {
                            var first = await c.Outbox.Reader.ReadAsync(wait.Token);
                            foreach (var m in JsonNode.Parse(first)["M"].AsArray().ToList())
                            {
                                messages.Add(m.DeepClone());
                            }
                            while (c.Outbox.Reader.TryRead(out var more))
                            {
                                foreach (var m in JsonNode.Parse(more)["M"].AsArray().ToList())
                                {
                                    messages.Add(m.DeepClone());
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (ChannelClosedException)
                        {
                        }
                    }
                    var reply = new JsonObject { ["C"] = "d-" + Interlocked.Increment(ref _messageId), ["M"] = messages };
                    if (connect)
                    {
                        reply["S"] = 1;
                    }
                    await context.Response.WriteAsJsonAsync(reply, Json);
                }
                finally
                {
                    Left(c);
                }
            }

            app.MapGet("/signalr/connect", Stream);
            app.MapGet("/signalr/reconnect", Stream);
            app.MapPost("/signalr/connect", Stream);
            app.MapPost("/signalr/reconnect", Stream);
            app.MapPost("/signalr/poll", Stream);
            app.MapGet("/signalr/poll", Stream);

            app.MapGet("/signalr/start", (HttpRequest r) =>
                Connections.ContainsKey(Token(r)) ? Results.Json(new JsonObject { ["Response"] = "started" }) : Results.StatusCode(400));

            app.MapGet("/signalr/ping", () => Results.Json(new JsonObject { ["Response"] = "pong" }));

            app.MapPost("/signalr/abort", (HttpRequest r) =>
            {
                End(Token(r));
                return Results.Ok();
            });

            app.MapPost("/signalr/send", async (HttpRequest r) =>
            {
                var id = Token(r);
                if (!Connections.TryGetValue(id, out var c))
                {
                    return Results.StatusCode(400);
                }
                // The body is "data=" and the url-encoded invocation, whatever Content-Type the client names.
                var body = await new StreamReader(r.Body).ReadToEndAsync();
                var fields = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(body.StartsWith("?") ? body : "?" + body);
                var invocation = JsonNode.Parse(fields["data"].ToString());
                var method = invocation?["M"]?.ToString() ?? "";
                var reply = new JsonObject { ["I"] = invocation?["I"]?.ToString() ?? "" };
                var call = new HubCall { ConnectionId = id, Hub = invocation?["H"]?.ToString() ?? c.Hub, Args = invocation?["A"] as JsonArray ?? new JsonArray(), Request = r };
                if (!Methods.TryGetValue(method, out var handler))
                {
                    reply["E"] = $"'{method}' method could not be resolved.";
                    return Results.Json(reply);
                }
                try
                {
                    object result;
                    lock (data)
                    {
                        data.UpdateRunning();
                        result = handler(call);
                    }
                    if (result != null)
                    {
                        reply["R"] = (result as JsonNode)?.DeepClone() ?? JsonSerializer.SerializeToNode(result, result.GetType(), Json);
                    }
                }
                catch (Exception e)
                {
                    // The exception's own message goes back to the client every time. ASP.NET
                    // SignalR 2 sends only a generic text about an error invoking the hub method,
                    // unless detailed errors are turned on.
                    reply["E"] = e.Message;
                }
                return Results.Json(reply);
            });

            // A connection whose transport has stayed away for a while (a client reconnects at once) has ended.
            var sweep = new Timer(_ =>
            {
                // A connection ends here after 10 seconds without a transport, checked every 5
                // seconds. That is sooner than the 30-second DisconnectTimeout the negotiate reply
                // gives the client, and ASP.NET SignalR 2 waits out that timeout before raising
                // the disconnect.
                foreach (var c in Connections.Values.Where(c => Volatile.Read(ref c.Transports) == 0 && DateTime.Now - c.LeftAt > TimeSpan.FromSeconds(10)).ToList())
                {
                    End(c.Id);
                }
            }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
            app.Lifetime.ApplicationStopping.Register(() => sweep.Dispose());
        }

        static void Left(Connection c)
        {
            c.LeftAt = DateTime.Now;
            Interlocked.Decrement(ref c.Transports);
        }
    }
}
