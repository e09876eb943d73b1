/*
 * Runs the ReqPro-to-Jira import as one chain of tasks that the constructor starts: read
 * requirements and documents, create issues for requirements, create issues for documents, link
 * issues, create folders, then build the error report. Each stage is a ContinueWith on the one
 * before and passes the same ToImport object along. The worker stages report each processed item
 * through monitor objects, whose callbacks push tokens or folder paths into concurrent queues.
 * Pulse checks the earliest task still set, drains the matching queue into bound progress
 * properties and advances CurrentState. Cancel raises the monitor flags and drops all task
 * references.
 */
using dotNETApiForJiraLib.Jira.Data;
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Command;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReqType = ReqPro2RequirementsContracts.ReqType;

namespace ReqPro2RequirementsUI.ViewModel
{
    class ReqProImportViewModel : ViewModelBase, IWizard, IModelPulse
    {
        /// <summary>
        /// Holds every input the stages read: the ReqPro application and project, the Jira client
        /// and project, and the mapping lists. The continuations read it when they run, not when
        /// they are built.
        /// </summary>
        private Configuration currentConfiguration;
        public Configuration CurrentConfiguration
        {
            get { return currentConfiguration; }
            set { currentConfiguration = value; }
        }

        /// <summary>
        /// Stage shown to the user. Pulse moves it to the stage that has just started, so
        /// CreatingIssues means the issue stage is running. Finished is also set by Cancel.
        /// </summary>
        public enum State
        {
            Preparing,
            CreatingIssues,
            CreatingDocs,
            CreatingLinks,
            CreatingFolders,
            CreatingReport,
            Finished,
            Failed
        }
        private State currentState;
        public State CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                currentState = value;
                base.OnPropertyChanged(nameof(CurrentState));
            }
        }

        private string folderImported;
        private string information;
        private string error;
        private string success;
        /// <summary>
        /// Filled from worker threads by the Imported callbacks and drained by Pulse. In the three
        /// integer queues each entry only marks one processed item, and its value is ignored.
        /// </summary>
        private ConcurrentQueue<int> _queueCreateIssue = new ConcurrentQueue<int>();
        private ConcurrentQueue<int> _queueCreateDoc = new ConcurrentQueue<int>();
        private ConcurrentQueue<int> _queueCreateLink = new ConcurrentQueue<int>();
        private ConcurrentQueue<string> _queueFolders = new ConcurrentQueue<string>();

        /// <summary>
        /// One monitor per worker stage; Cancel raises the flag of each one.
        /// </summary>
        private ImportCreateIssueMonitor createMonitor;
        private ImportCreateDocumentMonitor createDocumentMonitor;
        private ImportLinkIssueMonitor linkMonitor;
        private ImportFoldersMonitor folderMonitor;
        /// <summary>
        /// Progress counters and their upper limits, kept as double. Pulse sets each limit from an
        /// item count when the previous stage completes, and it never raises a counter past its
        /// limit.
        /// </summary>
        private double currentCreatedIssues;
        private double maxCreatingIssue;
        private double currentCreatedDocs;
        private double maxCreatingDoc;
        private double currentCreatedLinks;
        private double maxCreatingLink;

        public string FolderImported
        {
            get { return folderImported; }
            set { folderImported = value; base.OnPropertyChanged(nameof(FolderImported)); }
        }
        public double MaxCreatingIssue
        {
            get { return maxCreatingIssue; }
            set { maxCreatingIssue = value; base.OnPropertyChanged(nameof(MaxCreatingIssue)); }
        }
        public double CurrentCreatedIssues
        {
            get { return currentCreatedIssues; }
            set { currentCreatedIssues = value; base.OnPropertyChanged(nameof(CurrentCreatedIssues)); }
        }
        public double MaxCreatingDoc
        {
            get { return maxCreatingDoc; }
            set { maxCreatingDoc = value; base.OnPropertyChanged(nameof(MaxCreatingDoc)); }
        }
        public double CurrentCreatedDocs
        {
            get { return currentCreatedDocs; }
            set { currentCreatedDocs = value; base.OnPropertyChanged(nameof(CurrentCreatedDocs)); }
        }
        public double MaxCreatingLink
        {
            get { return maxCreatingLink; }
            set { maxCreatingLink = value; base.OnPropertyChanged(nameof(MaxCreatingLink)); }
        }
        public double CurrentCreatedLinks
        {
            get { return currentCreatedLinks; }
            set { currentCreatedLinks = value; base.OnPropertyChanged(nameof(CurrentCreatedLinks)); }
        }

        /// <summary>
        /// Tasks of the import chain, in stage order. Pulse sets a field to null once it has seen
        /// that task complete, and it only looks at the first non-null one, so the order of its
        /// checks follows the order of the chain.
        /// </summary>
        Task<List<ReqInfo>> _taskReadReqs;
        Task<ToImport> _taskCreateImports;
        Task<ToImport> _taskCreateIssues;
        Task<ToImport> _taskCreateDocs;
        Task<ToImport> _taskLinkIssues;
        Task<ToImport> _taskCreateFolders;
        Task<List<ReportError>> _taskCreateReport;

        public string Information
        {
            get { return information; }
            set { information = value; base.OnPropertyChanged(nameof(Information)); }
        }
        public string Error
        {
            get { return error; }
            set { error = value; base.OnPropertyChanged(nameof(Error)); }
        }
        public string Success
        {
            get { return success; }
            set { success = value; base.OnPropertyChanged(nameof(Success)); }
        }

        /// <summary>
        /// Starts the whole import at once. Each continuation runs even if its predecessor failed,
        /// but reading t.Result of a faulted task rethrows its exception, so one failure faults
        /// every later task too, and Pulse reports it when it polls the stage that failed.
        /// </summary>
        public ReqProImportViewModel(Configuration _Configuration)
        {
            List<ReqType> requirementsTypesFilter;
            FieldsGlobal fieldsGlobal;

            CurrentState = State.Preparing;
            this.CurrentConfiguration = _Configuration;

            // The report stage uses this local copy of the global fields, while the other stages
            // read CurrentConfiguration.GlobalFields when they run.
            fieldsGlobal = _Configuration.GlobalFields;
            requirementsTypesFilter = _Configuration.ReqTypeList;
            // Each monitor wraps a callback of this view model that queues progress for Pulse.
            createMonitor = new ImportCreateIssueMonitor(ImportedIssue);
            createDocumentMonitor = new ImportCreateDocumentMonitor(ImportedDoc);
            linkMonitor = new ImportLinkIssueMonitor(ImportedLink);
            folderMonitor = new ImportFoldersMonitor(ImportedFolder);

            _taskReadReqs = ReqProServices.ReqProServices.GetRequirements(_Configuration.App, _Configuration.OpenedProject, requirementsTypesFilter);
            // Wraps every requirement and every document in a result object; these two lists are
            // shared by all later stages. Documents are fetched with .Result, which blocks this
            // continuation until GetDocuments finishes.
            _taskCreateImports = _taskReadReqs.ContinueWith(t =>
            {
                List<ImportResult> issues = new List<ImportResult>();
                foreach (var req in t.Result)
                {
                    issues.Add(new ImportResult(req));
                }
                List<ImportDocResult> documents = new List<ImportDocResult>();
                var docs = ReqProServices.ReqProServices.GetDocuments(_Configuration.App, _Configuration.OpenedProject, _Configuration.DocTypeList).Result;
                foreach (var doc in docs)
                {
                    documents.Add(new ImportDocResult(doc));
                }
                return new ToImport { Issues = issues, Documents = documents };
            });
            _taskCreateIssues = _taskCreateImports.ContinueWith(t =>
            {
                // Wait blocks this continuation until the service task completes, so the document
                // stage starts only after the requirement stage has ended. An exception from the
                // service surfaces here as an AggregateException.
                ReqProServices.ReqProServices.CreateIssuesForRequirements(
                        CurrentConfiguration.Client, CurrentConfiguration.GlobalFields,
                        CurrentConfiguration.SelectedProject, CurrentConfiguration.SelectedField,
                        CurrentConfiguration.App, CurrentConfiguration.ReqTypesToIssueList,
                        CurrentConfiguration.ReqAttrToFieldList,
                        t.Result.Issues,
                    createMonitor).Wait();
                return t.Result;
            });
            _taskCreateDocs = _taskCreateIssues.ContinueWith(t =>
            {
                // Same pattern for documents, using the document list built in the import step.
                ReqProServices.ReqProServices.CreateIssuesForDocuments(
                        CurrentConfiguration.Client, CurrentConfiguration.GlobalFields,
                        CurrentConfiguration.SelectedProject, CurrentConfiguration.SelectedDocument,
                        CurrentConfiguration.App, CurrentConfiguration.DocTypesToIssueList,
                        t.Result.Documents,
                        createDocumentMonitor).Wait();
                return t.Result;
            });
            _taskLinkIssues = _taskCreateDocs.ContinueWith(t =>
            {
                // Links are made over the requirement issues only; the document list is passed on
                // untouched.
                ReqProServices.ReqProServices.LinkIssues(
                    CurrentConfiguration.Client, CurrentConfiguration.SelectedProject,
                    CurrentConfiguration.GlobalFields, CurrentConfiguration.SelectedField,
                    CurrentConfiguration.App,
                    CurrentConfiguration.SelectedLinkTypeTrace, CurrentConfiguration.SelectedChild,
                    t.Result.Issues, linkMonitor).Wait();
                return t.Result;
            });
            _taskCreateFolders = _taskLinkIssues.ContinueWith(t =>
            {
                // The folder stage returns a queue of folder exceptions, which is stored on the
                // shared ToImport object for the report.
                var folderExceptions = ReqProServices.ReqProServices.CreateFolders(
                       CurrentConfiguration.Client, CurrentConfiguration.SelectedProject,
                        CurrentConfiguration.App, CurrentConfiguration.OpenedProject,
                        CurrentConfiguration.GlobalFields, CurrentConfiguration.SelectedField,
                       CurrentConfiguration.SelectedDocument,
                       t.Result.Issues, folderMonitor).Result;

                var toImport = t.Result;
                toImport.FolderExceptions = folderExceptions;
                return toImport;
            });
            _taskCreateReport = _taskCreateFolders.ContinueWith(t =>
            {
                var toImport = t.Result;
                // Result blocks until the report is built; Pulse later stores this list in
                // CurrentConfiguration.ErrorList.
                return ReqProServices.ReqProServices.CreateReport(toImport.Issues, toImport.Documents, toImport.FolderExceptions, fieldsGlobal).Result;
            });
        }

        /// <summary>
        /// Cancel is offered while any stage runs, Preparing included, and not after success or
        /// failure.
        /// </summary>
        public bool CanCancel()
        {
            return
                this.CurrentState != State.Finished &&
                this.CurrentState != State.Failed;
        }

        public bool CanBack()
        {
            return false;
        }
        /// <summary>
        /// Moving on is allowed only in Finished, which is reached either when the report task
        /// completes or through Cancel.
        /// </summary>
        public bool CanNext()
        {
            if (this.CurrentState == State.Finished) return true;

            return false;
        }


        /// <summary>
        /// Locks this instance, the same lock Pulse takes while counting, and raises the cancel
        /// flag of every monitor. Clearing the task fields only stops Pulse from observing the
        /// chain, so after a cancel the report is never stored in ErrorList.
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                if (this.createMonitor != null)
                {
                    this.createMonitor.Cancel();
                }
                if (this.createDocumentMonitor != null)
                {
                    this.createDocumentMonitor.Cancel();
                }
                if (this.linkMonitor != null)
                {
                    this.linkMonitor.Cancel();
                }
                if (this.folderMonitor != null)
                {
                    this.folderMonitor.Cancel();
                }
                this.CurrentState = State.Finished;
                ResetTasks();
            }
        }

        /// <summary>
        /// Common Cancel of the four monitors.
        /// </summary>
        private interface ICancelByMonitor
        {
            void Cancel();
        }

        private void ResetTasks()
        {
            _taskReadReqs = null;
            _taskCreateImports = null;
            _taskCreateIssues = null;
            _taskCreateDocs = null;
            _taskLinkIssues = null;
            _taskCreateFolders = null;
            _taskCreateReport = null;
        }

        /// <summary>
        /// Progress and cancel flag for the requirement stage. Importing forwards each item to the
        /// callback and sets the flag if the callback returns false. The callbacks given in this
        /// class return true, so only Cancel sets it. Access to the flag is guarded by a lock on
        /// the monitor.
        /// </summary>
        private class ImportCreateIssueMonitor : IImported, ICancelByMonitor
        {
            private FuncIndicateNextItem _fn;
            private bool _cancel;
            public ImportCreateIssueMonitor(FuncIndicateNextItem fn)
            {
                _cancel = false;
                _fn = fn;
            }
            public void Importing(ImportResult ir)
            {
                if (!_fn())
                {
                    lock (this)
                    {
                        _cancel = true;
                    }
                }
            }
            /// <summary>
            /// Reports false once the flag is set; the flag is never cleared again.
            /// </summary>
            public bool ShouldContinue()
            {
                lock (this)
                {
                    return !this._cancel;
                }
            }
            public void Cancel()
            {
                lock (this)
                {
                    _cancel = true;
                }
            }

        }

        public delegate bool FuncIndicateNextItem();

        /// <summary>
        /// Same pattern as the issue monitor, for documents.
        /// </summary>
        private class ImportCreateDocumentMonitor : IImportedDoc, ICancelByMonitor
        {
            private FuncIndicateNextItem _fn;
            private bool _cancel;
            public ImportCreateDocumentMonitor(FuncIndicateNextItem fn)
            {
                _cancel = false;
                _fn = fn;
            }
            public void Importing(ImportDocResult dr)
            {
                if (!_fn())
                {
                    lock (this)
                    {
                        _cancel = true;
                    }
                }
            }
            public bool ShouldContinue()
            {
                lock (this)
                {
                    return !this._cancel;
                }

            }

            public void Cancel()
            {
                lock (this)
                {
                    _cancel = true;
                }
            }

        }

        /// <summary>
        /// Same pattern, used by the linking stage.
        /// </summary>
        private class ImportLinkIssueMonitor : IImported, ICancelByMonitor
        {
            private FuncIndicateNextItem _fn;
            private bool _cancel;
            public ImportLinkIssueMonitor(FuncIndicateNextItem fn)
            {
                _cancel = false;
                _fn = fn;
            }
            public void Importing(ImportResult ir)
            {
                if (!_fn())
                {
                    lock (this)
                    {
                        _cancel = true;
                    }
                }
            }
            public bool ShouldContinue()
            {
                lock (this)
                {
                    return !this._cancel;
                }
            }
            public void Cancel()
            {
                lock (this)
                {
                    _cancel = true;
                }
            }
        }

        public delegate bool FuncIndicateNextFolder(string path);
        /// <summary>
        /// Folder variant: the callback receives the full path of the folder instead of nothing.
        /// </summary>
        private class ImportFoldersMonitor : IImportedFolder, ICancelByMonitor
        {
            private FuncIndicateNextFolder _fn;
            private bool _cancel;
            public ImportFoldersMonitor(FuncIndicateNextFolder fn)
            {
                _cancel = false;
                _fn = fn;
            }
            public void Importing(Folder folder)
            {
                // A null folder or a folder with no parent list is not reported and cannot set the
                // cancel flag.
                if (folder != null && folder.Parents != null)
                {
                    // Joins parents and name with backslashes: parents A and B with name C give
                    // A\B\C, and an empty parent list gives \C.
                    var path = string.Join("\\", folder.Parents.ToArray()) + "\\" + folder.Name;
                    if (!_fn(path))
                    {
                        lock (this)
                        {
                            _cancel = true;
                        }
                    }
                }
            }
            public bool ShouldContinue()
            {
                lock (this)
                {
                    return !this._cancel;
                }
            }

            public void Cancel()
            {
                lock (this)
                {
                    _cancel = true;
                }
            }
        }

        /// <summary>
        /// Carries the shared lists from stage to stage. The same instance flows through the chain,
        /// and the folder stage adds FolderExceptions.
        /// </summary>
        class ToImport
        {
            public List<ImportResult> Issues;
            public List<ImportDocResult> Documents;
            public ConcurrentQueue<FolderException> FolderExceptions;
        }

        /// <summary>
        /// Runs on worker threads; each call queues one token for Pulse to count. Returning true
        /// keeps the monitor from setting its cancel flag.
        /// </summary>
        private bool ImportedIssue()
        {
            _queueCreateIssue.Enqueue(0);
            return true;
        }
        private bool ImportedDoc()
        {
            _queueCreateDoc.Enqueue(0);
            return true;
        }
        private bool ImportedLink()
        {
            _queueCreateLink.Enqueue(0);
            return true;
        }
        /// <summary>
        /// Queues the path so that Pulse can show the latest folder in FolderImported.
        /// </summary>
        private bool ImportedFolder(string path)
        {
            _queueFolders.Enqueue(path);
            return true;
        }

        /// <summary>
        /// Polls without blocking: Wait(0) returns true only once the task has completed, and it
        /// throws if the task faulted. The else-if chain advances at most one stage per call, so
        /// the seven tasks need at least seven calls to reach Finished.
        /// </summary>
        public void Pulse()
        {
            try
            {
                if (_taskReadReqs != null)
                {
                    if (_taskReadReqs.Wait(0))
                    {
                        _taskReadReqs = null;
                        // Reading has finished, but the import objects are still being built, so
                        // the state stays Preparing.
                        CurrentState = State.Preparing;
                    }
                }
                else if (_taskCreateImports != null)
                {
                    if (_taskCreateImports.Wait(0))
                    {
                        // Example: 120 requirements give MaxCreatingIssue 120, and any tokens
                        // beyond that are dropped by the clamp below.
                        MaxCreatingIssue = _taskCreateImports.Result.Issues.Count;
                        _taskCreateImports = null;
                        CurrentState = State.CreatingIssues;
                    }
                }
                else if (_taskCreateIssues != null)
                {
                    if (_taskCreateIssues.Wait(0))
                    {
                        MaxCreatingDoc = _taskCreateIssues.Result.Documents.Count;
                        _taskCreateIssues = null;
                        CurrentState = State.CreatingDocs;
                    }
                    // what is queued is counted also when the task has just completed
                    {
                        while (true)
                        {
                            int i = 0;
                            if (!_queueCreateIssue.TryDequeue(out i)) break;
                            // The counter is clamped to the limit, so with a limit of 0 no token
                            // is counted.
                            lock (this)
                            {
                                if (this.CurrentCreatedIssues < MaxCreatingIssue)
                                {
                                    this.CurrentCreatedIssues++;
                                }
                            }
                        }
                    }
                }
                else if (_taskCreateDocs != null)
                {
                    if (_taskCreateDocs.Wait(0))
                    {
                        // Linking runs over the requirement issues, so its limit is the issue
                        // count, not the document count.
                        this.MaxCreatingLink = _taskCreateDocs.Result.Issues.Count;
                        _taskCreateDocs = null;
                        CurrentState = State.CreatingLinks;
                    }
                    // what is queued is counted also when the task has just completed
                    {
                        while (true)
                        {
                            int i = 0;
                            if (!_queueCreateDoc.TryDequeue(out i)) break;
                            lock (this)
                            {
                                if (this.CurrentCreatedDocs < this.MaxCreatingDoc)
                                {
                                    this.CurrentCreatedDocs++;
                                }

                            }

                        }
                    }
                }
                else if (_taskLinkIssues != null)
                {
                    // No limit is set here; the folder stage has no counter, only the latest path.
                    if (_taskLinkIssues.Wait(0))
                    {
                        _taskLinkIssues = null;
                        CurrentState = State.CreatingFolders;
                    }
                    // what is queued is counted also when the task has just completed
                    {
                        while (true)
                        {
                            int i = 0;
                            if (!_queueCreateLink.TryDequeue(out i)) break;
                            lock (this)
                            {
                                if (this.CurrentCreatedLinks < this.MaxCreatingLink)
                                {
                                    this.CurrentCreatedLinks++;
                                }

                            }

                        }
                    }
                }
                else if (_taskCreateFolders != null)
                {
                    if (_taskCreateFolders.Wait(0))
                    {
                        _taskCreateFolders = null;
                        CurrentState = State.CreatingReport;
                    }
                    else
                    {
                        // Paths are drained only while the stage runs; once it completes, whatever
                        // is left in the queue is not shown.
                        while (true)
                        {
                            string path;
                            if (!_queueFolders.TryDequeue(out path)) break;
                            // Only the last path stays visible; earlier ones are overwritten
                            // within the same call.
                            this.FolderImported = path;
                        }
                    }
                }
                else if (_taskCreateReport != null)
                {
                    if (_taskCreateReport.Wait(0))
                    {
                        // Stores the error list of the report on the shared configuration before
                        // marking the run Finished.
                        CurrentConfiguration.ErrorList = _taskCreateReport.Result;
                        CurrentState = State.Finished;
                        _taskCreateReport = null;
                    }
                }
            }
            catch (Exception e)
            {
                // A faulted stage ends the whole run: its message becomes Error, every task
                // reference is dropped so polling stops, and Failed disables both Cancel and Next.
                Error = ExceptionService.ExtractString(e);
                ResetTasks();
                CurrentState = State.Failed;
            }
        }
    }
}
