/*
 * A flat surface in 3D with region geometry, an ID, a normal, a hash key and a static flag. It
 * compares itself with other surfaces exactly or within a tolerance, and tests whether a 3D
 * segment or another surface lies next to it; the segment test also reports the side.
 */
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    public interface IPlanarSurface
    {
        Geometry.Region3D Geometry { get; }
        SurfaceID Id { get; }
        /// <summary>Vertices and normal as text: changes when the surface's geometry does.</summary>
        string HashKey { get; }
        bool IsEqualTo(IPlanarSurface other);
        bool IsNeighbour(LineSegment3D lSegment, out GlassAlignment side);
        bool IsNeighbour(IPlanarSurface iSurface);
        bool IsSimilarTo(IPlanarSurface other, double tolerance);
        bool IsStatic { get; }
        UnitVector3D Normal { get; }
    }
}
