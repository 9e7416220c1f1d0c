/*
 * Units for a piece's quantity, written into XML by member name, for example unit="qmeter".
 */
using System.Xml.Serialization;

namespace PRIBEREN.ERPSystems.Implementations.ERPlusData
{
    /**
     * ERPItem piece unit
     **/
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum PIECEUnit
    {
        piece = 0,
        meter = 1,
        qmeter = 2,
        ml = 3,
    }
}
