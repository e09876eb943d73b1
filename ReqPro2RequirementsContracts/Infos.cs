/*
 * Pairs a ReqPro requirement or document with the collection it was read from, and only the single
 * item is checked for null. ReqInfo reads the tag from the wrapper once at construction and keeps
 * it; LinkIssueAsync uses it to label linking errors.
 */
using System;

namespace ReqPro2RequirementsContracts
{
    /// <summary>
    /// a requirement read from ReqPro, at its position in the requirements read
    /// </summary>
    public class ReqInfo
    {
        public ReqInfo(Requirement requirement, Requirements requirements, int index)
        {
            if (requirement == null)
            {
                throw new ArgumentException("requirement");
            }
            Requirement = requirement;
            Requirements = requirements;
            Index = index;
            Tag = requirement.Tag;
        }

        public Requirement Requirement { get; private set; }

        public Requirements Requirements { get; private set; }

        /// <summary>
        /// Index is the item's position within its own type's query result, starting at 0 for each
        /// type.
        /// </summary>
        public int Index { get; private set; }

        public string Tag { get; private set; }
    }

    /// <summary>
    /// a document read from ReqPro
    /// </summary>
    public class DocInfo
    {
        public DocInfo(Document document, Documents documents)
        {
            if (document == null)
            {
                throw new ArgumentException("document");
            }
            Document = document;
            Documents = documents;
        }

        public Document Document { get; private set; }

        public Documents Documents { get; private set; }
    }
}
