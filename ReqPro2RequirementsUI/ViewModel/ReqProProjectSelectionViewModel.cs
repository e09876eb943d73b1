/*
 * Lets the user pick a ReqPro project from the catalog in a wizard step. The constructor clears
 * SelectedReqProItem and calls GetProjects. That method puts an entry built from null at the top
 * of ProjectList and fetches the catalog items for CurrentConf.App in the background, sorted by
 * name. Pulse must be called repeatedly to poll that task. On completion it appends the items,
 * optionally preselects the predefined project, and sets CurrentState to Input. On an exception it
 * shows the error and sets Failed. Selecting a project writes it straight into the shared
 * Configuration.
 */
using ReqPro2RequirementsUI.Command;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ReqPro2RequirementsUI.ViewModel
{
    class ReqProProjectSelectionViewModel : ViewModelBase, IWizard, IModelPulse
    {

        private Configuration currentConf;

        private State currentState;

        /// <summary>
        /// Connecting while the catalog fetch is pending, Input once the list is filled, and Failed
        /// after the fetch threw.
        /// </summary>
        public enum State { Input, Connecting, Failed };

        private System.Collections.ObjectModel.ObservableCollection<ProjectReqPro> projectList;
        private ProjectReqPro currentProject;

        private string information;
        private string error;
        private string success;

        public ReqProProjectSelectionViewModel(Configuration _Configuration)
        {
            projectList = new System.Collections.ObjectModel.ObservableCollection<ProjectReqPro>();
            CurrentConf = _Configuration;
            // Drops any earlier selection until an entry is chosen from the freshly loaded list.
            CurrentConf.SelectedReqProItem = null;
            CurrentState = State.Connecting;
            GetProjects(_Configuration);
        }

        public Configuration CurrentConf
        {
            get { return currentConf; }
            set { currentConf = value; }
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

        public System.Collections.ObjectModel.ObservableCollection<ProjectReqPro> ProjectList
        {
            get { return projectList; }
            set
            {
                projectList = value;
                OnPropertyChanged("ProjectList");
            }
        }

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

        public ProjectReqPro CurrentProject
        {
            get { return currentProject; }
            set
            {
                // PropertyChanged is raised before the Configuration is updated.
                currentProject = value;
                OnPropertyChanged("CurrentProject");
                // Any non-null entry is copied, even one whose Project is null, so choosing the
                // entry built from null can set SelectedReqProItem back to null. The name is saved
                // as the predefined project right away, not only in Save.
                if (currentProject != null)
                {
                    CurrentConf.SelectedReqProItem = currentProject.Project;
                    CurrentConf.PredefinedValues.reqpro_project = currentProject.Name;
                }
            }
        }

        public void Save()
        {
            // Repeats what the CurrentProject setter already wrote, but only for an entry with a
            // real Project.
            if (CurrentProject != null && CurrentProject.Project != null)
            {
                CurrentConf.SelectedReqProItem = CurrentProject.Project;
                CurrentConf.PredefinedValues.reqpro_project = CurrentProject.Name;
            }
        }

        private void GetProjects(Configuration _Configuration)
        {
            CurrentState = State.Connecting;
            // The null entry is added before the fetch, so the catalog items appended in Pulse
            // always follow it.
            ProjectList.Add(new ProjectReqPro(null));
            // The continuation reads t.Result, so a faulted catalog request faults this task and
            // the exception surfaces in Pulse. Sorting compares Name strings with CompareTo.
            _taskProjects = ReqProServices.ReqProServices.GetCatalogItem(_Configuration.App).ContinueWith((t) =>
                {
                    var list = t.Result.ToList();
                    list.Sort((l, r) =>
                    {
                        return l.Name.CompareTo(r.Name);
                    });
                    return list;
                });
        }

        /// <summary>
        /// The pending catalog fetch. Null means nothing to poll, and Pulse resets it after success
        /// or failure so the items are appended once.
        /// </summary>
        private System.Threading.Tasks.Task<List<ReqPro2RequirementsContracts.CatalogItem>> _taskProjects;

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
            // Next needs a finished load and a selected entry that carries a real catalog item.
            if (CurrentState == State.Input && CurrentProject != null && CurrentProject.Project != null) { return true; }
            return false;
        }

        public void Cancel()
        {
        }

        public void Pulse()
        {
            if (_taskProjects != null)
            {
                try
                {
                    // Wait(0) never blocks. It returns false while the fetch runs, and it throws
                    // into the catch if the task faulted or was canceled.
                    if (_taskProjects.Wait(0))
                    {
                        var l = _taskProjects.Result.ToList();
                        foreach (var p in l) { ProjectList.Add(new ProjectReqPro(p)); }
                        if (CurrentConf.usePredefined)
                        {
                            foreach (var pr in ProjectList)
                            {
                                // Assigning through CurrentProject also updates SelectedReqProItem
                                // and rewrites the predefined name with the same value. If several
                                // names match, the last one is kept.
                                if (pr.Name == CurrentConf.PredefinedValues.reqpro_project) { CurrentProject = pr; }
                            }
                        }
                        _taskProjects = null;
                        CurrentState = State.Input;
                    }
                }
                catch (Exception e)
                {
                    // After a failure the task is dropped and the list keeps only the null entry.
                    // Nothing here retries the fetch.
                    Error = ExceptionService.ExtractString(e);
                    CurrentState = State.Failed;
                    _taskProjects = null;
                }
            }
        }
    }
}
