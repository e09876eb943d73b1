/*
 * Loads the Jira issue types of the configured project and the ReqPro requirement types, then lets
 * the user choose one issue type for each requirement type. The constructor starts a chain of
 * three tasks: projects, then issue types, then requirement types. Pulse is called repeatedly and
 * polls these tasks one at a time without blocking. It moves CurrentState from Connecting to Input
 * once the mapping rows are built, or to Failed on the first error. Save writes the chosen pairs
 * back into the Configuration, both as typed mappings and as name pairs used for preselection.
 */
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Services;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IssueType = ReqPro2RequirementsUI.Model.IssueType;
using Project = dotNETApiForJiraLib.Jira.Data.Project;
using ReqType = ReqPro2RequirementsContracts.ReqType;

namespace ReqPro2RequirementsUI.ViewModel
{
    class JiraIssueTypesViewModel : ViewModelBase, IWizard, IModelPulse
    {
        /// <summary>
        /// One row of the grid: a requirement type and the issue type chosen for it, starting with
        /// no choice. SelectedIssueType raises a change notification, so the view follows the
        /// preselection that Pulse makes.
        /// </summary>
        public class Mapping : ViewModelBase 
        {
            public Mapping(Model.ReqType rt, List<IssueType> types)
            {
                Type = rt;
                IssueTypes = types;
                this.selectedIssueType = null;
            }

            /// <summary>
            /// Read-only in effect: the setter discards the value, so the name always comes from
            /// Type.
            /// </summary>
            public string Name
            {
                get
                {
                    return Type.Name;
                }
                set
                {
                }
            }
            public Model.ReqType Type { get; set; }
            /// <summary>
            /// Pulse passes the same IssueTypesList instance to every row, so all rows offer
            /// identical choices.
            /// </summary>
            public List<IssueType> IssueTypes { get; set; }
            IssueType selectedIssueType;
            public IssueType SelectedIssueType
            {
                get
                {
                    return selectedIssueType;
                }
                set
                {
                    selectedIssueType = value;
                    OnPropertyChanged("SelectedIssueType");
                }
            }
        }

        Configuration currentConf;
        public enum State { Input, Connecting, Failed };
        State currentState;
        ObservableCollection<Mapping> reqTypeList;
        IssueType selectedIssueType;
        string information;
        string error;
        string success;

        public JiraIssueTypesViewModel(Configuration _Configuration)
        {
            // CurrentConf must be set before the fetch starts, because the issue-type continuation
            // reads CurrentConf.SelectedProject.
            this.CurrentConf = _Configuration;
            ReqTypeList = new ObservableCollection<Mapping>();
            IssueTypesList = new List<IssueType>();
            CurrentState = State.Connecting;
            GetReqTypesToIssueTypes(_Configuration);
        }

        public Configuration CurrentConf
        {
            get
            {
                return currentConf;
            }

            set
            {
                currentConf = value;
            }
        }
        public State CurrentState
        {
            get
            {
                return currentState;
            }

            set
            {
                currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }
        public ObservableCollection<Mapping> ReqTypeList
        {
            get
            {
                return reqTypeList;
            }
            set
            {
                reqTypeList = value;
                OnPropertyChanged("ReqTypeList");
            }
        }
        /// <summary>
        /// Rebuilds both mapping lists from scratch, so rows without a selection drop out of the
        /// configuration. Any exception is caught and discarded, so Save itself does not throw.
        /// </summary>
        public void Save()
        {
            try
            {
                List<ReqProTypeToIssueType> list = new List<ReqProTypeToIssueType>();
                // The configuration receives the list before it is filled; entries added below
                // appear there because it is the same instance.
                CurrentConf.ReqTypesToIssueList = list;

                foreach (Mapping m in ReqTypeList)
                {
                    // Rows left without a selection are skipped, so the result can be shorter than
                    // ReqTypeList or empty.
                    if (m.SelectedIssueType != null)
                    {
                        list.Add(new ReqProTypeToIssueType(m.Type.Type, m.SelectedIssueType.Type));
                    }
                }
                //Set predefined for basic config
                CurrentConf.PredefinedValues.reqtypes = new List<Configuration.ReqTypeNameToIssueTypeName>();
                if (CurrentConf.ReqTypesToIssueList != null)
                {
                    foreach (Mapping m in ReqTypeList)
                    {
                        // Name pairs are kept alongside the typed pairs, and Pulse matches them by
                        // name to preselect rows. Rows with a blank name or no selection are left
                        // out.
                        if (!String.IsNullOrWhiteSpace(m.Name) && m.SelectedIssueType != null)
                        {
                            CurrentConf.PredefinedValues.reqtypes.Add(new Configuration.ReqTypeNameToIssueTypeName() { IssueTypeName = m.SelectedIssueType.TypeName, ReqTypeName = m.Name });
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public List<IssueType> IssueTypesList { get; set; }
        public IssueType SelectedIssueType
        {
            get
            {
                return selectedIssueType;
            }
            set
            {
                selectedIssueType = value;
                OnPropertyChanged("SelectedIssueType");
            }
        }
        public string Information
        {
            get
            {
                return information;
            }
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
        /// The three stages of the fetch. Pulse waits on the first non-null one and clears it when
        /// it completes, so null means finished or reset.
        /// </summary>
        Task<IEnumerable<Project>> _taskProjects;
        Task _taskIssueTypes;
        Task<List<ReqType>> _taskReqTypes;
        private void GetReqTypesToIssueTypes(Configuration _Configuration)
        {
            IssueTypesList.Clear();
            _taskProjects = _Configuration.Client.GetProjectsWithIssueTypes();

            // Runs after the project fetch whatever its outcome. Reading t.Result rethrows a fetch
            // failure, which faults this task too, so a failure passes down the chain.
            _taskIssueTypes = _taskProjects.ContinueWith((t) =>
            {
                IEnumerable<Project> projects = t.Result;

                foreach (Project p in projects)
                {
                    // Only the project whose key matches the configured one is used, and the
                    // configured project is replaced by the fetched object carrying its issue
                    // types. If no key matches, IssueTypesList stays empty, without even the blank
                    // entry.
                    if (p.Key == CurrentConf.SelectedProject.Key)
                    {
                        CurrentConf.SelectedProject = p;
                        List<dotNETApiForJiraLib.Jira.Data.IssueType> lit = p.IssueTypes.ToList();
                        lit.Sort((l, r) => l.Name.CompareTo(r.Name));

                        // A blank IssueType goes first as the empty choice, ahead of the
                        // name-sorted types; subtask types are left out.
                        IssueTypesList.Add(new IssueType());
                        foreach (dotNETApiForJiraLib.Jira.Data.IssueType it in lit)
                        {
                            if (!it.SubTask)
                            {
                                IssueTypesList.Add(new IssueType(it));
                            }
                        }
                    }
                }
                return IssueTypesList;
            }
            );

            // Runs once the issue-type stage ends. It does not read that task's result, so it also
            // runs when that stage failed.
            _taskReqTypes = _taskIssueTypes.ContinueWith<List<ReqType>>((t) => 
            {
                // Blocks this continuation's thread rather than the caller of Pulse. The
                // name-sorted list is also stored in CurrentConf.ReqTypeList.
                List<ReqType> list = ReqProServices.ReqProServices.GetRequirementTypes(_Configuration.App, _Configuration.OpenedProject).Result;
                list.Sort((l, r) => l.Name.CompareTo(r.Name));
                CurrentConf.ReqTypeList = list;
                return list;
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

        public bool CanNext()
        {
            return (CurrentState == State.Input);
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// Clears every stage so Pulse stops polling. Nothing in this class restarts the fetch, so
        /// Failed is final for this instance.
        /// </summary>
        void ResetTasks()
        {
            _taskIssueTypes = null;
            _taskProjects = null;
            _taskReqTypes = null;
        }

        /// <summary>
        /// Advances at most one stage per call. For example, the call that finds the projects task
        /// done only clears it; a later call checks the issue-type task, and a later one builds the
        /// rows.
        /// </summary>
        public void Pulse()
        {
            if (CurrentState == State.Connecting)
            {
                if (_taskProjects != null)
                {
                    try
                    {
                        // Wait(0) returns at once: true when the task has completed and false
                        // while it runs. It throws when the task faulted, which leads to the catch
                        // below.
                        if (_taskProjects.Wait(0))
                        {
                            _taskProjects = null;
                        }
                    }
                    catch (Exception e)
                    {
                        this.Error = "Cannot retrieve JIRA project details : " + ExceptionService.ExtractString(e);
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
                    catch (Exception e)
                    {
                        this.Error = "Cannot retrieve JIRA issue types : " + ExceptionService.ExtractString(e);
                        CurrentState = State.Failed;
                        ResetTasks();
                    }
                }
                else if (_taskReqTypes != null)
                {
                    try
                    {
                        if (_taskReqTypes.Wait(0))
                        {
                            List<ReqType> list = _taskReqTypes.Result;

                            ObservableCollection<Mapping> col = new ObservableCollection<Mapping>();
                            foreach (ReqType t in list)
                            {
                                col.Add(new Mapping(new Model.ReqType(t), IssueTypesList));
                            }
                            ReqTypeList = col;
                            CurrentConf.ReqTypesLoaded = true;
                            // Preselection by name. Take a row named Feature with a stored pair
                            // whose ReqTypeName is Feature and IssueTypeName is Story: the first
                            // issue type whose TypeName is Story gets selected. A row keeps no
                            // selection if it has no stored pair or if its stored issue type name
                            // is no longer in the list.
                            if (CurrentConf.usePredefined)
                            {
                                foreach (Mapping m in ReqTypeList)
                                {
                                    IssueType type = null;
                                    Configuration.ReqTypeNameToIssueTypeName values = CurrentConf.PredefinedValues.reqtypes.Where(v => m.Name == v.ReqTypeName).FirstOrDefault();
                                    if(values!=null)
                                        type = IssueTypesList.Where(i => values.IssueTypeName == i.TypeName).FirstOrDefault();
                                                
                                    if (type != null)
                                        m.SelectedIssueType = type;
                                }
                            }
                            // Cleared before switching to Input, so later calls find no pending
                            // stage and do nothing.
                            _taskReqTypes = null;
                            CurrentState = State.Input;
                        }
                    }
                    catch (Exception e)
                    {
                        this.Error = "Cannot retrieve ReqPro requirements types : " + ExceptionService.ExtractString(e);
                        CurrentState = State.Failed;
                        ResetTasks();
                    }
                }
            }
        }
    }
}
