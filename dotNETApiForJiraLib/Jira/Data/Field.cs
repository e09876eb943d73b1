namespace dotNETApiForJiraLib.Jira.Data
{
    /// <summary>
    /// a field of the Jira server
    /// </summary>
    public class Field
    {
        /// <summary>
        /// prototype of the field's values, a string until the schema tells otherwise
        /// </summary>
        private object _valuePrototype = string.Empty;

        /// <summary>
        /// id of the field, as "summary" or "customfield_10000"
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// name of the field shown to users
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// true for a custom field
        /// </summary>
        public bool Custom { get; set; }

        /// <summary>
        /// true when the field can be ordered by
        /// </summary>
        public bool Orderable { get; set; }

        /// <summary>
        /// true when the field can be shown in lists
        /// </summary>
        public bool Navigable { get; set; }

        /// <summary>
        /// true when the field can be searched
        /// </summary>
        public bool Searchable { get; set; }

        /// <summary>
        /// true when the field holds several values
        /// </summary>
        public bool Array { get; set; }

        /// <summary>
        /// prototype of the values: string, double, DateTime, or a FieldComplex for structured values
        /// </summary>
        public object ValuePrototype
        {
            get { return _valuePrototype; }
            set { _valuePrototype = value; }
        }

        /// <summary>
        /// type of the values as Jira names it: "string", "number", "date", "array", ...
        /// </summary>
        public string ValueTypeByJira { get; set; }

        /// <summary>
        /// schema of the field
        /// </summary>
        public FieldSchema Schema { get; set; }

        /// <summary>
        /// creates a value of this field
        /// </summary>
        /// <param name="value">the value</param>
        /// <returns>value of the field</returns>
        public FieldValue CreateValue(object value)
        {
            return new FieldValue(this, value);
        }
    }
}
