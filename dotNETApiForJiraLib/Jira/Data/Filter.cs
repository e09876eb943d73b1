namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// a saved search filter
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// id of the filter
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// name of the filter
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// description of the filter
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// query of the filter
        /// </summary>
        public string Jql { get; set; }

        /// <summary>
        /// true when the filter is a favourite of the user
        /// </summary>
        public bool Favourite { get; set; }
    }
}
