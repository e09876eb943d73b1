/*
 * Wraps a contracts Requirement and exposes its Tag, read on each access and empty when no
 * requirement is set; the debugger shows that tag, while ToString prefixes it with "Name : ".
 */
using ReqPro2RequirementsContracts;
using System.Diagnostics;

namespace ReqPro2RequirementsUI.Model
{
    [DebuggerDisplay("{Tag}")]
    class Requirement
    {
        private ReqPro2RequirementsContracts.Requirement req;
        public ReqPro2RequirementsContracts.Requirement Req
        {
            get => req;
            set => req = value;
        }

        private string tag;
        public string Tag
        {
            get => req == null ? tag = string.Empty : tag = req.Tag;
            set { }
        }

        public Requirement(ReqPro2RequirementsContracts.Requirement req)
        {
            this.req = req;
        }

        public override string ToString()
        {
            return "Name : " + Tag;
        }
    }
}
