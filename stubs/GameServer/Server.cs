// Stand-in for the game's backend server: an HttpListener on 127.0.0.1 that keeps everything in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Answers the routes ServiceCall posts to (BaseUrl + route, e.g. "http://127.0.0.1:PORT/" + "user/authenticate?").
    /// Every request must carry the apikey form field the server was started with: a missing one gets 401, a wrong
    /// one 403, both with an empty body (the client then shows "Connection error" / "Forbidden").
    /// All stored state is public; lock <see cref="Sync"/> while reading it from another thread.
    /// </summary>
    public partial class Server
    {
        public readonly object Sync = new object();
        public readonly int Port;
        public readonly string ApiKey;
        /// <summary>What user/checkversion answers.</summary>
        public int Version;
        public bool ForceUpdate;
        /// <summary>Print each request and answer on the console (the program sets it; in-process use leaves it off).</summary>
        public bool Verbose;

        public readonly List<User> Users = new List<User>();
        /// <summary>Session token → user.</summary>
        public readonly Dictionary<string, User> Sessions = new Dictionary<string, User>();
        public readonly List<GameAttempt> Attempts = new List<GameAttempt>();
        public readonly List<ScoreRecord> Scores = new List<ScoreRecord>();
        public readonly List<StepScoreRecord> StepScores = new List<StepScoreRecord>();
        public readonly List<CircleRecord> Circles = new List<CircleRecord>();
        public readonly List<Invitation> Invitations = new List<Invitation>();
        public readonly List<NamedEntry> GameNames = new List<NamedEntry>();
        public readonly List<NamedEntry> LevelNames = new List<NamedEntry>();
        /// <summary>Emails a password reset was asked for.</summary>
        public readonly List<string> PasswordResets = new List<string>();

        HttpListener listener;
        Thread loop;
        volatile bool running;
        int sessionCounter;

        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions
        {
            // Plain text in strings (no \u escapes for non-ASCII, '+', '<' ...), as the screen shows them.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public Server(int port, string apiKey, int version = 1, bool forceUpdate = false)
        {
            Port = port;
            ApiKey = apiKey ?? string.Empty;
            Version = version;
            ForceUpdate = forceUpdate;
            BuildRoutes();
        }

        /// <summary>A TCP port on 127.0.0.1 that nobody listens on right now.</summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The address to give ServiceCall.BaseUrl.</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Start()
        {
            if (running)
            {
                return;
            }
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            running = true;
            loop = new Thread(Accept) { IsBackground = true, Name = "GameServer " + Port };
            loop.Start();
        }

        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (Exception)
            {
            }
            if (loop != null && loop != Thread.CurrentThread)
            {
                loop.Join(2000);
            }
        }

        void Accept()
        {
            while (running)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Stopped, or a connection that went away before it sent a request (the game's
                    // connection check connects and closes): keep listening unless stopped.
                    if (!running)
                    {
                        return;
                    }
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            Reply reply;
            string path = string.Empty;
            Dictionary<string, string> form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                ReadForm(context.Request, form);
                reply = Handle(path, form);
            }
            catch (Exception e)
            {
                reply = Error(500, "An error has occurred.", e.GetType().Name, e.Message);
            }
            if (Verbose)
            {
                Console.WriteLine(context.Request.HttpMethod + " " + path + " " + DescribeForm(form) + " -> " + reply.Status + " " + reply.Body);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body ?? string.Empty);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.Body != null && (reply.Body.StartsWith("{") || reply.Body.StartsWith("[") || reply.Body.StartsWith("\""))
                    ? "application/json; charset=utf-8"
                    : "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.OutputStream.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        static string DescribeForm(Dictionary<string, string> form)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in form)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(kv.Key).Append('=').Append(kv.Key.Equals("Password", StringComparison.OrdinalIgnoreCase) ? "***" : kv.Value);
            }
            return "{" + sb + "}";
        }

        /// <summary>Form fields (urlencoded or multipart body), then query fields that the body did not have.</summary>
        static void ReadForm(HttpListenerRequest request, Dictionary<string, string> form)
        {
            string body = string.Empty;
            if (request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
            }
            string contentType = request.ContentType ?? string.Empty;
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                ReadMultipart(body, contentType, form);
            }
            else
            {
                ReadUrlEncoded(body, form);
            }
            string query = request.Url.Query;
            if (query.StartsWith("?"))
            {
                ReadUrlEncoded(query.Substring(1), form);
            }
        }

        static void ReadUrlEncoded(string text, Dictionary<string, string> form)
        {
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                if (!form.ContainsKey(key))
                {
                    form[key] = value;
                }
            }
        }

        static void ReadMultipart(string body, string contentType, Dictionary<string, string> form)
        {
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
            {
                return;
            }
            string boundary = "--" + contentType.Substring(b + 9).Trim().Trim('"');
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                {
                    continue;
                }
                string headers = part.Substring(0, headerEnd);
                int n = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                if (n < 0)
                {
                    continue;
                }
                int nameEnd = headers.IndexOf('"', n + 6);
                string key = headers.Substring(n + 6, nameEnd - n - 6);
                string value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n"))
                {
                    value = value.Substring(0, value.Length - 2);
                }
                if (!form.ContainsKey(key))
                {
                    form[key] = value;
                }
            }
        }

        /// <summary>One answer: a status code and a body (JSON text, or bare true/false).</summary>
        public class Reply
        {
            public int Status;
            public string Body;

            public Reply(int status, string body)
            {
                Status = status;
                Body = body;
            }
        }

        static Reply Json(JsonNode node)
        {
            return new Reply(200, node == null ? "null" : node.ToJsonString(JsonOut));
        }

        /// <summary>A JSON string body, e.g. "\"3f2a...\"" (the client strips the quotes).</summary>
        static Reply JsonString(string value)
        {
            return new Reply(200, JsonValue.Create(value).ToJsonString(JsonOut));
        }

        static Reply Bare(bool value)
        {
            return new Reply(200, value ? "true" : "false");
        }

        /// <summary>
        /// The error body every caller recognises: "exception" (in the key exceptionMessage), the exception's type name
        /// (UsernameAlreadyRegisteredException, ObjectNotFoundException, ...) and the message to show.
        /// </summary>
        static Reply Error(int status, string message, string exceptionType, string exceptionMessage = null)
        {
            JsonObject o = new JsonObject
            {
                ["message"] = message,
                ["exceptionMessage"] = exceptionMessage ?? message,
                ["exceptionType"] = exceptionType,
                ["stackTrace"] = null,
            };
            return new Reply(status, o.ToJsonString(JsonOut));
        }

        /// <summary>A session token: hex, so it never holds the "Invalid"/"exception" markers; the same sequence each run.</summary>
        string NewSession(User user)
        {
            sessionCounter++;
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(ApiKey + ":" + sessionCounter + ":" + user.Id + ":" + user.Username));
            string token = Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
            Sessions[token] = user;
            return token;
        }
    }
}
