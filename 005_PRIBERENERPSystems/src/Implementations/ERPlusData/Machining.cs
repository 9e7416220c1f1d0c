/*
 * Describes one machining step on an article, serialized as a MACHINING element with type, label,
 * amount and unit as attributes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    /**
    * als MACHINING
    */
    public class Machining
    {
        /// <summary>
        /// Because the XML type is anonymous, values are written by member name, for example
        /// unit="meter", with no separate schema type.
        /// </summary>
        [System.SerializableAttribute()]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public enum MACHININGUnit
        {
            piece = 0,
            meter = 1,
            degree = 2
        }

        /// <summary>
        /// These values match the DefaultValue attributes, so the serializer leaves out amount and
        /// unit until they change. Reading XML that lacks them keeps these values.
        /// </summary>
        public Machining()
        {
            amount = "1";
            unit = MACHININGUnit.piece;
        }

        /**
         * als type
         * RELEVANTE Werte sind WORKINGS SURFACING
         */
        [XmlAttributeAttribute()]
        public string type
        {
            get;
            set;
        }

        /**
         * als label
         */
        [XmlAttributeAttribute()]
        public string label
        {
            get;
            set;
        }

        /**
         * als quantity
         */
        [XmlAttributeAttribute()]
        [DefaultValue("1")]
        public string amount
        {
            get;
            set;
        }

        /**
         * vertreten durch quantity
         */
        [XmlAttributeAttribute()]
        [DefaultValue(MACHININGUnit.piece)]
        public MACHININGUnit unit
        {
            get;
            set;
        }
    }
}
