/*
 * Abstract wrappers around ReqPro COM objects. The base keeps the raw object, which may not be
 * null, and each subclass declares the properties the import reads, for each type library's
 * services to implement. The services cast Instance back to their own library's types to call
 * anything not declared here.
 */
using System;

namespace ReqPro2RequirementsContracts
{
    /// <summary>
    /// a ReqPro object; the services of each ReqPro version read it through their own type library
    /// </summary>
    public abstract class ReqProWrapper
    {
        private readonly object _instance;

        /// <summary>
        /// A null instance throws ArgumentException, so Instance is never null afterwards.
        /// </summary>
        protected ReqProWrapper(object instance)
        {
            if (instance == null)
            {
                throw new ArgumentException("instance");
            }
            _instance = instance;
        }

        /// <summary>
        /// the ReqPro COM object
        /// </summary>
        public object Instance
        {
            get { return _instance; }
        }
    }

    public abstract class CatalogItem : ReqProWrapper
    {
        protected CatalogItem(object item) : base(item)
        {
        }

        public abstract string Name { get; }

        public abstract string FullPath { get; }
    }

    public abstract class Project : ReqProWrapper
    {
        protected Project(object prj) : base(prj)
        {
        }

        public abstract string Name { get; }
    }

    public abstract class ReqType : ReqProWrapper
    {
        protected ReqType(object rt) : base(rt)
        {
        }

        /// <summary>
        /// key is compared with a requirement's ReqTypeKey when the services pick the issue type
        /// from the mappings.
        /// </summary>
        public abstract int key { get; }

        public abstract string Name { get; }
    }

    public abstract class DocType : ReqProWrapper
    {
        protected DocType(object dt) : base(dt)
        {
        }

        /// <summary>
        /// key is compared with a document's DocTypeKey when the issue type is chosen.
        /// </summary>
        public abstract int key { get; }

        public abstract string Name { get; }
    }

    public abstract class Attr : ReqProWrapper
    {
        protected Attr(object a) : base(a)
        {
        }

        /// <summary>
        /// Attributes are deduplicated and matched to fields by Label, not by identity.
        /// </summary>
        public abstract string Label { get; }
    }

    public abstract class Requirement : ReqProWrapper
    {
        protected Requirement(object req) : base(req)
        {
        }

        public abstract string Tag { get; }
    }

    public abstract class Requirements : ReqProWrapper
    {
        protected Requirements(object reqs) : base(reqs)
        {
        }
    }

    public abstract class Document : ReqProWrapper
    {
        protected Document(object doc) : base(doc)
        {
        }

        /// <summary>
        /// The GUID, stripped of braces, is what goes into a document issue's tag field.
        /// </summary>
        public abstract string GUID { get; }

        public abstract string Name { get; }
    }

    public abstract class Documents : ReqProWrapper
    {
        protected Documents(object docs) : base(docs)
        {
        }
    }
}
