/*
 * Lets the user pick a Jira project in a wizard step while the list loads in the background. The
 * constructor calls GetProjects, which puts an entry built from null at the top of ProjectList and
 * starts a fetch through the configured client, sorted by name. Pulse must be called repeatedly.
 * It polls that task without blocking, then appends the projects, optionally preselects the
 * predefined one, and sets CurrentState to Input, or to Failed on an exception. The chosen project
 * is written into the shared Configuration, which CanNext and Save read.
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
    class JiraProjectSelectionViewModel : ViewModelBase, IWizard, IModelPulse
    {
        private Configuration currentConfiguration;

        private State currentState;
        /// <summary>
        /// Connecting while the project fetch is pending, Input once the list is filled, and Failed
        /// after the fetch threw.
        /// </summary>
        public enum State { Input, Connecting, Failed };

        private System.Collections.ObjectModel.ObservableCollection<ProjectJira> projectList;
        private ProjectJira currentProject;

        private string information;
        private string error;
        private string success;

        public JiraProjectSelectionViewModel(Configuration _Configuration)
        {
            CurrentConfiguration = _Configuration;
            // CurrentProject starts as an entry built from null rather than null. CanNext and Save
            // still refuse it unless its Project is non-null.
            currentProject = new ProjectJira(null);
            projectList = new System.Collections.ObjectModel.ObservableCollection<ProjectJira>();

            CurrentState = State.Connecting;
            GetProjects(_Configuration);
        }


        public Configuration CurrentConfiguration
        {
            get { return currentConfiguration; }
            set { currentConfiguration = value; }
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

        public System.Collections.ObjectModel.ObservableCollection<ProjectJira> ProjectList
        {
            get { return projectList; }
            set
            {
                projectList = value;
                OnPropertyChanged("ProjectList");
            }
        }

        public ProjectJira CurrentProject
        {
            get { return currentProject; }
            set
            {
                currentProject = value;
                // Only entries with a non-null Project update SelectedProject. Picking an entry
                // whose Project is null leaves SelectedProject as it was.
                if (currentProject != null && currentProject.Project != null) { CurrentConfiguration.SelectedProject = currentProject.Project; }
                OnPropertyChanged("CurrentProject");
            }
        }

        public void Save()
        {
            // Stores the name rather than the object, because Pulse later matches the predefined
            // project by comparing names.
            if (CurrentProject != null && CurrentProject.Project != null) { CurrentConfiguration.PredefinedValues.jira_project = CurrentProject.Name; }
        }

        private void GetProjects(Configuration _Configuration)
        {
            CurrentState = State.Connecting;
            // The null entry is added before the fetch, so the projects appended in Pulse always
            // come after it.
            ProjectList.Add(new ProjectJira(null));
            // Clears any earlier selection. It stays null until CurrentProject is set to an entry
            // with a Project.
            _Configuration.SelectedProject = null;
            // The continuation reads t.Result, so a faulted fetch faults this task too and Pulse
            // sees the exception. ProjectList itself is changed only in Pulse, never inside the
            // continuation.
            _taskProjects = _Configuration.Client.GetProjects().ContinueWith((t) =>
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
        /// The pending fetch. Null means there is nothing to poll, and Pulse sets it back to null
        /// after success or failure so the results are added only once.
        /// </summary>
        private System.Threading.Tasks.Task<List<dotNETApiForJiraLib.Jira.Data.Project>> _taskProjects;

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
            // Next is allowed only after loading finished and an entry with a real Project is
            // selected.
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
                    // Wait(0) returns at once. It gives false while the fetch runs and true when
                    // it is done, and it throws if the task faulted or was canceled, which lands
                    // in the catch.
                    if (_taskProjects.Wait(0))
                    {
                        var l = _taskProjects.Result.ToList();
                        foreach (var p in l) { ProjectList.Add(new ProjectJira(p)); }
                        CurrentConfiguration.JiraProjectsLoaded = true;
                        // Every entry is compared by name, so if several match, the last one wins.
                        // The assignment goes through CurrentProject, so SelectedProject is
                        // updated as well.
                        if (CurrentConfiguration.usePredefined)
                        {
                            foreach (var pr in ProjectList)
                            {
                                if (pr.Name == CurrentConfiguration.PredefinedValues.jira_project) { CurrentProject = pr; }
                            }
                        }
                        _taskProjects = null;
                        CurrentState = State.Input;
                    }
                }
                catch (Exception e)
                {
                    // After a failure the task is dropped and the list keeps only the null entry.
                    // Nothing in this class restarts the fetch.
                    Error = ExceptionService.ExtractString(e);
                    CurrentState = State.Failed;
                    _taskProjects = null;
                }
            }
        }
    }
}
