using System;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.CreateData
{
    /// <summary>
    /// a link to create between two issues
    /// </summary>
    public class CreateIssueLink
    {
        /// <summary>
        /// link to create
        /// </summary>
        /// <param name="linkType">type of the link</param>
        /// <param name="inwardIssueKey">key of the inward issue</param>
        /// <param name="outwardIssueKey">key of the outward issue</param>
        /// <param name="comment">comment added with the link, or null</param>
        public CreateIssueLink(IssueLinkType linkType, string inwardIssueKey, string outwardIssueKey, string comment)
        {
            if (linkType == null)
            {
                throw new ArgumentException("linkType");
            }
            if (string.IsNullOrWhiteSpace(inwardIssueKey))
            {
                throw new ArgumentException("inwardIssueKey");
            }
            if (string.IsNullOrWhiteSpace(outwardIssueKey))
            {
                throw new ArgumentException("outwardIssueKey");
            }
            LinkType = linkType;
            InwardIssueKey = inwardIssueKey;
            OutwardIssueKey = outwardIssueKey;
            Comment = comment;
        }

        /// <summary>
        /// type of the link
        /// </summary>
        public IssueLinkType LinkType { get; private set; }

        /// <summary>
        /// key of the inward issue
        /// </summary>
        public string InwardIssueKey { get; private set; }

        /// <summary>
        /// key of the outward issue
        /// </summary>
        public string OutwardIssueKey { get; private set; }

        /// <summary>
        /// comment added with the link, or null
        /// </summary>
        public string Comment { get; private set; }
    }
}
