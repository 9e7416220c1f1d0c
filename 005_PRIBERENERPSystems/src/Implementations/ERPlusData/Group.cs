/*
 * A group node that can nest further groups and articles, and is written with amount and unit
 * attributes.
 */
using PRIBEREN.Model;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    public class Group : Node
    {
        public Group()
        {
            // With these defaults, an unchanged group is written with amount "1" and unit "piece".
            amount = "1";
            unit = "piece";
        }

        [XmlAttributeAttribute()]
        public string amount
        {
            get;
            set;
        }

        /**
         * als vertreten  durch squantity und ist "piece"
         */
        [XmlAttributeAttribute()]
        public string unit
        {
            get;
            set;
        }
    }
}
