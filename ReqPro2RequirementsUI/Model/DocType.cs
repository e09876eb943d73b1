/*
 * Wraps a contracts DocType for display: Name and ToString read the wrapped type's Name on every
 * call, giving an empty string when no type is set, and assigning Name has no effect.
 */
using ReqPro2RequirementsContracts;

namespace ReqPro2RequirementsUI.Model
{
    class DocType
    {
        private string name;

        public string Name
        {
            get => type == null ? name = string.Empty : name = type.Name;
            set { }
        }

        public ReqPro2RequirementsContracts.DocType Type
        {
            get => type;
            set => type = value;
        }

        private ReqPro2RequirementsContracts.DocType type;

        public DocType(ReqPro2RequirementsContracts.DocType type)
        {
            this.type = type;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
