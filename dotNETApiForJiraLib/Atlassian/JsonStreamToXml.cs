/*
 * Turns a JSON stream into XML by wrapping the whole text as the value of a data property under an
 * atlassian root. Because of the wrapper, arrays, objects and scalars all convert. Property names
 * that start with a digit are prefixed first so they become valid element names.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace dotNETApiForJiraLib.Atlassian
{
    internal static class JsonStreamToXml
    {
        public static XmlDocument ConvertToXmlDocument(Encoding en, Stream streamIn)
        {
            if (en == null)
            {
                throw new ArgumentException("en");
            }
            if (streamIn == null)
            {
                throw new ArgumentException("streamIn");
            }
            // The true argument makes Json.NET write its array attribute, so single-item arrays
            // stay recognisable as arrays.
            return JsonConvert.DeserializeXmlNode(GetJsonContent(en, streamIn), "atlassian", true);
        }

        public static XDocument ConvertToXDocument(Encoding en, Stream streamIn)
        {
            if (en == null)
            {
                throw new ArgumentException("en");
            }
            if (streamIn == null)
            {
                throw new ArgumentException("streamIn");
            }
            return JsonConvert.DeserializeXNode(GetJsonContent(en, streamIn), "atlassian", true);
        }

        internal static string InvalidNamePrefix = "pInValid";
        /// <summary>
        /// Matches a quoted property name that begins with a digit and is followed directly by a
        /// colon; such names are not valid XML element names.
        /// </summary>
        private static Regex _regexDigitJsonName = new Regex("\\\"(?<invalidName>[0-9][0-9_a-zA-Z]{0,})\\\":");

        private static string GetJsonContent(Encoding en, Stream streamIn)
        {

            var sb = new StringBuilder();
            sb.Append("{ data : ");
            int contentOffset = sb.Length;
            // Disposing the reader also closes the caller's stream.
            using (System.IO.StreamReader sr = new System.IO.StreamReader(streamIn, en))
            {
                sb.Append(sr.ReadToEnd());
            }
            // An empty body becomes an empty object, so the wrapped text is still a complete JSON
            // object.
            if (sb.Length == contentOffset)
            {
                sb.Append("{}");
            }
            sb.Append("}");
            // A name such as "10000" becomes "pInValid10000". The prefix is visible internally as
            // InvalidNamePrefix.
            return _regexDigitJsonName.Replace(sb.ToString(), "\"" + InvalidNamePrefix + "${invalidName}\":");
        }
    }
}
