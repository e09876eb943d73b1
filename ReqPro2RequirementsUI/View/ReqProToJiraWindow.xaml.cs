/*
 * Hosts a fixed sequence of wizard pages in one window and drives navigation between them. A list
 * of page-builder methods is indexed by the current page position, and each builder creates a
 * fresh view model over the shared Configuration. The builder hands back the page together with
 * that model as the step's IWizard and IModelPulse. SetPage saves the outgoing page's state, swaps
 * the pulse target registered with the application and navigates the frame. The application calls
 * Pulse on this window, which asks the current wizard whether Next, Back and Cancel may run and
 * pushes the answers into the three CommandProxy objects bound to the buttons.
 */
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for ReqProToJiraWindow.xaml
    /// </summary>
    public partial class ReqProToJiraWindow : Window, INotifyPropertyChanged, IModelPulse
    {
        /// <summary>
        /// Signature shared by all page builders: returns the page, and through the out parameters
        /// the step's wizard logic and its pulse target; the pulse may be null, as the pre-import
        /// step shows.
        /// </summary>
        private delegate Page FnCreatePage(Configuration cfg, out IWizard wiz, out IModelPulse pulse);

        /// <summary>
        /// Single settings object shared by every step; each builder passes it to its view model,
        /// so choices made on one page reach later pages even though the pages themselves are
        /// rebuilt.
        /// </summary>
        private Configuration _Configuration = null;
        /// <summary>
        /// Wizard and pulse target of the page on screen; SetPage replaces both on every
        /// navigation, and Pulse and Cancel read the wizard.
        /// </summary>
        private IWizard _currentWizard = null;
        private IModelPulse _currentPulse = null;
        CommandProxy forwardCommand = null;
        CommandProxy backCommand = null;
        CommandProxy cancelCommand = null;
        Page _currentPage = null;
        /// <summary>
        /// Zero-based position in _pageCreators; the header shows it plus one.
        /// </summary>
        int pageIndex = 0;
        string jiraProject = null;
        string reqproProject = null;

        private App MyApp
        {
            get { return Application.Current as App; }
        }

        int _currentPageNumer = 0;
        int _maxPages = 0;
        string _currentTitle = "";
        List<FnCreatePage> _pageCreators = null;

        public ReqProToJiraWindow()
        {
            InitializeComponent();

            // Appends the executing assembly's version number to the title set in XAML, separated
            // by a bar.
            Title = String.Format("{0} | Version ({1})", Title, typeof(ReqProToJiraWindow).Assembly.GetName().Version.ToString());

            // The builder list must exist before MaxPages and SetPage, which index into it, and
            // the configuration must exist before SetPage, because the first builder hands it to
            // its view model.
            CreatePageFunctions();
            this._Configuration = new Configuration();
            
            // Fifteen builders are registered, so the header reads 1 / 15 on the first page.
            this.MaxPages = _pageCreators.Count();

            PageIndex = 0;
            SetPage(pageIndex);

            // Registers this window with the application so Pulse is called on it; OnClosing
            // undoes this.
            MyApp.AddPulse(this);

            // The command setters raise no change notification, so the commands are assigned
            // before DataContext is set below, letting the button bindings find them on first
            // evaluation.
            this.ForwardCommand = new CommandProxy(ExecuteFoward);
            this.BackCommand = new CommandProxy(ExecuteBack);
            this.CancelCommand = new CommandProxy(this.Cancel);

            DataContext = this;

            this.JiraProject = "";
        }

        /// <summary>
        /// After the base handlers run, Cancel is forced back to false so the window always closes,
        /// and the window and the current page's view model are removed from the application's pulse targets.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = false;
            MyApp.RemovePulse(this);
            MyApp.RemovePulse(_currentPulse);
        }

        bool CanExecuteBack(object obj)
        {
            if (pageIndex > 0) return true;
            return false;

        }
        /// <summary>
        /// Moves one step back and rebuilds that page; the Back button is enabled only when Pulse
        /// found PageIndex at 1 or more and the wizard allowed going back.
        /// </summary>
        void ExecuteBack(object obj)
        {
            pageIndex--;

            SetPage(pageIndex);
        }
        /// <summary>
        /// Advances one step; SetPage returns without changing the page for an index past the last
        /// builder.
        /// </summary>
        void ExecuteFoward(object obj)
        {
            pageIndex++;

            SetPage(pageIndex);

        }

        public string ReqproProject
        {
            get
            {
                return reqproProject;
            }
            set
            {
                reqproProject = value;
            }
        }

        public string JiraProject
        {
            get
            {
                return jiraProject;
            }
            set
            {
                jiraProject = value;
            }
        }

        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                pageIndex = value;
            }
        }

        public CommandProxy CancelCommand
        {
            get
            {
                return cancelCommand;
            }

            set
            {
                cancelCommand = value;
            }
        }

        public CommandProxy BackCommand
        {
            get
            {
                return backCommand;
            }

            set
            {
                backCommand = value;
            }
        }

        public CommandProxy ForwardCommand
        {
            get
            {
                return forwardCommand;
            }

            set
            {
                forwardCommand = value;
            }
        }

        public bool CanCancel(object obj)
        {
            return true;
        }

        /// <summary>
        /// True when no wizard is attached, otherwise the wizard's own answer.
        /// </summary>
        public bool CanNext(object obj)
        {
            return this._currentWizard == null || this._currentWizard.CanNext();
        }

        /// <summary>
        /// Takes the current wizard under the window lock, then calls its Cancel outside the lock
        /// so the wizard's work does not run while holding it.
        /// </summary>
        public void Cancel(object obj)
        {
            IWizard cw = null;
            lock (this)
            {
                cw = this._currentWizard;
            }
            if (cw != null) cw.Cancel();
        }

        private void SetPage(int index)
        {
            // Out-of-range indexes are ignored, leaving the current page, its wizard and its pulse
            // in place.
            if (index < 0 || index >= this._pageCreators.Count)
            {
                return;
            }
            // The outgoing pulse is unregistered first so the application stops polling a view
            // model that is about to be dropped.
            if (_currentPulse != null)
            {
                MyApp.RemovePulse(_currentPulse);
            }
            if (_currentPage != null)
            {
                // Pages that implement ISaveState write their inputs back before being replaced;
                // any exception is swallowed so a failed save never blocks navigation.
                var asy = this._currentPage as ISaveState;
                if (asy != null)
                {
                    try
                    {
                        asy.SaveState();
                    }
                    catch { }
                }
            }

            // A new page and view model are built on every visit, including going back, so only
            // what was written into _Configuration survives. The out parameters overwrite
            // _currentWizard and _currentPulse directly.
            this._currentPage = this._pageCreators[index](this._Configuration, out _currentWizard, out _currentPulse);

            // The pre-import builder returns no pulse, so nothing is registered for that step.
            if (_currentPulse != null)
            {
                MyApp.AddPulse(_currentPulse);
            }

            // The header title comes from the page's Title, set in each page's XAML.
            this.CurrentPageTitle = this._currentPage.Title;

            this.navContent.Navigate(this._currentPage);

            // Shown one-based: index 0 displays as page 1.
            this.CurrentPageNumber = index + 1;


        }



        #region Page builder

        /// <summary>
        /// Every builder ignores cfg and passes this._Configuration, which is the same object
        /// SetPage supplies; the one view model serves as both wizard and pulse target.
        /// </summary>
        Page CreatePredefineSelectionPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            PredefineSelectionViewModel mod = new PredefineSelectionViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new PredefinePage(mod);
        }

        Page CreateLoginPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            JiraLoginViewModel mod = new JiraLoginViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new JiraLoginPage(mod);
        }

        Page CreateJiraProjectSelectionPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            JiraProjectSelectionViewModel mod = new JiraProjectSelectionViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new JiraProjectSelectionPage(mod);
        }

        Page CreateJiraProjectCheckInR4JPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            JiraProjectInR4JCheckModel mod = new JiraProjectInR4JCheckModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new JiraProjectInR4JCheckPage(mod);
        }


        Page CreateReqProProjectSelectionPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            ReqProProjectSelectionViewModel mod = new ReqProProjectSelectionViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new ReqProProjectSelectionPage(mod);
        }

        Page CreateReqProLoginPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            ReqProLoginViewModel mod = new ReqProLoginViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new ReqProLoginPage(mod);
        }

        Page CreateIssueTypesSelectionPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            JiraIssueTypesViewModel mod = new JiraIssueTypesViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new JiraIssueTypesToReqProRequirementSelectionPage(mod);
        }

        Page CreateIssueTypesToDocTypesSelectionPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            JiraIssueTypesToReqProDocTypesViewModel mod = new JiraIssueTypesToReqProDocTypesViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new JiraIssueTypesToReqProDocTypeSelectionPage(mod);
        }


        Page CreateIssueLinkTypeSelectionPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            JiraLinkTypesViewModel mod = new JiraLinkTypesViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new LinkTypesSelectionPage(mod);
        }


        Page CreateTagFieldSelectionPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            JiraFieldViewModel mod = new JiraFieldViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new TagFieldSelectionPage(mod);
        }

        Page CreateAttributeMappingPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            ReqProAttributeMappingViewModel mod = new ReqProAttributeMappingViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new ReqProAttributeMappingPage(mod);
        }

        Page CreateSaveSettingsPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            SaveSettingsViewModel mod = new SaveSettingsViewModel(this._Configuration);
            wiz = mod;
            pulse = mod;
            return new SaveImportSettingsPage(mod);
        }

        /// <summary>
        /// This step has no separate view model: the page itself acts as the wizard, so Pulse still
        /// queries it, but no pulse target is registered.
        /// </summary>
        Page CreateBeforeImportPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            var mod = new BeforeImportExecutionPage();
            wiz = mod;
            pulse = null;
            return mod;
        }

        Page CreateImportPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            var mod = new ReqPro2RequirementsUI.ViewModel.ReqProImportViewModel(_Configuration);
            wiz = mod;
            pulse = mod;
            return new ImportPage(mod);
        }

        Page CreateReportPage(Configuration cfg, out IWizard wiz, out IModelPulse pulse)
        {
            var mod = new ReqPro2RequirementsUI.ViewModel.ReportViewModel(_Configuration);
            wiz = mod;
            pulse = mod;
            return new ReportPage(mod);
        }

        #endregion

        /// <summary>
        /// These setters raise PropertyChanged so the header bindings refresh on every navigation.
        /// </summary>
        public int CurrentPageNumber
        {
            get { return this._currentPageNumer; }
            set
            {
                this._currentPageNumer = value;
                OnPropertyChanged("CurrentPageNumber");
            }
        }

        public int MaxPages
        {
            get { return this._maxPages; }
            set
            {
                this._maxPages = value;
                OnPropertyChanged("MaxPages");
            }
        }

        public string CurrentPageTitle
        {
            get { return this._currentTitle; }
            set
            {
                this._currentTitle = value;
                OnPropertyChanged("CurrentPageTitle");
            }
        }

        public System.Windows.Media.ImageSource R4JLogo
        {
            get
            {
                try
                {
                    // The resource name is built from App's namespace plus the assets path; if the
                    // resource is absent the stream is null, the copy throws and the getter
                    // returns null.
                    var asm = this.GetType().Assembly;
                    var resName = String.Format("{0}.Assets.r4j-logo.png", typeof(App).Namespace);
                    var stream = asm.GetManifestResourceStream(resName);
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    // 2 << 12 gives an 8192-byte copy buffer. Position is reset to 0 because the
                    // copy leaves it at the end, and the decoder reads from the current position.
                    stream.CopyTo(ms, 2 << 12);
                    ms.Position = 0;
                    // OnLoad decodes the whole image at once, so the memory stream is not needed
                    // afterwards; IgnoreImageCache forces a fresh decode, and each get returns a
                    // new image.
                    var ret = System.Windows.Media.Imaging.BitmapFrame.Create(ms, System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                    return ret;
                }
                catch
                {
                    return null;
                }
            }
            // The setter discards the value; the image always comes from the resource.
            set { }

        }


        /// <summary>
        /// List order is the wizard order: position n is built when PageIndex is n, so inserting a
        /// step shifts every later index, and MaxPages follows the count. The list is built only
        /// once.
        /// </summary>
        private void CreatePageFunctions()
        {
            if (_pageCreators == null)
            {
                _pageCreators = new List<FnCreatePage>();

                _pageCreators.Add(CreatePredefineSelectionPage);

                _pageCreators.Add(CreateLoginPage);
                _pageCreators.Add(CreateJiraProjectSelectionPage);
                _pageCreators.Add(CreateJiraProjectCheckInR4JPage);

                _pageCreators.Add(CreateReqProProjectSelectionPage);
                _pageCreators.Add(CreateReqProLoginPage);

                _pageCreators.Add(CreateIssueTypesSelectionPage);
                _pageCreators.Add(CreateIssueTypesToDocTypesSelectionPage);
                _pageCreators.Add(CreateIssueLinkTypeSelectionPage);
                _pageCreators.Add(CreateTagFieldSelectionPage);
                _pageCreators.Add(CreateAttributeMappingPage);
                _pageCreators.Add(CreateSaveSettingsPage);
                _pageCreators.Add(CreateBeforeImportPage);

                _pageCreators.Add(CreateImportPage);
                _pageCreators.Add(CreateReportPage);
            }
        }

        public void Pulse()
        {

            IWizard wiz = null;
            bool canBack = false;
            // The wizard and the back permission are read together under the lock so both describe
            // the same page.
            lock (this)
            {
                wiz = this._currentWizard;
                // Back needs PageIndex of 1 or more as well as the wizard's consent, so on the
                // first page it stays disabled whatever the wizard says.
                canBack = this.PageIndex >= 1;
            }
            // With no wizard the commands keep their last values; an exception from the wizard is
            // swallowed, which also leaves the remaining commands unchanged.
            try
            {
                if (wiz != null)
                {
                    this.ForwardCommand.CanExecuteByWizard = wiz.CanNext();
                    this.CancelCommand.CanExecuteByWizard = wiz.CanCancel();
                    this.BackCommand.CanExecuteByWizard = canBack && wiz.CanBack();
                }
            }
            catch
            {
            }

        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local so a subscriber leaving between the check and the call
        /// cannot cause a null call; null names are ignored.
        /// </summary>
        void OnPropertyChanged(string name)
        {
            var pch = this.PropertyChanged;
            if (name != null && pch != null)
            {
                pch(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region ICommandProxy

        /// <summary>
        /// ICommand whose enabled state is pushed from outside rather than computed: Pulse sets
        /// CanExecuteByWizard, and CanExecute returns it, ignoring the parameter. It starts false,
        /// so the buttons stay disabled until the first pulse.
        /// </summary>
        public class CommandProxy : ICommand
        {
            private bool _canExecuteByWizard = false;

            readonly Action<object> _execute = null;

            public CommandProxy(Action<object> execute)
            {
                this._execute = execute;
            }


            public event EventHandler CanExecuteChanged;

            public bool CanExecuteByWizard
            {
                get
                {
                    return this._canExecuteByWizard;
                }
                // CanExecuteChanged fires only when the value flips, so repeated pulses with the
                // same answer do not make WPF re-query the button.
                set
                {
                    if (value != this._canExecuteByWizard)
                    {
                        this._canExecuteByWizard = value;

                        if (this.CanExecuteChanged != null) this.CanExecuteChanged(this, EventArgs.Empty);
                    }
                }
            }

            public bool CanExecute(object parameter)
            {
                return this.CanExecuteByWizard;
            }

            public void Execute(object parameter)
            {
                if (this._execute != null) this._execute(parameter);
            }



        }


        #endregion

        /// <summary>
        /// Opens the address shown in the footer through the shell's default handler; any failure
        /// to start it is ignored.
        /// </summary>
        private void tboCopyright_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = "http://reqpro.example" });
            }
            catch { }
        }

    }
}
