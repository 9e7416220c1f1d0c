using BRAVATEC.Wrappers;
using PRIBEREN.NetMath;

namespace BRAVATEC.Wrappers
{
    /// <summary>
    /// Declares the type whose convert method fills region lists from native data.
    /// </summary>
    public class TypeConverter
    {
    }
}
