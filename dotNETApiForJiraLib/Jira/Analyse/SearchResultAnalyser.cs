using System;
using System.Xml;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    /// <summary>
    /// Analyses server response when query returns issues and full information on issues (fields included into result).
    /// </summary>
    internal static class SearchResultAnalyser
    {
        #region Methods
        /// <summary>
        /// Analyses server response on query performed with use of issueRaw and issueRawFields strategies.
        /// </summary>
        /// <param name="fields">Jira fields set.</param>
        /// <param name="doc">Server response.</param>
        /// <returns>Fields of issues.</returns>
        public static SearchResult Analyse(FieldsGlobal fields, XmlDocument doc)
        {
            if (fields == null)
                throw new ArgumentException("fields");

            if (doc == null)
                throw new ArgumentException("doc");

            var result = new SearchResult();

            XmlNode node = doc.DocumentElement.SelectSingleNode("data/total");
            if (node == null)
                return result;

            result.Total = JsonRetrieve.ToInt(node.InnerText);

            node = doc.DocumentElement.SelectSingleNode("data/startAt");

            if (node != null)
                result.StartAt = JsonRetrieve.ToInt(node.InnerText);

            node = doc.DocumentElement.SelectSingleNode("data/maxResults");

            if (node != null)
                result.MaxResults = JsonRetrieve.ToInt(node.InnerText);

            foreach (XmlNode n in doc.DocumentElement.SelectNodes("data/issues"))
            {
                var issue = IssueAnalyser.AnalyseIssueFields(fields, n);

                if (issue != null)
                    result.Add(issue);
            }

            return result;
        }
        #endregion
    }
}
