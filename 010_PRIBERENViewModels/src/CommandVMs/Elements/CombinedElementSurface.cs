/*
 * Builds a surface from a sequence of planar surfaces, each paired with its edge normals, turning
 * the sequence into a list before handing it to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model;
using SystemAlias = System;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.GeometryModel;
using PRIBEREN.NetMath;

namespace PRIBEREN.ViewModels.CommandVMs.Elements
{
  internal class CombinedElementSurface: BasicElementSurface
  {
    internal CombinedElementSurface(IEnumerable<(IPlanarSurface surface, IReadOnlyList<UnitVector3D> edgeNormals)> surfaces) : base(surfaces.ToList())
    {
    }
  }
}
