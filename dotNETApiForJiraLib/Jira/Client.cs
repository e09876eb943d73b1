using System;
using dotNETApiForJiraLib.Jira.CreateData;
using dotNETApiForJiraLib.Jira.Data;
using System.Threading.Tasks;

namespace dotNETApiForJiraLib.Jira
{
    /// <summary>
    /// communicate with a Jira server
    /// </summary>
    public class Client
    {
        // constants for paths

        // config: a project (GetProjects)
        private const string cPathProject = "rest/api/2/project";

        // config: global fields (GetFieldsGlobal)
        private const string cPathFields = "rest/api/2/field";

        // config: a filter (GetFilterFavourites)
        private const string cPathFilter = "rest/api/2/filter";

        // config: search for issues (GetSearchResult)
        private const string cPathSearch = "rest/api/2/search";

        // config: an issue meta (GetIssueMeta)
        private const string cPathCreateMeta = "rest/api/2/issue/createmeta";

        // config: attach a document (UploadAttachmemt)
        private const string cPathIssueAttachmentFormat = "rest/api/2/issue/{0}/attachments";

        // config: link type (GetIssueLinkTypes)
        private const string cPathIssueLinkType = "rest/api/2/issueLinkType";

        // config: issue types (GetIssueTypes)
        private const string cPathIssueType = "rest/api/2/issuetype";
        
        // config: issue link (DeleteIssueLink, Create)
        private const string cPathIssueLink = "rest/api/2/issueLink";

        // config: create issue (submit message, Create)
        private const string cPathIssue = "rest/api/2/issue";

        //config: server info (GetServerInfo)
        private const string cPathServerInfo = "rest/api/2/serverInfo";


        /// <summary>
        /// lock for access concurrent
        /// </summary>
        private object _theLock = new object();

        /// <summary>
        /// user name of the connection for basic authentification
        /// </summary>
        private string _userName = string.Empty;

        /// <summary>
        /// password of the connection for basic authentification
        /// </summary>
        private string _password = string.Empty;

        /// <summary>
        /// client object for connection
        /// </summary>
        private Atlassian.Client _client;

        /// <summary>
        /// base url of jira service
        /// </summary>
        private Uri _baseUrl;


        public enum Method
        {
            DELETE,
            GET,
            POST,
            PUT,
        }

        /// <summary>
        /// class with methods for access jira
        /// </summary>
        /// <param name="baseUrl"></param>
        public Client(Uri baseUrl)
        {
            if (baseUrl == null)
            {
                throw new ArgumentException("baseUrl");
            }
            // The System.URI.MakeRelative turns https://whatever.com/test, 
            // where test is supposed to be a subfolder, 
            // into https://whatever.com/ and destroys
            // our baseUrl. MakeRelative does not recognize, 
            // whether https://wahtever.com/test is a 
            // subfolder or a file.
            if (!baseUrl.PathAndQuery.EndsWith("/"))
            {
                throw new ArgumentException("baseUrl must end with /");
            }
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// sets the user name for authentification
        /// </summary>
        public string UserName
        {
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("UserName");
                }
                _userName = value;
            }
        }

        /// <summary>
        /// sets the password for authentification
        /// </summary>
        public string Password
        {
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Password");
                }
                _password = value;
            }
        }

        /// <summary>
        /// get projects
        /// </summary>
        /// <returns>collection of projects</returns>
        public Task<System.Collections.Generic.IEnumerable<Data.Project>> GetProjects()
        {
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, cPathProject))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.ProjectAnalyser.Analyse(tXDoc.Result));
        }

        /// <summary>
        /// get projects
        /// </summary>
        /// <returns>collection of projects</returns>
        public Task<System.Collections.Generic.IEnumerable<Data.Project>> GetProjectsWithIssueTypes()
        {
            string urlAndParameter = string.Format("{0}/?expand=projects.issuetypes", cPathCreateMeta);
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, urlAndParameter))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.ProjectAnalyser.AnalyseIssueMeta(null, tXDoc.Result));
        }


        /// <summary>
        /// get global fields
        /// </summary>
        /// <returns>global fields</returns>
        public Task<FieldsGlobal> GetFieldsGlobal()
        {
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, cPathFields))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.FieldsGlobalAnalyser.Analyse(tXDoc.Result));
        }


        /// <summary>
        /// get the details of a project
        /// </summary>
        /// <param name="key">key of project</param>
        /// <returns>project with details</returns>
        public Task<Project> GetProjectDetail(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("key");
            }
            string urlAndParameter = string.Format("{0}/{1}", cPathProject, key);

            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, urlAndParameter))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.ProjectAnalyser.AnalyseProjectDetail(tXDoc.Result));
        }

        /// <summary>
        /// get issue link types
        /// </summary>
        /// <returns>link types</returns>
        public Task<System.Collections.Generic.IEnumerable<IssueLinkType>> GetIssueLinkTypes()
        {
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, cPathIssueLinkType))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.IssueLinkTypeAnalyser.Analyse(tXDoc.Result));
        }

        /// <summary>
        /// get issue types
        /// </summary>
        /// <returns>issue types</returns>
        public Task<System.Collections.Generic.IEnumerable<IssueType>> GetIssueTypes()
        {
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, cPathIssueType))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.IssueTypeAnalyser.Analyse(tXDoc.Result));
        }

        /// <summary>
        /// get favourites filter
        /// </summary>
        /// <returns>favourite filter</returns>
        public Task<System.Collections.Generic.IEnumerable<Data.Filter>> GetFilterFavourites()
        {
            string urlAndParameter = string.Format("{0}/favourite", cPathFilter);
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, urlAndParameter))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.FilterAnalyser.Analyse(tXDoc.Result));
        }

        /// <summary>
        /// get search results
        /// </summary>
        /// <param name="fields">fields globals</param>
        /// <param name="jql">java query langauge (JQL)</param>
        /// <param name="maxResults">maximum results</param>
        /// <returns>search result</returns>
        public Task<SearchResult> GetSearchResult(FieldsGlobal fields, string jql, int maxResults)
        {
            if (fields == null)
            {
                throw new ArgumentException("fields");
            }
            if (jql == null)
            {
                throw new ArgumentException("jql");
            }
            return GetSearchResult(fields, jql, maxResults, -1);
        }

        /// <summary>
        /// get search results
        /// </summary>
        /// <param name="fields">fields globals</param>
        /// <param name="jql">java query language (JQL)</param>
        /// <param name="maxResults">maximum results. If less or equal 0, Jira uses default</param>
        /// <param name="startAt">point in result set to start. If less than 0, Jira uses default</param>
        /// <returns>search result</returns>
        public Task<SearchResult> GetSearchResult(FieldsGlobal fields, string jql, int maxResults, int startAt)
        {
            if (fields == null)
            {
                throw new ArgumentException("fields");
            }
            if (jql == null)
            {
                throw new ArgumentException("jql");
            }
            System.Text.StringBuilder strUrl = new System.Text.StringBuilder();
            strUrl.Append(cPathSearch);
            strUrl.AppendFormat("?jql={0}", System.Web.HttpUtility.UrlEncode(jql));
            if (maxResults > 0)
            {
                strUrl.AppendFormat("&maxResults={0}", maxResults);
            }
            if (startAt >= 0)
            {
                strUrl.AppendFormat("&startAt={0}", startAt);
            }

            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, strUrl.ToString()))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.SearchResultAnalyser.Analyse(fields, tXDoc.Result));
        }

        /// <summary>
        /// get issue meta of all projects
        /// </summary>
        /// <param name="fields">fields that translates the detail keys</param>
        /// <returns>issue meta data</returns>
        public Task<System.Collections.Generic.IEnumerable<Data.Project>> GetIssueMeta(FieldsGlobal fields)
        {
            string urlAndParameter = string.Format("{0}/?expand=projects.issuetypes.fields", cPathCreateMeta);
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, urlAndParameter))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.ProjectAnalyser.AnalyseIssueMeta(fields, tXDoc.Result));
        }

        /// <summary>
        /// get issue meta of a project
        /// </summary>
        /// <param name="fields">fields that translates the detail keys</param>
        /// <param name="projectKey">the project</param>
        /// <returns>issue meta data</returns>
        public Task<Data.Project> GetIssueMeta(FieldsGlobal fields, string projectKey)
        {
            string urlAndParameter = string.Format("{0}/?expand=projects.issuetypes.fields&projectKeys={1}", cPathCreateMeta, projectKey);
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, urlAndParameter))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.ProjectAnalyser.AnalyseIssueMeta(fields, tXDoc.Result))
                .ContinueWith(tEnum => System.Linq.Enumerable.FirstOrDefault(tEnum.Result));
        }

        /// <summary>
        /// create a link between issues
        /// </summary>
        /// <param name="data">create data for the issue link</param>
        public Task Create(CreateIssueLink data)
        {
            if (data == null)
            {
                throw new ArgumentException("data");
            }
            string strJson = Transform.IssueLinkTransformer.CreateIssueLink(data);

            return GetClient().Execute(Atlassian.Client.Method.POST, new Uri(_baseUrl, cPathIssueLink), strJson)
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => tXDoc.Wait());
        }

        /// <summary>
        /// delete an issue link
        /// </summary>
        /// <param name="issueLinkId">id of the issue link</param>
        public Task DeleteIssueLink(string issueLinkId)
        {
            if (string.IsNullOrWhiteSpace(issueLinkId))
            {
                throw new ArgumentException("issueLinkId");
            }
            string urlAndParameter = string.Format("{0}/{1}", cPathIssueLink, issueLinkId);
            return GetClient().Execute(Atlassian.Client.Method.DELETE, new Uri(_baseUrl, urlAndParameter))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => tXDoc.Wait());
        }

        /// <summary>
        /// create a new issue
        /// </summary>
        /// <param name="issue">the content of the issue</param>
        /// <returns>the created issue</returns>
        public Task<CreateIssueResult> Create(CreateIssue issue)
        {
            if (issue == null)
            {
                throw new ArgumentException("issue");
            }

            return Task.Factory.StartNew<string>(() => Transform.IssueTransformer.CreateIssue(issue))
                .ContinueWith(tJson => GetClient().Execute(Atlassian.Client.Method.POST, new Uri(_baseUrl, cPathIssue), tJson.Result).Result)
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.IssueAnalyser.AnalyseIssueCreateModify(tXDoc.Result));
        }

        /// <summary>
        /// update the currnet issue
        /// </summary>
        /// <param name="issue">the content of the issue</param>
        /// <param name="issueKey">the key of the issue</param>
        public Task Update(CreateIssue issue, string issueKey)
        {
            if (issue == null)
            {
                throw new ArgumentException("issue");
            }

            string url = String.Format("{0}/{1}", cPathIssue, issueKey);
            return Task.Factory.StartNew<string>(() => Transform.IssueTransformer.CreateIssue(issue))
                .ContinueWith(tJson => GetClient().Execute(Atlassian.Client.Method.PUT, new Uri(_baseUrl, url), tJson.Result).Result)
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => tXDoc.Wait());
        }

        /// <summary>
        /// upload a document as an attachment of an issue
        /// </summary>
        /// <param name="issueKey">key for the issue page</param>
        /// <param name="content">content of the file</param>
        /// <param name="mimeType">mime type</param>
        /// <param name="fileName">name of the file</param>
        public Task UploadAttachmemt(string issueKey, System.IO.Stream content, string mimeType, string fileName)
        {
            if (string.IsNullOrWhiteSpace(issueKey))
            {
                throw new ArgumentException("issueKey");
            }
            if (content == null)
            {
                throw new ArgumentException("content");
            }
            if (string.IsNullOrWhiteSpace(mimeType))
            {
                throw new ArgumentException("mimeType");
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("fileName");
            }
            string urlAndParameter = string.Format(cPathIssueAttachmentFormat, issueKey);
            return GetClient().ExecuteUpload(Atlassian.Client.Method.POST, new Uri(_baseUrl, urlAndParameter), content, mimeType, fileName)
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => tXDoc.Wait());
        }

        /// <summary>
        /// get server info
        /// </summary>
        /// <returns>server info</returns>
        public Task<ServerInfo> GetServerInfo()
        {
            return GetClient().Execute(Atlassian.Client.Method.GET, new Uri(_baseUrl, cPathServerInfo))
                .ContinueWith(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value))
                .ContinueWith(tXDoc => Analyse.ServerInfoAnalyser.Analyse(tXDoc.Result));
        }

        /// <summary>
        /// generic version of GET/POST/PUT/DELETE for xml return values 
        /// </summary>
        /// <param name="method">GET/POST/PUT/DELETE</param>
        /// <param name="urlAddon">path and query for the jira service</param>
        public Task<System.Xml.XmlDocument> GenericForXml(Method method, string urlAddon)
        {
            string path = string.IsNullOrWhiteSpace(urlAddon) ? string.Empty : urlAddon;
            return GetClient().Execute(MapMethodToAtlassianMethod(method), new Uri(_baseUrl, path))
                .ContinueWith<System.Xml.XmlDocument>(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value));
        }

        /// <summary>
        /// generic version of GET/POST/PUT/DELETE for string return values 
        /// </summary>
        /// <param name="method">GET/POST/PUT/DELETE</param>
        /// <param name="urlAddon">path and query for the jira service</param>
        public Task<string> GenericForString(Method method, string urlAddon)
        {
            string path = string.IsNullOrWhiteSpace(urlAddon) ? string.Empty : urlAddon;
            return GetClient().Execute(MapMethodToAtlassianMethod(method), new Uri(_baseUrl, path))
                .ContinueWith(tPair => Atlassian.StreamToString.ConvertToString(tPair.Result.Key, tPair.Result.Value));
        }

        /// <summary>
        /// generic version of GET/POST/PUT/DELETE with some body content for xml return values 
        /// </summary>
        /// <param name="method">GET/PUT/POST/DELETE</param>
        /// <param name="urlAddon">path and query for the jira service</param>
        /// <param name="bodyContent">some content for the body</param>
        public Task<System.Xml.XmlDocument> GenericWithBodyForXml(Method method, string urlAddon, string bodyContent)
        {
            string path = string.IsNullOrWhiteSpace(urlAddon) ? string.Empty : urlAddon;
            string body = bodyContent == null ? string.Empty : bodyContent;
            return GetClient().Execute(MapMethodToAtlassianMethod(method), new Uri(_baseUrl, path), body)
                .ContinueWith<System.Xml.XmlDocument>(tPair => Atlassian.JsonStreamToXml.ConvertToXmlDocument(tPair.Result.Key, tPair.Result.Value));
        }

        /// <summary>
        /// generic version of GET/POST/PUT/DELETE with some body content for string return values 
        /// </summary>
        /// <param name="method">GET/PUT/POST/DELETE</param>
        /// <param name="urlAddon">path and query for the jira service</param>
        /// <param name="bodyContent">some content for the body</param>
        public Task<string> GenericWithBodyForString(Method method, string urlAddon, string bodyContent)
        {
            string path = string.IsNullOrWhiteSpace(urlAddon) ? string.Empty : urlAddon;
            string body = bodyContent == null ? string.Empty : bodyContent;
            return GetClient().Execute(MapMethodToAtlassianMethod(method), new Uri(_baseUrl, path), body)
                .ContinueWith(tPair => Atlassian.StreamToString.ConvertToString(tPair.Result.Key, tPair.Result.Value));
        }


        /// <summary>
        /// maps the jira client method to an atlassian client method
        /// </summary>
        /// <param name="m">jira method</param>
        /// <returns>atlassian method</returns>
        private static Atlassian.Client.Method MapMethodToAtlassianMethod(Method m)
        {
            switch (m)
            {
                case Method.DELETE:
                    return Atlassian.Client.Method.DELETE;
                case Method.GET:
                    return Atlassian.Client.Method.GET;
                case Method.POST:
                    return Atlassian.Client.Method.POST;
                case Method.PUT:
                    return Atlassian.Client.Method.PUT;
                default:
                    throw new ApplicationException("unmapped JiraClient method to Atlassian method");
            }
        }

        /// <summary>
        /// get a connection client for the jira service
        /// </summary>
        /// <returns>client object</returns>
        private Atlassian.Client GetClient()
        {
            lock(_theLock)
            {
                if (_client == null)
                {
                    _client = new Atlassian.Client();
                    _client.UserName = _userName;
                    _client.Password = _password;
                }
                return _client;
            }
        }
    }
}
