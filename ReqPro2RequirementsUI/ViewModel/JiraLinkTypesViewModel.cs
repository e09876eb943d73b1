/*
 * Fetches the Jira issue link types and lets the user choose two of them, stored in the
 * configuration as the trace link type and the child link type. The constructor starts one
 * asynchronous fetch, and Pulse polls it without blocking. When the fetch finishes, Pulse fills
 * LinkTypesList with a blank entry followed by the name-sorted types. It can preselect both
 * choices by their stored names, and it moves CurrentState to Input, or to Failed on error. Save
 * writes the selected link types and their names back to the configuration.
 */
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.Services;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ReqPro2RequirementsUI.ViewModel
{
    class JiraLinkTypesViewModel : ViewModelBase, IWizard, IModelPulse
    {
        Configuration currentConfiguration;

        public enum State { Input, Connecting, Failed };
        State currentState;

        /// <summary>
        /// One list serves both SelectedLinkType and SelectedChild, so both choices can be the same
        /// entry.
        /// </summary>
        ObservableCollection<LinkType> linkTypesList;
        LinkType selectedLinkType;
        LinkType selectedChild;
        string information;
        string error;
        string success;


        public JiraLinkTypesViewModel(Configuration _Configuration)
        {

            // CurrentConfiguration is assigned inside GetLinkTypes, not here.
            this.linkTypesList = new ObservableCollection<LinkType>();
            this.CurrentState = State.Connecting;
            GetLinkTypes(_Configuration);
        }

        public Configuration CurrentConfiguration
        {
            get
            {
                return currentConfiguration;
            }

            set
            {
                currentConfiguration = value;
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
        public ObservableCollection<LinkType> LinkTypesList
        {
            get
            {
                return linkTypesList;
            }

            set
            {
                linkTypesList = value;
                OnPropertyChanged("LinkTypesList");
            }
        }
        public LinkType SelectedLinkType
        {
            get
            {
                return selectedLinkType;
            }

            set
            {
                selectedLinkType = value;
                OnPropertyChanged("SelectedLinkType");
            }
        }
        public LinkType SelectedChild
        {
            get
            {
                return selectedChild;
            }

            set
            {
                selectedChild = value;
                OnPropertyChanged("SelectedChild");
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
            get
            {
                return error;
            }

            set
            {
                error = value;
                OnPropertyChanged("Error");
            }
        }
        public string Success
        {
            get
            {
                return success;
            }

            set
            {
                success = value;
                OnPropertyChanged("Success");
            }
        }


        Task<List<IssueLinkType>> _taskLinkTypes;
        /// <summary>
        /// Marks link types as not loaded until Pulse fills the list, then starts the fetch. The
        /// continuation sorts by Name, and through t.Result it rethrows any fetch failure, which
        /// faults the task that Pulse waits on.
        /// </summary>
        private void GetLinkTypes(Configuration _Configuration)
        {
            CurrentConfiguration = _Configuration;
            CurrentConfiguration.LinkTypesLoaded = false;
            CurrentState = State.Connecting;
            _taskLinkTypes = _Configuration.Client.GetIssueLinkTypes().ContinueWith((t) =>
            {
                List<IssueLinkType> list = t.Result.ToList();
                list.Sort((l, r) => { return l.Name.CompareTo(r.Name); });
                return list;
            }
            );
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
            // The blank entry has a null LType, so choosing it for either role keeps Next
            // disabled; both roles need a real link type.
            return (CurrentState == State.Input && SelectedChild != null && SelectedChild.LType != null && SelectedLinkType != null && SelectedLinkType.LType != null);
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// Stores both the link type objects and their names; the names feed preselection on a
        /// later run. A missing or blank selection leaves that role's earlier values in the
        /// configuration.
        /// </summary>
        public void Save()
        {
            if (SelectedChild != null && SelectedChild.LType != null)
            {
                CurrentConfiguration.SelectedChild = SelectedChild.LType;
                CurrentConfiguration.PredefinedValues.child = SelectedChild.TypeName;
            }
            if (SelectedLinkType != null && SelectedLinkType.LType != null)
            {
                currentConfiguration.SelectedLinkTypeTrace = SelectedLinkType.LType;
                CurrentConfiguration.PredefinedValues.linktype = SelectedLinkType.TypeName;
            }
        }

        public void Pulse()
        {
            if (_taskLinkTypes != null)
            {
                try
                {
                    // Wait(0) returns true once the task has completed and false while it runs; it
                    // throws when the task faulted.
                    if (_taskLinkTypes.Wait(0))
                    {
                        List<IssueLinkType> list = _taskLinkTypes.Result.ToList();

                        // A LinkType wrapping null goes first as the empty choice.
                        LinkTypesList.Add(new LinkType(null));
                        foreach (IssueLinkType lt in list)
                        {
                            LinkTypesList.Add(new LinkType(lt));
                        }
                        CurrentConfiguration.LinkTypesLoaded = true;
                        // Clearing the task makes later calls do nothing, so the list is filled
                        // once per fetch.
                        _taskLinkTypes = null;
                        CurrentState = State.Input;

                        // Entries are matched by TypeName against the stored names. If several
                        // entries share a name, the last one in the list is selected; with no
                        // match, the selection stays unset.
                        if (CurrentConfiguration.usePredefined)
                        {
                            foreach (LinkType ls in LinkTypesList)
                            {
                                if (ls.TypeName == CurrentConfiguration.PredefinedValues.linktype)
                                    this.SelectedLinkType = ls;
                                if (ls.TypeName == CurrentConfiguration.PredefinedValues.child)
                                    this.SelectedChild = ls;
                            }
                        }
                        CurrentState = State.Input;
                    }
                }
                catch (Exception e)
                {
                    // This class has no path out of Failed, since the task is cleared and not
                    // restarted.
                    this.Error = ExceptionService.ExtractString(e);
                    CurrentState = State.Failed;
                    _taskLinkTypes = null;
                }
            }
        }

    }
}
