using System;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// the value of a field
    /// </summary>
    public class FieldValue
    {
        /// <summary>
        /// the field
        /// </summary>
        private Field _field;

        /// <summary>
        /// value of a field
        /// </summary>
        /// <param name="field">the field</param>
        /// <param name="value">the value</param>
        public FieldValue(Field field, object value)
        {
            if (field == null)
            {
                throw new ArgumentException("field");
            }
            _field = field;
            Value = value;
        }

        /// <summary>
        /// the field
        /// </summary>
        public Field Field
        {
            get { return _field; }
        }

        /// <summary>
        /// the value
        /// </summary>
        public object Value { get; protected set; }

        /// <summary>
        /// true when a search result held content for the field
        /// </summary>
        public bool PresentInResult { get; set; }
    }
}
