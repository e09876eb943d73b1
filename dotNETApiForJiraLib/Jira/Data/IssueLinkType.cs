namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// a type of link between issues
    /// </summary>
    public class IssueLinkType
    {
        /// <summary>
        /// id of the link type
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// name of the link type
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// description of the link on the inward issue
        /// </summary>
        public string InName { get; set; }

        /// <summary>
        /// description of the link on the outward issue
        /// </summary>
        public string OutName { get; set; }
    }
}
