using System;
using System.Collections.Generic;
using dotNETApiForJiraLib.Jira.CreateData;

namespace ReqPro2RequirementsContracts
{
    /// <summary>
    /// what the import made of a requirement, and what failed
    /// </summary>
    public class ImportResult
    {
        public ImportResult(ReqInfo info)
        {
            if (info == null)
            {
                throw new ArgumentException("info");
            }
            Info = info;
            LinkErrors = new List<LinkingException>();
            TreeErrors = new List<Exception>();
        }

        public ReqInfo Info { get; private set; }

        public CreateIssueResult Issue { get; set; }

        public Exception CreateError { get; set; }

        public List<LinkingException> LinkErrors { get; private set; }

        public List<Exception> TreeErrors { get; private set; }

        /// <summary>
        /// name of the root package that the package tree is built from
        /// </summary>
        public string RootPackageName { get; set; }

        /// <summary>
        /// the ReqPro package that becomes the top plugin folder
        /// </summary>
        public object Package { get; set; }

        /// <summary>
        /// the plugin folder that the top folder is created in
        /// </summary>
        public Folder Folder { get; set; }
    }

    /// <summary>
    /// what the import made of a document, and what failed
    /// </summary>
    public class ImportDocResult
    {
        public ImportDocResult(DocInfo info)
        {
            if (info == null)
            {
                throw new ArgumentException("info");
            }
            Info = info;
            LinkErrors = new List<LinkingException>();
            TreeErrors = new List<Exception>();
        }

        public DocInfo Info { get; private set; }

        public CreateIssueResult Issue { get; set; }

        public Exception CreateError { get; set; }

        public Exception DocumentError { get; set; }

        public List<LinkingException> LinkErrors { get; private set; }

        public List<Exception> TreeErrors { get; private set; }
    }

    /// <summary>
    /// told of each requirement imported or linked; the import stops when it should not continue
    /// </summary>
    public interface IImported
    {
        void Importing(ImportResult import);

        bool ShouldContinue();
    }

    /// <summary>
    /// told of each document imported; the import stops when it should not continue
    /// </summary>
    public interface IImportedDoc
    {
        void Importing(ImportDocResult import);

        bool ShouldContinue();
    }

    /// <summary>
    /// told of each plugin folder created; the import stops when it should not continue
    /// </summary>
    public interface IImportedFolder
    {
        void Importing(Folder folder);

        bool ShouldContinue();
    }
}
