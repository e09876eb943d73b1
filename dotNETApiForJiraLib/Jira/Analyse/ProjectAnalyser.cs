using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    /// <summary>
    /// Performs processing of Jira web-service result documents containing data about project.
    /// </summary>
    internal static class ProjectAnalyser
    {
        #region Methods
        /// <summary>
        /// Analyses server response on getProjectsNoSchemes operation.
        /// </summary>
        /// <param name="doc">Server response.</param>
        /// <returns>Projects returned by the server.</returns>
        public static IEnumerable<Project> Analyse(XmlDocument doc)
        {
            if (doc == null)
                throw new ArgumentException("doc");

            var projects = new List<Project>();

            foreach (XmlNode n in doc.DocumentElement.SelectNodes("data"))
            {
                projects.Add(AnalyseProjectNode(n));
            }

            return projects;
        }

        /// <summary>
        /// Analyses server response on getProjectById operation.
        /// </summary>
        /// <param name="doc">Server response.</param>
        public static Project AnalyseProjectDetail(XmlDocument doc)
        {
            if (doc == null)
                throw new ArgumentException("doc");

            XmlNode root = doc.DocumentElement.SelectSingleNode("data");

            if (root != null)
                    return AnalyseProjectNode(root);

            return new Project();
        }

        /// <summary>
        /// Processes response from getIssueMeta.
        /// </summary>
        /// <param name="doc">Server response.</param>
        /// <returns>Meta info on issues (issueTypes) in scope of projects which are available to current user.</returns>
        public static IEnumerable<Project> AnalyseIssueMeta(
            FieldsGlobal fields, XmlDocument doc)
        {
            if (doc == null)
                throw new ArgumentException("doc");

            var projects = new List<Project>();

            foreach (XmlNode projectNode in doc.DocumentElement.SelectNodes("data/projects"))
            {
                var project = AnalyseProjectNode(projectNode);

                foreach (XmlNode issueTypeOfProject in projectNode.SelectNodes("issuetypes"))
                {
                    var issueType =
                        IssueTypeAnalyser.AnalyseIssueTypeNode(fields, issueTypeOfProject);

                    if (issueType != null)
                        project.Add(issueType);
                }

                projects.Add(project);
            }

            return projects;
        }

        /// <summary>
        /// Processes collection of the nodes containing project fields and constructs fully formed Project object out of it.
        /// </summary>
        /// <param name="prjXml">root node "project" document to process.</param>
        /// <returns>Fully initialized project.</returns>
        private static Project AnalyseProjectNode(XmlNode prjXml)
        {
            Project project = new Project();

            XmlNode node = prjXml.SelectSingleNode("id");
            if (node != null)
                project.Id = node.InnerText;

            node = prjXml.SelectSingleNode("key");
            if (node != null)
                project.Key = node.InnerText;

            node = prjXml.SelectSingleNode("name");
            if (node != null)
                project.Name = node.InnerText;

            node = prjXml.SelectSingleNode("description");
            if (node != null)
                project.Description = node.InnerText;

            return project;
        }
        #endregion
    }
}
