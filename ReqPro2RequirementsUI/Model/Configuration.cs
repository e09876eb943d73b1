/*
 * Holds the setup state across steps: the issue tracker connection and project, the ReqPro
 * connection and opened project, the type and attribute mappings, the link types and tag fields,
 * flags that record which lists are loaded, and the migration errors. Most setters also copy the
 * chosen item's name into PredefinedValues. That object is a name-only Predefined whose mapping
 * lists use the XML-named pair classes at the end of the class. App creates the ReqPro application
 * lazily, and ResetApp drops it so that the next read tries again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ReqPro2RequirementsContracts;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.Data;
using System.Xml.Serialization;
using System.Xml;
using ReqPro2RequirementsUI.ReqProServices;

namespace ReqPro2RequirementsUI.Model
{
    public class Configuration {

        /// <summary>
        /// null means the application is not created yet or could not be created. App retries on
        /// every read while it stays null.
        /// </summary>
        private Application app;
        private string jira_url;
        private string jira_user;
        private Client client;
        private dotNETApiForJiraLib.Jira.Data.Project selectedProject;
        private string jiraProjectName;
        private CatalogItem selectedReqProItem;
        private string reqProProjectName;
        private string userNameReqPro;
        /// <summary>
        /// Kept only here. Predefined has no member for it, so it never reaches PredefinedValues.
        /// </summary>
        private string passwordReqPro;
        private ReqPro2RequirementsContracts.Project openedProject;

        /// <summary>
        /// Name-only copy of the selections. Every string starts empty and every list starts empty
        /// rather than null, so the setters below can Clear and Add without checks.
        /// </summary>
        [Serializable]
        public class Predefined
        {
            public string jira_url { get; set; }
            public string jira_user { get; set; }
            public string jira_project { get; set; }

            public string reqpro_project { get; set; }
            public string reqpro_user { get; set; }

            public List <ReqTypeNameToIssueTypeName> reqtypes { get; set; }
            public List <DocTypeNameToIssueTypeName> doctypes { get; set; }
            public string linktype { get; set; }
            public string child { get; set; }
            public string tagfield { get; set; }
            public string doctag { get; set; }
            public List <ReqAttrNameToFieldName> reqattributes{ get; set; }
            public Predefined() 
            {
                reqtypes = new List <ReqTypeNameToIssueTypeName>();
                doctypes = new List <DocTypeNameToIssueTypeName>();
                reqattributes = new List <ReqAttrNameToFieldName>();
                jira_url = string.Empty;
                jira_user = string.Empty;
                jira_project = string.Empty;
                reqpro_project = string.Empty;
                reqpro_user = string.Empty; 
                linktype = string.Empty;
                child = string.Empty;
                tagfield = string.Empty;
                doctag = string.Empty;                
            }
        }
        public Predefined PredefinedValues { get; set; }
        public string savingPath { get; set; }

        /// <summary>
        /// PredefinedValues is built first because the setters copy into it. The constructor sets
        /// everything else through fields, bypassing those setters, so the copy keeps its empty
        /// defaults. OpenedProject does go through its setter, which copies nothing for null.
        /// </summary>
        public Configuration() {
            PredefinedValues = new Predefined();
            
            this.jira_url = string.Empty;
            this.jira_user = string.Empty;
            this.userNameReqPro = string.Empty;
            this.passwordReqPro = string.Empty;            
            this.selectedProject = null;            
            this.selectedReqProItem = null;  
            this.selectedField = null;
            this.selectedLinkType = null;
            this.selectedChild = null;
            this.OpenedProject = null;
            this.reqTypesToIssueList = new List<ReqProTypeToIssueType>();
            this.reqAttrToFieldList = new List<ReqAttrToField>();
            this.docTypesToIssueList = new List<DocTypeToIssueType>();
            this.reqTypeList = new List<ReqPro2RequirementsContracts.ReqType>();
            this.docTypeList = new List<ReqPro2RequirementsContracts.DocType>();
            this.errorList = new List<ReportError>();
            this.client = null;
            this.gobalFields = null;

            // Every progress flag starts false. JiraConnectValid is not set here and keeps its
            // default of false.
            this.JiraProjectsLoaded = false;
            this.ReqProProjectsLoaded = false;
            this.ReqProConnectValid = false;
            this.ReqTypesLoaded = false;
            this.ReqIssueTypesLoaded = false;
            this.LinkTypesLoaded = false;
            this.TagFieldsLoaded = false;
            this.AttributesLoaded = false;
            this.FieldsLoaded = false;
            this.DocTypesLoaded = false;
            this.PredefinedFilesLoaded = false;

            this.usePredefined = false;
            this.savingChecked = false;
        }        
        
        /// <summary>
        /// Created on first read and then kept. The COM class is found by CLSID and created through
        /// Activator, first cast to the 1.7 interface. If anything in that attempt throws, it is
        /// tried again with a cast to the 1.6 interface.
        /// </summary>
        public Application App
        {
            get
            {
                if (app == null)
                {
                    try
                    {
                        // The explicit cast throws if the created object does not expose the 1.7
                        // interface, which sends control to the empty catch.
                        ReqPro1_7.Application reqPro17 = (ReqPro1_7.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("A9307E52-1C52-44D4-9FEF-8494A403FF46")));
                        app = new Application(Application.Version.ReqPro_1_7, reqPro17);
                    }
                    catch { }

                    if (app == null)
                    {
                        try
                        {
                            // Second attempt with the same CLSID and the 1.6 interface. A failure
                            // here is also swallowed.
                            ReqPro1_6.Application reqPro16 = (ReqPro1_6.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("A9307E52-1C52-44D4-9FEF-8494A403FF46")));
                            app = new Application(Application.Version.ReqPro_1_6, reqPro16);
                        }
                        catch
                        {
                        }
                    }
                }
                // null when neither attempt succeeded, so callers must check the result.
                return app;
            }
        }

        #region jira connection
        public bool JiraConnectValid { get; set; }
        /// <summary>
        /// Setting the value also copies it into PredefinedValues.jira_url. UserNameJira does the
        /// same for jira_user, and UserNameReqPro for reqpro_user.
        /// </summary>
        public string Url
        {
            get
            {
                return jira_url;
            }
            set
            {
                jira_url = value;
                PredefinedValues.jira_url = this.jira_url;
            }
        }

        public string UserNameJira
        {
            get
            {
                return jira_user;
            }
            set
            {
                jira_user = value;
                PredefinedValues.jira_user = this.jira_user;
            }
        }
        public Client Client
        {
            get
            {
                return client;
            }

            set
            {
                client = value;
            }
        }
        #endregion

        #region jira project
        public bool JiraProjectsLoaded { get; set; }
        public string JiraProjectName {
            get
            {             
                return jiraProjectName;
            }
            set
            {
                jiraProjectName = value;
            } 
        }
        /// <summary>
        /// A non-null project sets both JiraProjectName and PredefinedValues.jira_project to its
        /// Name in one chained assignment. Assigning null clears only the selection and leaves both
        /// names as they were.
        /// </summary>
        public dotNETApiForJiraLib.Jira.Data.Project SelectedProject
        {
            get
            {
                return selectedProject;
            }
            set
            {
                selectedProject = value;
                if (selectedProject != null)
                {
                    
                    PredefinedValues.jira_project = JiraProjectName = selectedProject.Name;               
                }
            }
        }
        #endregion

        #region reqpro project
        public bool ReqProProjectsLoaded { get; set; }
        public string ReqProProjectName{
            get
            {
                return reqProProjectName;
            }
            set
            {
                reqProProjectName = value;
            }     
        }
        /// <summary>
        /// A non-null item copies its Name into ReqProProjectName only.
        /// PredefinedValues.reqpro_project is filled by OpenedProject instead.
        /// </summary>
        public CatalogItem SelectedReqProItem
        {
            get
            {
                return selectedReqProItem;
            }
            set
            {
                selectedReqProItem = value;
                if (selectedReqProItem != null)
                {
                    ReqProProjectName = selectedReqProItem.Name;                    
                }
            }
        }
        #endregion

        #region reqpro connection
        public bool ReqProConnectValid { get; set; }
        public string UserNameReqPro
        {
            get
            {
                return userNameReqPro;
            }
            set
            {
                userNameReqPro = value;
                PredefinedValues.reqpro_user = userNameReqPro;
            }
        }
        public string PasswordReqPro
        {
            get
            {
                return passwordReqPro;
            }
            set
            {
                passwordReqPro = value;
            }
        }
        /// <summary>
        /// The stored ReqPro project name comes from the opened project. Assigning null leaves the
        /// earlier name in place.
        /// </summary>
        public ReqPro2RequirementsContracts.Project OpenedProject
        {
            get
            {
                return openedProject;
            }
            set
            {
                openedProject = value;
                if (openedProject != null)
                {
                    PredefinedValues.reqpro_project = openedProject.Name;                
                }
               
            }
        }
        #endregion

        #region reqpro requirement types
        public bool ReqTypesLoaded { get; set; }
        List<ReqPro2RequirementsContracts.ReqType> reqTypeList;
        public List<ReqPro2RequirementsContracts.ReqType> ReqTypeList
        {
            get
            {
                return reqTypeList;
            }
            set
            {
                reqTypeList = value;
            }
        }
        public bool ReqIssueTypesLoaded { get; set; }
        List<ReqProTypeToIssueType> reqTypesToIssueList;
        public List<ReqProTypeToIssueType> ReqTypesToIssueList
        {
            get
            {
                return reqTypesToIssueList;
            }
            // Rebuilds PredefinedValues.reqtypes from scratch: Clear, then one name pair per entry
            // in the same order. For example, two mappings give two reqtype entries. value, and
            // each entry's ReqType and IssueType, must be non-null. Otherwise the loop throws
            // after the backing field is already replaced and the stored list already cleared.
            set
            {
                reqTypesToIssueList = value;
                
                PredefinedValues.reqtypes.Clear();
               
                
                //Save predefined value                
                foreach (var t in value)
                {
                    var reqToJiraType = new ReqTypeNameToIssueTypeName();
                    reqToJiraType.ReqTypeName = t.ReqType.Name;
                    reqToJiraType.IssueTypeName = t.IssueType.Name;

                    PredefinedValues.reqtypes.Add(reqToJiraType);
                }
            }
        }

        public bool DocTypesLoaded { get; set; }
        List<ReqPro2RequirementsContracts.DocType> docTypeList;
        public List<ReqPro2RequirementsContracts.DocType> DocTypeList
        {
            get
            {
                return docTypeList;
            }
            set
            {
                docTypeList = value;
            }
        }
        List<DocTypeToIssueType> docTypesToIssueList;
        public List<DocTypeToIssueType> DocTypesToIssueList
        {
            get
            {
                return docTypesToIssueList;
            }
            // Same rebuild as ReqTypesToIssueList, using DocType.Name and IssueType.Name for
            // doctypes.
            set
            {
                docTypesToIssueList = value;
                PredefinedValues.doctypes.Clear();
                //Save predefined value     
                foreach (var t in value)
                {
                    var reqToJiraType = new DocTypeNameToIssueTypeName();
                    reqToJiraType.DocTypeName = t.DocType.Name;
                    reqToJiraType.IssueTypeName = t.IssueType.Name;

                    PredefinedValues.doctypes.Add(reqToJiraType);
                }                
            }
        }
        #endregion

        #region reqpro trace
        public bool LinkTypesLoaded { get; set; }
        IssueLinkType selectedLinkType;
        public IssueLinkType SelectedLinkTypeTrace
        {
            get
            {
                return selectedLinkType;
            }
            // Both link type setters copy Name, into linktype and child respectively. Assigning
            // null keeps the stored name.
            set
            {
                selectedLinkType = value;
                if (selectedLinkType != null)
                {
                    PredefinedValues.linktype = selectedLinkType.Name;
                }
            }
        }
        IssueLinkType selectedChild;
        public IssueLinkType SelectedChild
        {
            get
            {
                return selectedChild;
            }
            set
            {
                selectedChild = value;
                if (selectedChild != null)
                {
                    PredefinedValues.child = selectedChild.Name;
                }
            }
        }

        #endregion

        #region tag field
        public bool TagFieldsLoaded { get; set; }
        FieldsGlobal gobalFields;
        /// <summary>
        /// Not copied into PredefinedValues. Only the two selected fields below are.
        /// </summary>
        public FieldsGlobal GlobalFields
        {
            get
            {
                return gobalFields;
            }
            set
            {
                gobalFields = value;
            }
        }
        dotNETApiForJiraLib.Jira.Data.Field selectedField;
        public dotNETApiForJiraLib.Jira.Data.Field SelectedField
        {
            get
            {
                return selectedField;
            }
            // Stored by DisplayName into tagfield. SelectedDocument does the same into doctag. The
            // constructor never sets selectedDocument, so it starts null.
            set
            {
                selectedField = value;
                if (selectedField != null)
                {
                    PredefinedValues.tagfield = selectedField.DisplayName;
                }
            }
        }
        dotNETApiForJiraLib.Jira.Data.Field selectedDocument;
        public dotNETApiForJiraLib.Jira.Data.Field SelectedDocument
        {
            get
            {
                return selectedDocument;
            }
            set
            {
                selectedDocument = value;
                if (selectedDocument != null)
                {
                    PredefinedValues.doctag = selectedDocument.DisplayName;
                }
            }
        }
        #endregion

        #region reqattributes
        public bool AttributesLoaded { get; set; }
        public bool FieldsLoaded { get; set; }
        List<ReqAttrToField> reqAttrToFieldList;
        public List<ReqAttrToField> ReqAttrToFieldList
        {
            get
            {
                return reqAttrToFieldList;
            }
            // Rebuilds PredefinedValues.reqattributes from the list just assigned: each pair
            // stores Attr.Label and Field.DisplayName. A null list or a null Attr or Field throws
            // partway, after the stored list is cleared.
            set
            {
                this.reqAttrToFieldList = value;
                PredefinedValues.reqattributes.Clear();
                foreach (var item in reqAttrToFieldList)
                {
                    var reqToField = new ReqAttrNameToFieldName();

                    reqToField.ReqAttrName = item.Attr.Label;
                    reqToField.FieldName = item.Field.DisplayName;

                    PredefinedValues.reqattributes.Add(reqToField);
                }
            }
        }
        #endregion

        #region predefined
        /// <summary>
        /// Always reads true. The setter discards any value, so the false set in the constructor
        /// has no effect.
        /// </summary>
        public bool usePredefined
        {
            get { return true; }
            set { }
        }
        public bool savingChecked { get; set; }
        public bool PredefinedFilesLoaded { get; set; }
        #endregion

        #region migration errors
        List<ReportError> errorList;
        /// <summary>
        /// The constructor starts this as an empty list. The setter replaces the list rather than
        /// merging into it.
        /// </summary>
        public List<ReportError> ErrorList
        {
            get
            {
                return errorList;
            }
            set
            {
                errorList = value;
            }
        }
        #endregion

        /// <summary>
        /// Clears the cached application so that the next App read repeats the 1.7-then-1.6
        /// creation.
        /// </summary>
        public void ResetApp()
        {
            this.app = null;
        }        

        /// <summary>
        /// XmlType and XmlElement make XmlSerializer write this pair as a reqtype element with
        /// reqpro and jira children, both of them plain names.
        /// </summary>
        [Serializable]
        [XmlType("reqtype")]
        public class ReqTypeNameToIssueTypeName
        {
            [XmlElement("reqpro")]
            public string ReqTypeName { get; set; }
            [XmlElement("jira")]
            public string IssueTypeName { get; set; }
        }

        /// <summary>
        /// Same shape as the requirement type pair, written as a doctype element.
        /// </summary>
        [Serializable]
        [XmlType("doctype")]
        public class DocTypeNameToIssueTypeName
        {
            [XmlElement("reqpro")]
            public string DocTypeName { get; set; }
            [XmlElement("jira")]
            public string IssueTypeName { get; set; }
        }

        /// <summary>
        /// Same shape again, written as a reqattribute element that holds the attribute label and
        /// the field display name.
        /// </summary>
        [Serializable]
        [XmlType("reqattribute")]
        public class ReqAttrNameToFieldName
        {
            [XmlElement("reqpro")]
            public string ReqAttrName { get; set; }
            [XmlElement("jira")]
            public string FieldName { get; set; }
        }
    }
}
