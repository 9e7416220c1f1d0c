/*
 * An article counted in units, with its own machinings and a color. Unlike plate and profile, its
 * unit is a typed enum.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    /**
     * ERPItem piece
     **/
    public class Piece : Item
    {
        public Piece()
        {
            // Defaults are one piece and no machinings. Since unit has no DefaultValue, it is
            // always written.
            amount = "1";
            unit = PIECEUnit.piece;
            Machinings = new List<Machining>();
        }

        [XmlElement("MACHINING")]
        public List<Machining> Machinings
        {
            get;
            set;
        }

        /**
         * als pattern
         */
        [XmlAttributeAttribute()]
        public string color
        {
            get;
            set;
        }

        /**
         * als vertreten  durch squantity
         */
        [XmlAttributeAttribute()]
        public PIECEUnit unit
        {
            get;
            set;
        }
    }
}
