/*
 * Wraps an issue tracker field so it can be shown by its DisplayName, which reads empty when no
 * field is wrapped.
 */
using dotNETApiForJiraLib.Jira.Data;

namespace ReqPro2RequirementsUI.Model
{
	internal class Field
	{
		private dotNETApiForJiraLib.Jira.Data.Field _field;
		public string DisplayName
		{
			get
			{
				if (_field == null)
				{
					return string.Empty;
				}

				return _field.DisplayName;
			}
			// Assignments are discarded; change the wrapped field through JiraField instead.
			set { }
		}

		public dotNETApiForJiraLib.Jira.Data.Field JiraField
		{
			get { return _field; }
			set { _field = value; }
		}
        public Field(dotNETApiForJiraLib.Jira.Data.Field field)
        {
            _field = field;
        }

        public Field()
        {
        }
	}
}
