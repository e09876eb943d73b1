/*
 * Exception that collects failure text as plain messages and as name-to-message errors. Only
 * library code can fill it, because the constructor and the Add methods are internal. The Message
 * override joins everything into one text for display.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace dotNETApiForJiraLib.Atlassian
{
    public class FailedWithErrorMessages : Exception
    {
        private List<string> _messages = null;
        private List<KeyValuePair<string, string>> _errors = null;

        /// <summary>
        /// Both lists start empty, so Message returns an empty string until something is added.
        /// </summary>
        internal FailedWithErrorMessages()
        {
            _errors = new List<KeyValuePair<string, string>>();
            _messages = new List<string>();
        }

        internal void AddMessage(string msg)
        {
            if (msg == null)
            {
                throw new ArgumentException("msg");
            }
            _messages.Add(msg);
        }

        /// <summary>
        /// Duplicate names are kept: each call appends a new pair, and pairs stay in call order.
        /// </summary>
        internal void AddError(string name, string msg)
        {
            if (name == null)
            {
                throw new ArgumentException("name");
            }
            if (msg == null)
            {
                throw new ArgumentException("msg");
            }
            _errors.Add(new KeyValuePair<string, string>(name, msg));
        }

        public IEnumerable<string> Messages { get { return _messages; } }
        
        public IEnumerable<KeyValuePair<string, string>> Errors { get { return _errors; } }

        /// <summary>
        /// Messages come first, then errors as quoted name, colon, text, with a line break only
        /// between entries. One message A and the error (f, bad) give A, a newline, then "f" : bad.
        /// </summary>
        public override String Message
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string msg in _messages)
                {
                    if (sb.Length > 0) { sb.AppendLine(); }
                    sb.Append(msg);
                }
                foreach (KeyValuePair<string, string> kvp in _errors)
                {
                    if (sb.Length > 0) { sb.AppendLine(); }
                    sb.AppendFormat("\"{0}\" : {1}",kvp.Key, kvp.Value);
                }
                return sb.ToString();
            }
        }
    }
}
