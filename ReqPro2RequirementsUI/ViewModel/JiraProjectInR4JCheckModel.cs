/*
 * Checks whether the selected JIRA project serves the requirements tree resource by sending one
 * GET request when the page is created. Pulse is then polled: a successful completion moves to
 * Input, which enables Next, and any failure moves to Failed.
 */
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using System;
using System.Threading.Tasks;
using dotNETApiForJiraLib.Jira.Data;
using Newtonsoft.Json.Linq;

namespace ReqPro2RequirementsUI.ViewModel
{
    class JiraProjectInR4JCheckModel : ViewModelBase, IWizard, IModelPulse
    {
        public enum State { Input, Connecting, Failed }

        #region model
        private Configuration _configuration;

        private State currentState;
        #endregion //model

        #region viewmodel interface

        private string information;
        private string error;
        private string success;
        /// <summary>
        /// This holds the pending GET. Pulse nulls it on either outcome, so later calls do nothing.
        /// </summary>
        private Task _taskTreeGet = null;

        #endregion //viewmodel interface


        public JiraProjectInR4JCheckModel(Configuration cfg)
        {
            CurrentConfiguration = cfg;
            CheckProject();
        }

        public Configuration CurrentConfiguration
        {
            get { return _configuration; }
            set
            {
                _configuration = value;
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
        

        #region viewmodel interface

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

        public bool CanCancel()
        {
            return false;
        }
        public bool CanBack()
        {
            return true;
        }

        /// <summary>
        /// Next stays disabled while Connecting and after Failed.
        /// </summary>
        public bool CanNext()
        {
            return CurrentState == State.Input;
        }

        public void Cancel()
        {

        }

        #endregion viewmodel interface


        /// <summary>
        /// The project key goes straight into the path; for example, key ABC asks for the tree at
        /// .../tree/ABC. Only completion matters, and the returned string is never read.
        /// </summary>
        private void CheckProject()
        {
            CurrentState = State.Connecting;
            _taskTreeGet = this.CurrentConfiguration.Client.GenericForString(dotNETApiForJiraLib.Jira.Client.Method.GET, String.Format("rest/com.easesolutions.jira.plugins.requirements/1.0/tree/{0}", this.CurrentConfiguration.SelectedProject.Key));
        }

        /// <summary>
        /// Wait(0) does not block: it returns false while the request runs and throws if the
        /// request faulted or was canceled. The catch does not inspect the exception, so every
        /// failure, including a network or login error, gets the same not-configured message.
        /// </summary>
        public void Pulse()
        {
            if (_taskTreeGet != null)
                try { 
                if (_taskTreeGet.Wait(0))
                {
                    Success = "JIRA project is configured for Requirements Management for JIRA usage.";
                    CurrentState = State.Input;
                    _taskTreeGet = null;
                }
            }
                catch{
                    Error = "The selected JIRA project is not configured for Requirements Management for JIRA usage.";
                    CurrentState = State.Failed;
                    _taskTreeGet = null;
                }
        }
    }
}
