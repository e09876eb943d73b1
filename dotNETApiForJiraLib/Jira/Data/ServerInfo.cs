namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// information on the Jira server
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// base url of the server
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// version of the server
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// title of the server
        /// </summary>
        public string ServerTitle { get; set; }
    }
}
