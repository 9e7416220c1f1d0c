using System.Collections.Generic;
using PRIBEREN.Model;
using PRIBEREN.NetMath;

namespace PRIBEREN.ViewModels.CommandVMs.Elements
{
  /// <summary>
  /// Surface made of one planar face, given with the normals of its edges.
  /// </summary>
  internal class SimpleElementSurface : BasicElementSurface
  {
    internal SimpleElementSurface(IPlanarSurface surface, IReadOnlyList<UnitVector3D> edgeNormals)
      : base(new[] { (surface, edgeNormals) })
    {
    }
  }
}
