using System;
using System.Collections.Generic;
using System.Xml;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// prototype of a structured value, as a user, a project, an option or a link
    /// </summary>
    public class FieldComplex
    {
        /// <summary>
        /// type of the value as Jira names it
        /// </summary>
        public string NameByJira { get; set; }

        /// <summary>
        /// reads a structured value
        /// </summary>
        /// <param name="xml">the value's node</param>
        /// <param name="field">the field of the value</param>
        /// <returns>the members of the value by name, or its text when it has no members</returns>
        public object Analyse(XmlNode xml, Field field)
        {
            if (xml == null)
            {
                throw new ArgumentException("xml");
            }
            if (field == null)
            {
                throw new ArgumentException("field");
            }
            var members = new Dictionary<string, string>();
            foreach (XmlNode node in xml.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    members[node.Name] = node.InnerText;
                }
            }
            if (members.Count == 0)
            {
                return xml.InnerText;
            }
            return members;
        }
    }
}
