/*
 * Wraps a contracts CatalogItem as a project for display; the constructor stores it through the
 * Project setter, and Name and ToString read its Name each time, giving empty text when it is
 * null.
 */
using ReqPro2RequirementsContracts;

namespace ReqPro2RequirementsUI.Model
{
   class ProjectReqPro
    {
        private string name;
        public string Name
        {
            get => project == null ? name = string.Empty : name = project.Name;
            set { }
        }

        public CatalogItem Project
        {
            get => project;
            set => project = value;
        }

        private CatalogItem project;

        public ProjectReqPro(CatalogItem project)
        {
            this.Project = project;
        }

        public override string ToString()
        {
            return "Name : " + Name;
        }
    }
}
