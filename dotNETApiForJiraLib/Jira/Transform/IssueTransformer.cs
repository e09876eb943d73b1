/*
 * Turns a CreateIssue into the JSON body that creates or updates an issue, {"fields":{...}}, with
 * one member per added value. Each member is named by its field's id and written in the order the
 * values were added. WriteValue picks each value's shape from its wrap mode and from whether it is
 * a FieldComplexValue, and WritePlain writes the bare value by its runtime type. A field added
 * twice is written twice under the same id.
 */
using System;
using System.IO;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.CreateData;
using dotNETApiForJiraLib.Jira.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dotNETApiForJiraLib.Jira.Transform
{
    /// <summary>
    /// writes the bodies of the issue requests
    /// </summary>
    internal static class IssueTransformer
    {
        /// <summary>
        /// writes the body that creates or updates an issue
        /// </summary>
        /// <param name="issue">the field values of the issue</param>
        /// <returns>json body</returns>
        public static string CreateIssue(CreateIssue issue)
        {
            if (issue == null)
            {
                throw new ArgumentException("issue");
            }
            using (var sw = new StringWriter())
            {
                using (var writer = JsonRetrieve.CreateWriter(sw))
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("fields");
                    writer.WriteStartObject();
                    foreach (var kv in issue.Values)
                    {
                        writer.WritePropertyName(kv.Key.Field.Id);
                        WriteValue(writer, kv.Key, kv.Value);
                    }
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// writes a value, wrapped as its mode tells
        /// </summary>
        private static void WriteValue(JsonWriter writer, FieldValue value, CreateData.CreateIssue.WrapMode mode)
        {
            // A FieldComplexValue becomes an array whose items all get the same mode, so WrapArray
            // with items "a" and "b" gives [{"name":"a"},{"name":"b"}], while None writes the
            // items bare.
            var several = value as FieldComplexValue;
            if (several != null)
            {
                writer.WriteStartArray();
                foreach (var v in several.Values)
                {
                    WriteValue(writer, v, mode);
                }
                writer.WriteEndArray();
                return;
            }
            if (mode == CreateData.CreateIssue.WrapMode.None)
            {
                WritePlain(writer, value);
                return;
            }
            writer.WriteStartObject();
            // Any mode other than Wrap, that is WrapArray, writes "name". A single WrapArray value
            // that is not a FieldComplexValue therefore gives {"name":v} with no array around it.
            writer.WritePropertyName(mode == CreateData.CreateIssue.WrapMode.Wrap ? "key" : "name");
            WritePlain(writer, value);
            writer.WriteEndObject();
        }

        /// <summary>
        /// writes a value as Jira reads its type
        /// </summary>
        private static void WritePlain(JsonWriter writer, FieldValue value)
        {
            // A DateTime is checked first and goes through FromDate only when the field's Jira
            // type is exactly "date", otherwise through FromDateTime. Every other non-null value,
            // strings and numbers included, goes through JToken.FromObject.
            if (value.Value is DateTime)
            {
                writer.WriteValue(value.Field.ValueTypeByJira == "date" ?
                                    JsonRetrieve.FromDate(value.Value) :
                                    JsonRetrieve.FromDateTime(value.Value));
                return;
            }
            if (value.Value == null)
            {
                writer.WriteNull();
                return;
            }
            JToken.FromObject(value.Value).WriteTo(writer);
        }
    }
}
