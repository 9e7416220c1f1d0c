using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.LogiKal.Utils
{
    /// <summary>
    /// One machining of a bar part; Type tells which points and sizes are set.
    /// </summary>
    public interface ILogiMachining
    {
        string Type { get; }
        Point3D P0 { get; }
        Point3D P1 { get; }
        Point3D P2 { get; }
        Point3D P3 { get; }
        Millimeter Diameter { get; }
        Millimeter Width { get; }
        Millimeter Height { get; }
        Millimeter CornerRadius { get; }
    }
}
