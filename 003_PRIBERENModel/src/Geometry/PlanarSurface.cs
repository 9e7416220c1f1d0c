/*
 * Wraps a planar region and its normal as a surface that can compare itself with other surfaces
 * and test whether it borders a segment or another surface. All geometric work is delegated to
 * Region3D, with fixed tolerances. The id is write-once: a subclass assigns it, and reading it
 * before that throws. HashKey joins the region's vertex key with the normal's text.
 */
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using System;
using System.Linq;

namespace PRIBEREN.Model.Geometry
{
    public class PlanarSurface : IPlanarSurface
    {
        /// <summary>
        /// Fixed tolerance passed to both neighbour tests below.
        /// </summary>
        protected const double _FrameworkTolerance = 0.1;
        private SurfaceID _Id;

        /// <summary>
        /// Takes the normal from the region itself.
        /// </summary>
        public PlanarSurface(Region3D geometry)
            : this(geometry.Normal, geometry)
        { }

        public PlanarSurface(UnitVector3D normal, Region3D geometry)
        {
            this.Normal = normal;
            this.Geometry = geometry;
        }

        /// <summary>
        /// Reading throws until a subclass assigns the id, and assigning a second time also throws.
        /// </summary>
        public SurfaceID Id
        {
            get
            {
                if (_Id == null) throw new InvalidOperationException("Surface doesn't belong to an ElementFramework");
                return _Id;
            }
            protected set
            {
                if (_Id != null) throw new InvalidOperationException("Cannot overwrite id");
                _Id = value;
            }
        }
        public Region3D Geometry { get; private set; }
        public UnitVector3D Normal { get; }
        public virtual bool IsStatic => true;
        /// <summary>
        /// The vertex key depends on which vertex each loop starts at, so the same outline started
        /// at a different vertex gives a different key.
        /// </summary>
        public string HashKey => this.Geometry.GetVertexKey() + " N:" + this.Normal.ToString();

        /// <summary>
        /// A surface compared with itself matches before any tolerance check. Otherwise the normals
        /// and then the regions are compared at 1e-06, and the region test checks only the outer
        /// loop and the hole count.
        /// </summary>
        public bool IsEqualTo(IPlanarSurface other)
        {
            if (other == null)
                return false;
            if (this == other)
                return true;
            if (!this.Normal.Equals(other.Normal, 1e-06))
                return false;
            return this.Geometry.Equals(other.Geometry, 1e-06);
        }

        public bool IsNeighbour(LineSegment3D lSegment, out GlassAlignment side)
        {
            return this.Geometry.IsNeighbour(lSegment, out side, _FrameworkTolerance);
        }
        public bool IsNeighbour(IPlanarSurface iSurface)
        {

            return this.Geometry.IsNeighbour(iSurface.Geometry, _FrameworkTolerance);

        }

        /// <summary>
        /// True when some cyclic rotation of the other outer loop matches this one's edge lengths;
        /// here the tolerance applies to lengths only.
        /// </summary>
        public bool IsSimilarTo(IPlanarSurface other, double tolerance)
        {
            return this.Geometry.FindSimilarStartIndices(other.Geometry, tolerance).Any();
        }
    }
}
