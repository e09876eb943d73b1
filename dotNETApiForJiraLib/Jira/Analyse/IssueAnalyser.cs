using System;
using System.Collections.Generic;
using System.Xml;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.CreateData;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    /// <summary>
    /// Performs processing of Jira web-service result documents containing data about issues (issue).
    /// </summary>
    internal static class IssueAnalyser
    {
        #region Methods
        /// <summary>
        /// Analyses issue fields received with issue get operation or search of filter query.
        /// </summary>
        /// <param name="fields">Jira field set.</param>
        /// <param name="issueFieldsXml">Issue fields received with issue get operation or search of filter query.</param>
        /// <returns>New issue object having all fields filled.</returns>
        public static Issue AnalyseIssueFields(FieldsGlobal fields, XmlNode issueFieldsXml)
        {
            if (fields == null)
                throw new ArgumentException("fields");

            if (issueFieldsXml == null)
                throw new ArgumentException("issueFieldsXml");

            XmlNode node;
            string id, key;
            id = key = string.Empty;

            node = issueFieldsXml.SelectSingleNode("id");

            if (node != null)
                id = node.InnerText;

            node = issueFieldsXml.SelectSingleNode("key");

            if (node != null)
                key = node.InnerText;

            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(key))
                return null;

            Issue issue = new Issue();

            if (! string.IsNullOrWhiteSpace(id))
                issue.Id = id;

            if (!string.IsNullOrWhiteSpace(key))
                issue.Key = key;

            var complexFields = new Dictionary<Field, FieldComplexValue>();

            foreach (XmlNode fieldNode in
                issueFieldsXml.SelectNodes("fields/*"))
            {
                var field = fields.FindField(fieldNode.Name);
                if (field != null)
                {
                    var dv = field.CreateValue(GetFieldValue(field, fieldNode));
                    dv.PresentInResult = 
                        fieldNode.SelectNodes(
                            "*|child::text()").Count > 0;

                    if (!field.Array)
                    {
                        issue.AddValue(dv);
                        continue;
                    }

                    FieldComplexValue value;

                    if (! complexFields.TryGetValue(field, out value))
                    {
                        value = new FieldComplexValue(field);
                        complexFields[field] = value;
                        issue.AddValue(value);
                    }

                    value.Add(dv);
                }
            }

            return issue;
        }

        /// <summary>
        /// Analyses server response on issue creation or modification.
        /// </summary>
        /// <param name="doc">Server response.</param>
        /// <returns>Contains id and key of the issue created or modified.</returns>
        public static CreateIssueResult AnalyseIssueCreateModify(XmlDocument doc)
        {
            if (doc == null)
                throw new ArgumentException("doc");

            XmlNode node;
            string id, key;
            id = key = string.Empty;

            node = doc.DocumentElement.SelectSingleNode("data/id");
            if (node != null)
                id = node.InnerText;

            node = doc.DocumentElement.SelectSingleNode("data/key");
            if (node != null)
                key = node.InnerText;

            return new CreateIssueResult()
            {
                Id = id,
                Key = key
            };
        }

        /// <summary>
        /// Gets typed and xml formatted field value.
        /// </summary>
        /// <param name="field">
        /// Field, which value is required.
        /// </param>
        /// <param name="xml">
        /// Field element inside issue xml.
        /// </param>
        /// <returns>
        /// Value convetred to a type tagged with the kind of the field.
        /// </returns>
        public static object GetFieldValue(Field field, XmlNode xml)
        {
            if (field == null)
                throw new ArgumentException("field");

            if (xml == null)
                throw new ArgumentException("xml");

            object value;

            if (field.ValuePrototype.GetType() ==
                typeof(FieldComplex))
            {
                value = ((FieldComplex)
                    field.ValuePrototype).Analyse(xml, field);
            }
            else
            {
                string sv = xml.InnerText;
                var proto = field.ValuePrototype;

                if (proto.GetType() == typeof(DateTime))
                    value =
                        field.ValueTypeByJira == "date" ?
                            JsonRetrieve.ToDate(sv) :
                            JsonRetrieve.ToDateTime(sv);
                else
                    value = JsonRetrieve.ToValue(sv, proto);
            }

            return value;
        }
        #endregion
    }
}
