/*
 * Wraps a FileInfo for display: Name gives the file name with extension and Path the full path,
 * both read from the FileInfo on each access and empty when it is null; ToString returns Path.
 */
using System.IO;

namespace ReqPro2RequirementsUI.Model
{
    class File
    {
        private string name;
        public string Name
        {
            get => file == null ? name = string.Empty : name = file.Name;
            set { }
        }

        private string path;
        public string Path
        {
            get => file == null ? path = string.Empty : path = file.FullName;
            set { }
        }

        public FileInfo FileInfo
        {
            get => file;
            set => file = value;
        }

        FileInfo file;

        public File(FileInfo file)
        {
            this.file = file;
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
