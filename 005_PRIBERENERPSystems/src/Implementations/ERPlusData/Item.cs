/*
 * Shared base for the piece, plate and profile records. It holds their common descriptive fields
 * as string XML attributes and links each record to the model part it came from.
 */
using PRIBEREN.Model;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    /**
     * Common element base class
     */
    public abstract class Item : Element, IERPItem
    {
        [XmlAttributeAttribute()]
        public string item
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string position
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string material
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string weight
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string drawing
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string amount
        {
            get;
            set;
        }

        /// <summary>
        /// Excluded from the XML. Only code in this assembly can set it, so the link to the source
        /// part never reaches the output.
        /// </summary>
        [XmlIgnore]
        public IPart Source
        {
            get; internal set;
        }

        protected Item()
        {
        }
    }
}
