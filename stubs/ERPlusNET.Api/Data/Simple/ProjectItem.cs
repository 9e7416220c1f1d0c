// Stand-in for ERPlus's project record (ERPlusNET.Data.Simple.ProjectItem).
namespace ERPlusNET.Data.Simple
{
    public class ProjectItem
    {
        internal ProjectItem(string projectNumber, string projectName, bool completed)
        {
            ProjectNumber = projectNumber;
            ProjectName = projectName;
            Completed = completed;
        }

        public string ProjectNumber { get; }

        public string ProjectName { get; }

        public bool Completed { get; }
    }
}
