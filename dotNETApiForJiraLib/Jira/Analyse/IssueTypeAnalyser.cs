using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    /// <summary>
    /// Performs processing of Jira web-service result documents containing information about issue type (issueType),
    /// available in the project.
    /// </summary>
    internal static class IssueTypeAnalyser
    {
        #region Methods
        /// <summary>
        /// Analyses server response on getIssueTypesForProject operation.
        /// </summary>
        /// <param name="doc">Server response.</param>
        /// <returns>Types of issues available in specified project.</returns>
        public static IEnumerable<IssueType> Analyse(XmlDocument doc)
        {
            if (doc == null)
                throw new ArgumentException("doc");

            var issueTypes = new List<IssueType>();

            foreach (XmlNode n in doc.DocumentElement.SelectNodes("data"))
            {
                var issueType = AnalyseIssueTypeNode(n);
                if (issueType != null)
                    issueTypes.Add(issueType);    
            }

            return issueTypes;
        }

        /// <summary>
        /// Processes response from getIssueTypeForProject.
        /// </summary>
        /// <param name="root">Root xml node of "data".</param>
        /// <returns>Issue type info loaded from response to getIssueTypeForProject.</returns>
        public static IssueType AnalyseIssueTypeNode(XmlNode root)     
        {
            if (root == null)
                throw new ArgumentException("root");

            XmlNode node = root.SelectSingleNode("id");
            if (node == null)
                return null;

            IssueType issueType = new IssueType();
            issueType.Id = node.InnerText;

            node = root.SelectSingleNode("name");
            if (node != null)
                issueType.Name = node.InnerText;

            node = root.SelectSingleNode("description");
            if (node != null)
                issueType.Description = node.InnerText;

            node = root.SelectSingleNode("subtask");
            if (node != null)
                issueType.SubTask = JsonRetrieve.ToBool(node.InnerText);

            return issueType;
        }

        /// <summary>
        /// Processes children of root xml node and returns full meta info on particular issue type (without any projects info).
        /// </summary>
        /// <param name="root">Root xml node of "data".</param>
        /// <returns>Issue type meta info.</returns>
        public static IssueType AnalyseIssueTypeNode(FieldsGlobal fields, XmlNode root)     
        {
            if (root == null)
                throw new ArgumentException("root");

            var issueType = AnalyseIssueTypeNode(root);
            if (issueType != null && fields != null)
            {
                foreach (XmlNode fieldNode in
                    root.SelectNodes("fields/*"))
                {

                    var f = fields.FindField(fieldNode.Name);
                    if (f != null)
                    {
                        var mf = new MetaField(f);
                        var node = fieldNode.SelectSingleNode("required");

                        if (node != null)
                            mf.Required = JsonRetrieve.ToBool(node.InnerText);

                        foreach (XmlNode av in fieldNode.SelectNodes("allowedValues"))
                        {
                            mf.AddAllowed(IssueAnalyser.GetFieldValue(f, av));
                        }

                        issueType.Add(mf);
                    }
                }
            }

            return issueType;
        }
        #endregion
    }
}
