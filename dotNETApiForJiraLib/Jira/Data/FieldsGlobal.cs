using System;
using System.Collections.Generic;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// the fields of the Jira server
    /// </summary>
    public class FieldsGlobal
    {
        /// <summary>
        /// the fields by id
        /// </summary>
        private Dictionary<string, Field> _fields = new Dictionary<string, Field>();

        /// <summary>
        /// the fields
        /// </summary>
        public IEnumerable<Field> Fields
        {
            get { return _fields.Values; }
        }

        /// <summary>
        /// adds a field
        /// </summary>
        /// <param name="field">the field</param>
        public void AddField(Field field)
        {
            if (field == null || string.IsNullOrWhiteSpace(field.Id))
            {
                throw new ArgumentException("field");
            }
            _fields[field.Id] = field;
        }

        /// <summary>
        /// finds a field by its id
        /// </summary>
        /// <param name="id">id of the field</param>
        /// <returns>the field, or null</returns>
        public Field FindField(string id)
        {
            Field field;
            if (id != null && _fields.TryGetValue(id, out field))
            {
                return field;
            }
            return null;
        }
    }
}
