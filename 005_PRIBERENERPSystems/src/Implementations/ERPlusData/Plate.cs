/*
 * A flat article record whose width, height, depth, area and color are kept as strings, with
 * machinings written as MACHINING children.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    /**
     * ERPItem plate
     **/
    public class Plate : Item
    {
        public Plate()
        {
            // Defaults are amount "1" and unit "piece". Here unit is free text, so any value is
            // written exactly as given.
            amount = "1";
            unit = "piece";
            Machinings = new List<Machining>();
        }

        /// <summary>
        /// Uses the same MACHINING child layout as Piece and Profile.
        /// </summary>
        [XmlElement("MACHINING")]
        public List<Machining> Machinings
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string width
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string height
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string depth
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string color
        {
            get;
            set;
        }

        /// <summary>
        /// Stored separately from width and height; nothing in this class computes it from them.
        /// </summary>
        [XmlAttributeAttribute()]
        public string area
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string unit
        {
            get;
            set;
        }
    }
}
