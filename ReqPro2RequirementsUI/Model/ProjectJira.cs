/*
 * Wraps a Jira library Project for display; Name reads the project's Name on each access, is empty
 * when none is set, and ToString prefixes it with "Name : ".
 */
using dotNETApiForJiraLib.Jira.Data;

namespace ReqPro2RequirementsUI.Model
{
    class ProjectJira
    {
        private string name;
        public string Name
        {
            get => project == null ? name = string.Empty : name = project.Name;
            set { }
        }

        public Project Project
        {
            get => project;
            set => project = value;
        }

        private Project project;

        public ProjectJira(Project project)
        {
            this.project = project;
        }

        public override string ToString()
        {
            return "Name : " + Name;
        }
    }
}
