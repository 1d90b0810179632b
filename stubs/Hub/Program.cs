// Stand-in for the hub sign-in and listing service: an HttpListener on 127.0.0.1 answering
// POST /v2/users/login, GET /v2/user/orgs/ and GET /v2/repositories/{namespace}/, paged, with the
// users, their organizations and the repositories read from the JSON file named on the command line.
// Usage: Hub.exe <data.json> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hub
{
    public static class Program
    {
        private static readonly Dictionary<string, JToken> _signedIn = new Dictionary<string, JToken>();
        private static JObject _data;

        public static void Main(string[] args)
        {
            _data = JObject.Parse(File.ReadAllText(args[0]));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[1]}/");
            listener.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{args[1]}/");

            while (true)
            {
                var context = listener.GetContext();
                var status = Answer(context.Request, out var body);
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {status}");

                var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static int Answer(HttpListenerRequest request, out JToken body)
        {
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && path == "/v2/users/login")
            {
                var login = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                var user = _data["users"].FirstOrDefault(u => (string)u["username"] == (string)login["username"] && (string)u["password"] == (string)login["password"]);
                if (user == null)
                {
                    body = new JObject { ["detail"] = "Incorrect authentication credentials." };
                    return 401;
                }

                var token = Guid.NewGuid().ToString("N");
                // Tokens stay valid until the process ends, unlike Hub tokens, which expire.
                _signedIn[token] = user;
                body = new JObject { ["token"] = token };
                return 200;
            }

            var authorization = request.Headers["Authorization"] ?? "";
            if (request.HttpMethod != "GET" || !authorization.StartsWith("Bearer ") || !_signedIn.TryGetValue(authorization.Substring("Bearer ".Length), out var signedInUser))
            {
                body = new JObject { ["detail"] = "Authentication credentials were not provided." };
                return 401;
            }

            const string repositories = "/v2/repositories/";
            var items = path == "/v2/user/orgs/" ? signedInUser["orgs"]
                : path.StartsWith(repositories) && path.EndsWith("/") ? _data["repositories"]?[Uri.UnescapeDataString(path.Substring(repositories.Length).TrimEnd('/'))]
                : null;
            if (items == null)
            {
                body = new JObject { ["detail"] = "Not found." };
                return 404;
            }

            body = Page(items.ToList(), request);
            return 200;
        }

        /// <summary>
        /// One page of the listing, of "page_size" items (25 when the file gives none); "next" and
        /// "previous" are full addresses of the neighbouring pages, or null.
        /// </summary>
        private static JObject Page(List<JToken> items, HttpListenerRequest request)
        {
            // Only the file sets the page size; a page_size query parameter is ignored, unlike the
            // Hub.
            var pageSize = (int?)_data["page_size"] ?? 25;
            var page = int.TryParse(request.QueryString["page"], out var number) ? number : 1;
            var address = request.Url.GetLeftPart(UriPartial.Path);
            return new JObject
            {
                ["count"] = items.Count,
                ["next"] = page * pageSize < items.Count ? $"{address}?page={page + 1}" : null,
                ["previous"] = page > 1 ? $"{address}?page={page - 1}" : null,
                ["results"] = new JArray(items.Skip((page - 1) * pageSize).Take(pageSize))
            };
        }
    }
}
