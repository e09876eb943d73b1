/*
 * Collects a Jira URL, user name and password, and checks them through NewLoginCommand, which
 * starts an asynchronous login. The login task fetches server information and then probes a plugin
 * REST endpoint. Pulse polls this task without blocking. On success it sets CurrentState to
 * Connected and marks the configuration's Jira connection valid, which enables Next. Editing any
 * credential resets the state and drops a pending check, so a result is only accepted for the
 * values it was started with. Save keeps the URL and user name for prefilling.
 */
using ReqPro2RequirementsUI.Command;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.Services;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.Data;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ReqPro2RequirementsUI.ViewModel
{
    class JiraLoginViewModel : ViewModelBase, IWizard, IModelPulse
    {
        Configuration currentConf;
        public enum State { Input, Connecting, Connected };
        State currentState;
        string urlLogin;
        string userName;
        string password;
        ICommand newLoginCommand;
        string information;
        string error;
        string success;

        public JiraLoginViewModel(Configuration cfg)
        {
            this.CurrentConf = cfg;
            CurrentConf.JiraConnectValid = false;
            // The command is enabled only while CanExecuteLogin finds all three fields non-empty.
            this.newLoginCommand = new RelayCommand(ExecuteLogin, CanExecuteLogin);
            // Prefilled through the setters, which also reset the state and the validity flag; the
            // password is never prefilled.
            this.UrlLogin = cfg.PredefinedValues.jira_url;
            this.UserName = cfg.PredefinedValues.jira_user;
            this.CurrentState = State.Input;
            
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
        public string UrlLogin
        {
            get
            {
                return urlLogin;
            }

            set
            {
                urlLogin = value;
                OnPropertyChanged("UrlLogin");
                // Any edit invalidates an earlier successful check and drops the pending task
                // reference, so Pulse ignores a check started with the old values. The task itself
                // keeps running.
                this.CurrentState = State.Input;
                CurrentConf.JiraConnectValid = false;
                _taskLogin = null;
            }
        }
        public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                userName = value;
                OnPropertyChanged("UserName");
                this.CurrentState = State.Input;
                CurrentConf.JiraConnectValid = false;
                _taskLogin = null;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                password = value;
                OnPropertyChanged("Password");
                this.CurrentState = State.Input;
                CurrentConf.JiraConnectValid = false;
                _taskLogin = null;
            }
        }
        public ICommand NewLoginCommand
        {
            get
            {
                return newLoginCommand;
            }

            set
            {
                newLoginCommand = value;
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

        #region Login
        /// <summary>
        /// Reads the backing fields; if any of the three is null or empty, login is disabled.
        /// </summary>
        public bool CanExecuteLogin(object obj)
        {
            if (string.IsNullOrEmpty(urlLogin) || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                return false;
            return true;
        }

        /// <summary>
        /// Only the URL and user name are persisted; the password is not written.
        /// </summary>
        public void Save()
        {
            this.CurrentConf.PredefinedValues.jira_url = UrlLogin;
            this.CurrentConf.PredefinedValues.jira_user = UserName;
        }

        public void ExecuteLogin(object obj)
        {
            string url = this.UrlLogin;

            // A trailing slash is appended, so both the stored Url and the client's base URI end
            // with one.
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            CurrentConf.JiraConnectValid = false;

            // Messages from an earlier attempt are cleared before the new one.
            this.Error = this.Success = string.Empty;
            Uri inputURI;
            // A malformed or relative URL sets Error and returns, leaving the state unchanged and
            // starting no task.
            if (Uri.TryCreate(url, UriKind.Absolute, out inputURI) == false)
            {
                this.Error = "Invalid URL format";
                return;
            }

            // The client is stored in the configuration before the check completes;
            // JiraConnectValid stays false until Pulse sees the task succeed.
            Client client = new Client(inputURI);
            client.UserName = UserName;
            client.Password = Password;
            CurrentConf.Client = client;
            CurrentConf.UserNameJira = this.UserName;
            CurrentConf.Url = url;
            CurrentState = State.Connecting;

            // t.Result rethrows a failed server-info request. Any failure of the plugin endpoint
            // probe, whatever its cause, is replaced by an ApplicationException with a fixed
            // message, which Pulse turns into Error.
            _taskLogin = client.GetServerInfo().ContinueWith((t) =>
            {
                ServerInfo info = t.Result;
                try
                {
                    // Try to access a JIRA REST endpoint to see if Reqs4JIRA is installed
                    client.GenericForString(Client.Method.GET, "rest/com.easesolutions.jira.plugins.requirements/1.0/version").Wait();
                }
                catch{                    
                    throw new ApplicationException("The JIRA instance has no Requirements Management for JIRA plugin installed.");
                }

                return t.Result;
            });
        }
        #endregion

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
            return (this.CurrentState == State.Connected);
        }

        public void Cancel()
        {
        }

        Task<ServerInfo> _taskLogin;

        /// <summary>
        /// On a faulted task Wait(0) throws, so the catch returns to Input with the connection
        /// marked invalid. A task still running leaves everything unchanged until a later call.
        /// </summary>
        public void Pulse()
        {
            if (_taskLogin != null)
            {
                try
                {
                    if (_taskLogin.Wait(0))
                    {
                        this.Success = "Valid Jira connection";
                        CurrentState = State.Connected;
                        CurrentConf.JiraConnectValid = true;
                        _taskLogin = null;
                    }
                }
                catch (Exception e)
                {
                    this.Error = ExceptionService.ExtractString(e);
                    CurrentState = State.Input;
                    CurrentConf.JiraConnectValid = false;
                    _taskLogin = null;
                }
            }
        }
    }
}
