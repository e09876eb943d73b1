/*
 * Turns a parsed XML server response into Filter objects, one for each "data" child of the root
 * that has an "id" element. Name, description, jql and favourite are copied only when present, so
 * a missing element leaves the Filter's own default. The favourite text is converted with
 * JsonRetrieve.ToBool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    /// <summary>
    /// Processes response from getIssueFilter operations.
    /// </summary>
    internal static class FilterAnalyser
    {
        #region Methods
        /// <summary>
        /// Analyses filter query result returned by getIssueFilter operation.
        /// </summary>
        /// <param name="doc">Server response.</param>
        /// <returns>Filters returned by the server.</returns>
        public static IEnumerable<Filter> Analyse(XDocument doc)
        {
            if (doc == null)
                throw new ArgumentException("doc");

            List<Filter> filters = new List<Filter>();

            foreach (var filterNode in doc.Root.Elements("data"))
            {
                // A data element without an id is skipped entirely, so the result can hold fewer
                // filters than there are data elements, or none at all.
                var el = filterNode.Element("id");
                if (el == null)
                    continue;

                var f = new Filter();
                f.Id = el.Value;

                el = filterNode.Element("name");
                if (el != null)
                    f.Name = el.Value;

                el = filterNode.Element("description");
                if (el != null)
                    f.Description = el.Value;

                el = filterNode.Element("jql");
                if (el != null)
                    f.Jql = el.Value;

                el = filterNode.Element("favourite");
                if (el != null)
                    f.Favourite = JsonRetrieve.ToBool(el.Value);

                filters.Add(f);
            }

            // Filters come back in the same order as their data elements in the document.
            return filters;
        }
        #endregion
    }
}
