/*
 * each test drives one wizard step through its view model by way of a WizardRun, then checks both
 * the model's own state (CanNext, Error, Success, lists) and what the step wrote into the shared
 * run.Config; later steps only work once earlier ones have filled that Config, so tests either
 * replay the steps in wizard order themselves or use OpenedBoth or PrepareImport, and the last
 * tests read back what the import created in run.Jira and what the report and save steps write to
 * disk
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Services;
using ReqPro2RequirementsUI.ViewModel;
using Xunit;

namespace ReqPro2Requirements.Tests
{
    /// <summary>
    /// each wizard step's job through its view model, in wizard order (the window itself is WPF and is not run here)
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// the settings file copied beside the test binaries; several tests load it and later steps
        /// expect the choices it holds (jira_project "Requirements", reqpro_user "analyst", child
        /// "Hierarchy")
        /// </summary>
        private static readonly string Settings = Path.Combine(AppContext.BaseDirectory, "settings.xml");

        [Fact]
        public void LoadsPredefinedSettings()
        {
            using (var run = new WizardRun())
            {
                // a file that does not exist blocks the step and the error names the file, so the
                // user can see which path failed
                var missing = run.LoadSettings(Path.Combine(AppContext.BaseDirectory, "none.xml"));
                Assert.False(missing.CanNext());
                Assert.Contains("none.xml", missing.Error);

                var model = run.LoadSettings(Settings);
                Assert.True(model.CanNext());
                Assert.Equal("File loaded", model.Success);
                // loading fills Config.PredefinedValues, which the later steps read to preselect
                // their choices
                var values = run.Config.PredefinedValues;
                Assert.Equal("Requirements", values.jira_project);
                Assert.Equal("analyst", values.reqpro_user);
                Assert.Equal(new[] { "Feature", "Software Requirement" }, values.reqtypes.Select(t => t.ReqTypeName));
                Assert.Equal("Specification", values.doctypes.Single().IssueTypeName);
                Assert.Equal("Hierarchy", values.child);
                Assert.Equal("ReqPro Priority", values.reqattributes.Single().FieldName);
            }
        }

        [Fact]
        public void LogsInToJira()
        {
            using (var run = new WizardRun())
            {
                // a malformed URL gets its own message, apart from the "Not authenticated" a wrong
                // password gives
                Assert.Equal("Invalid URL format", run.LogIn("not a url").Error);
                var refused = run.LogIn(password: "wrong");
                Assert.Equal("Not authenticated", refused.Error);
                Assert.False(refused.CanNext());

                var model = run.LogIn();
                Assert.Equal("Valid Jira connection", model.Success);
                Assert.True(model.CanNext());
                Assert.True(run.Config.JiraConnectValid);
                // BaseUrl carries a trailing slash that the stored jira_url lacks, hence the
                // appended "/"
                Assert.Equal(run.Jira.BaseUrl.ToString(), run.Config.PredefinedValues.jira_url + "/");
            }
        }

        [Fact]
        public void PicksTheJiraProjectFromTheLoadedSettings()
        {
            using (var run = new WizardRun())
            {
                run.LoadSettings(Settings);
                run.LogIn();
                var model = run.PickJiraProject();
                // the list opens with an empty entry for "no project" and the rest come in name
                // order; the loaded jira_project "Requirements" is preselected, which is how
                // Config ends up with key REQ
                Assert.Equal(new[] { "", "Operations", "Requirements" }, model.ProjectList.Select(p => p.Name));
                Assert.Equal("REQ", run.Config.SelectedProject.Key);
                Assert.True(model.CanNext());
            }
        }

        [Fact]
        public void ChecksThatTheJiraProjectHasThePlugin()
        {
            using (var run = new WizardRun())
            {
                run.LogIn();
                var model = run.PickJiraProject();
                // no settings are loaded here, so the project is set by hand; "Operations" is the
                // one the check refuses as not configured
                model.CurrentProject = model.ProjectList.Single(p => p.Name == "Operations");
                var refused = run.CheckJiraProject();
                Assert.Equal(JiraProjectInR4JCheckModel.State.Failed, refused.CurrentState);
                Assert.Contains("not configured", refused.Error);

                model.CurrentProject = model.ProjectList.Single(p => p.Name == "Requirements");
                var check = run.CheckJiraProject();
                Assert.True(check.CanNext());
                Assert.Contains("is configured", check.Success);
            }
        }

        [Fact]
        public void PicksTheReqProProjectFromTheCatalog()
        {
            using (var run = new WizardRun())
            {
                run.LoadSettings(Settings);
                var model = run.PickReqProProject();
                // same shape as the Jira list: an empty entry first, then names, with "Library
                // System" preselected from the loaded settings
                Assert.Equal(new[] { "", "Library System", "Parking Garage" }, model.ProjectList.Select(p => p.Name));
                Assert.Equal(@"C:\ReqPro\Library\Library System.rqs", run.Config.SelectedReqProItem.FullPath);
                Assert.True(model.CanNext());

                // a ReqPro of the other version, found later, is read by that version's services
                var reqPro16 = new ReqPro2RequirementsContracts.Application(ReqPro2RequirementsContracts.Application.Version.ReqPro_1_6, new ReqProStandIn.ReqProApplication(ImportWorld.SamplePath));
                var item = ReqProServices.GetCatalogItem(reqPro16).Result.First();
                Assert.Same(typeof(ReqPro2RequirementsServices_1_6.Creator).Assembly, item.GetType().Assembly);
            }
        }

        [Fact]
        public void OpensTheReqProProject()
        {
            using (var run = new WizardRun())
            {
                run.LoadSettings(Settings);
                run.PickReqProProject();
                // a wrong password moves the model to Failed rather than throwing
                var refused = run.OpenReqProProject("wrong");
                Assert.Equal(ReqProLoginViewModel.State.Failed, refused.CurrentState);
                Assert.Contains("not valid", refused.Error);

                var model = run.OpenReqProProject();
                Assert.True(model.CanNext());
                // the user name comes from reqpro_user in the loaded settings
                Assert.Equal("analyst", model.UserName);
                Assert.Equal("Library System", run.Config.OpenedProject.Name);
            }
        }

        /// <summary>
        /// replays every step up to opening the ReqPro project, in wizard order; the caller owns
        /// the returned run and disposes it through using
        /// </summary>
        private static WizardRun OpenedBoth()
        {
            var run = new WizardRun();
            run.LoadSettings(Settings);
            run.LogIn();
            run.PickJiraProject();
            run.PickReqProProject();
            run.OpenReqProProject();
            return run;
        }

        [Fact]
        public void MapsRequirementTypesToIssueTypes()
        {
            using (var run = OpenedBoth())
            {
                // both requirement types are mapped from the loaded reqtypes, so Config holds one
                // pair per type before the user changes anything
                var model = run.MapRequirementTypes();
                Assert.Equal(new[] { "Feature", "Software Requirement" }, model.ReqTypeList.Select(m => m.Name));
                // issue types again start with an empty entry, which stands for "not mapped"
                Assert.Equal(new[] { "", "Bug", "Requirement", "Specification" }, model.IssueTypesList.Select(t => t.TypeName));
                Assert.Equal(new[] { "Requirement", "Requirement" }, run.Config.ReqTypesToIssueList.Select(m => m.IssueType.Name));
                Assert.Equal(new[] { "Feature", "Software Requirement" }, run.Config.ReqTypesToIssueList.Select(m => m.ReqType.Name));
            }
        }

        [Fact]
        public void MapsDocumentTypesToIssueTypes()
        {
            using (var run = OpenedBoth())
            {
                // the callback changes choices on the step's model, and the asserts after it show
                // those choices reach Config
                run.MapDocumentTypes(model =>
                {
                    var useCases = model.DocTypeList.Single(m => m.Name == "Use Case Specification");
                    // "Use Case Specification" has no entry in the loaded doctypes, so it starts
                    // with nothing selected
                    Assert.Null(useCases.SelectedIssueType);
                    // picking the empty entry leaves the type unmapped, which shows below as "Use
                    // Case Specification:" because IssueType is null
                    useCases.SelectedIssueType = useCases.IssueTypes.Single(t => t.TypeName == "");
                    var vision = model.DocTypeList.Single(m => m.Name == "Vision");
                    vision.SelectedIssueType = vision.IssueTypes.Single(t => t.TypeName == "Bug");
                });
                Assert.Equal(new[] { "Use Case Specification:", "Vision:Bug" },
                             run.Config.DocTypesToIssueList.Select(m => m.DocType.Name + ":" + m.IssueType?.Name));
                // the predefined doctypes now hold both document types, the unmapped one included,
                // where the loaded file had one
                Assert.Equal(2, run.Config.PredefinedValues.doctypes.Count);
            }
        }

        [Fact]
        public void PicksTheLinkTypes()
        {
            using (var run = OpenedBoth())
            {
                // both link types are preselected from the loaded linktype and child values
                var model = run.PickLinkTypes();
                Assert.True(model.CanNext());
                Assert.Equal("Trace", run.Config.SelectedLinkTypeTrace.Name);
                Assert.Equal("Hierarchy", run.Config.SelectedChild.Name);
            }
        }

        [Fact]
        public void PicksTheTagFields()
        {
            using (var run = OpenedBoth())
            {
                var model = run.PickTagFields();
                Assert.True(model.CanNext());
                // the field list is in display name order; the tag and document fields come from
                // the loaded tagfield and doctag
                Assert.Equal(new[] { "Legacy Note", "ReqPro Document Id", "ReqPro Priority", "ReqPro Status", "ReqPro Tag" }, model.FieldList.Select(f => f.DisplayName));
                Assert.Equal("customfield_10000", run.Config.SelectedField.Id);
                Assert.Equal("customfield_10001", run.Config.SelectedDocument.Id);
            }
        }

        [Fact]
        public void MapsRequirementAttributesToFields()
        {
            using (var run = OpenedBoth())
            {
                // mapping attributes needs the requirement types and tag fields chosen first, so
                // both steps run before it
                run.MapRequirementTypes();
                run.PickTagFields();
                run.MapAttributes(model =>
                {
                    Assert.Equal(new[] { "Difficulty", "Priority", "Status" }, model.MList.Select(m => m.Name));
                    // fields already used as tag and document field (ReqPro Tag, ReqPro Document
                    // Id) are left out, and the empty entry means "no field"
                    Assert.Equal(new[] { "", "Legacy Note", "ReqPro Priority", "ReqPro Status" }, model.FieldList.Select(f => f.DisplayName));
                    var status = model.MList.Single(m => m.Name == "Status");
                    status.SelectedField = model.FieldList.Single(f => f.DisplayName == "ReqPro Status");
                });
                // Priority keeps its mapping from the settings, Status takes the one chosen above,
                // and Difficulty, left unmapped, has no entry at all
                Assert.Equal(new[] { "Priority:customfield_10002", "Status:customfield_10003" },
                             run.Config.ReqAttrToFieldList.Select(m => m.Attr.Label + ":" + m.Field.Id));
            }
        }

        [Fact]
        public void SavesTheImportSettings()
        {
            using (var run = new WizardRun())
            {
                // PrepareImport fills Config with every choice the import needs
                run.PrepareImport();
                var file = Path.Combine(Directory.CreateTempSubdirectory("settings").FullName, "saved.xml");
                var model = new SaveSettingsViewModel(run.Config) { FileName = file };
                // saving goes on after Execute returns, so Settle waits for the model to come back
                // to Input before the message is checked
                model.SaveCommand.Execute(null);
                WizardRun.Settle(model, () => model.CurrentState == SaveSettingsViewModel.State.Input);
                Assert.Equal("Settings saved", model.Success);

                var saved = PredefinedService.Read(file).Result;
                var loaded = PredefinedService.Read(Settings).Result;
                // the saved URL is written without the trailing slash BaseUrl has
                Assert.Equal(run.Jira.BaseUrl.ToString().TrimEnd('/'), saved.jira_url);
                Assert.Equal(loaded.jira_project, saved.jira_project);
                Assert.Equal(loaded.reqpro_project, saved.reqpro_project);
                // joining the two names of each entry compares the pairs and their order in one
                // assert
                Assert.Equal(loaded.reqtypes.Select(t => t.ReqTypeName + t.IssueTypeName), saved.reqtypes.Select(t => t.ReqTypeName + t.IssueTypeName));
                Assert.Equal(loaded.doctypes.Select(t => t.DocTypeName + t.IssueTypeName), saved.doctypes.Select(t => t.DocTypeName + t.IssueTypeName));
                Assert.Equal(new[] { loaded.linktype, loaded.child, loaded.tagfield, loaded.doctag }, new[] { saved.linktype, saved.child, saved.tagfield, saved.doctag });
                Assert.Equal(loaded.reqattributes.Select(a => a.ReqAttrName + a.FieldName), saved.reqattributes.Select(a => a.ReqAttrName + a.FieldName));
            }
        }

        [Fact]
        public void ImportsTheProject()
        {
            using (var run = new WizardRun())
            {
                run.PrepareImport();
                var model = run.Import();

                Assert.Equal(ReqProImportViewModel.State.Finished, model.CurrentState);
                Assert.True(model.CanNext());
                Assert.Empty(run.Config.ErrorList);
                // the progress maxima the model set for issues, documents and links
                Assert.Equal(new[] { 5.0, 2.0, 5.0 }, new[] { model.MaxCreatingIssue, model.MaxCreatingDoc, model.MaxCreatingLink });
                var issues = run.Jira.Issues.ToList();
                Assert.Equal(6, issues.Count);
                // customfield_10000 is the tag field and customfield_10002 the one Priority maps
                // to, so SR1's priority lands in that field
                Assert.Equal("High", (string)issues.Single(i => (string)i.Fields["customfield_10000"] == "SR1").Fields["customfield_10002"]);
                Assert.Equal("vision.vis.doc", issues.Single(i => i.Attachments.Any()).Attachments.Single().FileName);
                Assert.Equal(4, run.Jira.Links.Count());
                // the REQ tree has one root folder, and its sub-folders hold 3, 2 and 1 issues in
                // that order
                var root = run.Jira.Tree("REQ").Folders.Single();
                Assert.Equal(new[] { 3, 2, 1 }, root.Folders.Select(f => f.IssueKeys.Count));
            }
        }

        [Fact]
        public void ImportsOnlyTheMappedRequirementTypes()
        {
            using (var run = new WizardRun())
            {
                // Feature is mapped to the empty entry, so its requirements must not be imported
                run.PrepareImport(chooseTypes: model =>
                {
                    var features = model.ReqTypeList.Single(m => m.Name == "Feature");
                    features.SelectedIssueType = features.IssueTypes.Single(t => t.TypeName == "");
                });
                Assert.Equal(new[] { "Feature:", "Software Requirement:Requirement" },
                             run.Config.ReqTypesToIssueList.Select(m => m.ReqType.Name + ":" + m.IssueType?.Name));
                run.Import();

                // only issues with a value in the tag field are kept; e.g. the tags left are SR1,
                // SR1.1 and SR2, with no Feature tag
                var tags = run.Jira.Issues.Select(i => (string)i.Fields["customfield_10000"]).Where(t => t != null);
                Assert.Equal(new[] { "SR1", "SR1.1", "SR2" }, tags.OrderBy(t => t));
                Assert.Empty(run.Config.ErrorList);
            }
        }

        [Fact]
        public void CancelsTheImport()
        {
            using (var run = new WizardRun())
            {
                run.PrepareImport();
                // the import waits for the services while the test holds their lock, so the cancel comes first
                var serviceLock = typeof(ReqProServices).GetField("_theServiceLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Task report;
                ReqProImportViewModel model;
                lock (serviceLock)
                {
                    model = new ReqProImportViewModel(run.Config);
                    // the private task is read so the test can wait for it to end after cancelling
                    report = (Task)typeof(ReqProImportViewModel).GetField("_taskCreateReport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model);
                    Assert.True(model.CanCancel());
                    model.Cancel();
                }
                // Cancel sets Finished straight away, while the task is still waiting on the lock
                Assert.Equal(ReqProImportViewModel.State.Finished, model.CurrentState);
                Assert.False(model.CanCancel());
                // waiting for the task means the empty Jira checks below run only after it has
                // ended
                report.Wait();
                Assert.Empty(run.Jira.Issues);
                Assert.Empty(run.Jira.Tree("REQ").Folders);
            }
        }

        [Fact]
        public void ShowsTheReportAndSavesItAsCsv()
        {
            using (var run = new WizardRun())
            {
                // Status mapped to "Legacy Note", which Jira refuses, yields the one error the
                // report lists
                run.PrepareImport(model =>
                {
                    var status = model.MList.Single(m => m.Name == "Status");
                    status.SelectedField = model.FieldList.Single(f => f.DisplayName == "Legacy Note");
                });
                run.Import();

                var report = new ReportViewModel(run.Config);
                // Single also proves that FEAT1's error is the only one in the report
                var error = report.ReportList.Single();
                Assert.Equal("Requirement Creation", error.Type);
                Assert.Equal("FEAT1", error.What);
                const string refused = "Legacy Note : Field 'customfield_10005' cannot be set. It is not on the appropriate screen, or unknown.";
                Assert.Equal(refused, error.Error);

                var file = Path.Combine(Directory.CreateTempSubdirectory("report").FullName, "report.csv");
                report.FileName = file;
                report.SaveCommand.Execute(null);
                // the report is saved in the background; Settle waits until the model is back in
                // Viewing
                WizardRun.Settle(report, () => report.CurrentState == ReportViewModel.State.Viewing);
                Assert.Equal("Report saved", report.Success);
                var lines = File.ReadAllLines(file);
                // each value is quoted and values are split by semicolons, with a header line
                // before the rows
                Assert.Equal("\"Type\";\"Entity\";\"Error\"", lines[0]);
                Assert.Equal("\"Requirement Creation\";\"FEAT1\";\"" + refused + "\"", lines[1]);
            }
        }
    }
}
