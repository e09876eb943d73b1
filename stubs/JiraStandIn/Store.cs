/*
 * Part of the Jira stand-in (see README.md): what the server keeps in memory.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace JiraStandIn
{
    public class StoredIssue
    {
        public string Id;
        public string Key;
        public JObject Project;
        public JObject IssueType;
        public JObject Fields = new JObject();
        public List<StoredAttachment> Attachments = new List<StoredAttachment>();
    }

    public class StoredAttachment
    {
        public string Id;
        public string FileName;
        public string MimeType;
        public byte[] Content;
    }

    public class StoredLink
    {
        public string Id;
        public JObject Type;
        public string InwardKey;
        public string OutwardKey;
        public string Comment;
    }

    public class PluginFolder
    {
        public int Id;
        public string Name;
        public string Description;
        public PluginFolder Parent;
        public List<PluginFolder> Folders = new List<PluginFolder>();
        public List<string> IssueKeys = new List<string>();

        public JObject ToJson()
        {
            var folders = new JArray();
            foreach (var f in Folders)
            {
                folders.Add(f.ToJson());
            }
            return new JObject
            {
                ["id"] = Id,
                ["name"] = Name,
                ["description"] = Description,
                ["issues"] = new JArray(IssueKeys),
                ["folders"] = folders
            };
        }
    }
}
