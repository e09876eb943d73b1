/*
 * Walks the import wizard's steps one at a time, each step building its own view model over the
 * shared Config. A step runs its command where the page has one, then waits in Settle until the
 * model leaves its Connecting or Loading state, then saves. Later steps therefore work over what
 * the earlier ones stored. PrepareImport chains the steps before the import in wizard order, and
 * Import waits until the import either finishes or fails. The Jira server started with the run is
 * disposed with it, and the ReqPro application object is written into Config by reflection before
 * the ReqPro steps.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using JiraStandIn;
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ViewModel;
using ReqProStandIn;

namespace ReqPro2Requirements.Tests
{
    /// <summary>
    /// drives the wizard's steps as the window does: each step's view model over the one
    /// Configuration, its inputs set, its command run, Pulse() until it settles, Save() where the
    /// page saves. There is no COM off Windows, so the ReqPro stand-in is handed to the
    /// Configuration in place of its COM object (its private app field).
    /// </summary>
    internal class WizardRun : IDisposable
    {
        public readonly JiraServer Jira = StandIns.StartJira();
        public readonly Configuration Config = new Configuration();
        /// <summary>
        /// a ReqPro_1_7 application over the sample found at ImportWorld.SamplePath;
        /// HandReqProToConfiguration puts this instance into Config.
        /// </summary>
        private readonly Application _reqPro = new Application(Application.Version.ReqPro_1_7, new ReqProApplication(ImportWorld.SamplePath));

        /// <summary>
        /// settled is checked before each Pulse, with a 10 ms sleep between rounds; after 30
        /// seconds of wall-clock time it throws a TimeoutException named after the model's type, so
        /// a step that never settles fails instead of hanging.
        /// </summary>
        public static void Settle(IModelPulse model, Func<bool> settled)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!settled())
            {
                if (DateTime.Now > until)
                {
                    throw new TimeoutException(model.GetType().Name);
                }
                model.Pulse();
                Thread.Sleep(10);
            }
        }

        private void HandReqProToConfiguration()
        {
            // GetField looks up the private instance field named app; if no such field exists it
            // returns null, and SetValue then throws a NullReferenceException.
            typeof(Configuration).GetField("app", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Config, _reqPro);
        }

        public PredefineSelectionViewModel LoadSettings(string file)
        {
            var model = new PredefineSelectionViewModel(Config);
            model.UsePredefine = true;
            model.FilePath = file;
            model.LoadFileCommand.Execute(null);
            Settle(model, () => model.CurrentState != PredefineSelectionViewModel.State.Loading);
            return model;
        }

        public JiraLoginViewModel LogIn(string url = null, string password = StandIns.JiraPassword)
        {
            var model = new JiraLoginViewModel(Config);
            // by default the URL is the server's BaseUrl with its trailing slash removed.
            model.UrlLogin = url ?? Jira.BaseUrl.ToString().TrimEnd('/');
            model.UserName = StandIns.JiraUser;
            model.Password = password;
            model.NewLoginCommand.Execute(null);
            Settle(model, () => model.CurrentState != JiraLoginViewModel.State.Connecting);
            // Save runs whatever state the login ended in, and the returned model lets the test
            // inspect CurrentState.
            model.Save();
            return model;
        }

        public JiraProjectSelectionViewModel PickJiraProject()
        {
            var model = new JiraProjectSelectionViewModel(Config);
            Settle(model, () => model.CurrentState != JiraProjectSelectionViewModel.State.Connecting);
            model.Save();
            return model;
        }

        /// <summary>
        /// this step only waits; it has nothing to save.
        /// </summary>
        public JiraProjectInR4JCheckModel CheckJiraProject()
        {
            var model = new JiraProjectInR4JCheckModel(Config);
            Settle(model, () => model.CurrentState != JiraProjectInR4JCheckModel.State.Connecting);
            return model;
        }

        public ReqProProjectSelectionViewModel PickReqProProject()
        {
            // here the application is handed over before the view model is built, while
            // OpenReqProProject does it after construction but before LoginCommand runs.
            HandReqProToConfiguration();
            var model = new ReqProProjectSelectionViewModel(Config);
            Settle(model, () => model.CurrentState != ReqProProjectSelectionViewModel.State.Connecting);
            model.Save();
            return model;
        }

        public ReqProLoginViewModel OpenReqProProject(string password = ImportWorld.ReqProPassword)
        {
            var model = new ReqProLoginViewModel(Config);
            HandReqProToConfiguration();
            model.Password = password;
            model.LoginCommand.Execute(null);
            Settle(model, () => model.CurrentState != ReqProLoginViewModel.State.Connecting);
            model.Save();
            return model;
        }

        public JiraIssueTypesViewModel MapRequirementTypes(Action<JiraIssueTypesViewModel> choose = null)
        {
            var model = new JiraIssueTypesViewModel(Config);
            Settle(model, () => model.CurrentState != JiraIssueTypesViewModel.State.Connecting);
            (choose ?? (m => { }))(model);
            // when choose is null a no-op runs, so the mapping the model set up itself is what
            // gets saved.
            model.Save();
            return model;
        }

        public JiraIssueTypesToReqProDocTypesViewModel MapDocumentTypes(Action<JiraIssueTypesToReqProDocTypesViewModel> choose = null)
        {
            var model = new JiraIssueTypesToReqProDocTypesViewModel(Config);
            Settle(model, () => model.CurrentState != JiraIssueTypesToReqProDocTypesViewModel.State.Connecting);
            (choose ?? (m => { }))(model);
            model.Save();
            return model;
        }

        public JiraLinkTypesViewModel PickLinkTypes()
        {
            var model = new JiraLinkTypesViewModel(Config);
            Settle(model, () => model.CurrentState != JiraLinkTypesViewModel.State.Connecting);
            model.Save();
            return model;
        }

        public JiraFieldViewModel PickTagFields()
        {
            var model = new JiraFieldViewModel(Config);
            Settle(model, () => model.CurrentState != JiraFieldViewModel.State.Connecting);
            model.Save();
            return model;
        }

        public ReqProAttributeMappingViewModel MapAttributes(Action<ReqProAttributeMappingViewModel> choose = null)
        {
            var model = new ReqProAttributeMappingViewModel(Config);
            Settle(model, () => model.CurrentState != ReqProAttributeMappingViewModel.State.Connecting);
            (choose ?? (m => { }))(model);
            model.Save();
            return model;
        }

        /// <summary>
        /// the steps before the import, from the sample settings
        /// </summary>
        public void PrepareImport(Action<ReqProAttributeMappingViewModel> chooseAttributes = null, Action<JiraIssueTypesViewModel> chooseTypes = null)
        {
            // settings.xml beside the test binaries supplies the predefined choices; the order
            // matters because each step works over the Config that the previous steps saved into.
            LoadSettings(Path.Combine(AppContext.BaseDirectory, "settings.xml"));
            LogIn();
            PickJiraProject();
            CheckJiraProject();
            PickReqProProject();
            OpenReqProProject();
            MapRequirementTypes(chooseTypes);
            MapDocumentTypes();
            PickLinkTypes();
            PickTagFields();
            MapAttributes(chooseAttributes);
        }

        public ReqProImportViewModel Import()
        {
            var model = new ReqProImportViewModel(Config);
            // unlike the other steps, no command is run here, and the wait ends on either Finished
            // or Failed, with both outcomes returning the model.
            Settle(model, () => model.CurrentState == ReqProImportViewModel.State.Finished || model.CurrentState == ReqProImportViewModel.State.Failed);
            return model;
        }

        public void Dispose()
        {
            // only the Jira server is disposed; the ReqPro application and Config are left as they
            // are.
            Jira.Dispose();
        }
    }
}
