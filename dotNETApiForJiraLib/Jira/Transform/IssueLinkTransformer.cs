/*
 * Turns a CreateIssueLink into the JSON body of an issue link request. The type member names the
 * link type, the inwardIssue and outwardIssue members give the two issues by key, and a comment
 * member holding the comment as a body is added only when a comment is given. Each member's value
 * is a one-member object written by WriteReference.
 */
using System;
using System.IO;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.CreateData;
using Newtonsoft.Json;

namespace dotNETApiForJiraLib.Jira.Transform
{
    /// <summary>
    /// writes the bodies of the issue link requests
    /// </summary>
    internal static class IssueLinkTransformer
    {
        /// <summary>
        /// writes the body that links two issues
        /// </summary>
        /// <param name="link">the link</param>
        /// <returns>json body</returns>
        public static string CreateIssueLink(CreateIssueLink link)
        {
            if (link == null)
            {
                throw new ArgumentException("link");
            }
            using (var sw = new StringWriter())
            {
                using (var writer = JsonRetrieve.CreateWriter(sw))
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("type");
                    // For a type named Relates, inward PRJ-1, outward PRJ-2 and no comment, the
                    // body has the shape
                    // {"type":{"name":"Relates"},"inwardIssue":{"key":"PRJ-1"},"outwardIssue":{"key":"PRJ-2"}}.
                    WriteReference(writer, "name", link.LinkType.Name);
                    writer.WritePropertyName("inwardIssue");
                    WriteReference(writer, "key", link.InwardIssueKey);
                    writer.WritePropertyName("outwardIssue");
                    WriteReference(writer, "key", link.OutwardIssueKey);
                    // A null comment and an empty one both leave the comment member out entirely.
                    if (!string.IsNullOrEmpty(link.Comment))
                    {
                        writer.WritePropertyName("comment");
                        WriteReference(writer, "body", link.Comment);
                    }
                    writer.WriteEndObject();
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// writes an object of one member
        /// </summary>
        private static void WriteReference(JsonWriter writer, string name, string value)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(name);
            writer.WriteValue(value);
            writer.WriteEndObject();
        }
    }
}
