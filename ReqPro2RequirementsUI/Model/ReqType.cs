/*
 * Wraps a contracts ReqType for display; Name reads the wrapped type's Name on each access and is
 * empty when it is null, and it is what both ToString and the debugger show.
 */
using System.Diagnostics;

namespace ReqPro2RequirementsUI.Model
{
    [DebuggerDisplay("{Name}")]
    class ReqType
    {
        private string name;

        public string Name
        {
            get => type == null ? name = string.Empty : name = type.Name;
            set { }
        }

        public ReqPro2RequirementsContracts.ReqType Type
        {
            get => type;
            set => type = value;
        }
        
        private ReqPro2RequirementsContracts.ReqType type;

        public ReqType(ReqPro2RequirementsContracts.ReqType type)
        {
            this.type = type;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
