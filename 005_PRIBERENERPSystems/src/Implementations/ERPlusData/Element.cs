/*
 * Abstract base that gives every serialized ERP element a label, which is written as an XML
 * attribute.
 */
using PRIBEREN.Model;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    public abstract class Element
    {
        [XmlAttributeAttribute()]
        public string label
        {
            get;
            set;
        }

        protected Element()
        {
        }
    }
}
