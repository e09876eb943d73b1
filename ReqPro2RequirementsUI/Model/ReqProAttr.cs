/*
 * Wraps a contracts Attr; Name shows the attribute's Label and is empty when no Attr is set, while
 * assigning Name has no effect.
 */
using ReqPro2RequirementsContracts;

namespace ReqPro2RequirementsUI.Model
{
    class ReqProAttr
    {
        private Attr attr;
        public Attr Attr
        {
            get => attr;
            set => attr = value;
        }
        public string Name
        {
            get => attr == null ? string.Empty : attr.Label;
            set { }
        }

        public ReqProAttr(Attr attr )
        {
            this.attr = attr;
        }
    }
}
