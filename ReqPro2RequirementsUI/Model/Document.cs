/*
 * Pairs a contracts DocType with a display name that is re-read from the DocType on each access,
 * so ToString gives "Name : " plus that name, or just "Name : " when no DocType is set; assigning
 * Name is ignored.
 */
using ReqPro2RequirementsContracts;

namespace ReqPro2RequirementsUI.Model
{
    class Document
    {
        private string name;
        public string Name
        {
            get => docType == null ? name = string.Empty : name = docType.Name;
            set { }
        }

        public ReqPro2RequirementsContracts.DocType DocType
        {
            get => docType;
            set => docType = value;
        }

        private ReqPro2RequirementsContracts.DocType docType;

        public Document(ReqPro2RequirementsContracts.DocType docType)
        {
            this.docType = docType;
        }

        public override string ToString()
        {
            return $"Name : {Name}";
        }
    }
}
