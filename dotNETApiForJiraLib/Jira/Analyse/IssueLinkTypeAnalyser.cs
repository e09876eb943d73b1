using System;
using System.Collections.Generic;
using System.Xml;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    /// <summary>
    /// Performs processing of Jira web-service result documents containing information on issue link types (issueLinkType).
    /// </summary>
    internal static class IssueLinkTypeAnalyser
    {
        #region Methods
        /// <summary>
        /// Analyses server response containing issue link types.
        /// </summary>
        /// <param name="doc">Server response.</param>
        /// <returns>Issue link types returned by the server.</returns>
        public static IEnumerable<IssueLinkType> Analyse(XmlDocument doc)     
        {
            if (doc == null)
                throw new ArgumentException("doc");

            var linkTypes = new List<IssueLinkType>();

            foreach (XmlNode node in doc.DocumentElement.SelectNodes("data/issueLinkTypes"))
            {
                var nd = node.SelectSingleNode("id");
                if (nd == null)
                    continue;

                var linkType = new IssueLinkType();
                linkType.Id = nd.InnerText;

                nd = node.SelectSingleNode("name");

                if (nd != null)
                    linkType.Name = nd.InnerText;

                nd = node.SelectSingleNode("inward");

                if (nd != null)
                    linkType.InName = nd.InnerText;

                nd = node.SelectSingleNode("outward");

                if (nd != null)
                    linkType.OutName = nd.InnerText;

                linkTypes.Add(linkType);
            }

            return linkTypes;
        }
        #endregion
    }
}
