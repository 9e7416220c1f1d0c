namespace PRIBEREN.ViewModels.CommandVMs.Elements {
  using System.Collections.Generic;
  using System.Linq;

  using Model;
  using Model.Geometry;
  using NetMath;

  /// <summary>
  /// Encapsulates all known information about the surface underneath an element.
  /// </summary>
  public class BasicElementSurface : ElementSurface {

    public static BasicElementSurface TryCreate(IElementFramework framework, IReadOnlyCollection<IPlanarSurface> surfaces) {
      try {
        // The framework is asked for normals lazily inside Create. A PriberenException thrown by
        // any one surface turns the whole result into null, not a partial surface.
        return Create(surfaces.Select(s => (s, framework.GetSegmentNormals(s))));
      } catch (PriberenException) {
        return null;
      }
    }

    public static BasicElementSurface TryCreate(IElementFramework framework, IPlanarSurface surface) {
      if (surface == null) { return null; }

      try {
        var normals = framework.GetSegmentNormals(surface);
        // Built directly as SimpleElementSurface, so a single surface never goes through Create.
        return new SimpleElementSurface(surface, normals);
      } catch (PriberenException) {
        return null;
      }
    }

    /// <summary>
    /// Surfaces whose normals cannot be computed are skipped, so the list can be shorter than the
    /// input or even empty.
    /// </summary>
    public static List<BasicElementSurface> CreateMany(IElementFramework framework, IReadOnlyCollection<IPlanarSurface> surfaces) {
      var ret = new List<BasicElementSurface>();
      foreach (var surface in surfaces) {
        var element = TryCreate(framework, surface);
        if (element != null) {
          ret.Add(element);
        }
      }
      return ret;
    }

    /// <summary>
    /// Creates BasicElementSurface from a given list of surfaces, and the corresponding normals
    ///
    /// If given list has more than one element (meaning that this surface is in fact
    /// a composition of existing surfaces) CombinedElementSurface is used, otherwise, SimpleElementSurface
    /// will pe used.
    /// </summary>
    public static BasicElementSurface Create(IEnumerable<(IPlanarSurface, IReadOnlyList<UnitVector3D>)> surfaces) {
      // The sequence may be enumerated several times here. A deferred query, such as the one from
      // TryCreate, reruns its projection and calls GetSegmentNormals again on each pass.
      if (surfaces == null || !surfaces.Any()) {
        return null;
      }
      if (surfaces.Count() == 1) {
        return new SimpleElementSurface(surfaces.First().Item1, surfaces.First().Item2);
      }
      return new CombinedElementSurface(surfaces);
    }

    protected BasicElementSurface(IEnumerable<(IPlanarSurface, IReadOnlyList<UnitVector3D>)> surfaces)
      : base(surfaces) {
    }

    /// <summary>
    /// Represents a canonical axis in which to construct the element (width direction for a floor or thickness for a wall)
    /// </summary>
    public Axis BaseAxis { get; set; }

    /// <summary>
    /// Represents a second canonical axis to construct the element (height direction for a floor or wall)
    /// </summary>
    public Axis OtherAxis { get; set; }
  }


}
