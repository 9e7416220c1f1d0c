/*
 * Base for containers that hold groups and the three article kinds. Each list is written as
 * repeated child elements directly under the parent, with no wrapper element.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    public abstract class Node : Element
    {
        /// <summary>
        /// The lists start empty so callers can add without null checks, and an empty list writes
        /// no elements.
        /// </summary>
        public Node()
        {
            Pieces = new List<Piece>();
            Plates = new List<Plate>();
            Profiles = new List<Profile>();
            Groups = new List<Group>();
        }

        [XmlElement("GROUP")]
        public List<Group> Groups
        {
            get;
            set;
        }

        [XmlElement("PIECE")]
        public List<Piece> Pieces
        {
            get;
            set;
        }

        [XmlElement("PLATE")]
        public List<Plate> Plates
        {
            get;
            set;
        }

        [XmlElement("PROFILE")]
        public List<Profile> Profiles
        {
            get;
            set;
        }
    }
}
