using System;
using System.Collections.Generic;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// one page of the issues found by a search
    /// </summary>
    public class SearchResult
    {
        /// <summary>
        /// issues of the page
        /// </summary>
        private List<Issue> _issues = new List<Issue>();

        /// <summary>
        /// number of issues found in all
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// position of the page's first issue among all found
        /// </summary>
        public int StartAt { get; set; }

        /// <summary>
        /// size of the page
        /// </summary>
        public int MaxResults { get; set; }

        /// <summary>
        /// issues of the page
        /// </summary>
        public IEnumerable<Issue> Issues
        {
            get { return _issues; }
        }

        /// <summary>
        /// adds an issue to the page
        /// </summary>
        /// <param name="issue">the issue</param>
        public void Add(Issue issue)
        {
            if (issue == null)
            {
                throw new ArgumentException("issue");
            }
            _issues.Add(issue);
        }
    }
}
