using System;
using dotNETApiForJiraLib.Jira.Data;

namespace ReqPro2RequirementsContracts
{
    /// <summary>
    /// the issue type that the requirements of a type become
    /// </summary>
    public class ReqProTypeToIssueType
    {
        public ReqProTypeToIssueType(ReqType reqType, IssueType issueType)
        {
            if (reqType == null)
            {
                throw new ArgumentException("reqType");
            }
            ReqType = reqType;
            IssueType = issueType;
        }

        public ReqType ReqType { get; private set; }

        public IssueType IssueType { get; private set; }
    }

    /// <summary>
    /// the issue type that the documents of a type become
    /// </summary>
    public class DocTypeToIssueType
    {
        public DocTypeToIssueType(DocType docType, IssueType issueType)
        {
            if (docType == null)
            {
                throw new ArgumentException("docType");
            }
            DocType = docType;
            IssueType = issueType;
        }

        public DocType DocType { get; private set; }

        public IssueType IssueType { get; private set; }
    }

    /// <summary>
    /// the Jira field that takes the values of a requirement attribute
    /// </summary>
    public class ReqAttrToField
    {
        public ReqAttrToField(Attr attr, Field field)
        {
            if (attr == null)
            {
                throw new ArgumentException("attr");
            }
            if (field == null)
            {
                throw new ArgumentException("field");
            }
            Attr = attr;
            Field = field;
        }

        public Attr Attr { get; private set; }

        public Field Field { get; private set; }
    }
}
