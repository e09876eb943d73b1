/*
 * Shows the import errors collected in the configuration and lets the user write them to a CSV
 * file. The browse command picks a target name, and the save command starts an asynchronous save.
 * Pulse, called repeatedly, turns the finished or failed task back into the Viewing state with a
 * message. The Back, Next and Cancel checks all return false.
 */
using System;
using ReqPro2RequirementsUI.Interfaces;
using System.Collections.Generic;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Model;
using System.Windows.Input;
using ReqPro2RequirementsUI.Command;
using System.Threading.Tasks;
using Microsoft.Win32;
using ReqPro2RequirementsUI.Services;

namespace ReqPro2RequirementsUI.ViewModel
{
    class ReportViewModel : ViewModelBase, IWizard, IModelPulse
    {
        /// <summary>
        /// There is no failure state: both outcomes of a save return to Viewing, so the user can
        /// try again.
        /// </summary>
        public enum State { Viewing, Saving }

        /// <summary>
        /// This is non-null only between ExecuteSave and the Pulse call that sees the save finish.
        /// </summary>
        public Task _taskSaving { get; set; }

        #region Model
        private State currentState;

        private List<ReportError> reportList;

        private ICommand saveCommand;
        private ICommand browseCommand;

        private string fileName;

        #endregion

        private string information;
        private string error;
        private string success;

        /// <summary>
        /// Create the view model.
        /// </summary>
        public ReportViewModel(Configuration _Configuration)
        {
            // The same list object as the configuration's ErrorList is shown and saved.
            // CurrentState is not set here and starts as Viewing, the enum's first value.
            ReportList = _Configuration.ErrorList;
            browseCommand = new RelayCommand(ExecuteBrowse, CanBrowse);
            saveCommand = new RelayCommand(ExecuteSave, CanExecuteSave);
        }

        #region viewmodel interface
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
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
        #endregion viewmodel interface


        public State CurrentState
        {
            get { return this.currentState; }
            set
            {
                this.currentState = value;
                this.OnPropertyChanged("CurrentState");
            }
        }

        public List<ReportError> ReportList
        {
            get { return this.reportList; }
            set
            {
                this.reportList = value;
                OnPropertyChanged("ReportList");
            }
        }

        public ICommand SaveCommand
        {
            get { return saveCommand; }
            set
            {
                this.saveCommand = value;
            }

        }

        public ICommand BrowseCommand
        {
            get { return browseCommand; }
            set
            {
                this.browseCommand = value;
            }
        }

        #region Command Handling

        /// <summary>
        /// Saving is blocked while a save runs and until a file name has been chosen.
        /// </summary>
        private bool CanExecuteSave(object obj)
        {
            return (CurrentState == State.Viewing && !String.IsNullOrEmpty(FileName));
        }

        /// <summary>
        /// Old messages are cleared first so that only this save's result shows. Saving disables
        /// both commands until Pulse resets the state.
        /// </summary>
        private void ExecuteSave(object obj)
        {
            // Call a method to save.
            Error = String.Empty;
            Information = String.Empty;
            Success = String.Empty;
            CurrentState = State.Saving;
            _taskSaving = ReportSavingService.Save(FileName, ReportList);
        }

        private bool CanBrowse(object obj)
        {
            return CurrentState == State.Viewing;
        }

        /// <summary>
        /// OverwritePrompt asks before an existing file is replaced. Cancelling the dialog leaves
        /// FileName unchanged, so saving stays disabled if no name was picked before.
        /// </summary>
        private void ExecuteBrowse(object obj)
        {

            // Set up the dialog.
            var dialog = new SaveFileDialog();

            // Set filter for file extension and default file extension 
            dialog.DefaultExt = ".csv";
            dialog.Title = "Save Import Error report";
            dialog.Filter = "Comma-separated values (.csv)|*.csv";
            dialog.OverwritePrompt = true;

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dialog.ShowDialog();

            // Get the selected file name and save in a TextBox 
            if (result == true)
            {
                FileName = dialog.FileName;
            }
        }
        #endregion //Command Handling

        #region viewmodel interface
        public bool CanCancel()
        {
            return false;
        }
        public bool CanBack()
        {
            return false;
        }

        public void Cancel()
        {

        }

        public bool CanNext()
        {
            return false;
        }
        #endregion viewmodel interface

        /// <summary>
        /// Wait(0) does not block: it is false while saving and throws if the save faulted. Either
        /// outcome clears _taskSaving and returns to Viewing, so later calls do nothing until the
        /// next save.
        /// </summary>
        public void Pulse()
        {
            if (_taskSaving != null)
                try
                {
                    if (_taskSaving.Wait(0))
                    {
                        Success = "Report saved";
                        CurrentState = State.Viewing;
                        _taskSaving = null;
                    }
                }
                catch (Exception ex)
                {
                    Error = ExceptionService.ExtractString(ex);
                    CurrentState = State.Viewing;
                    _taskSaving = null;
                }
        }
    }
}
