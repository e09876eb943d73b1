/*
 * Exposes each ReqPro import step as a static Task that UI code can await, and turns the results
 * into an error report. Every wrapper first resolves a shared, version-specific IServices
 * implementation through GetServices, then starts a worker task that blocks on the matching
 * service call. A single instance is cached for all callers under a lock and replaced whenever a
 * call arrives with a different Application version. CreateReport is separate from the service: it
 * walks the requirement, document and folder results that the create and link steps collected and
 * flattens every recorded failure into one list of ReportError rows.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using dotNETApiForJiraLib.Jira.Data;
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Services;
using Project = dotNETApiForJiraLib.Jira.Data.Project;

namespace ReqPro2RequirementsUI.ReqProServices
{
    class ReqProServices
    {
        /// <summary>
        /// Guards the cached instance and its version together so that concurrent wrapper tasks
        /// never see one updated without the other.
        /// </summary>
        private static object _theServiceLock = new object();
        private static IServices _theServices = null;
        /// <summary>
        /// Version the cached instance was built for; each GetServices call compares the caller's
        /// version against it.
        /// </summary>
        private static Application.Version _theServicesVersion;
        
        /// <summary>
        /// Returns the cached service, rebuilding it when none exists yet or the caller's version
        /// differs from the cached one, so switching between ReqPro versions within one session
        /// swaps the implementation.
        /// </summary>
        private static IServices GetServices(Application app)
        {
            lock(_theServiceLock)
            {
                if(_theServices == null || app == null || app.Ver != _theServicesVersion)
                {
                    _theServicesVersion = app.Ver;
                    // Only these two versions produce an instance; for any other version the
                    // previously cached instance, if there is one, is left in place.
                    if (app.Ver == Application.Version.ReqPro_1_6)
                    {
                        _theServices = ReqPro2RequirementsServices_1_6.Creator.Create();
                    }
                    if (app.Ver == Application.Version.ReqPro_1_7)
                    {
                        _theServices = ReqPro2RequirementsServices_1_7.Creator.Create();
                    }
                }

                // Reached when no instance has ever been created, for example when the first call
                // carries a version that neither branch handles.
                if(_theServices == null)
                {
                    throw new ApplicationException("Cannot determine ReqPro application service");
                }
                return _theServices;
            }
        }

        /// <summary>
        /// All wrappers follow one pattern: the version is resolved and the service is called on a
        /// pool thread, so the caller's thread never blocks on the service call.
        /// </summary>
        public static Task<IEnumerable<CatalogItem>> GetCatalogItem(Application app)
        {
            return Task.Factory.StartNew(() =>
            {
                // Reading Result blocks the worker until the service task finishes; if that task
                // faults, its AggregateException becomes the inner exception of the outer task's
                // own AggregateException.
                return GetServices(app).GetCatalogItem(app).Result;
            });
        }

        public static Task<ReqPro2RequirementsContracts.Project> GetProject(Application app,
                                                       CatalogItem catalog,
                                                       string userName,
                                                       string password)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetServices(app).GetProject(app, catalog, userName, password).Result;
            });
        }

        public static Task<List<ReqType>> GetRequirementTypes(Application app,
                                                             ReqPro2RequirementsContracts.Project project)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetServices(app).GetRequirementTypes(app, project).Result;
            });
        }

        public static Task<List<DocType>> GetDocTypes(Application app,
                                                     ReqPro2RequirementsContracts.Project project)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetServices(app).GetDocTypes(app, project).Result;
            });
        }

        public static Task<List<Attr>> GetAttributes(Application app,
                                                    ReqPro2RequirementsContracts.Project project,
                                                    List<ReqType> reqTypes)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetServices(app).GetAttributes(app, project, reqTypes).Result;
            });
        }

        public static Task<List<ReqInfo>> GetRequirements(Application app,
                                      ReqPro2RequirementsContracts.Project project,
                                      List<ReqType> reqTypes)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetServices(app).GetRequirements(app, project, reqTypes).Result;
            });
        }

        public static Task<List<DocInfo>> GetDocuments(Application app,
                                  ReqPro2RequirementsContracts.Project project,
                                  List<DocType> docTypes)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetServices(app).GetDocuments(app, project, docTypes).Result;
            });
        }

        /// <summary>
        /// The Application argument is used only to choose the service implementation and is not
        /// forwarded to it; the outcome of each requirement is recorded in imports, which
        /// CreateReport reads later.
        /// </summary>
        public static Task CreateIssuesForRequirements(dotNETApiForJiraLib.Jira.Client client,
                          FieldsGlobal fields, Project project,
                          Field fieldTag, Application app,
                          List<ReqProTypeToIssueType> mapping,
                          List<ReqPro2RequirementsContracts.ReqAttrToField> attrMapping,
                          List<ImportResult> imports, IImported imported)
        {
            return Task.Factory.StartNew(() =>
            {
                // Wait rethrows a fault from the service task, so the returned task faults when
                // the service call fails.
                GetServices(app).CreateIssuesForRequirements(client,
                                              fields, project,
                                              fieldTag, 
                                              mapping,
                                              attrMapping,
                                              imports, 
                                              imported).Wait();
            });
        }

        public static Task CreateIssuesForDocuments(dotNETApiForJiraLib.Jira.Client client,
                  FieldsGlobal fields, Project project, Field fieldTag, Application app,
                  List<DocTypeToIssueType> mapping,
                  List<ImportDocResult> imports, IImportedDoc imported)
        {
            return Task.Factory.StartNew(() =>
            {
                GetServices(app).CreateIssuesForDocuments(client,
                                                           fields,
                                                           project,
                                                           fieldTag,
                                                           mapping,
                                                           imports,
                                                           imported).Wait();
            });
        }

        public static Task LinkIssues(dotNETApiForJiraLib.Jira.Client client,
              Project project, FieldsGlobal fields, Field tagField,
              Application app, IssueLinkType linkTypeTrace, IssueLinkType linkTypeChild,
              List<ImportResult> imports, IImported imported)
        {
            return Task.Factory.StartNew(() =>
            {
                GetServices(app).LinkIssues(client,
                                            project,
                                            fields,
                                            tagField,
                                            linkTypeTrace,
                                            linkTypeChild,
                                            imports,
                                            imported).Wait();
            });
        }

        /// <summary>
        /// The returned queue holds the folder creations that failed, and CreateReport takes it as
        /// its folders argument.
        /// </summary>
        public static Task<System.Collections.Concurrent.ConcurrentQueue<FolderException>> 
                                CreateFolders(dotNETApiForJiraLib.Jira.Client client,
                                              Project project, Application app, ReqPro2RequirementsContracts.Project rqProject,
                                              FieldsGlobal fields, Field tagField, Field tagDocField,
                                              List<ImportResult> imports, IImportedFolder imported)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetServices(app).CreateFolders(client,
                                                      project,
                                                      rqProject,
                                                      fields,
                                                      tagField,
                                                      tagDocField,
                                                      imports,
                                                      imported).Result;
            });
        }

        /// <summary>
        /// Builds the rows in a fixed order: requirement errors first, then document errors, then
        /// folder errors. Empty inputs give an empty list. LinkErrors and TreeErrors on each result
        /// must be non-null because their Count is read.
        /// </summary>
        public static Task<List<ReportError>> CreateReport(List<ImportResult> importRequirements,
                                                          List<ImportDocResult> importDocuments,
                                                          System.Collections.Concurrent.ConcurrentQueue<FolderException> folders,
                                                          FieldsGlobal fieldsGlobal)
        {
            return Task.Factory.StartNew<List<ReportError>>(() =>
            {
                List<ReportError> errorList = new List<ReportError>();
                foreach (ImportResult r in importRequirements)
                {
                    // A single requirement can produce several rows: one for creation, one for
                    // each link failure and one for each folder placement failure.
                    if (r.CreateError != null)
                    {
                        ReportError err = new ReportError();
                        err.Type = "Requirement Creation";
                        err.What = r.Info.Tag;
                        err.Error = ExceptionService.ExtractString(r.CreateError, fieldsGlobal);
                        errorList.Add(err);
                    }
                    if (r.LinkErrors.Count > 0)
                    {
                        foreach (LinkingException l in r.LinkErrors)
                        {
                            ReportError err = new ReportError();
                            err.Type = "Requirement Linking";
                            err.What = r.Info.Tag;
                            // Prefixes the linked entity so that several link failures on the same
                            // tag can be told apart, e.g. "REQ2 : <message>".
                            err.Error = l.Entity + " : " + ExceptionService.ExtractString(l.InnerException, fieldsGlobal);
                            errorList.Add(err);
                        }
                    }
                    if (r.TreeErrors.Count > 0)
                    {
                        foreach (var e in r.TreeErrors)
                        {
                            ReportError err = new ReportError();
                            err.Type = "Requirement Folder Addition";
                            err.What = r.Info.Tag;
                            // Requirement tree errors are passed to ExtractString as they are,
                            // while document tree errors below pass their InnerException.
                            err.Error = ExceptionService.ExtractString(e, fieldsGlobal);
                            errorList.Add(err);
                        }
                    }
                }

                foreach (ImportDocResult r in importDocuments)
                {
                    if (r.CreateError != null)
                    {
                        ReportError err = new ReportError();
                        err.Type = "Document Issue Creation";
                        // Documents are identified by document name rather than by tag.
                        err.What = r.Info.Document.Name;
                        err.Error = ExceptionService.ExtractString(r.CreateError, fieldsGlobal);
                        errorList.Add(err);
                    }
                    // An upload failure is reported separately from the issue-creation failure, so
                    // one document can produce both rows.
                    if (r.DocumentError != null)
                    {
                        ReportError err = new ReportError();
                        err.Type = "Document Upload";
                        err.What = r.Info.Document.Name;
                        err.Error = ExceptionService.ExtractString(r.DocumentError, fieldsGlobal);
                        errorList.Add(err);
                    }
                    if (r.LinkErrors.Count > 0)
                    {
                        foreach (LinkingException l in r.LinkErrors)
                        {
                            ReportError err = new ReportError();
                            err.Type = "Document Linking";
                            err.What = r.Info.Document.Name;
                            err.Error = l.Entity + " : " + ExceptionService.ExtractString(l.InnerException, fieldsGlobal);
                            errorList.Add(err);
                        }
                    }
                    if (r.TreeErrors.Count > 0)
                    {
                        foreach (var e in r.TreeErrors)
                        {
                            ReportError err = new ReportError();
                            err.Type = "Document Folder Addition";
                            err.What = r.Info.Document.Name;
                            err.Error = ExceptionService.ExtractString(e.InnerException, fieldsGlobal);
                            errorList.Add(err);
                        }
                    }
                }

                // The queue is read only after the folder step has produced it, so enumeration
                // sees every failure recorded up to that point.
                foreach (FolderException f in folders)
                {
                    ReportError err = new ReportError();
                    err.Type = "Folder Creation";
                    string paths = "";
                    // Joins the parent folders with backslashes ahead of the folder's own name:
                    // Parents ["A","B"] and Name "C" give "A\B\C", and empty Parents give just
                    // "C".
                    foreach(string path in f.Folder.Parents)
                    {
                        paths += path + "\\";
                    }
                    err.What = paths + f.Folder.Name;
                    err.Error = ExceptionService.ExtractString(f.InnerException, fieldsGlobal);
                    errorList.Add(err);
                }

                return errorList;
            });

        }
    }
}
