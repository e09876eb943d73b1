using System;
using System.Collections.Generic;

namespace ReqPro2RequirementsContracts
{
    /// <summary>
    /// a folder of the requirements plugin's tree
    /// </summary>
    public class Folder
    {
        /// <param name="parent">the folder above, or null for the tree's root</param>
        /// <param name="name">name of the folder</param>
        public Folder(Folder parent, string name)
        {
            Name = name;
            Parents = parent == null ? new List<string>() : new List<string>(parent.Parents);
        }

        /// <summary>
        /// id of the folder, 0 for the tree's root
        /// </summary>
        public int Id { get; set; }

        public int ParentId { get; set; }

        public string Name { get; private set; }

        /// <summary>
        /// names of the folders above, from the tree's root down
        /// </summary>
        public List<string> Parents { get; private set; }
    }

    /// <summary>
    /// a failure while building a plugin folder
    /// </summary>
    public class FolderException : Exception
    {
        public FolderException(Folder folder, string message, Exception inner) : base(message, inner)
        {
            Folder = folder;
        }

        public Folder Folder { get; private set; }
    }

    /// <summary>
    /// a failure while linking an issue
    /// </summary>
    public class LinkingException : Exception
    {
        public LinkingException(string entity, Exception inner) : base(entity, inner)
        {
            Entity = entity;
        }

        /// <summary>
        /// what was being linked
        /// </summary>
        public string Entity { get; private set; }
    }
}
