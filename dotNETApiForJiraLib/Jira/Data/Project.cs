using System;
using System.Collections.Generic;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// a Jira project, with the issue types of its create meta when they were asked for
    /// </summary>
    public class Project
    {
        /// <summary>
        /// issue types of the project
        /// </summary>
        private List<IssueType> _issueTypes = new List<IssueType>();

        /// <summary>
        /// id of the project
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// key of the project
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// name of the project
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// description of the project
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// issue types of the project
        /// </summary>
        public IEnumerable<IssueType> IssueTypes
        {
            get { return _issueTypes; }
        }

        /// <summary>
        /// adds an issue type to the project
        /// </summary>
        /// <param name="issueType">the issue type</param>
        public void Add(IssueType issueType)
        {
            if (issueType == null)
            {
                throw new ArgumentException("issueType");
            }
            _issueTypes.Add(issueType);
        }
    }
}
