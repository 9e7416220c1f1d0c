/*
 * A profile article record with its length, inner and outer colors and machinings. Everything
 * except the machinings is text written as XML attributes.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    /**
     * ERPItem profile
     **/
    public class Profile : Item
    {
        public Profile()
        {
            // Defaults are amount "1", unit "piece" and an empty machining list. As in Plate, unit
            // is free text.
            amount = "1";
            unit = "piece";
            Machinings = new List<Machining>();
        }

        [XmlElement("MACHINING")]
        public List<Machining> Machinings
        {
            get;
            set;
        }

        /// <summary>
        /// Length is kept as a string; no unit or number format is enforced here.
        /// </summary>
        [XmlAttributeAttribute()]
        public string length
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string innercolor
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string outercolor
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
