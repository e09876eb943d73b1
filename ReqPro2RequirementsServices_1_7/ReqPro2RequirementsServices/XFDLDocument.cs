using System;
using System.Collections.Generic;
using ReqPro1_7;

namespace ReqPro2RequirementsServices
{
    /// <summary>
    /// Reads a requirement's place in the hierarchy and its text history. Revision "10.0" is the
    /// requirement's original text, revision "20.0" its most recent one.
    /// </summary>
    class XFDLDocument
    {
        private static readonly XFDLDocument _instance = new XFDLDocument();

        public static XFDLDocument Instance()
        {
            return _instance;
        }

        /// <summary>
        /// the requirement's texts, the original first, or null when it has no text history
        /// </summary>
        public List<string> RequirementParentNode(ReqPro1_7.Requirement req)
        {
            var texts = new List<string>();
            foreach (Revision revision in req.Revisions)
            {
                texts.Add(revision.Text);
            }
            return texts.Count == 0 ? null : texts;
        }

        /// <summary>
        /// the text of a revision: "10.0" the original, "20.0" the most recent
        /// </summary>
        public string RequirementStatements(List<string> node, string revision)
        {
            if (node == null)
            {
                throw new ArgumentException("node");
            }
            switch (revision)
            {
                case "10.0":
                    return node[0];
                case "20.0":
                    return node[node.Count - 1];
                default:
                    throw new ArgumentException("revision");
            }
        }

        /// <summary>
        /// the tags of the requirements above, the parent first
        /// </summary>
        public List<string> RequirementParentIdList(ReqPro1_7.Requirement req)
        {
            var tags = new List<string>();
            for (var parent = req.Parent; parent != null; parent = parent.Parent)
            {
                tags.Add(parent.Tag);
            }
            return tags;
        }

        /// <summary>
        /// the tags of the requirements above, the parent first, separated by spaces
        /// </summary>
        public string RequirementParentStringIdList(ReqPro1_7.Requirement req)
        {
            return string.Join(" ", RequirementParentIdList(req));
        }
    }
}
