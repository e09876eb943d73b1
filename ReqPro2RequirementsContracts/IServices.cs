/*
 * Declares the steps of an import from ReqPro into Jira. The ReqPro reads come first, going from
 * the catalog to the project, then its types, then the attributes, requirements and documents of
 * the chosen types; the Jira writes follow. CreateIssuesForRequirements has to finish before
 * LinkIssues, because linking only handles imports whose Issue is already set. The returned tasks
 * let a caller run each step off its own thread.
 */
using dotNETApiForJiraLib;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.Data;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ReqPro2RequirementsContracts
{
    public interface IServices
    {
        Task<IEnumerable<CatalogItem>> GetCatalogItem(Application app);

        Task<Project> GetProject(Application app, CatalogItem catalog, string userName, string password);

        Task<List<ReqType>> GetRequirementTypes(Application app, Project project);

        Task<List<DocType>> GetDocTypes(Application app, Project project);

        Task<List<Attr>> GetAttributes(Application app, Project project, List<ReqType> reqTypes);

        Task<List<ReqInfo>> GetRequirements(Application app, Project project, List<ReqType> reqtypes);

        Task<List<DocInfo>> GetDocuments(Application app, Project project, List<DocType> doctypes);

        Task CreateIssuesForRequirements(Client client, FieldsGlobal fields, dotNETApiForJiraLib.Jira.Data.Project project,
            Field fieldTag, List<ReqProTypeToIssueType> mapping, List<ReqAttrToField> attrMapping, List<ImportResult> imports, IImported imported);

        Task CreateIssuesForDocuments(Client client, FieldsGlobal fields, dotNETApiForJiraLib.Jira.Data.Project project,
            Field fieldTag, List<DocTypeToIssueType> mapping, List<ImportDocResult> imports, IImportedDoc imported);

        Task LinkIssues(Client client, dotNETApiForJiraLib.Jira.Data.Project project, FieldsGlobal fields, Field tagField, IssueLinkType linkTypeTrace, IssueLinkType linkTypeChild, List<ImportResult> imports, IImported imported);

        /// <summary>
        /// Folder failures come back in the returned queue instead of faulting the task, so one
        /// failed package does not hide the others.
        /// </summary>
        Task<ConcurrentQueue<FolderException>> CreateFolders(Client client, dotNETApiForJiraLib.Jira.Data.Project project, ReqPro2RequirementsContracts.Project reqProProject,
            FieldsGlobal fields, Field tagField, Field tagDocField, List<ImportResult> imports, IImportedFolder imported);
    }
}
