/*
 * Stand-in for a Jira server with the requirements plugin (see README.md). A small HTTP server on
 * 127.0.0.1 that answers, with Basic authentication, the REST paths that the Jira client and the
 * import call, over the projects, issue types, fields, link types and filters of a sample file. It
 * keeps the issues, links, attachments and plugin folders that it is sent in memory, checks what it
 * is sent as Jira does, and answers failures with Jira's {"errorMessages":[],"errors":{}} body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JiraStandIn
{
    public class JiraServer : IDisposable
    {
        private const string cApiPath = "rest/api/2/";
        private const string cPluginPath = "rest/com.easesolutions.jira.plugins.requirements/1.0/";

        private readonly JObject _data;
        private readonly string _user;
        private readonly string _password;
        private readonly object _lock = new object();
        private readonly List<StoredIssue> _issues = new List<StoredIssue>();
        private readonly List<StoredLink> _links = new List<StoredLink>();
        private readonly Dictionary<string, PluginFolder> _trees = new Dictionary<string, PluginFolder>();
        private int _nextId = 10000;
        private int _nextFolderId = 1;
        private HttpListener _listener;

        public JiraServer(string dataFile, string user, string password)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _user = user;
            _password = password;
        }

        public int Port { get; private set; }

        public Uri BaseUrl
        {
            get { return new Uri(string.Format("http://127.0.0.1:{0}/", Port)); }
        }

        public IEnumerable<StoredIssue> Issues
        {
            get { lock (_lock) { return _issues.ToList(); } }
        }

        public IEnumerable<StoredLink> Links
        {
            get { lock (_lock) { return _links.ToList(); } }
        }

        /// <summary>
        /// the plugin folders of a project, under a root folder of id 0, or null before the first folder
        /// </summary>
        public PluginFolder Tree(string projectKey)
        {
            lock (_lock)
            {
                PluginFolder root;
                return _trees.TryGetValue(projectKey, out root) ? root : null;
            }
        }

        /// <summary>
        /// starts to listen on 127.0.0.1, on a free port when port is 0
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            Task.Factory.StartNew(Listen, TaskCreationOptions.LongRunning);
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private void Listen()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch
                {
                    return;
                }
                Task.Factory.StartNew(() => Handle(ctx));
            }
        }

        private class Reply
        {
            public int Status;
            public JToken Body;

            public Reply(int status, JToken body)
            {
                Status = status;
                Body = body;
            }
        }

        private static Reply Error(int status, string message, JObject errors = null)
        {
            var messages = new JArray();
            if (message != null)
            {
                messages.Add(message);
            }
            return new Reply(status, new JObject { ["errorMessages"] = messages, ["errors"] = errors ?? new JObject() });
        }

        private void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                if (!Authorised(ctx.Request.Headers["Authorization"]))
                {
                    reply = new Reply(401, null);
                }
                else
                {
                    lock (_lock)
                    {
                        reply = Route(ctx.Request, body);
                    }
                }
            }
            catch (JqlException e)
            {
                reply = Error(400, e.Message);
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }
            try
            {
                ctx.Response.StatusCode = reply.Status;
                if (reply.Body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(reply.Body.ToString(Newtonsoft.Json.Formatting.None));
                    ctx.Response.ContentType = "application/json;charset=UTF-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                ctx.Response.Close();
            }
            catch
            {
                // the client went away
            }
        }

        private bool Authorised(string header)
        {
            if (header == null || !header.StartsWith("Basic "))
            {
                return false;
            }
            try
            {
                var cred = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
                return cred == _user + ":" + _password;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private Reply Route(HttpListenerRequest request, byte[] body)
        {
            var path = request.Url.AbsolutePath.Trim('/') + "/";
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            var method = request.HttpMethod;
            if (path.StartsWith(cApiPath))
            {
                var seg = Segments(path.Substring(cApiPath.Length));
                return RouteApi(method, seg, query, body, request);
            }
            if (path.StartsWith(cPluginPath))
            {
                var seg = Segments(path.Substring(cPluginPath.Length));
                return RoutePlugin(method, seg, query);
            }
            return Error(404, "No resource at " + path);
        }

        private static string[] Segments(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        }

        #region REST API
        private Reply RouteApi(string method, string[] seg, System.Collections.Specialized.NameValueCollection query, byte[] body, HttpListenerRequest request)
        {
            var what = string.Join("/", seg.Take(1));
            if (method == "GET" && seg.Length == 1 && what == "serverInfo")
            {
                // Only baseUrl, version and serverTitle are sent here, while Jira's serverInfo
                // also reports members such as versionNumbers, buildNumber and serverTime.
                return new Reply(200, new JObject { ["baseUrl"] = BaseUrl.ToString(), ["version"] = _data["version"], ["serverTitle"] = _data["serverTitle"] });
            }
            if (method == "GET" && what == "project" && seg.Length == 1)
            {
                return new Reply(200, new JArray(Projects().Select(p => ProjectJson(p, false))));
            }
            if (method == "GET" && what == "project" && seg.Length == 2)
            {
                var p = FindProject(seg[1]);
                return p == null ? Error(404, string.Format("No project could be found with key '{0}'.", seg[1])) : new Reply(200, ProjectJson(p, true));
            }
            if (method == "GET" && seg.Length == 1 && what == "issuetype")
            {
                return new Reply(200, new JArray(((JArray)_data["issueTypes"]).Select(IssueTypeJson)));
            }
            if (method == "GET" && seg.Length == 1 && what == "issueLinkType")
            {
                return new Reply(200, new JObject { ["issueLinkTypes"] = _data["issueLinkTypes"].DeepClone() });
            }
            if (method == "GET" && seg.Length == 1 && what == "field")
            {
                return new Reply(200, new JArray(Fields().Select(FieldJson)));
            }
            if (method == "GET" && seg.Length == 2 && what == "filter" && seg[1] == "favourite")
            {
                return new Reply(200, new JArray(((JArray)_data["favouriteFilters"]).Select(f =>
                {
                    var copy = (JObject)f.DeepClone();
                    copy["favourite"] = true;
                    return copy;
                })));
            }
            if (method == "GET" && seg.Length == 2 && what == "issue" && seg[1] == "createmeta")
            {
                return CreateMeta(query);
            }
            if (method == "GET" && seg.Length == 1 && what == "search")
            {
                return Search(query);
            }
            if (method == "POST" && seg.Length == 1 && what == "issue")
            {
                return CreateIssue(ParseBody(body));
            }
            if (method == "PUT" && seg.Length == 2 && what == "issue")
            {
                return UpdateIssue(seg[1], ParseBody(body));
            }
            if (method == "POST" && seg.Length == 3 && what == "issue" && seg[2] == "attachments")
            {
                return Attach(seg[1], request, body);
            }
            if (method == "POST" && seg.Length == 1 && what == "issueLink")
            {
                return CreateLink(ParseBody(body));
            }
            if (method == "DELETE" && seg.Length == 2 && what == "issueLink")
            {
                var link = _links.FirstOrDefault(l => l.Id == seg[1]);
                if (link == null)
                {
                    return Error(404, string.Format("No issue link with id '{0}' exists.", seg[1]));
                }
                _links.Remove(link);
                return new Reply(204, null);
            }
            return Error(404, "No resource at rest/api/2/" + string.Join("/", seg));
        }

        private static JObject ParseBody(byte[] body)
        {
            try
            {
                return JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(body), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (Exception)
            {
                return null;
            }
        }

        private IEnumerable<JObject> Projects()
        {
            return ((JArray)_data["projects"]).Cast<JObject>();
        }

        private IEnumerable<JObject> Fields()
        {
            return ((JArray)_data["fields"]).Cast<JObject>();
        }

        private JObject FindProject(string keyOrId)
        {
            return Projects().FirstOrDefault(p => string.Equals((string)p["key"], keyOrId, StringComparison.OrdinalIgnoreCase) || (string)p["id"] == keyOrId);
        }

        private IEnumerable<JObject> IssueTypesOf(JObject project)
        {
            var ids = project["issueTypes"].Select(t => (string)t).ToList();
            return ((JArray)_data["issueTypes"]).Cast<JObject>().Where(t => ids.Contains((string)t["id"]));
        }

        private static JObject IssueTypeJson(JToken t)
        {
            return new JObject
            {
                ["id"] = t["id"],
                ["name"] = t["name"],
                ["description"] = t["description"],
                ["subtask"] = (bool?)t["subtask"] ?? false
            };
        }

        private JObject ProjectJson(JObject p, bool detail)
        {
            var json = new JObject { ["id"] = p["id"], ["key"] = p["key"], ["name"] = p["name"] };
            if (detail)
            {
                json["description"] = p["description"];
                json["issueTypes"] = new JArray(IssueTypesOf(p).Select(IssueTypeJson));
            }
            return json;
        }

        private static JObject FieldJson(JObject f)
        {
            // Orderable, navigable and searchable are always true here, unlike Jira, which sets
            // these flags per field, so some of its fields report false.
            return new JObject
            {
                ["id"] = f["id"],
                ["name"] = f["name"],
                ["custom"] = (bool?)f["custom"] ?? false,
                ["orderable"] = true,
                ["navigable"] = true,
                ["searchable"] = true,
                ["schema"] = f["schema"].DeepClone()
            };
        }

        private bool OnCreateScreen(JObject field)
        {
            return (bool?)field["onCreateScreen"] ?? true;
        }

        private Reply CreateMeta(System.Collections.Specialized.NameValueCollection query)
        {
            var expand = (query["expand"] ?? string.Empty).Split(',');
            var keys = (query["projectKeys"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var projects = new JArray();
            foreach (var p in Projects().Where(p => keys.Length == 0 || keys.Contains((string)p["key"], StringComparer.OrdinalIgnoreCase)))
            {
                var json = ProjectJson(p, false);
                if (expand.Contains("projects.issuetypes") || expand.Contains("projects.issuetypes.fields"))
                {
                    json["issuetypes"] = new JArray(IssueTypesOf(p).Select(t =>
                    {
                        var type = IssueTypeJson(t);
                        if (expand.Contains("projects.issuetypes.fields"))
                        {
                            var fields = new JObject();
                            foreach (var f in Fields().Where(OnCreateScreen))
                            {
                                var id = (string)f["id"];
                                // Only summary, project and issuetype are marked required, and no
                                // allowedValues are listed. Jira instead takes required from the
                                // field configuration and lists allowedValues for fields such as
                                // select lists, priorities and components.
                                fields[id] = new JObject
                                {
                                    ["required"] = id == "summary" || id == "project" || id == "issuetype",
                                    ["name"] = f["name"],
                                    ["schema"] = f["schema"].DeepClone(),
                                    ["operations"] = new JArray("set")
                                };
                            }
                            type["fields"] = fields;
                        }
                        return type;
                    }));
                }
                projects.Add(json);
            }
            return new Reply(200, new JObject { ["projects"] = projects });
        }

        private Reply Search(System.Collections.Specialized.NameValueCollection query)
        {
            // Only jql, startAt and maxResults are read, and every stored field of each issue is
            // returned. Jira returns only the fields named in its fields parameter and caps
            // maxResults at its configured limit, reporting the capped number.
            var test = Jql.Parse(query["jql"], FieldValues);
            int startAt = 0, maxResults = 50;
            int.TryParse(query["startAt"], out startAt);
            if (!int.TryParse(query["maxResults"], out maxResults) || maxResults <= 0)
            {
                maxResults = 50;
            }
            var found = _issues.Where(test).ToList();
            return new Reply(200, new JObject
            {
                ["startAt"] = startAt,
                ["maxResults"] = maxResults,
                ["total"] = found.Count,
                ["issues"] = new JArray(found.Skip(startAt).Take(maxResults).Select(IssueJson))
            });
        }

        private IEnumerable<string> FieldValues(StoredIssue issue, string field)
        {
            switch (field)
            {
                case "project":
                    return new[] { (string)issue.Project["key"], (string)issue.Project["id"], (string)issue.Project["name"] };
                case "key":
                case "issuekey":
                    return new[] { issue.Key };
                case "issuetype":
                case "type":
                    return new[] { (string)issue.IssueType["name"], (string)issue.IssueType["id"] };
                default:
                    var value = issue.Fields[field];
                    if (value == null || value.Type == JTokenType.Null)
                    {
                        return new string[0];
                    }
                    return new[] { value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None) };
            }
        }

        private JObject IssueJson(StoredIssue issue)
        {
            var fields = (JObject)issue.Fields.DeepClone();
            fields["project"] = new JObject { ["id"] = issue.Project["id"], ["key"] = issue.Project["key"], ["name"] = issue.Project["name"] };
            fields["issuetype"] = IssueTypeJson(issue.IssueType);
            var links = new JArray();
            foreach (var l in _links.Where(l => l.InwardKey == issue.Key || l.OutwardKey == issue.Key))
            {
                var other = l.InwardKey == issue.Key ? "outwardIssue" : "inwardIssue";
                var otherKey = l.InwardKey == issue.Key ? l.OutwardKey : l.InwardKey;
                links.Add(new JObject { ["id"] = l.Id, ["type"] = l.Type.DeepClone(), [other] = new JObject { ["key"] = otherKey } });
            }
            fields["issuelinks"] = links;
            fields["attachment"] = new JArray(issue.Attachments.Select(a => new JObject
            {
                ["id"] = a.Id,
                ["filename"] = a.FileName,
                ["size"] = a.Content.Length,
                ["mimeType"] = a.MimeType
            }));
            return new JObject { ["id"] = issue.Id, ["key"] = issue.Key, ["fields"] = fields };
        }

        private StoredIssue FindIssue(string keyOrId)
        {
            return _issues.FirstOrDefault(i => string.Equals(i.Key, keyOrId, StringComparison.OrdinalIgnoreCase) || i.Id == keyOrId);
        }

        /// <summary>
        /// checks the fields other than project and issue type, as the create and edit screens do
        /// </summary>
        private void CheckFields(JObject fields, JObject errors)
        {
            foreach (var prop in fields.Properties().Where(p => p.Name != "project" && p.Name != "issuetype"))
            {
                var field = Fields().FirstOrDefault(f => (string)f["id"] == prop.Name);
                if (field == null || !OnCreateScreen(field))
                {
                    errors[prop.Name] = string.Format("Field '{0}' cannot be set. It is not on the appropriate screen, or unknown.", prop.Name);
                    continue;
                }
                // Only string and number schemas are type-checked here. Dates, users, options,
                // arrays and the like are stored as sent, where Jira rejects a value it cannot
                // parse, such as a badly formed date.
                var type = (string)field["schema"]["type"];
                var value = prop.Value;
                if (value.Type == JTokenType.Null)
                {
                    continue;
                }
                if (type == "string" && value.Type != JTokenType.String)
                {
                    errors[prop.Name] = "Operation value must be a string";
                }
                else if (type == "number" && value.Type != JTokenType.Integer && value.Type != JTokenType.Float)
                {
                    errors[prop.Name] = "Operation value must be a number";
                }
            }
            var summary = fields["summary"];
            if (summary != null && summary.Type == JTokenType.String && string.IsNullOrWhiteSpace((string)summary))
            {
                errors["summary"] = "You must specify a summary of the issue.";
            }
        }

        private Reply CreateIssue(JObject body)
        {
            // Only the fields member is read here, unlike Jira, which also applies an update
            // member of operations on create.
            var fields = body == null ? null : body["fields"] as JObject;
            if (fields == null)
            {
                return Error(400, "Can not deserialize the issue: no fields.");
            }
            var errors = new JObject();
            var projectRef = fields["project"] as JObject;
            var project = projectRef == null ? null : FindProject((string)projectRef["key"] ?? (string)projectRef["id"]);
            if (project == null)
            {
                errors["project"] = projectRef == null ? "project is required" : "valid project is required";
            }
            var typeRef = fields["issuetype"] as JObject;
            JObject issueType = null;
            if (project != null && typeRef != null)
            {
                issueType = IssueTypesOf(project).FirstOrDefault(t => (string)t["name"] == (string)typeRef["name"] || (string)t["id"] == (string)typeRef["id"]);
            }
            if (issueType == null)
            {
                errors["issuetype"] = typeRef == null ? "issue type is required" : "valid issue type is required";
            }
            if (fields["summary"] == null)
            {
                errors["summary"] = "You must specify a summary of the issue.";
            }
            CheckFields(fields, errors);
            if (errors.Count > 0)
            {
                return Error(400, null, errors);
            }
            var projectKey = (string)project["key"];
            var issue = new StoredIssue
            {
                Id = (_nextId++).ToString(),
                Key = string.Format("{0}-{1}", projectKey, _issues.Count(i => (string)i.Project["key"] == projectKey) + 1),
                Project = project,
                IssueType = issueType
            };
            foreach (var prop in fields.Properties().Where(p => p.Name != "project" && p.Name != "issuetype"))
            {
                issue.Fields[prop.Name] = prop.Value.DeepClone();
            }
            _issues.Add(issue);
            return new Reply(201, new JObject { ["id"] = issue.Id, ["key"] = issue.Key, ["self"] = BaseUrl + cApiPath + "issue/" + issue.Id });
        }

        private Reply UpdateIssue(string key, JObject body)
        {
            var issue = FindIssue(key);
            if (issue == null)
            {
                return Error(404, "Issue Does Not Exist");
            }
            // A body that carries only an update member is refused here with 400 because fields is
            // missing, whereas Jira's edit accepts such a body with its set, add and remove
            // operations.
            var fields = body == null ? null : body["fields"] as JObject;
            if (fields == null)
            {
                return Error(400, "Can not deserialize the issue: no fields.");
            }
            var errors = new JObject();
            foreach (var name in new[] { "project", "issuetype" }.Where(n => fields[n] != null))
            {
                errors[name] = string.Format("Field '{0}' cannot be set. It is not on the appropriate screen, or unknown.", name);
            }
            CheckFields(fields, errors);
            if (errors.Count > 0)
            {
                return Error(400, null, errors);
            }
            foreach (var prop in fields.Properties())
            {
                issue.Fields[prop.Name] = prop.Value.DeepClone();
            }
            return new Reply(204, null);
        }

        private Reply Attach(string key, HttpListenerRequest request, byte[] body)
        {
            // Only the value nocheck passes here, so a request carrying no-check, which Jira
            // accepts, is refused with 403.
            if (request.Headers["X-Atlassian-Token"] != "nocheck")
            {
                return Error(403, "XSRF check failed");
            }
            var issue = FindIssue(key);
            if (issue == null)
            {
                return Error(404, "Issue Does Not Exist");
            }
            var contentType = request.ContentType ?? string.Empty;
            var at = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (!contentType.StartsWith("multipart/form-data") || at < 0)
            {
                return Error(415, "Unsupported Media Type");
            }
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(at + 9).Trim('"'));
            var added = new JArray();
            int pos = IndexOf(body, boundary, 0);
            while (pos >= 0)
            {
                int headStart = pos + boundary.Length + 2;
                int next = IndexOf(body, boundary, headStart);
                if (next < 0 || headStart >= body.Length)
                {
                    break;
                }
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headStart);
                var head = Encoding.UTF8.GetString(body, headStart, headEnd - headStart);
                var name = System.Text.RegularExpressions.Regex.Match(head, "filename=\"([^\"]*)\"");
                var mime = System.Text.RegularExpressions.Regex.Match(head, "Content-Type: *([^\r\n]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (name.Success)
                {
                    int dataStart = headEnd + 4;
                    var content = new byte[next - 2 - dataStart];
                    Array.Copy(body, dataStart, content, 0, content.Length);
                    var attachment = new StoredAttachment
                    {
                        Id = (_nextId++).ToString(),
                        FileName = name.Groups[1].Value,
                        MimeType = mime.Success ? mime.Groups[1].Value.Trim() : "application/octet-stream",
                        Content = content
                    };
                    issue.Attachments.Add(attachment);
                    added.Add(new JObject { ["id"] = attachment.Id, ["filename"] = attachment.FileName, ["size"] = content.Length, ["mimeType"] = attachment.MimeType });
                }
                pos = next;
            }
            if (added.Count == 0)
            {
                return Error(400, "No file was attached.");
            }
            return new Reply(200, added);
        }

        private static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j])
                {
                    j++;
                }
                if (j == what.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private Reply CreateLink(JObject body)
        {
            if (body == null)
            {
                return Error(400, "Can not deserialize the issue link.");
            }
            var typeRef = body["type"] as JObject;
            var type = typeRef == null ? null : ((JArray)_data["issueLinkTypes"]).Cast<JObject>()
                .FirstOrDefault(t => (string)t["name"] == (string)typeRef["name"] || (string)t["id"] == (string)typeRef["id"]);
            if (type == null)
            {
                return Error(404, "No issue link type with name or id given.");
            }
            var inward = FindIssue((string)body.SelectToken("inwardIssue.key") ?? (string)body.SelectToken("inwardIssue.id"));
            var outward = FindIssue((string)body.SelectToken("outwardIssue.key") ?? (string)body.SelectToken("outwardIssue.id"));
            if (inward == null || outward == null)
            {
                return Error(404, "Issue Does Not Exist");
            }
            var link = new StoredLink
            {
                Id = (_nextId++).ToString(),
                Type = (JObject)type.DeepClone(),
                InwardKey = inward.Key,
                OutwardKey = outward.Key,
                Comment = (string)body.SelectToken("comment.body")
            };
            _links.Add(link);
            return new Reply(201, null);
        }
        #endregion

        #region requirements plugin
        private Reply RoutePlugin(string method, string[] seg, System.Collections.Specialized.NameValueCollection query)
        {
            if (method == "GET" && seg.Length == 1 && seg[0] == "version")
            {
                return new Reply(200, new JObject { ["version"] = _data["pluginVersion"] });
            }
            if (seg.Length < 2 || seg[0] != "tree")
            {
                return Error(404, "No resource at " + cPluginPath + string.Join("/", seg));
            }
            var project = FindProject(seg[1]);
            if (project == null || !((bool?)project["requirementsPlugin"] ?? false))
            {
                return Error(404, string.Format("The project '{0}' is not configured for requirements.", seg[1]));
            }
            var root = RootOf((string)project["key"]);
            if (method == "GET" && seg.Length == 2)
            {
                return new Reply(200, root.ToJson());
            }
            if (method != "POST" || seg.Length < 3 || seg[2] != "folder")
            {
                return Error(404, "No resource at " + cPluginPath + string.Join("/", seg));
            }
            var folder = root;
            if (seg.Length > 3)
            {
                int id;
                folder = int.TryParse(seg[3], out id) ? Find(root, id) : null;
                if (folder == null)
                {
                    return Error(404, string.Format("No folder with id '{0}'.", seg[3]));
                }
            }
            if (seg.Length == 6 && seg[4] == "issue")
            {
                var issue = FindIssue(seg[5]);
                if (issue == null || (string)issue.Project["key"] != (string)project["key"])
                {
                    return Error(404, string.Format("No issue '{0}' in the project.", seg[5]));
                }
                RemoveIssue(root, issue.Key);
                folder.IssueKeys.Add(issue.Key);
                return new Reply(204, null);
            }
            if (seg.Length > 4)
            {
                return Error(404, "No resource at " + cPluginPath + string.Join("/", seg));
            }
            var name = query["name"];
            if (string.IsNullOrWhiteSpace(name))
            {
                return Error(400, "The folder name is required.");
            }
            if (folder.Folders.Any(f => f.Name == name))
            {
                return Error(400, string.Format("A folder named '{0}' already exists here.", name));
            }
            var created = new PluginFolder { Id = _nextFolderId++, Name = name, Description = query["description"] ?? string.Empty, Parent = folder };
            folder.Folders.Add(created);
            return new Reply(200, new JObject { ["id"] = created.Id });
        }

        private PluginFolder RootOf(string projectKey)
        {
            PluginFolder root;
            if (!_trees.TryGetValue(projectKey, out root))
            {
                root = new PluginFolder { Id = 0, Name = projectKey };
                _trees[projectKey] = root;
            }
            return root;
        }

        private static PluginFolder Find(PluginFolder folder, int id)
        {
            if (folder.Id == id)
            {
                return folder;
            }
            return folder.Folders.Select(f => Find(f, id)).FirstOrDefault(f => f != null);
        }

        private static void RemoveIssue(PluginFolder folder, string key)
        {
            folder.IssueKeys.Remove(key);
            foreach (var f in folder.Folders)
            {
                RemoveIssue(f, key);
            }
        }
        #endregion
    }
}
