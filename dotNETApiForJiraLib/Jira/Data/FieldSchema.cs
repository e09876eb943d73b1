namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// schema of a field
    /// </summary>
    public class FieldSchema
    {
        /// <summary>
        /// how many of its allowed values a field takes
        /// </summary>
        public enum SelectionMode
        {
            None,
            Single,
            Multiple
        }

        /// <summary>
        /// type of a custom field, as "com.atlassian.jira.plugin.system.customfieldtypes:textfield"
        /// </summary>
        public string Custom { get; set; }

        /// <summary>
        /// number of a custom field
        /// </summary>
        public string CustomId { get; set; }

        /// <summary>
        /// type of the items of an array
        /// </summary>
        public string Items { get; set; }

        /// <summary>
        /// name of a system field
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// type of the values as Jira names it
        /// </summary>
        public string ValueTypeByJira { get; set; }

        /// <summary>
        /// how many of its allowed values the field takes
        /// </summary>
        public SelectionMode Selection { get; set; }
    }
}
