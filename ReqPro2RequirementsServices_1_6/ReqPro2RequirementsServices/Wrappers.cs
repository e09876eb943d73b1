/*
 * Each class wraps a ReqPro 1.6 COM object as the matching contracts type: the constructor hands
 * the object to the base, and each property casts the inherited Instance back to the ReqPro type
 * and reads through to it. Nothing is cached, so every read goes to the COM object. The casts
 * succeed only while Instance holds an object of the wrapped ReqPro type.
 */
namespace ReqPro2RequirementsServices
{
    /// <summary>
    /// Exposes both the short Name and the FullPath of a catalog entry.
    /// </summary>
    class CatalogItem : ReqPro2RequirementsContracts.CatalogItem
    {
        public CatalogItem(ReqPro1_6.CatalogItem item) : base(item) { }

        public override string Name { get { return ((ReqPro1_6.CatalogItem) Instance).Name; } }
        public override string FullPath { get { return ((ReqPro1_6.CatalogItem)Instance).FullPath; } }
    }
   

    class Project : ReqPro2RequirementsContracts.Project
    {
        public Project(ReqPro1_6.Project prj) : base(prj) { }

        public override string Name { get { return ((ReqPro1_6.Project)Instance).Name; } }
    }
     

    class ReqType : ReqPro2RequirementsContracts.ReqType
    {
        public ReqType(ReqPro1_6.ReqType rt) : base(rt) { }

        /// <summary>
        /// key is forwarded unchanged from the ReqPro requirement type.
        /// </summary>
        public override int key { get { return ((ReqPro1_6.ReqType)Instance).key; } }
        public override string Name { get { return ((ReqPro1_6.ReqType)Instance).Name; } }
    }
        

    class DocType : ReqPro2RequirementsContracts.DocType
    {
        public DocType(ReqPro1_6.DocType dt) : base(dt) { }

        public override int key { get { return ((ReqPro1_6.DocType)Instance).key; } }
        public override string Name { get { return ((ReqPro1_6.DocType)Instance).Name; } }
    }


    class Attr : ReqPro2RequirementsContracts.Attr
    {
        public Attr(ReqPro1_6.Attr a) : base(a) { }

        public override string Label { get { return ((ReqPro1_6.Attr)Instance).Label; } }
    }


    class Requirement : ReqPro2RequirementsContracts.Requirement
    {
        public Requirement(ReqPro1_6.Requirement req) : base(req) { }

        /// <summary>
        /// Tag is the value the folder code searches Jira by.
        /// </summary>
        public override string Tag { get { return ((ReqPro1_6.Requirement)Instance).Tag; } }
    }


    /// <summary>
    /// Adds nothing over the base; no member reads through to the ReqPro collection here.
    /// </summary>
    class Requirements : ReqPro2RequirementsContracts.Requirements
    {
        public Requirements(ReqPro1_6.Requirements reqs) : base(reqs) { }
    }


    class Document : ReqPro2RequirementsContracts.Document
    {
        public Document(ReqPro1_6.Document doc) : base(doc) { }

        /// <summary>
        /// GUID and Name are the only document properties read through this wrapper.
        /// </summary>
        public override string GUID { get { return ((ReqPro1_6.Document)Instance).GUID; } }
        public override string Name { get { return ((ReqPro1_6.Document)Instance).Name; } }
    }


    class Documents : ReqPro2RequirementsContracts.Documents
    {
        public Documents(ReqPro1_6.Documents docs) : base(docs) { }
    }

}
