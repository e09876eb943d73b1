/*
 * Runs a wizard step where the user pairs ReqPro attributes with Jira custom string fields. The
 * constructor starts two background loads: one builds the candidate Jira fields, and one fetches
 * the ReqPro attributes for the configured requirement types, sorted by label. Pulse is polled to
 * collect the results without blocking. It always consumes the field task before it looks at the
 * attribute task, so every Mapping row is built against the loaded field list. Saved name pairs
 * can then preselect fields, Save writes the chosen pairs back into the shared Configuration, and
 * any load error moves the step to Failed and stops polling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.ReqProServices;
using ReqPro2RequirementsUI.Services;
using dotNETApiForJiraLib.Jira.Data;
using System.Collections.ObjectModel;
using System.Linq;
using Field = ReqPro2RequirementsUI.Model.Field;
using IssueType = dotNETApiForJiraLib.Jira.Data.IssueType;
using ReqType = ReqPro2RequirementsContracts.ReqType;

namespace ReqPro2RequirementsUI.ViewModel
{
    /// <summary>
    /// View model for the attribute mapping page: it exposes the rows in MList, the candidate
    /// fields, and a State that controls whether Next is enabled.
    /// </summary>
    internal class ReqProAttributeMappingViewModel : ViewModelBase, IWizard, IModelPulse
    {
        #region Fields

        /// <summary>
        /// Shared wizard configuration that supplies the inputs for both loads and receives what
        /// Save writes.
        /// </summary>
        private Configuration currentConfiguration;

        private State currentState;
        /// <summary>
        /// Backing list of mapping rows, filled once by Pulse when the attribute task completes.
        /// </summary>
        private ObservableCollection<Mapping> _mList;
        private List<Field> fieldList;

        private string information;
        private string error;
        private string success;

        /// <summary>
        /// Pending loads; each is set to null once Pulse has consumed its result, or by ResetTask
        /// on failure, so a null task means there is nothing left to poll.
        /// </summary>
        private Task<List<Attr>> _taskAttrList;
        private Task<List<Field>> _taskFields;
        
        #endregion

        /// <summary>
        /// Starts in Connecting with empty lists; both loads begin on background threads at once,
        /// and their results only reach the view through Pulse.
        /// </summary>
        public ReqProAttributeMappingViewModel(Configuration _Configuration)
        {
            CurrentConfiguration = _Configuration;
            fieldList = new List<Field>();
            MList = new ObservableCollection<Mapping>();
            CurrentState = State.Connecting;
            GetFields(currentConfiguration);
            GetAttributes(currentConfiguration);
        }

        #region Properties
        /// <summary>
        /// Plain property with no change notification, unlike the other properties.
        /// </summary>
        public Configuration CurrentConfiguration { 
            get { return currentConfiguration; } 
            set { currentConfiguration = value; } 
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

        public ObservableCollection<Mapping> MList
        {
            get { return _mList; }
            set
            {
                _mList = value;
                OnPropertyChanged("MList");
            }
        }

        /// <summary>
        /// Replaced whole by Pulse; that same instance is stored in the private field and handed to
        /// every Mapping.
        /// </summary>
        public List<Field> FieldList
        {
            get { return fieldList; }
            set
            {
                fieldList = value;
                OnPropertyChanged("FieldList");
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

        /// <summary>
        ///     Get the success string
        /// </summary>
        public string Success
        {
            get { return success; }
            set
            {
                success = value;
                OnPropertyChanged("Success");
            }
        }
       
        #endregion

        /// <summary>
        ///     Sauvegarder la vue dans le modèle
        /// </summary>
        public void Save()
        {
            try
            {
                // The list is attached to the configuration before it is filled, so entries added
                // below are visible there, and an exception partway through leaves whatever pairs
                // were already added.
                List<ReqAttrToField> reqAttrToFieldList = new List<ReqAttrToField>();
                currentConfiguration.ReqAttrToFieldList = reqAttrToFieldList;

                foreach (var mapping in MList)
                {
                    // Only rows whose selected field carries a JiraField produce a pair; all other
                    // rows are left out.
                    if (mapping.SelectedField != null && mapping.SelectedField.JiraField != null)
                        reqAttrToFieldList.Add(new ReqAttrToField(mapping.Attr.Attr, mapping.SelectedField.JiraField));
                }

                // Rebuilt as attribute name to field display name; Pulse matches on these same two
                // strings to restore selections when predefined values are used.
                currentConfiguration.PredefinedValues.reqattributes = new List<Configuration.ReqAttrNameToFieldName>();

                foreach (var mapping in MList)
                {
                    // Name comes from the attribute, so an attribute with a blank name gets no
                    // saved pair even when a field is chosen.
                    if (!String.IsNullOrWhiteSpace(mapping.Name) && mapping.SelectedField != null && mapping.SelectedField.JiraField != null)
                    {
                        currentConfiguration.PredefinedValues.reqattributes.Add(new Configuration.ReqAttrNameToFieldName()
                        {
                            ReqAttrName = mapping.Attr.Name,
                            FieldName = mapping.SelectedField.DisplayName
                        });
                    }
                }
                
            }
            catch
            {
                // no_op empty selection
            }
        }
        
        /// <summary>
        ///     Obtenir les attributs à afficher
        /// </summary>
        /// <param name="_Configuration"></param>
        private void GetAttributes(Configuration _Configuration)
        {
            // The first task only gathers the ReqType of each configured entry; the continuation
            // blocks on the ReqPro lookup and sorts by Label, so the stored result is a single
            // Task<List<Attr>>.
            _taskAttrList = Task<List<ReqType>>.Factory
                .StartNew(() =>
                {
                    List<ReqType> reqTypes = new List<ReqType>();
                    for (int i = 0; i < _Configuration.ReqTypesToIssueList.Count; i++)
                    {
                        reqTypes.Add(_Configuration.ReqTypesToIssueList.ElementAt(i).ReqType);
                    }
                    return reqTypes;
                })
                .ContinueWith(t =>
                {
                   // If the first task faulted, t.Result rethrows here and faults this
                   // continuation too, which Pulse reports as an attribute failure.
                   List<Attr> attrs = ReqProServices.ReqProServices.GetAttributes(_Configuration.App, _Configuration.OpenedProject, t.Result).Result;
                   attrs.Sort((l, r) => l.Label.CompareTo(r.Label));
                   return attrs;
                });
        }

        private void GetFields(Configuration _Configuration)
        {
            // Builds the candidate field list off the UI thread from the configuration's global
            // Jira fields.
            _taskFields = Task<List<Field>>.Factory.StartNew(() => {
                List<IssueType> issueTypes = new List<IssueType>();
                for (int i = 0; i < _Configuration.ReqTypesToIssueList.Count; i++)
                {
                    issueTypes.Add(CurrentConfiguration.ReqTypesToIssueList.ElementAt(i).IssueType);
                }

                List<Field> fieldList = new List<Field>();

                //Add an empty field : used to clear field selection.
                fieldList.Add(new Field());

                string fieldName = String.Empty;

                // The global field scan repeats once per issue type of the selected project; with
                // no issue types the list holds only the blank entry.
                foreach (IssueType issueType in CurrentConfiguration.SelectedProject.IssueTypes)
                {
                    foreach (dotNETApiForJiraLib.Jira.Data.Field field in CurrentConfiguration.GlobalFields.Fields)
                    {
                        // Looks for a field already added with the same display name; null means
                        // it is not present yet, so a field seen under several issue types is
                        // added once.
                        fieldName = fieldList.Where(f => f.DisplayName == field.DisplayName).Select( f => f.DisplayName).FirstOrDefault();
                        // A field qualifies only if it is new, custom, of Jira value type
                        // "string", and not the field or document already chosen in the
                        // configuration. For example, a custom string field Risk seen under two
                        // issue types is added once, while a non-custom Priority field is never
                        // added.
                        if (fieldName == null && field.Custom && field.ValueTypeByJira == "string" && field.DisplayName != fieldName && field.DisplayName != this.CurrentConfiguration.SelectedField.DisplayName && field.DisplayName != this.CurrentConfiguration.SelectedDocument.DisplayName)
                            fieldList.Add(new Field(field));                       
                    }

                }
                // Sorted by display name so the choices appear in a stable order.
                fieldList.Sort((l, r) => l.DisplayName.CompareTo(r.DisplayName));
                return fieldList;
            });

        }
        
#region IWizard
        /// <summary>
        /// Cancel is never offered on this page, while Back always is.
        /// </summary>
        public bool CanCancel()
        {
            return false;
        }
        public bool CanBack()
        {
            return true;
        }
        /// <summary>
        /// Next stays disabled while loading and after a failure.
        /// </summary>
        public bool CanNext()
        {
            return CurrentState == State.Input;
        }

        public void Cancel()
        {
        }
        
#endregion  

        /// <summary>
        ///     Réinitialiser les tâches périodiques
        /// </summary>
        private void ResetTask()
        {
            // Clearing both tasks makes later Pulse calls do nothing, so the page stays in Failed.
            _taskAttrList = null;
            _taskFields = null;
        }

#region IModelPulse

        /// <summary>
        ///     Implementer le mecanisme de pulsation indiquant que des informations doivent être rafraichies.
        /// </summary>
        public void Pulse()
        {

            // Because of the else-if, the attribute task is not examined until the field task has
            // been consumed, so FieldList is loaded before any rows are built.
            if (_taskFields != null)
            {
                try
                {
                    // Wait(0) checks for completion without blocking; a faulted task throws here
                    // and lands in the catch.
                    if (_taskFields.Wait(0))
                    {
                        FieldList = _taskFields.Result;
                        _taskFields = null;
                    }
                }
                catch (Exception exception)
                {
                    Error =
                        "Cannot retrieve JIRA custom fields : " +
                        ExceptionService.ExtractString(exception);
                    CurrentState = State.Failed;
                    ResetTask();
                }

            }
            else if (_taskAttrList != null)
            {
                try
                {
                    if (_taskAttrList.Wait(0))
                    {
                        List<Attr> attrList = _taskAttrList.Result;
                        foreach(Attr attr in attrList)
                        {
                            // Every row receives the same field list instance.
                            MList.Add(new Mapping(new ReqProAttr(attr), fieldList));
                        }

                        // With predefined values on, each row takes the field whose display name
                        // was saved for its attribute name; rows with no saved pair, or whose
                        // saved field is no longer a candidate, keep no selection.
                        if (CurrentConfiguration.usePredefined == true)
                        {
                            foreach (Mapping mapping in MList)
                            {
                                Field value = null;
                                // If several saved entries share an attribute name, the first one
                                // wins.
                                Configuration.ReqAttrNameToFieldName values = CurrentConfiguration.PredefinedValues.reqattributes.Where(v => mapping.Name == v.ReqAttrName).FirstOrDefault();
                                if (values != null)
                                {
                                    value = FieldList.Where(f => values.FieldName == f.DisplayName).FirstOrDefault();
                                }
                                if (value != null)
                                    mapping.SelectedField = value;
                            }
                        }
                        // The page becomes Input only after the rows exist, which is what enables
                        // Next.
                        CurrentState = State.Input;
                        _taskAttrList = null;
                    }
                }
                catch (Exception exception)
                {
                    Error =
                        "Cannot retrieve ReqPro attribute types : " +
                        ExceptionService.ExtractString(exception);
                    CurrentState = State.Failed;
                    ResetTask();
                }
            }
        }
#endregion IModelPulse

        /// <summary>
        /// One grid row: a ReqPro attribute, the shared list of candidate fields, and the field
        /// chosen for that attribute.
        /// </summary>
        public class Mapping : ViewModelBase
        {
            private ReqProAttr attr;
            private List<Field> fieldList;
            private Field selectedField;
            private string name;

            public Mapping(ReqProAttr attr, List<Field> fieldList)
            {
                this.attr = attr;
                this.fieldList = fieldList;
            }

            public ReqProAttr Attr
            {
                get { return attr; }
                set { attr = value; }
            }

            public List<Field> FieldList
            {
                get { return fieldList; }
                set { fieldList = value; }
            }

            public Field SelectedField
            {
                get { return selectedField; }
                set
                {
                    selectedField = value;
                    OnPropertyChanged("SelectedField");
                }
            }
            /// <summary>
            /// The getter refreshes name from the attribute on every read and the setter discards
            /// its value, so Name always mirrors the attribute.
            /// </summary>
            public string Name
            {
                get { return name = attr.Name; }
                set { }
            }
        }
        /// <summary>
        /// Page status: Connecting while loading, Input once the rows are ready, Failed after
        /// either load throws.
        /// </summary>
        public enum State
        {
            Input,
            Connecting,
            Failed
        }
    }
}
