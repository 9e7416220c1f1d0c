/*
 * Declares the read contract for a surface: its normal, id, 3D region and hash key, plus equality
 * and neighbour tests. It also declares a surface collection that exposes a first normal.
 */
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    public interface ISurface 
    {
        bool IsEqualTo(ISurface surface);
        UnitVector3D Normal { get; }
        SurfaceID Id { get; }
        Region3D Geometry { get; }
        string HashKey { get; }
        bool IsNeigbour(LineSegment3D lSegment);
    }

    public interface ISurfaces : System.Collections.Generic.ICollection<ISurface>
    {
        UnitVector3D FirstNormal { get;  }
    }
}
