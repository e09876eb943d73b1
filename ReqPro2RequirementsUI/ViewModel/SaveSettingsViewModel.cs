/*
 * Wizard step that writes the predefined values of the configuration to an XML file the user
 * picks. Browse fills FileName from a save dialog. Save starts an asynchronous write and switches
 * to Saving, which disables both commands. Pulse polls the write task without blocking and returns
 * to Input with either a success text or the extracted error.
 */
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.Command;
using ReqPro2RequirementsUI.Interfaces;
using System;
using System.Windows.Input;

using System.Threading.Tasks;
using ReqPro2RequirementsUI.Services;

namespace ReqPro2RequirementsUI.ViewModel
{
    class SaveSettingsViewModel : ViewModelBase, IWizard, IModelPulse
    {
        public enum State
        {
            Input,
            Saving
        }

        /// <summary>
        /// Pending write, null when idle; Pulse clears it after completion or failure.
        /// </summary>
        public Task<Configuration.Predefined> _taskSaving { get; set; }

        private Configuration currentConf;
        public Configuration CurrentConf
        {
            get { return currentConf; }
            set { currentConf = value; }
        }

        private State currentState;

        public State CurrentState
        {
            get => currentState;
            set
            {
                currentState = value;
                base.OnPropertyChanged(nameof(CurrentState));
            }
        }

        string fileName;
        public string FileName 
        { 
            get => fileName;
            set
            {
                fileName = value;
                base.OnPropertyChanged(nameof(FileName));
            }
        }

        private ICommand browseCommand;
        private ICommand saveCommand;
        public ICommand BrowseCommand { get { return browseCommand; } set { browseCommand = value; } }
        public ICommand SaveCommand { get { return saveCommand; } set { saveCommand = value; } }


        private string information;
        private string error;
        private string success;

        public string Information
        {
            get { return information; }
            set { information = value; base.OnPropertyChanged("Information"); }
        }
        public string Error
        {
            get { return error; }
            set { error = value; base.OnPropertyChanged("Error"); }
        }
        public string Success
        {
            get { return success; }
            set { success = value; base.OnPropertyChanged("Success"); }
        }

        public SaveSettingsViewModel(Configuration cfg)
        {
            this.CurrentConf = cfg;
            browseCommand =
                new RelayCommand((object obj) => ExecuteBrowse(obj), (object obj) => CanBrowse(obj));
            saveCommand =
                new RelayCommand((object obj) => ExecuteSave(obj), (object obj) => CanExecuteSave(obj));
            CurrentState = State.Input;
            _taskSaving = null;
        }

        /// <summary>
        /// Requires Input and a file name, so a second save cannot start while one is pending.
        /// </summary>
        private bool CanExecuteSave(object obj)
        {
            return
                CurrentState == State.Input &&
                !string.IsNullOrEmpty(FileName);
        }
        private void ExecuteSave(object obj)
        {
            // Error and Information are cleared for the new attempt; Success keeps its earlier
            // text until this save completes.
            Error = string.Empty;
            Information = string.Empty;
            CurrentState = State.Saving;

            _taskSaving = PredefinedService.Write(FileName, CurrentConf.PredefinedValues);
        }

        private bool CanBrowse(object obj)
        {
            return (this.CurrentState == State.Input);
        }
        /// <summary>
        /// FileName changes only when the user confirms the dialog, so cancelling keeps the
        /// previous name. OverwritePrompt asks before an existing file is replaced.
        /// </summary>
        private void ExecuteBrowse(object obj)
        {
            Microsoft.Win32.SaveFileDialog save = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension
            save.DefaultExt = ".xml";
            save.Title = "Save ReqPro to Requirements Management for JIRA Settings";
            save.Filter = "XML-Dokument (.xml)|*.xml";
            save.OverwritePrompt = true;


            // Display SaveFileDialog by calling ShowDialog method 
            bool? result = save.ShowDialog();


            // Get the selected file name
            if (result == true)
            {
                FileName = save.FileName;
            }
        }
        public bool CanCancel()
        {
            return false;
        }

        /// <summary>
        /// Back and Next stay enabled even while a save is running.
        /// </summary>
        public bool CanBack()
        {
            return true;

        }

        public void Cancel()
        {
        }

        public bool CanNext()
        {
            return true;
        }

        public void Pulse()
        {
            // Wait(0) does not block: it returns true once the write has completed and throws if
            // it failed, which the catch turns into Error. In both cases the state goes back to
            // Input so that the commands work again.
            if (_taskSaving != null)
            {
                try
                {
                    if (_taskSaving.Wait(0))
                    {
                        Success = "Settings saved";
                        CurrentState = State.Input;
                        _taskSaving = null;
                    }
                }
                catch (Exception e)
                {
                    Error = ExceptionService.ExtractString(e);
                    CurrentState = State.Input;
                    _taskSaving = null;
                }
            }
        }
    }
}
