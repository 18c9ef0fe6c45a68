// Stand-in for the remote design service (token, connect, storage, orders), not the real service.
// Sign-in is a plain stand-in: any client id and secret of the right form get a token. Orders and
// storage do the real work in memory: files are stored and served, statuses are tracked. The path
// /stub/orders/{id}?status=NAME plays the service's staff.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

namespace DesignService
{
    public class ServiceOrder
    {
        public string Id { get; set; }
        public string Location { get; set; }
        public string Status { get; set; }
        public string ArchiveKey { get; set; }
        public string DesignKey { get; set; }
    }

    public class DesignServiceStub : IDisposable
    {
        private const string Api = "/api/dental_system/v1/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _locations = new Dictionary<string, string>();
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _fileNames = new ConcurrentDictionary<string, string>();

        public DesignServiceStub(int port, IEnumerable<string> users)
        {
            BaseUrl = $"http://127.0.0.1:{port}";
            foreach (var user in users)
            {
                var parts = user.Split(new[] { ':' }, 2);
                _passwords[parts[0]] = parts[1];
                _locations[parts[0]] = "location-" + (_locations.Count + 1);
            }
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; }
        public ConcurrentDictionary<string, ServiceOrder> Orders { get; } = new ConcurrentDictionary<string, ServiceOrder>();
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();
        public Action<string> Log { get; set; } = Console.WriteLine;

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public void Dispose() => _listener.Close();

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }

            var request = context.Request;
            int code;
            try
            {
                code = Answer(request, context.Response);
            }
            catch (Exception e)
            {
                // A client that went away (a cancelled download) can't be answered either.
                code = 500;
                try
                {
                    Send(context.Response, 500, Error(500, "Internal error", e.Message));
                }
                catch (Exception)
                {
                }
            }
            Log($"{request.HttpMethod} {request.Url.PathAndQuery} -> {code}");
            try
            {
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private int Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var method = request.HttpMethod;
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            if (path.StartsWith("/storage/"))
            {
                var key = path.Substring("/storage/".Length);
                if (method == "PUT" && _fileNames.ContainsKey(key))
                {
                    Files[key] = body;
                    return Send(response, 200, null);
                }
                return Files.TryGetValue(key, out var file) ? SendBytes(response, file) : Send(response, 404, Error(404, "Not Found", $"No file {key}"));
            }

            if (path.StartsWith("/stub/orders/") && method == "POST")
                return Operator(path.Substring("/stub/orders/".Length), request.QueryString["status"], body, response);

            if (path.EndsWith("/token") && method == "POST")
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                if (!IsBase64Of(form["client_id"], 32) || !IsBase64Of(form["client_secret"], 64)
                    || form["grant_type"] != "client_credentials" || form["scope"] != "dental-api/all")
                    return Send(response, 400, Error(400, "invalid_client", "Client credentials are not valid"));
                var token = Guid.NewGuid().ToString("N");
                _tokens[token] = true;
                return Send(response, 200, new Dictionary<string, object> { ["access_token"] = token });
            }

            if (!path.StartsWith(Api))
                return Send(response, 404, Error(404, "Not Found", path));
            var route = path.Substring(Api.Length);

            if (!_tokens.ContainsKey(request.Headers["access_token"] ?? ""))
                return Send(response, 401, Error(401, "Unauthorized", "The access token is not valid"));

            if (route == "connect" && method == "POST")
            {
                var credentials = JsonSerializer.Deserialize<Dictionary<string, string>>(body);
                credentials.TryGetValue("username", out var user);
                credentials.TryGetValue("password", out var password);
                return user != null && _passwords.TryGetValue(user, out var expected) && expected == password
                    ? Send(response, 200, new Dictionary<string, object> { ["location_id"] = _locations[user] })
                    : Send(response, 401, Error(401, "Unauthorized", "Wrong user name or password"));
            }

            var location = request.Headers["location_id"];
            if (!_locations.ContainsValue(location ?? ""))
                return Send(response, 401, Error(401, "Unauthorized", "The location is not valid"));

            if (route == "signed_link" && method == "POST")
            {
                var key = Guid.NewGuid().ToString("N");
                _fileNames[key] = request.Headers["filename"] ?? key;
                return Send(response, 200, new Dictionary<string, object> { ["signed_link"] = $"{BaseUrl}/storage/{key}", ["key"] = key });
            }

            if (route == "orders" && method == "POST")
                return CreateOrder(request.Headers["key"], location, response);

            if (route == "orders" && method == "GET")
                return Send(response, 200, Orders.Values
                    .Where(o => o.Location == location && o.Status == request.QueryString["status"])
                    .Select(o => Describe(o, true)).ToArray());

            var parts = route.Split('/');
            if (parts[0] != "orders" || parts.Length < 2 || !Orders.TryGetValue(parts[1], out var order) || order.Location != location)
                return Send(response, 404, Error(404, $"The design service has no order {(parts.Length > 1 ? parts[1] : "")}", "Not Found"));

            if (parts.Length == 3 && parts[2] == "download" && method == "GET")
            {
                var answer = Describe(order, true);
                if (order.DesignKey == null) answer["error"] = $"Order {order.Id} has no design yet";
                return Send(response, 200, answer);
            }

            if (parts.Length == 2 && method == "GET")
                return Send(response, 200, Describe(order, false));

            if (parts.Length == 2 && method == "PUT")
            {
                order.Status = JsonSerializer.Deserialize<Dictionary<string, string>>(body)["status"];
                return Send(response, 200, Describe(order, false));
            }

            return Send(response, 405, Error(405, "Method Not Allowed", method));
        }

        /// <summary>An order is created from an uploaded archive named after it; one already sent is refused.</summary>
        private int CreateOrder(string key, string location, HttpListenerResponse response)
        {
            if (key == null || !Files.ContainsKey(key))
                return Send(response, 400, Error(400, "Bad Request", "Nothing is stored under this key"));
            var id = Path.GetFileNameWithoutExtension(_fileNames[key]);
            if (Orders.TryGetValue(id, out var existing))
                return existing.Status == "pending"
                    ? Send(response, 200, Error(42, "Already at checkout", $"Order {id} is waiting at checkout"))
                    : Send(response, 200, Error(43, $"Order {id} is {existing.Status}", $"Order {id} can't be sent in status {existing.Status}"));
            var order = new ServiceOrder { Id = id, Location = location, Status = "pending", ArchiveKey = key };
            Orders[id] = order;
            return Send(response, 201, Describe(order, false));
        }

        /// <summary>The service's staff set an order's status and may attach its design archive.</summary>
        private int Operator(string id, string status, byte[] design, HttpListenerResponse response)
        {
            if (string.IsNullOrEmpty(status))
                return Send(response, 400, Error(400, "Bad Request", "status is missing"));
            var order = Orders.GetOrAdd(id, _ => new ServiceOrder { Id = id, Location = _locations.Values.FirstOrDefault() });
            order.Status = status;
            if (design.Length > 0)
            {
                order.DesignKey = Guid.NewGuid().ToString("N");
                _fileNames[order.DesignKey] = id + ".zip";
                Files[order.DesignKey] = design;
            }
            return Send(response, 200, Describe(order, true));
        }

        private Dictionary<string, object> Describe(ServiceOrder order, bool withUrl)
        {
            var answer = new Dictionary<string, object> { ["order_id"] = order.Id, ["status"] = order.Status };
            if (withUrl) answer["url"] = order.DesignKey == null ? null : $"{BaseUrl}/storage/{order.DesignKey}";
            return answer;
        }

        private static Dictionary<string, object> Error(int status, string error, string message) =>
            new Dictionary<string, object> { ["status"] = status, ["error"] = error, ["message"] = message };

        private static bool IsBase64Of(string text, int length)
        {
            try
            {
                return text != null && Convert.FromBase64String(text).Length == length;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static int Send(HttpListenerResponse response, int code, object answer)
        {
            response.StatusCode = code;
            response.ContentType = "application/json";
            var bytes = answer == null ? new byte[0] : JsonSerializer.SerializeToUtf8Bytes(answer);
            response.OutputStream.Write(bytes, 0, bytes.Length);
            return code;
        }

        private static int SendBytes(HttpListenerResponse response, byte[] bytes)
        {
            response.ContentType = "application/zip";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            return 200;
        }
    }
}
