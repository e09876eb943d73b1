using System;
using System.Collections.Generic;

namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// a Jira issue type, with the fields of its create meta when they were asked for
    /// </summary>
    public class IssueType
    {
        /// <summary>
        /// fields of the create meta
        /// </summary>
        private List<MetaField> _fields = new List<MetaField>();

        /// <summary>
        /// id of the issue type
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// name of the issue type
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// description of the issue type
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// true for a sub-task type
        /// </summary>
        public bool SubTask { get; set; }

        /// <summary>
        /// fields of the create meta
        /// </summary>
        public IEnumerable<MetaField> Fields
        {
            get { return _fields; }
        }

        /// <summary>
        /// adds a field of the create meta
        /// </summary>
        /// <param name="field">the meta field</param>
        public void Add(MetaField field)
        {
            if (field == null)
            {
                throw new ArgumentException("field");
            }
            _fields.Add(field);
        }
    }
}
