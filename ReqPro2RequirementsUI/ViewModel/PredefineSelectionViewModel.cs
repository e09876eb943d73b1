/*
 * Drives the wizard page where the user decides whether to use a predefined settings file and, if
 * so, picks and loads it. The choice is copied into Configuration.usePredefined. The browse
 * command only fills FilePath, while the load command starts an asynchronous read whose result
 * Pulse later stores in Configuration.PredefinedValues. Next is allowed when predefined settings
 * are off or a file has been loaded.
 */
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.ReqProServices;
using System;
using System.Threading.Tasks;
using ReqPro2RequirementsUI.Services;
using ReqPro2RequirementsUI.Command;
using System.Windows.Input;
using System.IO;

namespace ReqPro2RequirementsUI.ViewModel
{
    class PredefineSelectionViewModel : ViewModelBase, IWizard, IModelPulse
    {
        /// <summary>
        /// Loading covers the file read. A failed read returns to Input rather than Failed, so the
        /// user can pick another file.
        /// </summary>
        public enum State { Input, Loading, Failed }

        #region model
        private Configuration currentConf;

        private State currentState;

        private bool usePredefine;

        private RelayCommand openDirCommand;
        private RelayCommand loadFileCommand;
        private string filePath;
        public DirectoryInfo dir { get; set; }
        /// <summary>
        /// A successful load sets this, and this class never clears it, so a later failed load
        /// still leaves Next enabled.
        /// </summary>
        public bool FileLoaded { get; set; }
        #endregion //model

        #region viewmodel interface
        private string success;
        private string error;
        private string information;

        private Task<Configuration.Predefined> _taskLoadFile = null;
        #endregion //viewmodel interface


        public PredefineSelectionViewModel(Configuration cfg)
        {
            CurrentConf = cfg;

            CurrentState = State.Input;

            // This must follow the CurrentConf assignment, because the UsePredefine setter writes
            // through to CurrentConf.usePredefined.
            UsePredefine = false;

            FileLoaded = false;

            Success = null;
            Error = null;
            Information = null;


            openDirCommand = new RelayCommand(ExecuteOpenDir, CanExecuteOpenDir);
            loadFileCommand = new RelayCommand(ExecuteLoadFile, CanExecuteLoadFile);
            FilePath = null;
        }

        public Configuration CurrentConf
        {
            get { return currentConf; }
            set
            {
                currentConf = value;
            }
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

        /// <summary>
        /// The setter writes through to the configuration, where the mapping page reads it when
        /// applying predefined pairs. The property notification goes out before that write.
        /// </summary>
        public bool UsePredefine
        {
            get { return this.usePredefine; }
            set
            {
                this.usePredefine = value;
                OnPropertyChanged("UsePredefine");
                CurrentConf.usePredefined = UsePredefine;
            }
        }

        /// <summary>
        /// This is the inverse of UsePredefine, for bindings that need the opposite flag. Setting
        /// it goes through UsePredefine, so the configuration stays in step.
        /// </summary>
        public bool NotUsePredefine
        {
            get { return !this.usePredefine; }
            set
            {
                UsePredefine = !value;
                OnPropertyChanged("NotUsePredefine");
            }
        }

        public ICommand OpenDirCommand
        {
            get { return openDirCommand; }
        }
        public ICommand LoadFileCommand
        {
            get { return loadFileCommand; }
        }


        #region viewmodel interface

        public string Success
        {
            get { return success; }
            set
            {
                success = value;
                OnPropertyChanged("Success");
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

        public string Information
        {
            get { return information; }
            set
            {
                information = value;
                OnPropertyChanged("Information");
            }
        }

        public string FilePath
        {
            get { return this.filePath; }
            set
            {
                filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        #region Command Handling
        /// <summary>
        /// Loading requires predefine mode, a non-blank path and no load in progress; for example,
        /// a path of only spaces keeps the command disabled.
        /// </summary>
        private bool CanExecuteLoadFile(object obj)
        {
            return UsePredefine && !String.IsNullOrWhiteSpace(FilePath) && CurrentState == State.Input;
        }

        /// <summary>
        /// Switching to Loading disables both commands until Pulse finishes. The messages are
        /// cleared so that only the outcome of this load is shown.
        /// </summary>
        private void ExecuteLoadFile(object obj)
        {
            CurrentState = State.Loading;
            Information = Error = Success = String.Empty;
            _taskLoadFile = ReqPro2RequirementsUI.Services.PredefinedService.Read(this.FilePath);
        }

        private bool CanExecuteOpenDir(object obj)
        {
            return UsePredefine && CurrentState == State.Input;
        }

        /// <summary>
        /// FilePath changes only when the dialog returns true, and loading remains a separate step
        /// through LoadFileCommand. Any exception from the dialog is swallowed, and FilePath stays
        /// as it was.
        /// </summary>
        private void ExecuteOpenDir(object obj)
        {
            try
            {
                var openDialog = new Microsoft.Win32.OpenFileDialog();

                // Set filter for file extension and default file extension 
                openDialog.DefaultExt = ".xml";
                openDialog.Title = "Open ReqPro to Jira Settings";
                openDialog.Filter = "XML-Dokument (.xml)|*.xml";
                openDialog.RestoreDirectory = true;

                // Display OpenFileDialog by calling ShowDialog method 
                Nullable<bool> result = openDialog.ShowDialog();

                // Get the selected file name and display in a TextBox 
                if (result == true)
                {
                    FilePath = openDialog.FileName;
                }
            }
            catch { }
        }
        #endregion //Command Handling

        #endregion viewmodel interface


        #region viewmodel interface

        public bool CanCancel()
        {
            return false;
        }
        public bool CanBack()
        {
            return true;
        }

        /// <summary>
        /// For example, predefine on with no file loaded gives false, while predefine off gives
        /// true whatever FileLoaded holds.
        /// </summary>
        public bool CanNext()
        {
            return (!UsePredefine || FileLoaded);
        }

        public void Cancel()
        {

        }
        #endregion viewmodel interface


        /// <summary>
        /// Wait(0) is false while reading and throws if the read faulted. On success, the loaded
        /// values replace CurrentConf.PredefinedValues. On failure, the earlier values stay and the
        /// extracted message is shown.
        /// </summary>
        public void Pulse()
        {
            if (_taskLoadFile != null)
                try
                {
                    if (_taskLoadFile.Wait(0))
                    {
                        CurrentConf.PredefinedValues = _taskLoadFile.Result;
                        FileLoaded = true;
                        CurrentState = State.Input;
                        Success = "File loaded";
                        _taskLoadFile = null;
                    }
                }
                catch (Exception ex)
                {
                    CurrentState = State.Input;
                    Error = ReqPro2RequirementsUI.Services.ExceptionService.ExtractString(ex);
                    _taskLoadFile = null;
                }
        }
    }
}
