/*
 * Saves and loads Predefined settings as XML, each on a thread-pool task, so a failure surfaces
 * when the returned task is awaited. Write builds a root element holding scalar values and three
 * lists of name pairs, each pair stored as a reqpro and a jira child; Read looks the same element
 * names up under the document root, so values written by Write are read back into the same fields.
 */
using static ReqPro2RequirementsUI.Model.Configuration;
using System.Threading.Tasks;
using System.Xml;

namespace ReqPro2RequirementsUI.Services
{
    class PredefinedService
    {
        /// <summary>
        /// The task's result is the Predefined passed in, returned after Save completes; exceptions
        /// from building or saving fault the task instead of throwing here.
        /// </summary>
        public static Task<Predefined> Write(string fileName, Predefined file)
        {
            return Task.Factory.StartNew(() =>
            {
                var xmlDoc = new XmlDocument();
                // Declares version 1.0 and UTF-8; the empty standalone argument leaves the
                // standalone attribute out of the declaration.
                XmlNode xmlNode = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");

                xmlDoc.AppendChild(xmlNode);

                // Read does not check this root name, only the child element names below it, so
                // those names must match between the two methods.
                XmlNode xmlNodeRoot = xmlDoc.CreateElement("reqpro2requirements");
                xmlDoc.AppendChild(xmlNodeRoot);

                // Each scalar setting becomes one child element whose text is the field value;
                // these element names are the XPath keys Read uses.
                XmlNode xmlNode_jira_url = xmlDoc.CreateElement("jira_url");
                xmlNode_jira_url.InnerText = file.jira_url;
                xmlNodeRoot.AppendChild(xmlNode_jira_url);

                XmlNode xmlNode_jira_user = xmlDoc.CreateElement("jira_user");
                xmlNode_jira_user.InnerText = file.jira_user;
                xmlNodeRoot.AppendChild(xmlNode_jira_user);

                XmlNode xmlNode_jira_project = xmlDoc.CreateElement("jira_project");
                xmlNode_jira_project.InnerText = file.jira_project;
                xmlNodeRoot.AppendChild(xmlNode_jira_project);

                XmlNode xmlNode_reqpro_project = xmlDoc.CreateElement("reqpro_project");
                xmlNode_reqpro_project.InnerText = file.reqpro_project;
                xmlNodeRoot.AppendChild(xmlNode_reqpro_project);

                XmlNode xmlNode_reqpro_user = xmlDoc.CreateElement("reqpro_user");
                xmlNode_reqpro_user.InnerText = file.reqpro_user;
                xmlNodeRoot.AppendChild(xmlNode_reqpro_user);

                // requirement types

                XmlNode xmlNode_reqtypes = xmlDoc.CreateElement("reqtypes");
                xmlNodeRoot.AppendChild(xmlNode_reqtypes);

                // Each requirement type mapping becomes a reqtype element with the ReqPro name in
                // reqpro and the Jira issue type in jira; an empty list still writes an empty
                // reqtypes element.
                foreach (var reqtype in file.reqtypes)
                {
                    XmlNode xmlNode_reqtype = xmlDoc.CreateElement("reqtype");
                    xmlNode_reqtypes.AppendChild(xmlNode_reqtype);

                    XmlNode xmlNode_reqpro = xmlDoc.CreateElement("reqpro");
                    xmlNode_reqpro.InnerText = reqtype.ReqTypeName;
                    xmlNode_reqtype.AppendChild(xmlNode_reqpro);

                    XmlNode xmlNode_jira_issuetype = xmlDoc.CreateElement("jira");
                    xmlNode_jira_issuetype.InnerText = reqtype.IssueTypeName;
                    xmlNode_reqtype.AppendChild(xmlNode_jira_issuetype);
                }

                // document types

                XmlNode xmlNode_doctypes = xmlDoc.CreateElement("doctypes");
                xmlNodeRoot.AppendChild(xmlNode_doctypes);

                // Document type mappings use the same pair layout under doctypes, pairing
                // DocTypeName with IssueTypeName.
                foreach (var doctype in file.doctypes)
                {
                    XmlNode xmlNode_doctype = xmlDoc.CreateElement("doctype");
                    xmlNode_doctypes.AppendChild(xmlNode_doctype);

                    XmlNode xmlNode_reqpro = xmlDoc.CreateElement("reqpro");
                    xmlNode_reqpro.InnerText = doctype.DocTypeName;
                    xmlNode_doctype.AppendChild(xmlNode_reqpro);

                    XmlNode xmlNode_jira_issuetype = xmlDoc.CreateElement("jira");
                    xmlNode_jira_issuetype.InnerText = doctype.IssueTypeName;
                    xmlNode_doctype.AppendChild(xmlNode_jira_issuetype);
                }

                // link type

                XmlNode xmlNode_link_type = xmlDoc.CreateElement("linktype");
                // The link type, child, tag field and doc tag values are single elements after the
                // lists; their order does not matter to Read, which looks each up by name.
                xmlNode_link_type.InnerText = file.linktype;
                xmlNodeRoot.AppendChild(xmlNode_link_type);

                // link direction type

                XmlNode xmlNode_link_direction_type = xmlDoc.CreateElement("child");
                xmlNode_link_direction_type.InnerText = file.child;
                xmlNodeRoot.AppendChild(xmlNode_link_direction_type);

                // tag field type

                XmlNode xmlNode_tag_field_type = xmlDoc.CreateElement("tagfield");
                xmlNode_tag_field_type.InnerText = file.tagfield;
                xmlNodeRoot.AppendChild(xmlNode_tag_field_type);

                // tag in doc

                XmlNode xmlNode_tag_in_doc = xmlDoc.CreateElement("doctag");
                xmlNode_tag_in_doc.InnerText = file.doctag;
                xmlNodeRoot.AppendChild(xmlNode_tag_in_doc);

                // requirement attributes

                XmlNode xmlNode_reqattributes = xmlDoc.CreateElement("reqattributes");
                xmlNodeRoot.AppendChild(xmlNode_reqattributes);

                // Attribute mappings pair ReqAttrName with a Jira FieldName in the same reqpro and
                // jira layout.
                foreach (var reqattribute in file.reqattributes)
                {
                    XmlNode xmlNode_reqattribute = xmlDoc.CreateElement("reqattribute");
                    xmlNode_reqattributes.AppendChild(xmlNode_reqattribute);

                    XmlNode xmlNode_reqpro = xmlDoc.CreateElement("reqpro");
                    xmlNode_reqpro.InnerText = reqattribute.ReqAttrName;
                    xmlNode_reqattribute.AppendChild(xmlNode_reqpro);

                    XmlNode xmlNode_jira_field = xmlDoc.CreateElement("jira");
                    xmlNode_jira_field.InnerText = reqattribute.FieldName;
                    xmlNode_reqattribute.AppendChild(xmlNode_jira_field);
                }

                // Save creates or overwrites the file at fileName.
                xmlDoc.Save(fileName);

                return file;
            });
        }

        /// <summary>
        /// The task's result is a new Predefined filled from the file; any element that is absent
        /// leaves that field at the value a new Predefined has.
        /// </summary>
        public static Task<Predefined> Read(string fileName)
        {
            return Task.Factory.StartNew(() =>
            {
                var predefined = new Predefined();

                var xmlDoc = new XmlDocument();
                // With no resolver, external resources such as a DTD referenced by the file are
                // not fetched during Load.
                xmlDoc.XmlResolver = null;
                // Load throws on a missing file or malformed XML, which faults the returned task.
                xmlDoc.Load(fileName);

                var node = xmlDoc.DocumentElement;
                if (node != null)
                {
                    // Paths start with ./ so only direct children of the root match; an element
                    // with the same name nested deeper is ignored.
                    if (node.SelectSingleNode("./jira_user") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./jira_user");
                        // InnerText joins all text under the element, so an empty element gives an
                        // empty string, not null.
                        predefined.jira_user = xmlnode.InnerText;
                    }
                    if (node.SelectSingleNode("./jira_url") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./jira_url");
                        predefined.jira_url = xmlnode.InnerText;
                    }
                    if (node.SelectSingleNode("./jira_project") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./jira_project");
                        predefined.jira_project = xmlnode.InnerText;
                    }
                    if (node.SelectSingleNode("./reqpro_project") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./reqpro_project");
                        predefined.reqpro_project = xmlnode.InnerText;
                    }


                    if (node.SelectSingleNode("./reqpro_user") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./reqpro_user");
                        predefined.reqpro_user = xmlnode.InnerText;
                    }

                    // When no reqtype elements exist the list is empty and the loop adds nothing.
                    if (node.SelectNodes("./reqtypes/reqtype") != null)
                    {
                        foreach (XmlNode xnode in node.SelectNodes("./reqtypes/reqtype"))
                        {
                            var reqtypeToIssuetype = new ReqTypeNameToIssueTypeName();

                            // Each reqtype must have both reqpro and jira children:
                            // SelectSingleNode returns null for a missing one, and reading its
                            // InnerText then throws, faulting the task.
                            var xmlnode_reqpro = xnode.SelectSingleNode("reqpro");
                            var xmlnode_jira = xnode.SelectSingleNode("jira");

                            reqtypeToIssuetype.ReqTypeName = xmlnode_reqpro.InnerText;
                            reqtypeToIssuetype.IssueTypeName = xmlnode_jira.InnerText;

                            // Entries are appended in document order, so the list keeps the order
                            // Write produced; duplicates are kept.
                            predefined.reqtypes.Add(reqtypeToIssuetype);
                        }
                    }

                    if (node.SelectNodes("./doctypes/doctype") != null)
                    {
                        // Document type pairs are read the same way, with the same need for both
                        // children to be present.
                        foreach (XmlNode xnode in node.SelectNodes("./doctypes/doctype"))
                        {
                            var doctypeToIssuetype = new DocTypeNameToIssueTypeName();

                            var xmlnode_reqpro = xnode.SelectSingleNode("reqpro");
                            var xmlnode_jira = xnode.SelectSingleNode("jira");

                            doctypeToIssuetype.DocTypeName = xmlnode_reqpro.InnerText;
                            doctypeToIssuetype.IssueTypeName = xmlnode_jira.InnerText;

                            predefined.doctypes.Add(doctypeToIssuetype);
                        }
                    }

                    if (node.SelectSingleNode("./linktype") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./linktype");
                        predefined.linktype = xmlnode.InnerText;
                    }

                    // Here child is a plain element name, not an XPath axis, so it matches an
                    // element literally named child.
                    if (node.SelectSingleNode("./child") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./child");
                        predefined.child = xmlnode.InnerText;
                    }

                    if (node.SelectSingleNode("./tagfield") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./tagfield");
                        predefined.tagfield = xmlnode.InnerText;
                    }

                    if (node.SelectSingleNode("./doctag") != null)
                    {
                        var xmlnode = node.SelectSingleNode("./doctag");
                        predefined.doctag = xmlnode.InnerText;
                    }

                    if (node.SelectNodes("./reqattributes/reqattribute") != null)
                    {
                        // Attribute pairs follow the same layout and precondition; ReqAttrName
                        // takes the reqpro text and FieldName the jira text.
                        foreach (XmlNode xnode in node.SelectNodes("./reqattributes/reqattribute"))
                        {
                            var reqattributToFieldName = new ReqAttrNameToFieldName();

                            var xmlnode_reqpro = xnode.SelectSingleNode("reqpro");
                            var xmlnode_jira = xnode.SelectSingleNode("jira");

                            reqattributToFieldName.ReqAttrName = xmlnode_reqpro.InnerText;
                            reqattributToFieldName.FieldName = xmlnode_jira.InnerText;

                            predefined.reqattributes.Add(reqattributToFieldName);
                        }
                    }
                }

                // Returned even when the root has none of the expected children, giving a
                // Predefined with only its default values.
                return predefined;
            });
        }
    }
}
