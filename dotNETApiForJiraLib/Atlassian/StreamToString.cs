/*
 * Reads a whole stream as text in the given encoding and rejects null arguments. Disposing the
 * reader closes the passed stream, so it cannot be read again afterwards.
 */
using System;
using System.IO;
using System.Text;

namespace dotNETApiForJiraLib.Atlassian
{
    internal static class StreamToString
    {
        public static string ConvertToString(Encoding en, Stream streamIn)
        {
            if (en == null)
            {
                throw new ArgumentException("en");
            }
            if (streamIn == null)
            {
                throw new ArgumentException("streamIn");
            }
            using (System.IO.StreamReader sr = new System.IO.StreamReader(streamIn, en))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
