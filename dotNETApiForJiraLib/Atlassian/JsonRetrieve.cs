/*
 * Converts between JSON text and .NET values with Json.NET. ToValue and FromValue choose the
 * conversion from a runtime value's type. The date helpers parse and format fixed patterns held in
 * shared static format objects, one for date-times and one for plain dates. CreateWriter produces
 * a writer whose date settings match those used for reading.
 */
using System;
using Newtonsoft.Json;

namespace dotNETApiForJiraLib.Atlassian
{
    internal static class JsonRetrieve
    {
        /// <summary>
        /// Reads JSON dates as DateTimeOffset rather than DateTime and writes them in ISO form.
        /// ToValue uses it for DateTime prototypes, and CreateWriter copies its date format.
        /// </summary>
        static JsonSerializerSettings _settingsDateTime = new JsonSerializerSettings()
                        {
                            DateFormatHandling = DateFormatHandling.IsoDateFormat,
                            DateParseHandling = DateParseHandling.DateTimeOffset
                        };

        /// <summary>
        /// The F specifier in FromDateTime uses this FullDateTimePattern: date, T, time with
        /// milliseconds, then an offset that zzz writes as +hh:mm.
        /// </summary>
        static System.Globalization.DateTimeFormatInfo _formatIsoDateTime = new System.Globalization.DateTimeFormatInfo()
                        {
                            FullDateTimePattern = "yyyy-MM-dd'T'HH:mm:ss'.'fffzzz"
                        };

        /// <summary>
        /// Only date parts are set. FromDate formats with d, which reads ShortDatePattern.
        /// </summary>
        static System.Globalization.DateTimeFormatInfo _formatIsoDate = new System.Globalization.DateTimeFormatInfo()
                        {
                            FullDateTimePattern = "yyyy-MM-dd",
                            ShortDatePattern = "yyyy-MM-dd", ShortTimePattern = String.Empty,
                            LongDatePattern = "yyyy-MM-dd", LongTimePattern = String.Empty
                        };

        /// <summary>
        /// Expects JSON literal text such as true or false; text that is not a JSON boolean raises
        /// an exception.
        /// </summary>
        static public bool ToBool(string content)
        {
            return (bool)JsonConvert.DeserializeObject(content, typeof(System.Boolean));
        }

        static public int ToInt(string content)
        {
            //preserve problem if not int, don't guard content convertion
            return (int)JsonConvert.DeserializeObject(content, typeof(System.Int32));
        }

        /// <summary>
        /// The prototype both supplies the target type and is the fallback. Null content returns
        /// it, and a string prototype takes the content unchanged, even if blank. Blank content
        /// returns it for other types, and anything else is deserialized into the prototype's
        /// runtime type. A non-null prototype is needed whenever content is non-null.
        /// </summary>
        static public object ToValue(string content, object valuePrototype)
        {
            if (content == null)
            {
                return valuePrototype;
            }

            Type typePrototype = valuePrototype.GetType();
            if (typePrototype == typeof(System.String))
            {
                return content;
            }
            if (String.IsNullOrWhiteSpace(content))
            {
                return valuePrototype;
            }
            if (typePrototype == typeof(System.DateTime))
            {
                return JsonConvert.DeserializeObject(content, typePrototype, _settingsDateTime);
            }

            return JsonConvert.DeserializeObject(content, typePrototype);
        }

        /// <summary>
        /// Strings pass through without JSON quoting, so a string comes back unchanged from ToValue
        /// with a string prototype. Other values become JSON text, and null stays null.
        /// </summary>
        static public string FromValue(object valueIn)
        {
            if (valueIn == null)
            {
                return null;
            }
            if (valueIn.GetType() == typeof(String))
            {
                return (String)valueIn;
            }
            return JsonConvert.SerializeObject(valueIn);
        }

        /// <summary>
        /// Blank or unparsable text gives default(DateTime) instead of an exception.
        /// </summary>
        static public DateTime ToDateTime(string content)
        {
            if (String.IsNullOrWhiteSpace(content))
            {
                return default(DateTime);
            }
            // Drops the last three characters, whatever they are, before parsing, so an offset
            // written as +0100 is cut to +01. Text of three characters or fewer is parsed as is.
            if (content.Length > 3) { content = content.Remove(content.Length - 3); }
            DateTime result;
            // AssumeUniversal treats text without a zone as UTC. TryParse does not require an
            // exact match to FullDateTimePattern.
            if (DateTime.TryParse(content, _formatIsoDateTime, System.Globalization.DateTimeStyles.AssumeUniversal, out result))
            {
                return result;
            }
            return default(DateTime);
        }

        /// <summary>
        /// Anything that is not a boxed DateTime, including null, gives null.
        /// </summary>
        static public string FromDateTime(object valueIn)
        {
            if (valueIn == null || valueIn.GetType() != typeof(DateTime))
            {
                return null;
            }
            // The value is shifted to local time so that zzz prints the local offset.
            string content = String.Format(_formatIsoDateTime, "{0:F}", ((DateTime)valueIn).ToLocalTime());
            // Removing the last colon turns the +hh:mm offset into +hhmm; for example +02:00
            // becomes +0200.
            int offsetPos = content.LastIndexOf(":");
            if (offsetPos >= 0)
            {
                return String.Format("{0}{1}",content.Substring(0, offsetPos), content.Substring(offsetPos+1));
            }
            return content;
        }

        /// <summary>
        /// Same fallbacks as ToDateTime, but no characters are trimmed, and parsing uses the
        /// date-only format.
        /// </summary>
        static public DateTime ToDate(string content)
        {
            if (String.IsNullOrWhiteSpace(content))
            {
                return default(DateTime);
            }
            DateTime result;
            if (DateTime.TryParse(content, _formatIsoDate, System.Globalization.DateTimeStyles.AssumeUniversal, out result))
            {
                return result;
            }
            return default(DateTime);
        }

        static public string FromDate(object valueIn)
        {
            if (valueIn == null || valueIn.GetType() != typeof(DateTime))
            {
                return null;
            }
            return String.Format(_formatIsoDate, "{0:d}", (DateTime)valueIn);
        }

        /// <summary>
        /// The true argument omits the root element, so a document under an atlassian root is
        /// written without that wrapper.
        /// </summary>
        static public string FromXDocument(System.Xml.Linq.XDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentException("doc");
            }
            return JsonConvert.SerializeXNode(doc, Newtonsoft.Json.Formatting.None, true);
        }

        /// <summary>
        /// The writer emits ISO dates and converts DateTime values to UTC as it writes.
        /// </summary>
        public static JsonTextWriter CreateWriter(System.IO.TextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentException("writer");
            }

            var result = new JsonTextWriter(writer);
            result.DateFormatHandling = _settingsDateTime.DateFormatHandling;
            result.DateTimeZoneHandling = DateTimeZoneHandling.Utc;

            return result;
        }
    }
}
