/*
 * View model for the wizard page where the user chooses the Jira custom fields that hold a
 * requirement's tag and a document's tag. The constructor starts an asynchronous fetch of the
 * global field list; the page stays in Connecting until the owner calls Pulse and finds the fetch
 * finished. Pulse then fills FieldList with custom string-typed fields, restores the saved choices
 * when predefined values are in use, and switches to Input, or to Failed with an error text.
 * Selections are copied into the shared Configuration as they are made, and Save stores their
 * display names as the predefined values.
 */
using System;
using System.Threading.Tasks;
using ReqPro2RequirementsUI.Services;
using ReqPro2RequirementsUI.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using dotNETApiForJiraLib.Jira.Data;

using System.Collections.Generic;
using ReqPro2RequirementsUI.Interfaces;
using Field = ReqPro2RequirementsUI.Model.Field;

namespace ReqPro2RequirementsUI.ViewModel
{
    class JiraFieldViewModel : ViewModelBase, IWizard, IModelPulse
    {
        /// <summary>
        /// Connecting while the field fetch is pending, Input once fields are listed, and Failed
        /// when the fetch threw.
        /// </summary>
        public enum State
        {
            Input,
            Connecting,
            Failed
        }

        private State currentState;

        public State CurrentState
        {
            get { return currentState; }
            set 
            { 
                currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }
        private string information;
        private string error;
        private string success;
        private Field selectedField = null;
        private Field selectedDocument = null;
        private Configuration currentConf;
        private ObservableCollection<Field> fieldList;

        /// <summary>
        /// Only a selection that wraps a Jira field is copied into the configuration; setting null
        /// or an empty wrapper leaves the previous configuration value in place.
        /// </summary>
        public Field SelectedField
        {
            get { return selectedField; }
            set 
            { 
                selectedField = value;
                if(selectedField != null && selectedField.JiraField != null)
                {
                    CurrentConf.SelectedField = selectedField.JiraField;
                }
                OnPropertyChanged("SelectedField");
            }
        }

        public Field SelectedDocument
        {
            get { return selectedDocument; }
            set 
            {
                selectedDocument = value;
                if (selectedDocument != null && selectedDocument.JiraField != null)
                {
                    CurrentConf.SelectedDocument = selectedDocument.JiraField;
                }
                OnPropertyChanged("SelectedDocument"); 
            }
        }
        
        public Configuration CurrentConf
        {
            get { return currentConf; }
            set { currentConf = value; }
        }

        public ObservableCollection<Field> FieldList
        {
            get
            {
                return fieldList;
            }
            set
            {
                fieldList = value;
                OnPropertyChanged("FieldList");
            }
        }

        Task<List<dotNETApiForJiraLib.Jira.Data.Field>> _taskFields;

        /// <summary>
        /// The fetch starts at once, so the field list begins loading as soon as the page is
        /// constructed.
        /// </summary>
        public JiraFieldViewModel(Configuration _Configuration)
        {
            CurrentConf        = _Configuration;
            fieldList          = new ObservableCollection<Field>();
            CurrentState       = State.Connecting;
            GetFields(CurrentConf);
        }

        private void GetFields(Configuration _Configuration)
        {
            CurrentState = State.Connecting;
            CurrentConf  = _Configuration;
            // Clears the configuration's selections so that none from an earlier load can outlive
            // the new field list.
            CurrentConf.SelectedField = null;
            CurrentConf.SelectedDocument = null;

            // The continuation stores the full global field set in the configuration and returns a
            // separate copy sorted by display name; if the fetch faulted, reading t.Result
            // rethrows, so this task faults too and Pulse reports the failure.
            _taskFields = _Configuration.Client.GetFieldsGlobal().ContinueWith(t =>
            {
                CurrentConf.GlobalFields = t.Result;
                List<dotNETApiForJiraLib.Jira.Data.Field> fields = new List<dotNETApiForJiraLib.Jira.Data.Field>(CurrentConf.GlobalFields.Fields);
                fields.Sort((l,r) =>
                    {
                        return l.DisplayName.CompareTo(r.DisplayName);  
                    });
                return fields;
            });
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

        public bool CanCancel()
        {
            return false;
        }

        public bool CanBack()
        {
            return true;
        }

        /// <summary>
        /// Moving on requires a finished load and both a tag field and a document field, each
        /// wrapping a Jira field.
        /// </summary>
        public bool CanNext()
        {
            return currentState == State.Input &&
                SelectedField != null && SelectedField.JiraField != null &&
                SelectedDocument != null && SelectedDocument.JiraField != null;
        }

        public void Cancel()
        {
            
        }

        /// <summary>
        /// Stores display names rather than field objects; Pulse matches against these names on a
        /// later load to restore the choices.
        /// </summary>
        public void Save()
        {
            if (SelectedField != null && SelectedField.JiraField != null)
            {
                CurrentConf.PredefinedValues.tagfield = SelectedField.DisplayName;
            }

            if (SelectedDocument != null && SelectedDocument.JiraField != null)
            {
                CurrentConf.PredefinedValues.doctag = SelectedDocument.DisplayName;
            }
        }


        /// <summary>
        /// Meant to be called repeatedly; it does nothing until the fetch task exists and has
        /// completed, so it never blocks the caller.
        /// </summary>
        public void Pulse()
        {
            if (_taskFields != null)
            {
                try
                {
                    // Wait(0) returns false immediately while the task is still running, and
                    // throws if it faulted, which routes the failure to the catch block.
                    if (_taskFields.Wait(0))
                    {
                        var fieldsGlobal = _taskFields.Result;
                        foreach (var f in fieldsGlobal)
                        {
                            // Only custom fields whose Jira value type is "string" can hold a tag,
                            // so all other fields are left out of the list.
                            if (f.Custom && f.ValueTypeByJira == "string")
                            {
                                FieldList.Add(new Field(f));
                            }
                        }

                        CurrentConf.TagFieldsLoaded = true;

                        // Each saved name is matched against every listed field; if several fields
                        // share a name, the last match wins, and one field may end up as both
                        // selections.
                        if (CurrentConf.usePredefined)
                        {
                            foreach (var f in FieldList)
                            {
                                if (f.DisplayName == CurrentConf.PredefinedValues.tagfield)
                                {
                                    SelectedField = f;
                                }
                                if (f.DisplayName == CurrentConf.PredefinedValues.doctag)
                                {
                                    SelectedDocument = f;
                                }
                            }
                        }

                        // Clearing the task makes later pulses no-ops, so the list is filled only
                        // once per load.
                        _taskFields = null;
                        CurrentState = State.Input;
                    }

                }
                catch (Exception e)
                {
                    // Passes null for the field set, because the global fields may never have been
                    // loaded.
                    Error = ExceptionService.ExtractString(e, null);
                    CurrentState = State.Failed;
                    _taskFields = null;
                }
            }
        }
    }
}
