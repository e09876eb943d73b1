using System;
using System.Collections.Generic;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// an issue with the values of its fields
    /// </summary>
    public class Issue
    {
        /// <summary>
        /// values of the fields
        /// </summary>
        private List<FieldValue> _values = new List<FieldValue>();

        /// <summary>
        /// id of the issue
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// key of the issue
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// values of the fields
        /// </summary>
        public IEnumerable<FieldValue> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// adds the value of a field
        /// </summary>
        /// <param name="value">the value</param>
        public void AddValue(FieldValue value)
        {
            if (value == null)
            {
                throw new ArgumentException("value");
            }
            _values.Add(value);
        }
    }
}
