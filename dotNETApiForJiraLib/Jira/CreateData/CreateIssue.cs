using System;
using System.Collections.Generic;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.CreateData
{
    /// <summary>
    /// the field values of an issue to create or update
    /// </summary>
    public class CreateIssue
    {
        /// <summary>
        /// how a value is sent
        /// </summary>
        public enum WrapMode
        {
            /// <summary>
            /// the value itself
            /// </summary>
            None,
            /// <summary>
            /// the value is the key of the object it refers to, sent as {"key": value} (a project)
            /// </summary>
            Wrap,
            /// <summary>
            /// the value is the name of the object it refers to, sent as {"name": value} (an issue type);
            /// the values of a field that holds several are sent as an array of such objects
            /// </summary>
            WrapArray
        }

        /// <summary>
        /// the values with their wrap modes
        /// </summary>
        private List<KeyValuePair<FieldValue, WrapMode>> _values = new List<KeyValuePair<FieldValue, WrapMode>>();

        /// <summary>
        /// the values with their wrap modes
        /// </summary>
        public IEnumerable<KeyValuePair<FieldValue, WrapMode>> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// adds a value that is sent as it is
        /// </summary>
        /// <param name="value">the value</param>
        public void Add(FieldValue value)
        {
            Add(value, WrapMode.None);
        }

        /// <summary>
        /// adds a value
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="mode">how the value is sent</param>
        public void Add(FieldValue value, WrapMode mode)
        {
            if (value == null)
            {
                throw new ArgumentException("value");
            }
            _values.Add(new KeyValuePair<FieldValue, WrapMode>(value, mode));
        }
    }
}
