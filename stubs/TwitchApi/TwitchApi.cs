// Stand-in for the Twitch web API that Dalrolin.Social.Twitch calls: the channel lookup
// (api.twitch.tv: GET /kraken/channels/{channel}) and the chat list (tmi.twitch.tv:
// GET /group/user/{channel}/chatters). Both are served over HTTP on 127.0.0.1 from the stand-in's own
// data: a JSON file mapping each existing channel to its chatter groups, e.g.
// {"somechannel": {"moderators": ["a"], "viewers": ["b", "c"]}}. A channel not in the data gets 404 with
// Twitch's error body. The chat list is pretty-printed, one name a line, as the game's reader expects.
//   dotnet run --project stubs/TwitchApi -- [--port 8089] [--data channels.json]
// and GAME_TWITCH_URL=http://127.0.0.1:8089 points the game at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace TwitchApi
{
    public sealed class TwitchApiServer : IDisposable
    {
        private readonly Dictionary<string, Dictionary<string, string[]>> channels;
        private readonly HttpListener listener = new HttpListener();

        public TwitchApiServer(IDictionary<string, Dictionary<string, string[]>> channels, int port)
        {
            this.channels = new Dictionary<string, Dictionary<string, string[]>>(channels, StringComparer.OrdinalIgnoreCase);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        /// <summary>Reads a data file: channel name -> chatter group name -> user names.</summary>
        public static Dictionary<string, Dictionary<string, string[]>> Load(string path)
        {
            return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string[]>>>(File.ReadAllText(path));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "TwitchApi" }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception e) when (e is HttpListenerException || e is IOException)
                {
                    // The client went away; nothing to answer.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            // Only the path is matched: the HTTP method, query and headers are never read, so a
            // request without the Client-ID header that Twitch's channel endpoint asks for is
            // still answered here.
            bool channelLookup = path.Length == 3 && path[0] == "kraken" && path[1] == "channels";
            bool chatList = path.Length == 4 && path[0] == "group" && path[1] == "user" && path[3] == "chatters";
            Dictionary<string, string[]> groups = null;
            string body;
            if ((channelLookup || chatList) && channels.TryGetValue(path[2], out groups))
            {
                context.Response.StatusCode = 200;
                body = channelLookup ? Channel(path[2]) : Chatters(groups);
            }
            else
            {
                context.Response.StatusCode = 404;
                string message = channelLookup || chatList ? string.Format("Channel '{0}' does not exist", path[2]) : "Not Found";
                body = Write(w => { w.WriteString("error", "Not Found"); w.WriteNumber("status", 404); w.WriteString("message", message); }, false);
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Channel(string requested)
        {
            string name = channels.Keys.First(n => string.Equals(n, requested, StringComparison.OrdinalIgnoreCase));
            // Only name and display_name are written, whereas Twitch's channel object carries many
            // more fields, such as _id and status.
            return Write(w => { w.WriteString("name", name.ToLowerInvariant()); w.WriteString("display_name", name); }, false);
        }

        private static string Chatters(Dictionary<string, string[]> groups)
        {
            int count = 0;
            foreach (string[] names in groups.Values)
                count += names.Length;
            return Write(w =>
            {
                w.WriteStartObject("_links");
                w.WriteEndObject();
                w.WriteNumber("chatter_count", count);
                // Only the groups named in the data file are written, while Twitch's chatter list
                // names its standard groups even when they are empty.
                w.WriteStartObject("chatters");
                foreach (KeyValuePair<string, string[]> group in groups)
                {
                    w.WriteStartArray(group.Key);
                    foreach (string name in group.Value)
                        w.WriteStringValue(name);
                    w.WriteEndArray();
                }
                w.WriteEndObject();
            }, true);
        }

        private static string Write(Action<Utf8JsonWriter> members, bool indented)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    writer.WriteStartObject();
                    members(writer);
                    writer.WriteEndObject();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static void Main(string[] args)
        {
            int port = 8089;
            string data = Path.Combine(AppContext.BaseDirectory, "channels.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    data = args[i + 1];
                else
                    throw new ArgumentException("unknown option " + args[i] + " (use --port N, --data FILE)");
            }

            using (TwitchApiServer server = new TwitchApiServer(Load(data), port))
            {
                server.Start();
                Console.WriteLine("Twitch API stand-in on http://127.0.0.1:{0}/ with {1}; Ctrl+C stops it.", port, data);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
