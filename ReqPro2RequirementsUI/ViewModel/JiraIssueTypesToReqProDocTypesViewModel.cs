/*
 * Builds the wizard page where the user pairs each ReqPro document type with a JIRA issue type of
 * the selected project. The constructor starts a chain of three tasks. The first fetches the
 * projects with their issue types, the second fills IssueTypesList from the matching project, and
 * the third loads and sorts the ReqPro document types. Pulse is called repeatedly and checks one
 * stage per call without blocking. On the last stage it builds a Mapping per document type,
 * applies any predefined pairs and moves to Input, after which Save writes the choices back into
 * the shared Configuration.
 */
using dotNETApiForJiraLib.Jira.Data;
using Newtonsoft.Json.Linq;
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Command;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using IssueType = ReqPro2RequirementsUI.Model.IssueType;
using DocType = ReqPro2RequirementsContracts.DocType;
using Project = dotNETApiForJiraLib.Jira.Data.Project;


namespace ReqPro2RequirementsUI.ViewModel
{
    class JiraIssueTypesToReqProDocTypesViewModel : ViewModelBase, IWizard, IModelPulse
    {
        /// <summary>
        /// Connecting lasts while the task chain runs, and Input means the rows are built and Next
        /// is allowed. Failed follows any stage that throws, and nothing in this class leaves
        /// Failed, because Pulse returns at once outside Connecting.
        /// </summary>
        public enum State { Input, Connecting, Failed }

        #region model
        private Model.Configuration currentConf;

        private State currentState;

        private ObservableCollection<Mapping> docTypeList;

        private IssueType selectedIssueType;
        #endregion //model

        #region viewmodel interface

        private string information;
        private string error;
        private string success;

        /// <summary>
        /// Pulse tests these fields in this order and nulls each one as its task completes, so the
        /// first non-null field marks the stage still being awaited.
        /// </summary>
        private Task<IEnumerable<Project>> _taskProjects = null;
        private Task _taskIssueTypes = null;
        private Task<List<DocType>> _taskDocType = null;

        #endregion //viewmodel interface


        /// <summary>
        /// The order matters: CurrentConf and both lists must exist before GetDocTypesWithIssues
        /// runs, because its continuations read the configuration and fill IssueTypesList on a
        /// worker thread.
        /// </summary>
        public JiraIssueTypesToReqProDocTypesViewModel(Model.Configuration _Configuration)
        {
            CurrentConf = _Configuration;
            DocTypeList = new ObservableCollection<Mapping>();
            IssueTypesList = new List<IssueType>();

            CurrentState = State.Connecting;
            GetDocTypesWithIssues();
        }

        public State CurrentState
        {
            get { return currentState; }
            set
            {
                currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }


        public Model.Configuration CurrentConf
        {
            get { return currentConf; }
            set
            {
                currentConf = value;
            }
        }
       
        public ObservableCollection<Mapping> DocTypeList
        {
            get { return this.docTypeList; }
            set
            {
                docTypeList = value;
                OnPropertyChanged("DocTypeList");
            }
        }

        /// <summary>
        /// Every Mapping shares this list by reference, so all rows offer the same choices. Index 0
        /// holds the entry made by IssueType's parameterless constructor.
        /// </summary>
        public List<IssueType> IssueTypesList { get; set; } 

        public IssueType SelectedIssueType
        {
            get { return this.selectedIssueType; }
            set
            {
                selectedIssueType = value;
                OnPropertyChanged("SelectedIssueType");
            }
        }
        
        /// <summary>
        /// Rebuilds DocTypesToIssueList from the rows that have a selection, then replaces
        /// PredefinedValues.doctypes with the same choices as name pairs, which is the form Pulse
        /// reads when usePredefined is set. The map list is assigned before it is filled, so items
        /// added in the loop are visible through the configuration. Rows without a selection are
        /// left out of both lists, and rows with a blank name are left out of the name pairs only.
        /// </summary>
        public void Save()
        {
            try
            {
                var newDoctypeMap = new List<DocTypeToIssueType>();

                CurrentConf.DocTypesToIssueList = newDoctypeMap;

                foreach (var item in DocTypeList)
                {
                    if (item.SelectedIssueType != null)
                    {
                        newDoctypeMap.Add(new DocTypeToIssueType(item.Type.Type, item.SelectedIssueType.Type));
                    }
                }

                //Sets up the predefined parsing group
                CurrentConf.PredefinedValues.doctypes = new List<Configuration.DocTypeNameToIssueTypeName>();
                if(CurrentConf.DocTypesToIssueList != null)
                    foreach(var t in DocTypeList)
                    {
                        if (!String.IsNullOrWhiteSpace(t.Name) && t.SelectedIssueType != null)
                        {
                            CurrentConf.PredefinedValues.doctypes.Add(new Configuration.DocTypeNameToIssueTypeName()
                            {
                                IssueTypeName = t.SelectedIssueType.TypeName,
                                DocTypeName = t.Name
                            });
                        }
                    }
            }
            catch { }

        }

        #region viewmodel interface

        public string Information
        {
            get { return information; }
            set
            {
                information = value;
                OnPropertyChanged("Information");
            }
        }

        public string Error
        {
            get { return error; }
            set
            {
                error = value;
                OnPropertyChanged("Error");
            }
        }


        public string Success
        {
            get { return success; }
            set
            {
                success = value;
                OnPropertyChanged("Success");
            }
        }

        /// <summary>
        /// Both continuations use ContinueWith without options, so each runs even if the task
        /// before it failed. Reading t.Result then rethrows that failure, and Pulse reports the
        /// first stage it finds faulted.
        /// </summary>
        private void GetDocTypesWithIssues()
        {
            IssueTypesList.Clear();
            _taskProjects = CurrentConf.Client.GetProjectsWithIssueTypes();
            _taskIssueTypes = _taskProjects.ContinueWith((t) =>
            {
                var fullprojectlist = t.Result;
                foreach (Project p in fullprojectlist)
                {
                    // Only the project whose key matches the selection is used. It replaces
                    // CurrentConf.SelectedProject, so later steps see the fetched copy that
                    // carries its issue types.
                    if (p.Key == CurrentConf.SelectedProject.Key)
                    {
                        CurrentConf.SelectedProject = p;
                        List<dotNETApiForJiraLib.Jira.Data.IssueType> tmpIssueTypeList = p.IssueTypes.ToList();
                        // The sort by name uses string.CompareTo, which compares by the current
                        // culture; for example, Story, Bug and Epic become Bug, Epic, Story.
                        tmpIssueTypeList.Sort((dotNETApiForJiraLib.Jira.Data.IssueType l, dotNETApiForJiraLib.Jira.Data.IssueType r) =>
                        {
                            return l.Name.CompareTo(r.Name);
                        });
                        // The parameterless entry goes first, ahead of the sorted types, and
                        // sub-task types are dropped.
                        IssueTypesList.Add(new IssueType());
                        foreach (dotNETApiForJiraLib.Jira.Data.IssueType i in tmpIssueTypeList)
                        {
                            if (!i.SubTask)
                            {
                                IssueTypesList.Add(new IssueType(i));
                            }
                        }
                    }
                }

                // _taskIssueTypes is typed as a plain Task, so this returned list is never read
                // back. Readers use the IssueTypesList property directly.
                return IssueTypesList;
            });

            _taskDocType = _taskIssueTypes.ContinueWith((t) => { 

                // .Result blocks this worker thread until the ReqPro call ends, and a failure of
                // that call makes this task fault.
                var docTypes = ReqProServices.ReqProServices.GetDocTypes(CurrentConf.App, CurrentConf.OpenedProject).Result;
                docTypes.Sort((DocType l, DocType r) =>
                {
                    return l.Name.CompareTo(r.Name);
                });

                // The doc types are sorted by name like the issue types. The same list object is
                // stored on CurrentConf.DocTypeList and returned for Pulse.
                CurrentConf.DocTypeList = docTypes;

                return docTypes;
            });
        }

        public bool CanCancel()
        {
            return false;
        }
        public bool CanBack()
        {
            return true;
        }

        public void Cancel()
        {

        }

        /// <summary>
        /// Next opens only after Pulse has built the rows.
        /// </summary>
        public bool CanNext()
        {
            return CurrentState == State.Input;
        }

        #endregion viewmodel interface

        private void ResetTasks()
        {
            _taskDocType = null;
            _taskIssueTypes = null;
            _taskProjects = null;
        }

        /// <summary>
        /// Wait(0) returns true only once a task has finished, and it throws if the task faulted or
        /// was canceled. Each call advances at most one stage, so reaching Input takes at least
        /// three calls.
        /// </summary>
        public void Pulse()
        {
            if (CurrentState != State.Connecting) 
                return;

            if (_taskProjects != null)
            {
                try
                {
                    if (_taskProjects.Wait(0))
                    {
                        _taskProjects = null;
                    }
                }
                catch (Exception ex)
                {
                    // Each message names the fetch that failed. ResetTasks clears every task
                    // field, and with the state at Failed, later calls return at once.
                    Error = "Cannot retrieve JIRA project details : " + ReqPro2RequirementsUI.Services.ExceptionService.ExtractString(ex);
                    CurrentState = State.Failed;
                    ResetTasks();
                }
            }
            else if (_taskIssueTypes != null)
            {
                try
                {
                    if (_taskIssueTypes.Wait(0))
                    {
                        _taskIssueTypes = null;
                    }
                }
                catch (Exception ex)
                {
                    Error = "Cannot retrieve JIRA issue types : " + ReqPro2RequirementsUI.Services.ExceptionService.ExtractString(ex);
                    CurrentState = State.Failed;
                    ResetTasks();
                }
            }
            else if (_taskDocType != null)
            {
                try
                {
                    if (_taskDocType.Wait(0))
                    {
                        var doctypes = _taskDocType.Result;

                        // The rows are collected first and assigned in one step, so DocTypeList
                        // raises one property change rather than one collection change per row.
                        ObservableCollection<Mapping> tempModelDocTypeList = new ObservableCollection<Mapping>();
                        foreach (DocType d in doctypes)
                        {
                            tempModelDocTypeList.Add(new Mapping(new Model.DocType(d), this.IssueTypesList));
                        }

                        DocTypeList = tempModelDocTypeList;

                        CurrentConf.DocTypesLoaded = true;

                        //check if predefined file is available
                        if (CurrentConf.usePredefined)
                        {
                            //run through all DocTypeName - IssueTypeName pairs
                            foreach (Mapping t in DocTypeList)
                            {
                                IssueType it = null;
                                // For each row, take the first predefined pair whose DocTypeName
                                // equals the row name, then pick the issue type whose TypeName
                                // equals the stored name. Both comparisons are exact and
                                // case-sensitive. If either lookup finds nothing, the row keeps no
                                // selection. For example, the pair (Feature Spec, Story) selects
                                // Story for the row named Feature Spec when the project offers
                                // Story.
                                var values = CurrentConf.PredefinedValues.doctypes.Where(v => t.Name == v.DocTypeName).FirstOrDefault();
                                //check if name pair is available
                                if (values != null)
                                {
                                    it = IssueTypesList.Where(i => values.IssueTypeName == i.TypeName).FirstOrDefault();
                                }
                                //assign IssueType to DocType mapping
                                if (it != null)
                                    t.SelectedIssueType = it;
                            }
                        }

                        // The task is cleared only after the rows are built, and the change to
                        // Input is what enables Next.
                        _taskDocType = null;
                        CurrentState = State.Input;
                    }
                }
                catch (Exception ex)
                {
                    Error = "Cannot retrieve ReqPro document types : " + ReqPro2RequirementsUI.Services.ExceptionService.ExtractString(ex);
                    CurrentState = State.Failed;
                    ResetTasks();
                }
            }
        }

        /// <summary>
        /// One row of the mapping grid holds a document type, the shared issue-type choices and the
        /// user's pick, which starts unset.
        /// </summary>
        public class Mapping : ViewModelBase
        {
            private IssueType selectedIssueType;

            public Mapping(Model.DocType dt, List<IssueType> types)
            {
                Type = dt;
                IssueTypes = types;
                selectedIssueType = null;
            }

            /// <summary>
            /// The empty setter discards any assignment, so the value always comes from Type.Name.
            /// </summary>
            public string Name
            {
                get { return this.Type.Name; }
                set
                {}
            }

            public Model.DocType Type { get; set; }

            public List<IssueType> IssueTypes { get; set; } 

            public IssueType SelectedIssueType
            {
                get { return this.selectedIssueType; }
                set
                {
                    selectedIssueType = value;
                    OnPropertyChanged("SelectedIssueType");
                }
            }

        }
    }
}
