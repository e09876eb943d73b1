/*
 * Adapts ReqPro1_7 COM objects to the ReqPro2RequirementsContracts types. Each constructor passes
 * its raw object to the base constructor. Each overridden property casts the base's Instance back
 * to the matching ReqPro1_7 type and reads the member of the same name on every call, so nothing
 * is cached here and every read goes to the COM object. Requirements and Documents add no members
 * of their own. If Instance held a type other than the one the constructor took, the cast would
 * throw InvalidCastException.
 */
using ReqPro1_7;
using ReqPro2RequirementsContracts;

namespace ReqPro2RequirementsServices {
    /// <summary>
    /// Name and FullPath are both read live from the wrapped catalog item.
    /// </summary>
    class CatalogItem : ReqPro2RequirementsContracts.CatalogItem{
        public CatalogItem(ReqPro1_7.CatalogItem item) : base(item){

        }
        public override string Name
        {
            get
            {
                return ((ReqPro1_7.CatalogItem)Instance).Name;
            }
        }
        public override string FullPath
        {
            get
            {
                return ((ReqPro1_7.CatalogItem)Instance).FullPath;
            }
        }
    }
    class Project : ReqPro2RequirementsContracts.Project {
        public Project(ReqPro1_7.Project prj) : base(prj) {
        }

        public override string Name
        {
            get
            {
                return ((ReqPro1_7.Project)Instance).Name;
            }
        }
    }
    class ReqType : ReqPro2RequirementsContracts.ReqType {
        public ReqType(ReqPro1_7.ReqType rt) : base(rt) {

        }
        /// <summary>
        /// key is the wrapped type's own integer key, passed through unchanged. DocType below
        /// exposes its key the same way.
        /// </summary>
        public override int key
        {
            get
            {
                return ((ReqPro1_7.ReqType)Instance).key;
            }
        }

        public override string Name
        {
            get
            {
                return ((ReqPro1_7.ReqType)Instance).Name;
            }
        }
    }
    class DocType : ReqPro2RequirementsContracts.DocType {
        public DocType(ReqPro1_7.DocType dt) : base(dt) {

        }
        public override int key
        {
            get
            {
                return ((ReqPro1_7.DocType)Instance).key;
            }
        }

        public override string Name
        {
            get
            {
                return ((ReqPro1_7.DocType)Instance).Name;
            }
        }
    }
    class Attr : ReqPro2RequirementsContracts.Attr {
        public Attr(ReqPro1_7.Attr a) : base(a) {

        }
        public override string Label
        {
            get
            {
                return ((ReqPro1_7.Attr)Instance).Label;
            }
        }
    }
    /// <summary>
    /// Tag reads the same requirement value that AddIssuesToFolder searches with.
    /// </summary>
    class Requirement : ReqPro2RequirementsContracts.Requirement {
        public Requirement(ReqPro1_7.Requirement req) : base(req) {

        }
        public override string Tag
        {
            get
            {
                return ((ReqPro1_7.Requirement)Instance).Tag;
            }
        }
    }
    class Requirements : ReqPro2RequirementsContracts.Requirements {
        public Requirements(ReqPro1_7.Requirements reqs) : base(reqs) {
        }
    }
    /// <summary>
    /// Exposes GUID and Name but no tag value.
    /// </summary>
    class Document : ReqPro2RequirementsContracts.Document {
        public Document(ReqPro1_7.Document doc) : base(doc) {
        }
        public override string GUID
        {
            get
            {
                return ((ReqPro1_7.Document)Instance).GUID;
            }
        }

        public override string Name
        {
            get
            {
                return ((ReqPro1_7.Document)Instance).Name;
            }
        }
    }
    class Documents : ReqPro2RequirementsContracts.Documents {
        public Documents(ReqPro1_7.Documents docs) : base(docs) {
        }
    }
}
