/*
 * Stand-in for the client's web API server: an HttpListener on 127.0.0.1 that answers the page
 * hooks' calls from a JSON seed file (websites, scripts, models, the e-mail registration script).
 * Every form post is stored under its path; a GET of any other path answers the stored posts whose
 * fields match the query, as a JSON array.
 * Run: Server.exe <port> [seed.json]
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// Answers HTTP calls on a background listener thread from the seed and from earlier form
    /// posts, which stay in memory while the process runs; a thrown exception, a missing model page
    /// or any other null answer becomes a 404 "not found".
    /// </summary>
    public class StubServer
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, List<Dictionary<string, string>>> _posts = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

        public StubServer(int port, string seedPath)
        {
            Seed = JObject.Parse(File.ReadAllText(seedPath));
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public JObject Seed { get; private set; }

        public static void Main(string[] args)
        {
            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            new StubServer(int.Parse(args[0]), seed).Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                var context = _listener.GetContext();
                var request = context.Request;
                var form = new NameValueCollection();
                if (request.HttpMethod == "POST")
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                string answer;
                try
                {
                    answer = Answer(request.HttpMethod, request.Url.AbsolutePath.Trim('/'), request.QueryString, form);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    answer = null;
                }
                var body = Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static Dictionary<string, string> Fields(NameValueCollection values)
        {
            return values.AllKeys.ToDictionary(k => k, k => values[k], StringComparer.OrdinalIgnoreCase);
        }

        List<Dictionary<string, string>> Posts(string path)
        {
            List<Dictionary<string, string>> posts;
            if (!_posts.TryGetValue(path, out posts))
                _posts[path] = posts = new List<Dictionary<string, string>>();
            return posts;
        }

        IEnumerable<JToken> Websites(string domain)
        {
            return Seed["Websites"].Where(w => domain == (string)w["Domain"] || domain.EndsWith("." + w["Domain"]));
        }

        IEnumerable<JToken> Scripts(string domain)
        {
            var ids = Websites(domain).Select(w => (string)w["Id"]).ToList();
            return Seed["Scripts"].Where(s => ids.Contains((string)s["WebSiteId"]));
        }

        JToken Model(string id)
        {
            return Seed["Models"].FirstOrDefault(m => (string)m["Id"] == id);
        }

        static string Actions(IEnumerable<JToken> actions)
        {
            return "<Actions>" + string.Concat(actions.Select(a => (string)a)) + "</Actions>";
        }

        string Answer(string method, string path, NameValueCollection query, NameValueCollection form)
        {
            if (method == "POST")
            {
                Posts(path).Add(Fields(form));
                return "true";
            }
            var match = Regex.Match(path, "^api/websites/([^/]*)/Incongruity$");
            if (match.Success)
                return JsonConvert.SerializeObject(Seed["Websites"].Any(w => (string)w["Id"] == match.Groups[1].Value && w["PrivateFor"].Any(u => (string)u == query["accessUserId"])));
            match = Regex.Match(path, "^api/model/([^/]*)(/script)?$");
            if (match.Success)
            {
                var model = Model(match.Groups[1].Value);
                if (!match.Groups[2].Success)
                    return model == null ? null : (string)model["Page"];
                var schemaObject = model == null ? null : model["SchemaObjects"].FirstOrDefault(o => (string)o["Id"] == query["schemaObjectId"]);
                return schemaObject == null ? string.Empty : Actions(new[] { schemaObject["Script"] });
            }
            switch (path)
            {
                case "api/websites":
                    return JsonConvert.SerializeObject(Websites(query["Domain"]).Any(w => (bool)w["HasStaff"] == bool.Parse(query["HasStaff"])));
                case "api/scripts":
                    return new JArray(Scripts(query["Domain"])).ToString();
                case "api/scripts/actions":
                    return Actions(Scripts(query["Domain"]).Where(s => (string)s["ScriptType"] == query["ScriptType"]).Select(s => s["Action"]));
                case "api/schemaobjects":
                    var script = Seed["Scripts"].FirstOrDefault(s => (string)s["Id"] == query["scriptId"]);
                    var model = script == null ? null : Model((string)script["ModelId"]);
                    return new JArray(model == null ? new JObject[0] : model["SchemaObjects"].Select(o => new JObject { { "Id", o["Id"] }, { "Name", o["Name"] } })).ToString();
                case "api/RegisterEmail":
                    return ((string)Seed["RegisterEmail"]).Replace("{0}", query["email"]);
            }
            var fields = Fields(query);
            return JsonConvert.SerializeObject(Posts(path).Where(p => fields.All(f => p.ContainsKey(f.Key) && p[f.Key] == f.Value)));
        }
    }
}
