/*
 * Stand-in for the ReqPro COM application (see README.md). Managed classes that implement the
 * ReqPro1_7 and the ReqPro1_6 interop interfaces over one in-memory model read from a small XML file: the personal
 * catalog, projects with their users, requirement types with attributes, requirements (tag, name,
 * text revisions, attribute values, traces, child requirements), document types, documents that
 * point at real files, and nested packages. It stands where Configuration's COM object stands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ReqProStandIn
{
    public class ReqProApplication : ReqPro1_7.Application, ReqPro1_6.Application
    {
        private readonly XElement _root;
        private readonly string _directory;

        public ReqProApplication(string sampleFile)
        {
            _root = XDocument.Load(sampleFile).Root;
            _directory = Path.GetDirectoryName(Path.GetFullPath(sampleFile));
        }

        public ReqPro1_7.Catalog PersonalCatalog
        {
            get { return new Items(_root.Element("catalog").Elements("entry").Select(e => new CatalogItem(e))); }
        }

        ReqPro1_6.Catalog ReqPro1_6._Application.PersonalCatalog
        {
            get { return (Items)PersonalCatalog; }
        }

        /// <summary>
        /// This stub ignores the option type, the project flags and the related-project option, and
        /// always matches the value as a path string against the sample file's projects, while
        /// ReqPro reads the value as the given option type says.
        /// </summary>
        public ReqPro1_7.Project OpenProject(object vOpenProjOptionValue, ReqPro1_7.enumOpenProjectOptions eOpenProjOptionType, string sUID, string sPWD,
                                             ReqPro1_7.enumProjectFlags eFlags, ReqPro1_7.enumRelatedProjectOptions eRelatedProjOptionType)
        {
            return Open(vOpenProjOptionValue, sUID, sPWD);
        }

        public ReqPro1_6.Project OpenProject(object vOpenProjOptionValue, ReqPro1_6.enumOpenProjectOptions eOpenProjOptionType, string sUID, string sPWD,
                                             ReqPro1_6.enumProjectFlags eFlags, ReqPro1_6.enumRelatedProjectOptions eRelatedProjOptionType)
        {
            return Open(vOpenProjOptionValue, sUID, sPWD);
        }

        private Project Open(object path, string user, string password)
        {
            var project = _root.Elements("project").FirstOrDefault(p => (string)p.Attribute("path") == path as string);
            if (project == null)
            {
                throw new COMException(string.Format("The project file '{0}' cannot be found.", path));
            }
            if (!project.Elements("user").Any(u => (string)u.Attribute("name") == user && (string)u.Attribute("password") == password))
            {
                throw new COMException(string.Format("The user name or the password is not valid for project '{0}'.", (string)project.Attribute("name")));
            }
            return new Project(project, _directory);
        }
    }

    /// <summary>
    /// the collections, enumerated as COM collections are
    /// </summary>
    internal class Items : ReqPro1_7.Catalog, ReqPro1_7.ReqTypes, ReqPro1_7.Attrs, ReqPro1_7.DocTypes,
                           ReqPro1_7.Revisions, ReqPro1_7.AttrValues, ReqPro1_7.Relationships,
                           ReqPro1_6.Catalog, ReqPro1_6.ReqTypes, ReqPro1_6.Attrs, ReqPro1_6.DocTypes,
                           ReqPro1_6.Revisions, ReqPro1_6.AttrValues, ReqPro1_6.Relationships
    {
        private readonly List<object> _items;

        public Items(IEnumerable<object> items)
        {
            _items = items.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    internal class CatalogItem : ReqPro1_7.CatalogItem, ReqPro1_6.CatalogItem
    {
        private readonly XElement _e;

        public CatalogItem(XElement e)
        {
            _e = e;
        }

        public string Name { get { return (string)_e.Attribute("name"); } }
        public string FullPath { get { return (string)_e.Attribute("path"); } }
    }

    internal class Project : ReqPro1_7.Project, ReqPro1_6.Project
    {
        private readonly XElement _e;
        private readonly string _directory;
        private readonly Dictionary<XElement, object> _objects = new Dictionary<XElement, object>();

        public Project(XElement e, string directory)
        {
            _e = e;
            _directory = directory;
        }

        public string Name
        {
            get { return (string)_e.Attribute("name"); }
            set { _e.SetAttributeValue("name", value); }
        }

        public int key { get { return (int)_e.Attribute("key"); } }

        public ReqPro1_7.ReqTypes ReqTypes { get { return new Items(_e.Elements("reqtype").Select(Of)); } }
        public ReqPro1_7.DocTypes DocTypes { get { return new Items(_e.Elements("doctype").Select(Of)); } }
        public ReqPro1_7.Documents Documents { get { return new Cursor(_e.Descendants("document").Select(Of)); } }
        ReqPro1_6.ReqTypes ReqPro1_6._Project.ReqTypes { get { return (Items)ReqTypes; } }
        ReqPro1_6.DocTypes ReqPro1_6._Project.DocTypes { get { return (Items)DocTypes; } }
        ReqPro1_6.Documents ReqPro1_6._Project.Documents { get { return (Cursor)Documents; } }

        public ReqPro1_7.Requirements GetRequirements(object vReqsLookupValue, ReqPro1_7.enumRequirementsLookups eReqsLookupType, ReqPro1_7.enumRequirementsWeights eWeight,
                                                      ReqPro1_7.enumRequirementFlags eFlags, int lPageSize, int lPages)
        {
            // In this stub any lookup type other than the prefix query throws ArgumentException,
            // whereas ReqPro also accepts the other lookup types of this enum.
            if (eReqsLookupType != ReqPro1_7.enumRequirementsLookups.eReqsLookup_QueryPrefixString)
            {
                throw new ArgumentException("the stand-in looks requirements up by a prefix query only", "eReqsLookupType");
            }
            return new Cursor(Requirements(vReqsLookupValue as string));
        }

        public ReqPro1_6.Requirements GetRequirements(object vReqsLookupValue, ReqPro1_6.enumRequirementsLookups eReqsLookupType, ReqPro1_6.enumRequirementsWeights eWeight,
                                                      ReqPro1_6.enumRequirementFlags eFlags, int lPageSize, int lPages)
        {
            return (Cursor)GetRequirements(vReqsLookupValue, (ReqPro1_7.enumRequirementsLookups)eReqsLookupType, (ReqPro1_7.enumRequirementsWeights)eWeight,
                                           (ReqPro1_7.enumRequirementFlags)eFlags, lPageSize, lPages);
        }

        public ReqPro1_7.Requirement GetRequirement(object vReqLookupValue, ReqPro1_7.enumRequirementLookups eReqLookupType, ReqPro1_7.enumRequirementsWeights eWeight,
                                                    ReqPro1_7.enumRequirementFlags eFlags)
        {
            // This stub resolves a requirement by its tag only and throws ArgumentException for
            // every other lookup type, whereas ReqPro also accepts the other lookup types of this
            // enum.
            if (eReqLookupType != ReqPro1_7.enumRequirementLookups.eReqLookup_Tag)
            {
                throw new ArgumentException("the stand-in looks a requirement up by its tag only", "eReqLookupType");
            }
            return (Requirement)FindRequirement(vReqLookupValue as string);
        }

        public ReqPro1_6.Requirement GetRequirement(object vReqLookupValue, ReqPro1_6.enumRequirementLookups eReqLookupType, ReqPro1_6.enumRequirementsWeights eWeight,
                                                    ReqPro1_6.enumRequirementFlags eFlags)
        {
            return (Requirement)GetRequirement(vReqLookupValue, (ReqPro1_7.enumRequirementLookups)eReqLookupType, (ReqPro1_7.enumRequirementsWeights)eWeight,
                                               (ReqPro1_7.enumRequirementFlags)eFlags);
        }

        ReqPro1_6.RootPackage ReqPro1_6._Project.GetRootPackage(bool bLoadAllPackages)
        {
            return (Package)GetRootPackage(bLoadAllPackages);
        }

        public ReqPro1_6.Package GetPackage(int lKey, ReqPro1_6.enumPackageWeights eWeight)
        {
            return (Package)GetPackage(lKey, (ReqPro1_7.enumPackageWeights)eWeight);
        }

        public ReqPro1_7.RootPackage GetRootPackage(bool bLoadAllPackages)
        {
            return (Package)Of(_e.Element("package"));
        }

        public ReqPro1_7.Package GetPackage(int lKey, ReqPro1_7.enumPackageWeights eWeight)
        {
            var package = _e.Descendants("package").FirstOrDefault(p => (int)p.Attribute("key") == lKey);
            if (package == null)
            {
                throw new COMException(string.Format("No package has the key {0}.", lKey));
            }
            return (Package)Of(package);
        }

        /// <summary>
        /// the requirements that a query as REQTYPE.PREFIX("SR") selects
        /// </summary>
        internal IEnumerable<object> Requirements(string query)
        {
            var match = Regex.Match(query ?? string.Empty, "^REQTYPE\\.PREFIX\\(\"([^\"]*)\"\\)$");
            if (!match.Success)
            {
                throw new COMException(string.Format("The query '{0}' is not valid.", query));
            }
            var types = _e.Elements("reqtype").Where(t => (string)t.Attribute("prefix") == match.Groups[1].Value).Select(t => (string)t.Attribute("key"));
            return _e.Descendants("requirement").Where(r => types.Contains((string)r.Attribute("type"))).Select(Of).ToList();
        }

        internal object FindRequirement(string tag)
        {
            var requirement = _e.Descendants("requirement").FirstOrDefault(r => (string)r.Attribute("tag") == tag);
            if (requirement == null)
            {
                throw new COMException(string.Format("The requirement '{0}' does not exist in project '{1}'.", tag, Name));
            }
            return Of(requirement);
        }

        internal string FilePath(string relative)
        {
            return Path.GetFullPath(Path.Combine(_directory, relative));
        }

        /// <summary>
        /// the one object of an element of the project
        /// </summary>
        internal object Of(XElement e)
        {
            if (e == null)
            {
                return null;
            }
            lock (_objects)
            {
                object o;
                if (!_objects.TryGetValue(e, out o))
                {
                    switch (e.Name.LocalName)
                    {
                        case "reqtype": o = new ReqType(e); break;
                        case "doctype": o = new DocType(e); break;
                        case "document": o = new Document(e, this); break;
                        case "requirement": o = new Requirement(e, this); break;
                        case "package": o = new Package(e, this); break;
                        default: throw new ArgumentException(e.Name.LocalName);
                    }
                    _objects[e] = o;
                }
                return o;
            }
        }
    }

    internal class ReqType : ReqPro1_7.ReqType, ReqPro1_6.ReqType
    {
        private readonly XElement _e;

        public ReqType(XElement e)
        {
            _e = e;
        }

        public int key { get { return (int)_e.Attribute("key"); } }
        public string Name { get { return (string)_e.Attribute("name"); } }
        public string ReqPrefix { get { return (string)_e.Attribute("prefix"); } }
        public ReqPro1_7.Attrs Attrs { get { return new Items(_e.Elements("attr").Select(a => new Attr((string)a.Attribute("label")))); } }
        ReqPro1_6.Attrs ReqPro1_6.ReqType.Attrs { get { return (Items)Attrs; } }
    }

    internal class Attr : ReqPro1_7.Attr, ReqPro1_6.Attr
    {
        public Attr(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }

    internal class DocType : ReqPro1_7.DocType, ReqPro1_6.DocType
    {
        private readonly XElement _e;

        public DocType(XElement e)
        {
            _e = e;
        }

        public int key { get { return (int)_e.Attribute("key"); } }
        public string Name { get { return (string)_e.Attribute("name"); } }
    }

    internal class Document : ReqPro1_7.Document, ReqPro1_6.Document
    {
        private readonly XElement _e;
        private readonly string _path;

        public Document(XElement e, Project project)
        {
            _e = e;
            _path = project.FilePath((string)e.Attribute("file"));
        }

        public string GUID { get { return (string)_e.Attribute("guid"); } }
        public string Name { get { return (string)_e.Attribute("name"); } }
        public string Description { get { return (string)_e.Attribute("description"); } }
        public int DocTypeKey { get { return (int)_e.Attribute("type"); } }
        public string FileDirectory { get { return Path.GetDirectoryName(_path) + Path.DirectorySeparatorChar; } }
        public string Filename { get { return Path.GetFileNameWithoutExtension(_path); } }
        public string FileExtension { get { return Path.GetExtension(_path).TrimStart('.'); } }
    }

    internal class Requirement : ReqPro1_7.Requirement, ReqPro1_6.Requirement
    {
        private readonly XElement _e;
        private readonly Project _project;

        public Requirement(XElement e, Project project)
        {
            _e = e;
            _project = project;
        }

        public string Tag { get { return (string)_e.Attribute("tag"); } }
        public string Name { get { return (string)_e.Attribute("name"); } }
        public int ReqTypeKey { get { return (int)_e.Attribute("type"); } }
        public ReqPro1_7.Requirement Parent { get { return (Requirement)_project.Of(_e.Parent.Name == "requirement" ? _e.Parent : null); } }
        public ReqPro1_7.Revisions Revisions { get { return new Items(_e.Elements("revision").Select(r => new TextValue(null, r.Value))); } }
        public ReqPro1_7.AttrValues AttrValues { get { return new Items(_e.Elements("value").Select(v => new TextValue((string)v.Attribute("label"), v.Value))); } }
        public ReqPro1_7.Relationships TracesTo { get { return new Items(_e.Elements("trace").Select(t => new Trace(_project, (string)t.Attribute("to")))); } }
        ReqPro1_6.Requirement ReqPro1_6.Requirement.Parent { get { return (Requirement)Parent; } }
        ReqPro1_6.Revisions ReqPro1_6.Requirement.Revisions { get { return (Items)Revisions; } }
        ReqPro1_6.AttrValues ReqPro1_6.Requirement.AttrValues { get { return (Items)AttrValues; } }
        ReqPro1_6.Relationships ReqPro1_6.Requirement.TracesTo { get { return (Items)TracesTo; } }
    }

    /// <summary>
    /// a text revision, or an attribute value with its label
    /// </summary>
    internal class TextValue : ReqPro1_7.Revision, ReqPro1_7.AttrValue, ReqPro1_6.Revision, ReqPro1_6.AttrValue
    {
        public TextValue(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; private set; }
        public string Text { get; private set; }
    }

    internal class Trace : ReqPro1_7.Relationship, ReqPro1_6.Relationship
    {
        private readonly Project _project;
        private readonly string _tag;

        public Trace(Project project, string tag)
        {
            _project = project;
            _tag = tag;
        }

        /// <summary>
        /// the requirement traced to; a trace to a requirement that is no longer in the project fails
        /// </summary>
        public ReqPro1_7.Requirement DestinationRequirement { get { return (Requirement)_project.FindRequirement(_tag); } }
        ReqPro1_6.Requirement ReqPro1_6.Relationship.DestinationRequirement { get { return (Requirement)DestinationRequirement; } }
    }

    internal class Package : ReqPro1_7.Package, ReqPro1_7.RootPackage, ReqPro1_6.Package, ReqPro1_6.RootPackage
    {
        private readonly XElement _e;
        private readonly Project _project;
        private List<object> _elements = new List<object>();
        private int _current;

        public Package(XElement e, Project project)
        {
            _e = e;
            _project = project;
        }

        public string Name { get { return (string)_e.Attribute("name"); } }
        public string Description { get { return (string)_e.Attribute("description"); } }
        public ReqPro1_7.Package ParentPackage { get { return (Package)_project.Of(_e.Parent.Name == "package" ? _e.Parent : null); } }

        ReqPro1_6.Package ReqPro1_6.Package.ParentPackage { get { return (Package)ParentPackage; } }

        public void LoadElements(ReqPro1_7.enumElementTypes eElementTypes)
        {
            Load((int)eElementTypes);
        }

        public void LoadElements(ReqPro1_6.enumElementTypes eElementTypes)
        {
            Load((int)eElementTypes);
        }

        /// <summary>
        /// the package's own packages (1), documents (2) and requirements (8), as the flags ask
        /// </summary>
        private void Load(int types)
        {
            _elements = _e.Descendants().Where(d =>
                            (d.Name == "package" && d.Parent == _e && (types & 1) != 0) ||
                            (d.Name == "document" && d.Parent == _e && (types & 2) != 0) ||
                            (d.Name == "requirement" && d.Ancestors("package").First() == _e && (types & 8) != 0))
                        .Select(_project.Of).ToList();
            _current = 0;
        }

        public void MoveFirst()
        {
            _current = 0;
        }

        public bool IsEOF { get { return _current >= _elements.Count; } }

        public object GetCurrentElement()
        {
            return _current < _elements.Count ? _elements[_current] : null;
        }

        public void MoveNext()
        {
            _current++;
        }
    }

    /// <summary>
    /// the requirements or the documents read, with a current one
    /// </summary>
    internal class Cursor : ReqPro1_7.Requirements, ReqPro1_7.Documents, ReqPro1_6.Requirements, ReqPro1_6.Documents
    {
        private readonly List<object> _items;
        private int _current;

        public Cursor(IEnumerable<object> items)
        {
            _items = items.ToList();
        }

        public int Count { get { return _items.Count; } }
        public bool IsEOF { get { return _current >= _items.Count; } }
        ReqPro1_7.Requirement ReqPro1_7.Requirements.ItemCurrent { get { return (Requirement)Current(); } }
        ReqPro1_7.Document ReqPro1_7.Documents.ItemCurrent { get { return (Document)Current(); } }
        ReqPro1_6.Requirement ReqPro1_6.Requirements.ItemCurrent { get { return (Requirement)Current(); } }
        ReqPro1_6.Document ReqPro1_6.Documents.ItemCurrent { get { return (Document)Current(); } }

        private object Current()
        {
            if (IsEOF)
            {
                throw new COMException("There is no current item.");
            }
            return _items[_current];
        }

        public void MoveNext()
        {
            _current++;
        }
    }
}
