/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
using PRIBEREN.NetMath;

namespace BRAVATEC.Wrappers
{
    public class InterfaceGeomUtils
    {
        public InterfaceGeomUtils()
        {

        }
    }
}
