// Stand-in for PRIBEREN.GeometryModel's surface data, as the IFC import dialog (010 IfcImportVM) uses it.
using PRIBEREN.GeometryModel.Reader;

using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.GeometryModel.Geometry
{
    /// <summary>
    /// The surfaces read from an IFC file per entity type, each as the coordinates of its
    /// triangles (x, y, z of every corner in turn).
    /// </summary>
    public class SurfaceData
    {
        public IDictionary<IfcObjectType, IList<double[]>> Surfaces { get; } = new Dictionary<IfcObjectType, IList<double[]>>();

        /// <summary>True when no surface was read.</summary>
        public bool Empty => Surfaces.Values.All(surfaces => surfaces.Count == 0);
    }
}
