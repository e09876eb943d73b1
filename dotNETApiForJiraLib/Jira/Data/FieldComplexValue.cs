using System;
using System.Collections.Generic;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// the values of a field that holds several
    /// </summary>
    public class FieldComplexValue : FieldValue
    {
        /// <summary>
        /// the values
        /// </summary>
        private List<FieldValue> _values = new List<FieldValue>();

        /// <summary>
        /// values of a field
        /// </summary>
        /// <param name="field">the field</param>
        public FieldComplexValue(Field field) : base(field, null)
        {
            Value = _values;
        }

        /// <summary>
        /// the values
        /// </summary>
        public IEnumerable<FieldValue> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// adds a value
        /// </summary>
        /// <param name="value">the value</param>
        public void Add(FieldValue value)
        {
            if (value == null)
            {
                throw new ArgumentException("value");
            }
            _values.Add(value);
        }
    }
}
