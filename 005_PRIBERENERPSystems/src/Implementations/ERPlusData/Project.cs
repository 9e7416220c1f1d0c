/*
 * A project node that adds nested project parts, each itself a Project, to the groups and articles
 * it inherits from Node.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    public class Project : Node
    {
        public Project() : base()
        {
            SubProjects = new List<Project>();
        }

        [XmlElement("PROJECTPART")]
        public List<Project> SubProjects
        {
            get;
            set;
        }
    }
}
