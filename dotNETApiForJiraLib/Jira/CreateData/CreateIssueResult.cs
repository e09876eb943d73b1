namespace dotNETApiForJiraLib.Jira.CreateData
{
    /// <summary>
    /// the issue that was created
    /// </summary>
    public class CreateIssueResult
    {
        /// <summary>
        /// id of the issue
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// key of the issue
        /// </summary>
        public string Key { get; set; }
    }
}
