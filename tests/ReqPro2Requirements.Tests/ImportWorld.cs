using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.Data;
using JiraStandIn;
using ReqPro2RequirementsContracts;
using ReqProStandIn;

namespace ReqPro2Requirements.Tests
{
    /// <summary>
    /// the services of one ReqPro version over the ReqPro stand-in, and a Jira stand-in to import into
    /// </summary>
    internal class ImportWorld : IDisposable
    {
        public const string ReqProUser = "analyst";
        public const string ReqProPassword = "secret";

        /// <summary>
        /// Field initializers run before the constructor body, so the server is already running
        /// when the constructor builds Client from it.
        /// </summary>
        public readonly JiraServer Jira = StandIns.StartJira();
        public readonly Client Client;
        public readonly FieldsGlobal Fields;
        public readonly dotNETApiForJiraLib.Jira.Data.Project JiraProject;
        public readonly Application App;
        public readonly IServices Services;
        public readonly Monitor Monitor = new Monitor();
        /// <summary>
        /// Null until Open assigns it.
        /// </summary>
        public ReqPro2RequirementsContracts.Project Project;

        /// <summary>
        /// A null sample means SamplePath. Each call here blocks on .Result, so a missing REQ
        /// project or an unreachable server fails the constructor.
        /// </summary>
        public ImportWorld(Application.Version version, string sample = null)
        {
            Client = StandIns.JiraClient(Jira);
            Fields = Client.GetFieldsGlobal().Result;
            JiraProject = Client.GetIssueMeta(Fields, "REQ").Result;
            App = new Application(version, new ReqProApplication(sample ?? SamplePath));
            // Only ReqPro_1_7 gets the 1.7 services; every other version gets the 1.6 ones.
            Services = version == Application.Version.ReqPro_1_7 ?
                ReqPro2RequirementsServices_1_7.Creator.Create() :
                ReqPro2RequirementsServices_1_6.Creator.Create();
        }

        public static string SamplePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "sample", "reqpro.xml"); }
        }

        /// <summary>
        /// a copy of the sample, changed, in a folder of its own with the sample's documents
        /// </summary>
        public static string ChangedSample(Func<string, string> change, params string[] leaveOut)
        {
            var dir = Directory.CreateTempSubdirectory("reqpro").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "documents"));
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "sample", "documents")))
            {
                // leaveOut holds plain file names compared with Path.GetFileName; ChangedSample(x
                // => x, "a.docx") copies every document except a.docx and leaves the XML
                // unchanged.
                if (!leaveOut.Contains(Path.GetFileName(file)))
                {
                    File.Copy(file, Path.Combine(dir, "documents", Path.GetFileName(file)));
                }
            }
            var path = Path.Combine(dir, "reqpro.xml");
            // change receives and returns the whole XML as text, not as parsed XML.
            File.WriteAllText(path, change(File.ReadAllText(SamplePath)));
            return path;
        }

        public Field Field(string name)
        {
            // Single throws when no field, or more than one field, has this display name.
            return Fields.Fields.Single(f => f.DisplayName == name);
        }

        public IssueType IssueType(string name)
        {
            return JiraProject.IssueTypes.Single(t => t.Name == name);
        }

        public ReqPro2RequirementsContracts.Project Open()
        {
            // Single needs exactly one catalog entry named "Library System".
            var item = Services.GetCatalogItem(App).Result.Single(c => c.Name == "Library System");
            Project = Services.GetProject(App, item, ReqProUser, ReqProPassword).Result;
            return Project;
        }

        /// <summary>
        /// reads the requirements and creates their issues: both types become requirements, Priority and Status map to fields
        /// </summary>
        public List<ImportResult> CreateRequirements(List<ReqAttrToField> attrMapping = null)
        {
            var reqTypes = Services.GetRequirementTypes(App, Project).Result;
            var mapping = reqTypes.Select(t => new ReqProTypeToIssueType(t, IssueType("Requirement"))).ToList();
            // Each of the two Single calls needs exactly one attribute with that label among those
            // returned for all the requirement types together.
            if (attrMapping == null)
            {
                var attrs = Services.GetAttributes(App, Project, reqTypes).Result;
                attrMapping = new List<ReqAttrToField>
                {
                    new ReqAttrToField(attrs.Single(a => a.Label == "Priority"), Field("ReqPro Priority")),
                    new ReqAttrToField(attrs.Single(a => a.Label == "Status"), Field("ReqPro Status"))
                };
            }
            // This same list goes to CreateIssuesForRequirements and is returned, so Link and
            // CreateFolders work on the results of this run.
            var imports = Services.GetRequirements(App, Project, reqTypes).Result.Select(r => new ImportResult(r)).ToList();
            // Wait blocks until the task ends and rethrows its failure wrapped in an
            // AggregateException.
            Services.CreateIssuesForRequirements(Client, Fields, JiraProject, Field("ReqPro Tag"), mapping, attrMapping, imports, Monitor).Wait();
            return imports;
        }

        /// <summary>
        /// reads the documents and creates their issues as specifications
        /// </summary>
        public List<ImportDocResult> CreateDocuments()
        {
            var docTypes = Services.GetDocTypes(App, Project).Result;
            var mapping = docTypes.Select(t => new DocTypeToIssueType(t, IssueType("Specification"))).ToList();
            var imports = Services.GetDocuments(App, Project, docTypes).Result.Select(d => new ImportDocResult(d)).ToList();
            Services.CreateIssuesForDocuments(Client, Fields, JiraProject, Field("ReqPro Document Id"), mapping, imports, Monitor).Wait();
            return imports;
        }

        public void Link(List<ImportResult> imports)
        {
            // Exactly one link type must be named "Trace" and exactly one "Hierarchy", or Single
            // throws.
            var types = Client.GetIssueLinkTypes().Result.ToList();
            Services.LinkIssues(Client, JiraProject, Fields, Field("ReqPro Tag"), types.Single(t => t.Name == "Trace"), types.Single(t => t.Name == "Hierarchy"), imports, Monitor).Wait();
        }

        public ConcurrentQueue<FolderException> CreateFolders(List<ImportResult> imports, dotNETApiForJiraLib.Jira.Data.Project jiraProject = null)
        {
            // A null jiraProject means the REQ project read in the constructor.
            return Services.CreateFolders(Client, jiraProject ?? JiraProject, Project, Fields, Field("ReqPro Tag"), Field("ReqPro Document Id"), imports, Monitor).Result;
        }

        public StoredIssue IssueOf(string tag)
        {
            // Newtonsoft turns an absent field into a null string, so an issue without either
            // custom field simply does not match; Single still throws on no match or on several.
            return Jira.Issues.Single(i => (string)i.Fields["customfield_10000"] == tag || (string)i.Fields["customfield_10001"] == tag);
        }

        public void Dispose()
        {
            Jira.Dispose();
        }
    }

    /// <summary>
    /// what the services told of their progress
    /// </summary>
    internal class Monitor : IImported, IImportedDoc, IImportedFolder
    {
        /// <summary>
        /// Keeps every requirement, document and folder reported, in call order; a ConcurrentQueue
        /// lets several threads enqueue at once.
        /// </summary>
        public readonly ConcurrentQueue<object> Told = new ConcurrentQueue<object>();
        /// <summary>
        /// ShouldContinue returns this on every call, so a test can set it to false while an import
        /// runs.
        /// </summary>
        public bool Continue = true;

        public void Importing(ImportResult import)
        {
            Told.Enqueue(import);
        }

        public void Importing(ImportDocResult import)
        {
            Told.Enqueue(import);
        }

        public void Importing(Folder folder)
        {
            Told.Enqueue(folder);
        }

        public bool ShouldContinue()
        {
            return Continue;
        }
    }
}
