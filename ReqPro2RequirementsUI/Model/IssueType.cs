/*
 * Wraps issue tracker issue types and link types for display, exposing their names as TypeName,
 * empty when nothing is wrapped, and a labelled ToString.
 */
namespace ReqPro2RequirementsUI.Model
{
	internal class IssueType
	{
		private dotNETApiForJiraLib.Jira.Data.IssueType _type;
		private string _typeName;
		public dotNETApiForJiraLib.Jira.Data.IssueType Type
		{
			get { return _type; }
			set { _type = value; }
		}
		public string TypeName
		{
			get
			{
				if (_type == null)
				{
					// The getter refreshes _typeName on every read as well as returning it;
					// setting TypeName has no effect.
					return _typeName = string.Empty;
				}
				return _typeName = _type.Name;
			}
			set { }
		}

        public IssueType(dotNETApiForJiraLib.Jira.Data.IssueType type)
        {
            _type = type;
        }

        public IssueType()
        {
        }

        /// <summary>
        /// For a wrapped type named Story this yields "Type : Story"; with no type it yields "Type
        /// : ".
        /// </summary>
        public override string ToString()
        {
            return "Type : " + TypeName;
        }
	}

    internal class LinkType
    {
        private string _typeName;
        private dotNETApiForJiraLib.Jira.Data.IssueLinkType _lType;

        public string TypeName
        {
            get
            {
                if (_lType == null)
                {
                    return _typeName = string.Empty;
                }
                return _typeName = _lType.Name;
            }
            set { }
        }

        public dotNETApiForJiraLib.Jira.Data.IssueLinkType LType
        {
            get { return _lType; }
            set { _lType = value; }
        }
        public LinkType(dotNETApiForJiraLib.Jira.Data.IssueLinkType linkType)
        {
            _lType = linkType;
        }

        public override string ToString()
        {
            // Uses the "Name : " prefix instead of the issue type's "Type : " one.
            return "Name : " + TypeName;
        }
    }
}
