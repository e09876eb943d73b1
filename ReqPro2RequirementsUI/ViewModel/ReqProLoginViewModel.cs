/*
 * Collects ReqPro credentials and opens a ReqPro project in the background for a wizard step. The
 * constructor marks the connection invalid, calls ResetApp on the shared Configuration, optionally
 * fills in the predefined user name, and wires LoginCommand. Executing the command starts
 * ReqProServices.GetProject. Pulse, which must be called repeatedly, polls that task and either
 * stores the opened project and sets ReqProConnectValid, or shows the error. CanNext reads only
 * that flag.
 */
using ReqPro2RequirementsUI.Command;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ReqPro2RequirementsUI.ViewModel
{
    class ReqProLoginViewModel : ViewModelBase, IWizard, IModelPulse
    {
        private Configuration currentConf;

        private State currentState;
        public enum State { Input, Connecting, Failed };

        private string userName;
        private string password;

        private ICommand loginCommand;

        private string information;
        private string error;
        private string success;

        public ReqProLoginViewModel(Configuration _Configuration)
        {
            _taskOpenedProject = null;
            CurrentConf = _Configuration;
            // Each new instance starts unconnected, so Next stays disabled until a login in this
            // step succeeds.
            CurrentConf.ReqProConnectValid = false;
            CurrentConf.ResetApp();
            if (CurrentConf.usePredefined)
            {
                // This is set through the property, so the name is also copied into
                // CurrentConf.UserNameReqPro.
                UserName = CurrentConf.PredefinedValues.reqpro_user;
            }

            loginCommand = new RelayCommand(
                ExecuteLogin,
                CanExecuteLogin);
        }

        public Configuration CurrentConf
        {
            get { return currentConf; }
            set { currentConf = value; }
        }

        public State CurrentState
        {
            get { return currentState; }
            set {
                currentState = value;
                OnPropertyChanged("CurrentState");
            }
        }
        
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
                // Credentials are mirrored into the Configuration on every change, not only after
                // a successful login.
                CurrentConf.UserNameReqPro = userName;
            }
        }

        public string Password
        {
            get { return password; }
            set { password = value;
            OnPropertyChanged("Password");
            // Like UserName, the password is copied into the Configuration as soon as it is typed.
            CurrentConf.PasswordReqPro = password;
            }
        }

        public ICommand LoginCommand
        {
            get { return loginCommand; }
            set { loginCommand = value; }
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

        private bool CanExecuteLogin(object obj)
        {
            // Login is disabled while an attempt is pending. Pulse clears the task when the
            // attempt ends either way, which enables it again.
            return (_taskOpenedProject == null);
        }

        private void ExecuteLogin(object obj)
        {
            CurrentState = State.Connecting;
            // Clears both messages so the outcome of an earlier attempt is not shown during the
            // new one.
            Success = Error = string.Empty;
            // Uses CurrentConf.App and SelectedReqProItem as they are at the moment of the click,
            // along with the typed credentials.
            _taskOpenedProject = ReqProServices.ReqProServices.GetProject(currentConf.App, currentConf.SelectedReqProItem, UserName, Password);
        }

        /// <summary>
        /// The pending login. It is null when no attempt is running.
        /// </summary>
        private System.Threading.Tasks.Task<ReqPro2RequirementsContracts.Project> _taskOpenedProject;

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
            // Depends only on ReqProConnectValid, which Pulse sets true on success and false on
            // failure, not on CurrentState.
            if (CurrentConf.ReqProConnectValid) { return true; }
            return false;
        }

        public void Cancel()
        {
        }

        public void Save()
        {
        }

        public void Pulse()
        {
            if (_taskOpenedProject != null)
            {
                try
                {
                    // This is a non-blocking poll. A faulted or canceled login throws from Wait(0)
                    // into the catch.
                    if (_taskOpenedProject.Wait(0))
                    {
                        Success = "Connection to ReqPro project successful";
                        currentConf.OpenedProject = _taskOpenedProject.Result;
                        CurrentConf.ReqProConnectValid = true;
                        // Only the user name is kept as a predefined value. The password is not
                        // stored there.
                        CurrentConf.PredefinedValues.reqpro_user = UserName;
                        CurrentState = State.Input;
                        _taskOpenedProject = null;
                    }
                }
                catch (Exception e)
                {
                    Error = ExceptionService.ExtractString(e);
                    CurrentState = State.Failed;
                    CurrentConf.ReqProConnectValid = false;
                    // Clearing the task re-enables LoginCommand, so the user can try again.
                    _taskOpenedProject = null;
                }
            }
        }
    }
}
