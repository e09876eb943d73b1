/*
 * Reads ReqPro catalog, project, type, attribute, requirement and document data through the COM
 * type library on background tasks, and then writes that data into Jira as issues, links between
 * issues and a folder tree. The read methods wrap the raw COM objects in contract types, and the
 * Jira methods cast those objects back through each item's Instance. Each per-item Jira task
 * checks imported.ShouldContinue before doing anything and reports finished items through
 * imported.Importing. Most failures are recorded on the import objects or in an error queue
 * instead of faulting the returned task. LinkIssues finds targets by searching the tag field, so
 * it depends on CreateIssuesForRequirements having already stored an Issue on each import; the
 * only state shared across calls is the cache of custom field ids.
 */
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.CreateData;
using dotNETApiForJiraLib.Jira.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReqPro1_7;
using ReqPro2RequirementsContracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace ReqPro2RequirementsServices
{
    partial class Service : ReqPro2RequirementsContracts.IServices
    {
        #region ReqPro object operations
        /// <summary>
        /// Lists the application's personal catalog, one contract CatalogItem per entry, in catalog
        /// enumeration order; the COM work runs on a task started through Task.Factory.
        /// </summary>
        public Task<IEnumerable<ReqPro2RequirementsContracts.CatalogItem>> GetCatalogItem(ReqPro2RequirementsContracts.Application app)
        {
            return Task.Factory.StartNew<IEnumerable<ReqPro2RequirementsContracts.CatalogItem>>(() =>
            {
                List<ReqPro2RequirementsContracts.CatalogItem> list = new List<ReqPro2RequirementsContracts.CatalogItem>();
                var myApp = (ReqPro1_7.Application)app.Instance;
                var catalog = myApp.PersonalCatalog;
                foreach (ReqPro1_7.CatalogItem item in catalog)
                {
                    list.Add(new CatalogItem(item));
                }
                return list;
            });
        }

        public Task<ReqPro2RequirementsContracts.Project> GetProject(ReqPro2RequirementsContracts.Application app, ReqPro2RequirementsContracts.CatalogItem catalog, String userName, String password)
        {
            return Task.Factory.StartNew<ReqPro2RequirementsContracts.Project>(() =>
            {
                // Opens the project from the catalog item's FullPath as an RQS file, passing the
                // user name and password through; any COM failure surfaces as a fault on the
                // returned task.
                ReqPro1_7._Application myApp = (ReqPro1_7.Application)app.Instance;
                return new Project(myApp.OpenProject(catalog.FullPath, enumOpenProjectOptions.eOpenProjOpt_RQSFile, userName, password, enumProjectFlags.eProjFlag_Normal, enumRelatedProjectOptions.eRelatedProjOption_ConnectAsSpecified));
            });
        }

        public Task<List<ReqPro2RequirementsContracts.ReqType>> GetRequirementTypes(ReqPro2RequirementsContracts.Application app, ReqPro2RequirementsContracts.Project project)
        {
            // Wraps every requirement type of the project in enumeration order; the app argument
            // is not read.
            return Task.Factory.StartNew<List<ReqPro2RequirementsContracts.ReqType>>(() =>
            {
                var list = new List<ReqPro2RequirementsContracts.ReqType>();
                var reqTypes = ((ReqPro1_7.Project)project.Instance).ReqTypes;
                foreach (ReqPro1_7.ReqType reqType in reqTypes)
                {
                    list.Add(new ReqType(reqType));
                }
                return list;
            });
        }

        public Task<List<ReqPro2RequirementsContracts.DocType>> GetDocTypes(ReqPro2RequirementsContracts.Application app, ReqPro2RequirementsContracts.Project project)
        {
            // Same as GetRequirementTypes, but for the project's document types.
            return Task.Factory.StartNew<List<ReqPro2RequirementsContracts.DocType>>(() =>
            {
                var list = new List<ReqPro2RequirementsContracts.DocType>();
                var docTypes = ((ReqPro1_7.Project)project.Instance).DocTypes;
                foreach (ReqPro1_7.DocType docType in docTypes)
                {
                    list.Add(new DocType(docType));
                }
                return list;
            });
        }

        public Task<List<ReqPro2RequirementsContracts.Attr>> GetAttributes(ReqPro2RequirementsContracts.Application app,
                                                                            ReqPro2RequirementsContracts.Project project,
                                                                            List<ReqPro2RequirementsContracts.ReqType> reqTypes)
        {
            // Merges the attributes of all the given requirement types into one list, keyed by
            // label, so a label shared by several types appears once and comes from the first type
            // that has it. For example, types A and B that both have "Priority" yield a single
            // "Priority" entry, the one taken from A.
            return Task.Factory.StartNew<List<ReqPro2RequirementsContracts.Attr>>(() =>
            {
                var list = new List<ReqPro2RequirementsContracts.Attr>();
                foreach (var item in reqTypes)
                {
                    var attrs = ((ReqPro1_7.ReqType)item.Instance).Attrs;
                    foreach (ReqPro1_7.Attr attr in attrs)
                    {
                        // The lookup returns the existing label or null, so an attribute whose
                        // Label is null is never added: null != null is false both when a match
                        // exists and when none does.
                        if (attr.Label != list.Where(r => r.Label == attr.Label).Select(r => r.Label).FirstOrDefault())
                        {
                            list.Add(new Attr(attr));
                        }
                    }
                }
                return list;
            });
        }

        public Task<List<ReqPro2RequirementsContracts.ReqInfo>> GetRequirements(ReqPro2RequirementsContracts.Application app,
                                                                                ReqPro2RequirementsContracts.Project project,
                                                                                List<ReqPro2RequirementsContracts.ReqType> reqtypes)
        {
            // Runs one prefix query per requirement type and flattens the results into one list of
            // ReqInfo, each holding the current requirement, a wrapper around the shared
            // collection and its position in that collection.
            return Task.Factory.StartNew<List<ReqPro2RequirementsContracts.ReqInfo>>(() =>
            {
                // Before each COM step this variable is set to a message naming that step, so the
                // AggregateException thrown below says which step failed, with the COM error kept
                // as the inner exception.
                var error = string.Empty;
                try
                {
                    var result = new List<ReqPro2RequirementsContracts.ReqInfo>();
                    error = "Cannot retrieve project";
                    var oProject = (ReqPro1_7.Project)project.Instance;

                    foreach (var item in reqtypes)
                    {
                        var reqType = (ReqPro1_7.ReqType)item.Instance;
                        error = "Cannot retrieve requirements prefix";
                        // Builds a query string of the form REQTYPE.PREFIX("X") from the type's
                        // prefix, which GetRequirements then evaluates with the query-prefix
                        // lookup mode.
                        var prefix = string.Format("REQTYPE.PREFIX(\"{0}\")", reqType.ReqPrefix);
                        error = string.Format("Cannot retrieve requirements of type : {0}", reqType.ReqPrefix);
                        var reqs = oProject.GetRequirements(prefix,
                                                            enumRequirementsLookups.eReqsLookup_QueryPrefixString,
                                                            enumRequirementsWeights.eReqWeight_Lite,
                                                            enumRequirementFlags.eReqFlag_Empty,
                                                            1000, 2);

                        // The collection behaves as a cursor: ItemCurrent is read before MoveNext,
                        // so Count iterations visit each requirement once, and i is the index
                        // passed to ReqInfo. With Count = 3, entries 0, 1 and 2 are added and
                        // MoveNext runs three times.
                        for (int i = 0; i < reqs.Count; i++)
                        {
                            result.Add(new ReqPro2RequirementsContracts.ReqInfo(new Requirement(reqs.ItemCurrent), new Requirements(reqs), i));
                            error = string.Format("Cannot move to next requirements of type : {0}", reqType.ReqPrefix);
                            reqs.MoveNext();
                        }
                    }
                    return result;

                }
                catch (Exception e)
                {
                    // Any failure discards the partial result; the task faults with the last step
                    // message set before the error.
                    throw new AggregateException(error, e);

                }
            });
        }
        public Task<List<ReqPro2RequirementsContracts.DocInfo>> GetDocuments(ReqPro2RequirementsContracts.Application app,
                                                                                ReqPro2RequirementsContracts.Project project,
                                                                                List<ReqPro2RequirementsContracts.DocType> doctypes)
        {
            // Walks the project's document cursor until IsEOF, adding one DocInfo per document;
            // unlike GetRequirements it does not filter by the given document types.
            return Task.Factory.StartNew<List<ReqPro2RequirementsContracts.DocInfo>>(() =>
            {
                var error = string.Empty;
                try
                {
                    var result = new List<ReqPro2RequirementsContracts.DocInfo>();
                    error = "Cannot retrieve documents";
                    var locDocuments = ((ReqPro1_7.Project)project.Instance).Documents;
                    error = "Cannot move to next document in result";
                    while (!locDocuments.IsEOF)
                    {
                        result.Add(new ReqPro2RequirementsContracts.DocInfo(new Document(locDocuments.ItemCurrent), new Documents(locDocuments)));
                        locDocuments.MoveNext();
                    }
                    return result;

                }
                catch (Exception e)
                {
                    throw new AggregateException(error, e);

                }
            });
        }

        #endregion

        #region Jira operations
        /// <summary>
        /// Starts every per-import creation task at once, then returns a task that blocks one
        /// worker until all of them finish. Per-item errors are stored on each import, so this task
        /// normally completes without a fault.
        /// </summary>
        public Task CreateIssuesForRequirements(Client client, FieldsGlobal fields,
                                                                dotNETApiForJiraLib.Jira.Data.Project project, Field fieldTag,
                                                                List<ReqPro2RequirementsContracts.ReqProTypeToIssueType> mapping,
                                                                List<ReqPro2RequirementsContracts.ReqAttrToField> attrMapping,
                                                                List<ReqPro2RequirementsContracts.ImportResult> imports,
                                                                IImported imported)
        {
            List<Task> tasks = new List<Task>();
            foreach (var import in imports)
            {
                tasks.Add(CreateIssueForRequirmentAsync(client, fields, project, fieldTag, mapping, attrMapping, import, imported));

            }
            return Task.Factory.StartNew(() =>
            {
                Task.WaitAll(tasks.ToArray());
            });
        }
        /// <summary>
        /// Same fan-out and wait as CreateIssuesForRequirements, for documents.
        /// </summary>
        public Task CreateIssuesForDocuments(Client client, FieldsGlobal fields,
                                                                dotNETApiForJiraLib.Jira.Data.Project project, Field fieldTag,
                                                                List<ReqPro2RequirementsContracts.DocTypeToIssueType> mapping,
                                                               List<ReqPro2RequirementsContracts.ImportDocResult> imports,
                                                                IImportedDoc imported)
        {
            List<Task> tasks = new List<Task>();
            foreach (var import in imports)
            {
                tasks.Add(CreateIssueForDocumentAsync(client, fields, project, fieldTag, mapping, import, imported));

            }
            return Task.Factory.StartNew(() =>
            {
                Task.WaitAll(tasks.ToArray());
            });
        }

        /// <summary>
        /// Must run after the issues are created: each link task does nothing for an import whose
        /// Issue is still null. The fan-out and wait match the creation methods.
        /// </summary>
        public Task LinkIssues(Client client, dotNETApiForJiraLib.Jira.Data.Project project, FieldsGlobal fields, Field tagField, IssueLinkType linkTypeTrace, IssueLinkType linkTypeChild, List<ReqPro2RequirementsContracts.ImportResult> imports, IImported imported)
        {
            List<Task> tasks = new List<Task>();
            foreach (var import in imports)
            {
                tasks.Add(LinkIssueAsync(client, project, fields, tagField, linkTypeTrace, linkTypeChild, import, imported));

            }
            return Task.Factory.StartNew(() =>
            {
                Task.WaitAll(tasks.ToArray());
            });
        }
        #endregion

        #region Jira Folders
        /// <summary>
        /// Builds the Jira folder tree from the ReqPro package hierarchy and returns the queue of
        /// folder errors collected on the way; a failure in one package does not fault the returned
        /// task.
        /// </summary>
        public Task<ConcurrentQueue<ReqPro2RequirementsContracts.FolderException>> CreateFolders(Client client, dotNETApiForJiraLib.Jira.Data.Project project,
                                                                                                    ReqPro2RequirementsContracts.Project rqproject,
                                                                                                    FieldsGlobal fields, Field tagField,
                                                                                                    Field tagDocField,
                                                                                                    List<ReqPro2RequirementsContracts.ImportResult> imports, IImportedFolder imported)
        {
            var errors = new ConcurrentQueue<ReqPro2RequirementsContracts.FolderException>();
            return Task.Factory.StartNew<ConcurrentQueue<ReqPro2RequirementsContracts.FolderException>>(() =>
            {
                // Gets the project's root package and starts the Jira tree at a root Folder named
                // after the project key, which has no parent.
                var rootPackage = (ReqPro1_7.Package)((ReqPro1_7.Project)rqproject.Instance).GetRootPackage(true);
                var treeRoot = new ReqPro2RequirementsContracts.Folder(null, project.Key);
                // Every import is stamped with the same root package and root folder, so the
                // GroupBy below yields exactly one group, or none when imports is empty, in which
                // case no folder is created and the queue comes back empty.
                imports.ForEach(m => { m.RootPackageName = rootPackage.Name; m.Package = rootPackage; m.Folder = treeRoot; });
                Task.WaitAll(imports.GroupBy(m => m.RootPackageName).Select(
                                                                            m => Task.Factory.StartNew(() =>
                                                                            {
                                                                                // The whole tree is built by one recursive
                                                                                // CreateFolder call that starts from the package and
                                                                                // folder of the group's first import.
                                                                                var import = m.First();
                                                                                CreateFolder(client, project,
                                                                                               (ReqPro1_7.Project)rqproject.Instance,
                                                                                               (ReqPro1_7.Package)import.Package,
                                                                                               import.Folder,
                                                                                               fields, tagField, tagDocField, imported, errors);
                                                                            })).ToArray());
                return errors;
            });
        }

        /// <summary>
        /// Creates one Jira issue for a requirement whose type has a mapped issue type; with no
        /// mapping nothing is created but the import is still reported as done.
        /// </summary>
        private Task CreateIssueForRequirmentAsync(Client client, FieldsGlobal fields, dotNETApiForJiraLib.Jira.Data.Project project, Field fieldTag, List<ReqPro2RequirementsContracts.ReqProTypeToIssueType> mapping, List<ReqPro2RequirementsContracts.ReqAttrToField> attrMapping, ReqPro2RequirementsContracts.ImportResult import, IImported imported)
        {
            return Task.Factory.StartNew(() =>
            {
                var error = string.Empty;
                try
                {
                    // When the run has been stopped the import is neither created nor reported.
                    if (!imported.ShouldContinue()) return;
                    var summary = string.Empty;
                    var description = string.Empty;
                    var reqForCreate = (ReqPro1_7.Requirement)import.Info.Requirement.Instance;
                    error = "Cannot retrieve prefix of requirement";
                    // Matches the requirement's type key to the mapping; the first match wins, and
                    // a null issueType means this requirement type is not imported.
                    var issueType = mapping.Where(m => m.ReqType.key == reqForCreate.ReqTypeKey).Select(m => m.IssueType).FirstOrDefault();
                    if (issueType != null)
                    {
                        error = "Cannot retrieve name of requirement";
                        summary = reqForCreate.Name;
                        // The summary falls back to the tag when the name is null or empty, so the
                        // issue never gets an empty summary while a tag exists.
                        if (string.IsNullOrEmpty(summary)) summary = reqForCreate.Tag;

                        error = "Cannot retrieve parent identifier of requirement";
                        var req = XFDLDocument.Instance().RequirementParentNode(reqForCreate);
                        var parents = XFDLDocument.Instance().RequirementParentStringIdList(reqForCreate);
                        // The description is filled only when XFDLDocument finds the requirement's
                        // node; otherwise it stays empty. It puts the statement text read with
                        // "10.0" first, labeled Original, and the text read with "20.0" after it,
                        // labeled most recent.
                        if (req != null)
                        {
                            error = "Cannot trace requirement Detail";
                            var actualTxt = XFDLDocument.Instance().RequirementStatements(req, "20.0");
                            var origTxt = XFDLDocument.Instance().RequirementStatements(req, "10.0");
                            description = origTxt + " : [Original]\n\n" + actualTxt + " : [Most recent version]";
                        }

                        var createProps = new CreateIssue();
                        // Project and issue type are added with explicit wrap modes, while the
                        // other fields use the default Add.
                        createProps.Add(fields.FindField("project").CreateValue(project.Key), CreateIssue.WrapMode.Wrap);
                        createProps.Add(fields.FindField("issuetype").CreateValue(issueType.Name), CreateIssue.WrapMode.WrapArray);
                        createProps.Add(fields.FindField("summary").CreateValue(summary));
                        createProps.Add(fields.FindField("description").CreateValue(description));
                        // The custom tag field gets the requirement's Tag; GetSearchIssue later
                        // searches this field to find the issue again when linking.
                        createProps.Add(fieldTag.CreateValue(import.Info.Requirement.AsRequirement().Identifier));
                        error = "Cannot retrieve attribute values of requirement";
                        // Only attribute values whose label is mapped to a Jira field and whose
                        // text is not empty are copied, so an unmapped or blank value leaves the
                        // Jira field unset.
                        foreach (ReqPro1_7.AttrValue attrValue in reqForCreate.AttrValues)
                        {
                            var attrField = attrMapping.Where(m => m.Attr.Label == attrValue.Label).Select(m => m.Field).FirstOrDefault();
                            if (attrField != null && !string.IsNullOrEmpty(attrValue.Text))
                            {
                                createProps.Add(attrField.CreateValue(attrValue.Text));
                            }
                        }
                        // Blocks on the create call; a failure here is kept in CreateError, and
                        // the import is still passed to Importing below, so progress counts failed
                        // creations too.
                        try
                        {
                            import.Issue = client.Create(createProps).Result;
                        }
                        catch (Exception e)
                        {
                            import.CreateError = e;
                        }
                    }
                    // Reached for created, failed and unmapped requirements alike. Errors thrown
                    // earlier skip it; they are wrapped with the step message and stored in
                    // CreateError.
                    imported.Importing(import);
                }
                catch (Exception e)
                {
                    import.CreateError = new AggregateException(error, e);
                }
            });
        }

        /// <summary>
        /// Creates a Jira issue for a mapped document and then attaches the document's file to it.
        /// An error in creating the issue goes to CreateError and an error in attaching goes to
        /// DocumentError, so a created issue without its file can be told apart from an issue that
        /// was never created.
        /// </summary>
        private static Task CreateIssueForDocumentAsync(Client client, FieldsGlobal fields, dotNETApiForJiraLib.Jira.Data.Project project, Field fieldTag, List<ReqPro2RequirementsContracts.DocTypeToIssueType> mapping,  ReqPro2RequirementsContracts.ImportDocResult import, IImportedDoc imported)
        {
            return Task.Factory.StartNew(() =>
            {
                var error = string.Empty;
                try
                {
                    if (!imported.ShouldContinue()) return;
                    var docForCreate = (ReqPro1_7.Document)import.Info.Document.Instance;
                    error = "Cannot retrieve name of document";
                    var name = docForCreate.Name;
                    var summary = name;
                    // Only a null name falls back to the GUID; an empty name is kept as the
                    // summary.
                    if (summary == null) summary = docForCreate.GUID;
                    error = string.Format("Cannot retrieve description of document : {0}", name);
                    var description = docForCreate.Description;
                    if (description == null) description = "";
                    var issueType = mapping.Where(m => m.DocType.key == docForCreate.DocTypeKey).Select(m => m.IssueType).FirstOrDefault();

                    if (issueType != null)
                    {
                        error = string.Format("Cannot retrieve for identifier of document : {0}", name);
                        // The tag value is the document GUID without its braces, and it is written
                        // to the tag field the same way a requirement's Tag is.
                        var idValue = TagValueFor(docForCreate);
                        var createProps = new CreateIssue();
                        createProps.Add(fields.FindField("project").CreateValue( project.Key), CreateIssue.WrapMode.Wrap);
                        createProps.Add(fields.FindField("issuetype").CreateValue(issueType.Name), CreateIssue.WrapMode.WrapArray);
                        createProps.Add(fields.FindField("summary").CreateValue(summary));
                        createProps.Add(fields.FindField("description").CreateValue(description));
                        createProps.Add(fieldTag.CreateValue(idValue));
                        try
                        {
                            import.Issue = client.Create(createProps).Result;
                        }
                        catch (Exception e)
                        {
                            import.CreateError = e;
                        }
                        // The attachment step runs only when the create call returned an issue.
                        if (import.Issue != null)
                        {
                            try
                            {
                                var extension = "";
                                error = string.Format("Cannot retrieve for file extension of document : {0}", name);
                                if (!string.IsNullOrEmpty(docForCreate.FileExtension))
                                {
                                    extension = "." + docForCreate.FileExtension;
                                }
                                // The path is the directory, the file name and the extension
                                // joined as they are, with the dot added only when FileExtension
                                // is not empty.
                                var filename = docForCreate.FileDirectory + docForCreate.Filename + extension;
                                // The whole file is copied into memory so that its first bytes can
                                // be checked and the same stream can then be uploaded.
                                using (var ms = new MemoryStream())
                                {
                                    error = string.Format("Cannot read file contents of document : {0}", name);
                                    using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                                    {
                                        fs.CopyTo(ms);
                                    }
                                    // Reads as many leading bytes as compoundDocFormat has, eight
                                    // here, to compare them with that table.
                                    var data = new byte[compoundDocFormat.Length];
                                    ms.Position = 0;
                                    var r = ms.Read(data, 0, data.Length);
                                    var doc = true;
                                    // A file shorter than the table skips the comparison and keeps
                                    // doc = true, so it is uploaded as the binary Word type.
                                    if (r >= data.Length)
                                    {
                                        for (int i = 0; i < compoundDocFormat.Length; i++)
                                        {
                                            if (data[i] != compoundDocFormat[i])
                                            {
                                                doc = false;
                                                break;
                                            }
                                        }
                                    }
                                    // If the extension does not already match the detected type,
                                    // ignoring case, the detected one is appended. ".rqd" with a
                                    // non-matching header becomes ".rqd.docx", an empty extension
                                    // becomes ".doc" or ".docx", and ".DOC" with a matching header
                                    // stays as it is.
                                    var normalExtension = doc ? "doc" : "docx";
                                    if (string.Compare(extension, "." + normalExtension, true) != 0)
                                    {
                                        extension = extension + "." + normalExtension;
                                    }
                                    // The position is reset because the header read above moved
                                    // it; otherwise the upload would skip the first bytes.
                                    ms.Position = 0;
                                    error = string.Format("Cannot upload file contents of document : {0}", name);
                                    client.UploadAttachmemt(import.Issue.Key, ms, doc ? "application/msword" : @"application/vnd.openxmlformats-officedocument.wordprocessingml.document", docForCreate.Filename + extension).Wait();
                                }
                            }
                            catch (Exception e)
                            {
                                import.DocumentError = e;
                            }

                        }
                    }
                    // Called for unmapped documents as well as for created ones, even when the
                    // attachment failed.
                    imported.Importing(import);
                }
                catch (Exception e)
                {
                    import.CreateError = new AggregateException(error, e);
                }
            });
        }
        /// <summary>
        /// Adds links from each requirement's trace targets to its issue, and a child link from its
        /// first parent when one of the traced targets is also listed as a child.
        /// </summary>
        private Task LinkIssueAsync(Client client, dotNETApiForJiraLib.Jira.Data.Project project, FieldsGlobal fields, Field tagField, IssueLinkType linkTypeTrace, IssueLinkType linkTypeChild, ReqPro2RequirementsContracts.ImportResult import, IImported imported)
        {
            return Task.Factory.StartNew(() =>
            {
                // The stop check happens outside the try, so a stopped run neither links nor
                // reports the import.
                if (!imported.ShouldContinue()) return;
                try
                {
                    if (import.Issue != null)
                    {
                        var info = import.Info;
                        // OATrace joins the tags of the TracesTo relationships with spaces; an
                        // empty value means there is nothing to link, and the import is still
                        // reported.
                        var attrValueTraceTo = info.Requirement.AsRequirement().OATrace(enumAttributeLinkType.eAttrLink_OutTo);
                        if ((attrValueTraceTo != null) && (!string.IsNullOrEmpty(attrValueTraceTo.Value)))
                        {
                            var child = XFDLDocument.Instance().RequirementParentIdList(((ReqPro1_7.Requirement)info.Requirement.Instance));
                            var parents = XFDLDocument.Instance().RequirementParentIdList(((ReqPro1_7.Requirement)info.Requirement.Instance));
                            // parents.Contains(parent) below is true only when the list is not
                            // empty: for an empty list parent is null and Contains returns false.
                            var parent = parents.FirstOrDefault();
                            // Splits the trace value on spaces and tabs and drops empty entries,
                            // so "A  B" yields the targets A and B.
                            foreach (var target in attrValueTraceTo.Value.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // The search can return null when no issue carries the tag, for
                                // example when the target's type was not imported; such targets
                                // are skipped. A failed search throws and ends this import's
                                // linking through the outer catch, which also skips Importing.
                                var targetIssue = GetSearchIssue(client, project, target, tagField, fields);
                                if (targetIssue != null)
                                {
                                    try
                                    {
                                        // The target issue key is passed first and this issue
                                        // second. The comment text carries the local time in the
                                        // current culture's format. Any error from the create
                                        // call, such as a link that already exists, is swallowed.
                                        client.Create(new CreateIssueLink(linkTypeTrace, targetIssue.Key, import.Issue.Key,
                                                                               string.Format("Traceability {0}", DateTime.Now.ToString()))).Wait();
                                    }
                                    catch
                                    {
                                        //existing link...
                                    }
                                    // The child link is attempted only for a target listed in the
                                    // child list, and only when the parent list is not empty.
                                    if ((child.Contains(target)) && (parents.Contains(parent)))
                                    {
                                        try
                                        {
                                            // Failures in finding the parent issue are recorded in
                                            // LinkErrors under this requirement's tag, and the
                                            // loop goes on with the next target.
                                            var parentIssue = GetSearchIssue(client, project, parent, tagField, fields);
                                            if (parentIssue != null)
                                            {
                                                try
                                                {
                                                    client.Create(new CreateIssueLink(linkTypeChild,
                                                                                                    parentIssue.Key, import.Issue.Key,
                                                                                                    string.Format("Relations {0}", DateTime.Now.ToString()))).Wait();
                                                }
                                                catch
                                                {
                                                    //existing link
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            import.LinkErrors.Add(new ReqPro2RequirementsContracts.LinkingException(import.Info.Tag, e));
                                        }

                                    }

                                }
                            }
                        }

                    }
                    // Only imports whose linking got this far are reported; failures from the
                    // outer try are recorded in LinkErrors instead.
                    imported.Importing(import);
                }
                catch (Exception e)
                {
                    import.LinkErrors.Add(new ReqPro2RequirementsContracts.LinkingException(import.Info.Tag, e));
                }
            });
        }
        /// <summary>
        /// Creates the Jira folder for one ReqPro package under the given folder, hands the new
        /// folder to AddIssuesToFolder, and then recurses into each child package. Each call has
        /// its own catch, so a failed subtree is queued in errors while its siblings are still
        /// processed; a failure in this call's own steps stops the rest of its children.
        /// </summary>
        private void CreateFolder(Client client, dotNETApiForJiraLib.Jira.Data.Project project, ReqPro1_7.Project reqProProject, ReqPro1_7.Package reqProPackage, ReqPro2RequirementsContracts.Folder folder, FieldsGlobal fields, Field tagField, Field tagDocField, IImportedFolder imported, ConcurrentQueue<ReqPro2RequirementsContracts.FolderException> errors)
        {
            var error = string.Empty;
            try
            {
                if (!imported.ShouldContinue()) return;
                var result = string.Empty;
                var description = string.Empty;
                error = "Cannot retrieve folder description";
                description = reqProPackage.Description;
                if (description == null) description = string.Empty;
                // The description is cut to its first 400 characters before being URL-encoded; a
                // 450-character description sends only characters 0 to 399.
                if (description.Length > 400)
                {
                    description = description.Substring(0, 400);
                }
                error = "Cannot create folder";
                // Tries up to 101 names: the package name, then "Name (1)" up to "Name (100)",
                // stopping at the first POST that succeeds. A failure on the last attempt is
                // rethrown and ends up in the error queue.
                for (int i = 0; i <= 100; i++)
                {
                    string index;
                    if (i == 0)
                    {
                        index = string.Empty;
                    }
                    else
                    {
                        index = string.Format(" ({0})", i);
                    }
                    var name = reqProPackage.Name + index;
                    var url = string.Format("rest/com.easesolutions.jira.plugins.requirements/1.0/tree/{0}/folder", project.Key);
                    // With a positive parent id the folder is posted under that parent; otherwise
                    // it goes to the project-level tree path, as for the root folder built in
                    // CreateFolders.
                    if (folder.Id > 0)
                    {
                        url += string.Format("/{0}", folder.Id);
                    }
                    // Name and description travel as URL-encoded query parameters, not in a
                    // request body.
                    var urlAndParameter = string.Format("{0}?name={1}&description={2}", url, HttpUtility.UrlEncode(name), HttpUtility.UrlEncode(description));
                    try
                    {
                        result = client.GenericForString(Client.Method.POST, urlAndParameter).Result;
                        break;
                    }
                    catch
                    {
                        if (i == 100) throw;
                    }
                }
                error = "Cannot analyse folder creation response";
                FolderResponse resultObj;
                using (var sr = new StringReader(result))
                {
                   // Only the numeric id is read from the response; it becomes the new folder's Id
                   // and the parent path for its children.
                   resultObj = (FolderResponse)JsonSerializer.Create().Deserialize(new JsonTextReader(sr), typeof(FolderResponse));
                }
                // The resulting folder keeps the package's plain name even when a numbered name
                // such as "Name (2)" was the one posted.
                var resultFolder = new ReqPro2RequirementsContracts.Folder(folder, reqProPackage.Name);
             
                resultFolder.Id = resultObj.id;
                resultFolder.ParentId = folder.Id;
                resultFolder.Parents.Add(folder.Name);
                imported.Importing(resultFolder);
                // The folder is reported and handed to AddIssuesToFolder before its child packages
                // are visited.
                AddIssuesToFolder(client, project, reqProProject, null, reqProPackage, resultFolder, fields, tagField, tagDocField, imported, errors);
                error = "Cannot retrieve children of ReqPro package";
                // Only package elements are loaded, so the cursor loop below sees child packages;
                // the cast to Package still guards each element and skips any that are not
                // packages.
                reqProPackage.LoadElements(enumElementTypes.eElemType_Package);
                error = "Cannot move to first element of children packages of ReqPro package";
                reqProPackage.MoveFirst();
                while (!reqProPackage.IsEOF)
                {
                    error = "Cannot retrieve current item of children packages of ReqPro package";
                    var childrenPackage = reqProPackage.GetCurrentElement() as ReqPro1_7.Package;
                    if (childrenPackage != null)
                    {
                        CreateFolder(client, project, reqProProject, childrenPackage, resultFolder, fields, tagField, tagDocField, imported, errors);
                    }
                    error = "Cannot move to next element of children packages of ReqPro package";
                    reqProPackage.MoveNext();
                }

            }
            catch (Exception e)
            {
                errors.Enqueue(new ReqPro2RequirementsContracts.FolderException(folder, error, e));
            }
        }

        /// <summary>
        /// Maps the folder-creation response; only the id member is deserialized.
        /// </summary>
        private class FolderResponse
        {
            public int id { get; set; }
        }
        #endregion

        #region Jira Helpers
        /// <summary>
        /// Caches the numeric custom field id derived from each tag field's Id, so the scan below
        /// runs once per field and is shared by the concurrent link tasks. A field whose Id
        /// contains no digit is never cached and is scanned again on every call.
        /// </summary>
        private ConcurrentDictionary<Field,string> _tagFieldToCustomFieldId = new ConcurrentDictionary<Field,string>();
        /// <summary>
        /// Finds the first issue in the project whose tag field matches the given tag, or returns
        /// null; a search failure is rethrown wrapped with the tag in the message.
        /// </summary>
        private Issue GetSearchIssue(Client client, dotNETApiForJiraLib.Jira.Data.Project project, string tag, Field tagField, FieldsGlobal fields)
        {
            Issue result = null;
            string customTagFieldId = null;
            var found = _tagFieldToCustomFieldId.TryGetValue(tagField, out customTagFieldId);
            if (!found)
            {
                // Takes everything from the first digit onward as the custom field number, so an
                // Id "customfield_10010" gives "10010" and JQL uses cf[10010].
                for (int i = 0; i < tagField.Id.Length; i++)
                {
                    if (char.IsDigit(tagField.Id[i]))
                    {
                        customTagFieldId = tagField.Id.Substring(i);
                        _tagFieldToCustomFieldId.GetOrAdd(tagField, customTagFieldId);
                        break;
                    }
                }
            }
            if (customTagFieldId == null)
            {
                return null;
            }
            // Backslashes are doubled and single quotes escaped so that the tag fits inside the
            // quoted JQL string; A'B becomes A\'B, and a null tag becomes an empty string.
            var safeTag = (tag ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            // Pairs a text match on the tag with an exclusion of the tag followed by more
            // characters, so searching REQ1 is meant to leave out REQ10, and asks for at most one
            // result.
            var jql = string.Format("project = {0} and ( cf[{1}] ~ '{2}' and cf[{1}] !~ '{2}?*')", project.Key, customTagFieldId, safeTag);
            try
            {
                var resultSearch = client.GetSearchResult(fields, jql, 1).Result;

                // Keeps only entries that are Issue instances and returns the first, or null when
                // the search found none.
                result = resultSearch.Issues.Where(iss => iss is Issue).FirstOrDefault();
            }
            catch (Exception e)
            {
                throw new AggregateException(string.Format("Cannot search issue with tag {0}", tag), e);
            }
            return result;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The leading bytes that CreateIssueForDocumentAsync compares against a file's header to
        /// choose between the doc and docx extension and content type.
        /// </summary>
        static byte[] compoundDocFormat = new byte[] { 0xd0, 0xcf, 0x11, 0xe0, 0xa1, 0xb1, 0x1a, 0xe1 };
        private static string TagValueFor(ReqPro1_7.Document doc)
        {
            // Removes every brace from the GUID, so "{AB-12}" becomes "AB-12"; this is the value
            // written to the document's tag field.
            return doc.GUID.Replace("{","").Replace("}","");
        }
        #endregion
    }
}
