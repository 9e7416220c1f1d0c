/*
 * Top-level container passed to the ERP interface, made of version and created attributes plus one
 * PROJECT element per project.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    public class PROJECTS : IERPProject
    {
        [XmlAttributeAttribute()]
        public string version
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string created
        {
            get;
            set;
        }

        [XmlElement("PROJECT")]
        public List<Project> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with an empty project list, which serializes to no PROJECT elements.
        /// </summary>
        public PROJECTS()
        {
            Items = new List<Project>();
        }
    }
}
