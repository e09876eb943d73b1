using System;
using System.Collections.Generic;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// a field as the create meta of an issue type describes it
    /// </summary>
    public class MetaField
    {
        /// <summary>
        /// the field
        /// </summary>
        private Field _field;

        /// <summary>
        /// values allowed for the field
        /// </summary>
        private List<object> _allowed = new List<object>();

        /// <summary>
        /// meta of a field
        /// </summary>
        /// <param name="field">the field</param>
        public MetaField(Field field)
        {
            if (field == null)
            {
                throw new ArgumentException("field");
            }
            _field = field;
        }

        /// <summary>
        /// the field
        /// </summary>
        public Field Field
        {
            get { return _field; }
        }

        /// <summary>
        /// true when the issue type requires the field
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// values allowed for the field, empty when any value is allowed
        /// </summary>
        public IEnumerable<object> Allowed
        {
            get { return _allowed; }
        }

        /// <summary>
        /// adds an allowed value
        /// </summary>
        /// <param name="value">the value</param>
        public void AddAllowed(object value)
        {
            _allowed.Add(value);
        }
    }
}
