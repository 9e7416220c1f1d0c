/*
 * Builds a hollow rectangular profile with rounded outer and inner corners from width, height,
 * thickness and two radii, and recognises such a profile in existing geometry. The
 * parameter-driven override converts every parameter to centimetres and passes them to the private
 * builder. The builder writes the segment list, bounding box, insertion points and dimensions into
 * the inherited fields. Edits are guarded by the validators that GetValidators picks for each
 * parameter. TryCreate works the other way: it checks a sixteen-segment list against Constraints,
 * reads radii, width, height and thickness back off fixed segment indices, and returns a new
 * profile or null when anything does not fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
  internal class RectangleHollowProfileRounded : RectangleHollowProfile
  {
    /// <summary>
    /// Registers the two radius parameters on top of the base subtype setup, with defaults of 1 mm
    /// for the inner radius and 4 mm for the outer radius.
    /// </summary>
    internal RectangleHollowProfileRounded()
      : base(ParametricProfileSubType.Rounded)
    {
      Add(_InnerRadius, new Millimeter(1.0));
      Add(_OuterRadius, new Millimeter(4.0));
    }


    /// <summary>
    /// Takes all lengths in centimetres, with the bottom-left outer corner at the origin. It emits
    /// the outer loop as segments 0–7 and the inner loop as 8–15, each alternating line and arc, so
    /// the order matches Pattern and the indices TryCreate reads. Both loops start on the left edge
    /// going up and turn clockwise.
    /// </summary>
    void CalculateGeometry(double width, double height, double innerRadius, double outerRadius, double thickness)
    {
      // outer contour
      const double left = 0.0;
      // Straight outer edges stop one outer radius short of each corner; for width 10, height 6
      // and radius 1, the left edge runs from (0,1) to (0,5) and the top edge from (1,6) to (9,6).
      double left_out = outerRadius;
      double right_out = width - outerRadius;
      double right = width;
      const double bottom = 0.0;
      double bottom_out = outerRadius;
      double top_out = height - outerRadius;
      double top = height;

      var outer_BL = new Point2D(left, bottom_out);
      var outer_TL = new Point2D(left, top_out);
      var outer_TLa = new Point2D(left_out, top);
      var outer_TRa = new Point2D(right_out, top);
      var outer_TR = new Point2D(right, top_out);
      var outer_BR = new Point2D(right, bottom_out);
      var outer_BRa = new Point2D(right_out, bottom);
      var outer_BLa = new Point2D(left_out, bottom);

      var outer_BLa_center = new Point2D(left_out, bottom_out);
      var outer_TLa_center = new Point2D(left_out, top_out);
      var outer_TRa_center = new Point2D(right_out, top_out);
      var outer_BRa_center = new Point2D(right_out, bottom_out);

      // Each quarter arc starts at the angle pointing back to the previous straight edge and
      // sweeps -π/2 clockwise; the top-left arc centred at (1,5) goes from angle π, the point
      // (0,5), to π/2, the point (1,6).
      var outerTopLeftArc = new Arc2D(outer_TLa_center, outerRadius, Math.PI, -Math.PI/2);
      var outerTopRightArc = new Arc2D(outer_TRa_center, outerRadius, Math.PI/2, -Math.PI/2);
      var outerBottomRightArc = new Arc2D(outer_BRa_center, outerRadius, 0, -Math.PI/2);
      var outerBottomLeftArc = new Arc2D(outer_BLa_center, outerRadius, Math.PI*3/2, -Math.PI/2);
      // inner contour
      double left_in = thickness;
      double leftRad_in = thickness + innerRadius;
      double rightRad_in = width - thickness - innerRadius;
      double right_in = width - thickness;
      double bottom_in = thickness;
      double bottomRad_in = thickness + innerRadius;
      double topRad_in = height - thickness - innerRadius;
      double top_in = height - thickness;

      var inner_BL = new Point2D(left_in, bottomRad_in);
      var inner_TL = new Point2D(left_in, topRad_in);
      var inner_TLa = new Point2D(leftRad_in, top_in);
      var inner_TRa = new Point2D(rightRad_in, top_in);
      var inner_TR = new Point2D(right_in, topRad_in);
      var inner_BR = new Point2D(right_in, bottomRad_in);
      var inner_BRa = new Point2D(rightRad_in, bottom_in);
      var inner_BLa = new Point2D(leftRad_in, bottom_in);

      var inner_BLa_center = new Point2D(leftRad_in, bottomRad_in);
      var inner_TLa_center = new Point2D(leftRad_in, topRad_in);
      var inner_TRa_center = new Point2D(rightRad_in, topRad_in);
      var inner_BRa_center = new Point2D(rightRad_in, bottomRad_in);
      var innerTopLeftArc = new Arc2D(inner_TLa_center, innerRadius, Math.PI, -Math.PI / 2);
      var innerTopRightArc = new Arc2D(inner_TRa_center, innerRadius, Math.PI / 2, -Math.PI / 2);
      var innerBottomRightArc = new Arc2D(inner_BRa_center, innerRadius, 0, -Math.PI / 2);
      var innerBottomLeftArc = new Arc2D(inner_BLa_center, innerRadius, Math.PI * 3 / 2, -Math.PI / 2);

      // Segment order is load-bearing: TryCreate reads arcs at indices 1 and 9 and lines at 0 and
      // 8, and Constraints refer to segments by these positions.
      _Geometry = new List<ISegment2D>
                  {
                    // outer contour
                    new LineSegment2D(outer_BL, outer_TL),
                    outerTopLeftArc,
                    new LineSegment2D(outer_TLa, outer_TRa),
                    outerTopRightArc,
                    new LineSegment2D(outer_TR, outer_BR),
                    outerBottomRightArc,
                    new LineSegment2D(outer_BRa, outer_BLa),
                    outerBottomLeftArc,
                    // inner contour
                    new LineSegment2D(inner_BL, inner_TL),
                    innerTopLeftArc,
                    new LineSegment2D(inner_TLa, inner_TRa),
                    innerTopRightArc,
                    new LineSegment2D(inner_TR, inner_BR),
                    innerBottomRightArc,
                    new LineSegment2D(inner_BRa, inner_BLa),
                    innerBottomLeftArc
                  };
      // The box starts as the bare profile rectangle; the dimension boxes are merged in only at
      // the end.
      var min = new Point2D(left, bottom);
      var max = new Point2D(right, top);
      _Bounds = new BBox2D();
      _Bounds.Add(min);
      _Bounds.Add(max);

      // Because min is the origin, these come out as width/2 and height/2.
      var halfWidth = (max.X + min.X)/2;
      var halfHeight = (max.Y + min.Y)/2;
      _InsertionPoints = new Dictionary<InsertPosition, Point2D>
                         {
                           {InsertPosition.BottomLeft, new Point2D(left, bottom)},
                           {InsertPosition.CenterLeft, new Point2D(left, halfHeight)},
                           {InsertPosition.TopLeft, new Point2D(left, top)},
                           {InsertPosition.BottomCenter, new Point2D(halfWidth, bottom)},
                           {InsertPosition.Center, new Point2D(halfWidth, halfHeight)},
                           {InsertPosition.TopCenter, new Point2D(halfWidth, top)},
                           {InsertPosition.BottomRight, new Point2D(right, bottom)},
                           {InsertPosition.CenterRight, new Point2D(right, halfHeight)},
                           {InsertPosition.TopRight, new Point2D(right, top)}
                         };

      // Every SetDimension call is given the profile-only box, since the returned dimension boxes
      // are merged into _Bounds only after all five have been placed.
      var boxHorizontal = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down,
                                       new Point2D(left, bottom), new Point2D(right, bottom), _Bounds);
      var boxVertical = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, new Point2D(left, bottom),
                                     new Point2D(left, top), _Bounds);
      // Thickness is dimensioned across the right wall at mid-height, from the inner right edge to
      // the outer one.
      var boxThickness = SetDimension(_Thickness, DimensionType.Horizontal, DimensionDirection.Right,
                                      new Point2D(right_in, halfHeight), new Point2D(right, halfHeight), _Bounds);
      // The outer radius dimension runs from the middle of the top-right arc to the arc
      // centre.
      var outerRads = SetDimension(_OuterRadius, DimensionType.Radial, DimensionDirection.Right,
                                   outerTopRightArc.MiddlePoint, outerTopRightArc.Center, _Bounds);
      // The inner radius is dimensioned the same way, from the middle of the inner top-right arc
      // to its centre.
      var innerRads = SetDimension(_InnerRadius, DimensionType.Radial, DimensionDirection.Left,
                                   innerTopRightArc.MiddlePoint, innerTopRightArc.Center, _Bounds);

      _Bounds.Add(boxHorizontal);
      _Bounds.Add(boxVertical);
      _Bounds.Add(boxThickness);
      _Bounds.Add(outerRads);
      _Bounds.Add(innerRads);
    }

    /// <summary>
    /// Parameters are converted to centimetres before building, the same unit TryCreate assumes
    /// when it wraps measured lengths in Centimeter.
    /// </summary>
    protected override void CalculateGeometry()
    {
      CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value, _Parameters[_Height].Value.ToCentimeter().Value,
                        _Parameters[_InnerRadius].Value.ToCentimeter().Value,
                        _Parameters[_OuterRadius].Value.ToCentimeter().Value, _Parameters[_Thickness].Value.ToCentimeter().Value);
    }

    /// <summary>
    /// Holds when the outer width leaves room for two outer radii plus two wall thicknesses. With
    /// outer radius 4 and thickness 1, a width of 10 fails because 10 is not greater than 10, and
    /// the three parameters involved come back as the conflict list. On success the list is null.
    /// </summary>
    bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
    {
      var conv = GetValue(_Width) > GetValue(_OuterRadius) * 2 + GetValue(_Thickness) * 2;
      conflictingParameters = conv ? null : new[] { _Parameters[_Width], _Parameters[_OuterRadius], _Parameters[_Thickness] };
      return conv;
    }

    /// <summary>
    /// Requires the clear inner width to exceed two inner radii, so the inner top and bottom edges
    /// keep a positive length; width 10, thickness 1 and inner radius 4 gives 8 &gt; 8, which
    /// fails.
    /// </summary>
    bool ValidateInnerWidth(out ParametricProfileParameter[] conflictingParameters)
    {
      var conv = GetValue(_Width) - GetValue(_Thickness) * 2 > GetValue(_InnerRadius) * 2;
      conflictingParameters = conv ? null : new[] { _Parameters[_Width], _Parameters[_Thickness], _Parameters[_InnerRadius] };
      return conv;
    }

    /// <summary>
    /// Same rule as ValidateWidth, applied to height and the vertical edges.
    /// </summary>
    bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
    {
      var conv = GetValue(_Height) > GetValue(_OuterRadius) * 2 + GetValue(_Thickness) * 2;
      conflictingParameters = conv ? null : new[] { _Parameters[_Height], _Parameters[_OuterRadius], _Parameters[_Thickness] };
      return conv;
    }

    /// <summary>
    /// Same rule as ValidateInnerWidth, applied to the clear inner height.
    /// </summary>
    bool ValidateInnerHeight(out ParametricProfileParameter[] conflictingParameters)
    {
      var conv = GetValue(_Height) - GetValue(_Thickness) * 2 > GetValue(_InnerRadius) * 2;
      conflictingParameters = conv ? null : new[] { _Parameters[_Height], _Parameters[_Thickness], _Parameters[_InnerRadius] };
      return conv;
    }

    /// <summary>
    /// Returns the checks whose formula includes the given parameter; outer radius and thickness
    /// get all four. Any other parameter name throws ArgumentException.
    /// </summary>
    protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
    {
      switch(param.Name)
      {
        case _Width:
          return new List<ParamValidator>
                 {
                   ValidateWidth,
                   ValidateInnerWidth,
                 };
        case _Height:
          return new List<ParamValidator>
                 {
                   ValidateHeight,
                   ValidateInnerHeight,
                 };
        case _InnerRadius:
          return new List<ParamValidator>
                 {
                   ValidateInnerWidth,
                   ValidateInnerHeight,
                 };
        case _OuterRadius:
          return new List<ParamValidator>
                 {
                   ValidateWidth,
                   ValidateInnerWidth,
                   ValidateHeight,
                   ValidateInnerHeight,
                 };
        case _Thickness:
          return new List<ParamValidator>
                 {
                   ValidateWidth,
                   ValidateInnerWidth,
                   ValidateHeight,
                   ValidateInnerHeight,
                 };
        default:
          throw new ArgumentException("Unknown parameter: " + param.Name);
      }
    }

    /// <summary>
    /// Returns null rather than throwing when the constraints fail or when a segment at an expected
    /// index has the wrong type.
    /// </summary>
    internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
    {
      if(!AreConstraintsMet(Constraints, geometry))
      {
        return null;
      }

      var arc1 = geometry[1] as Arc2D;
      if(arc1 == null)
      {
        return null;
      }
      var arc2 = geometry[9] as Arc2D;
      if(arc2 == null)
      {
        return null;
      }
      var line1 = geometry[0] as LineSegment2D;
      if(line1 == null)
      {
        return null;
      }
      var line2 = geometry[8] as LineSegment2D;
      if(line2 == null)
      {
        return null;
      }

      // Radii come from the first arc of each loop: index 1 for the outer radius and index 9 for
      // the inner radius.
      var innerRadius = arc2.Radius;
      var outerRadius = arc1.Radius;
      // Width is measured from the start of the left edge to the end of the right edge, which sit
      // at the same height; in the generated shape that is (0, r) to (width, r). Height likewise
      // runs from the start of the top edge to the end of the bottom edge.
      var width = geometry[0].StartPoint.DistanceTo(geometry[4].EndPoint);
      var height = geometry[2].StartPoint.DistanceTo(geometry[6].EndPoint);
      // The midpoints of the outer and inner left edges lie at the same height when the profile is
      // symmetric, so their distance is the wall thickness.
      var thickness = line1.MiddlePoint.DistanceTo(line2.MiddlePoint);

      var profile = new RectangleHollowProfileRounded();
      // Measured lengths are taken as centimetres and passed to SetValue in millimetres, so a
      // width of 10 becomes 100 mm.
      profile.SetValue(_InnerRadius, new Centimeter(innerRadius).ToMillimeter());
      profile.SetValue(_OuterRadius, new Centimeter(outerRadius).ToMillimeter());
      profile.SetValue(_Width, new Centimeter(width).ToMillimeter());
      profile.SetValue(_Height, new Centimeter(height).ToMillimeter());
      profile.SetValue(_Thickness, new Centimeter(thickness).ToMillimeter());
      return profile;
    }

    /// <summary>
    /// Declared with new, so this list hides the base class member only when reached through this
    /// class name; static members are not dispatched virtually.
    /// </summary>
    internal new static IReadOnlyList<IGeometryConstraint> Constraints { get { return _Constraints.Value; } }

    /// <summary>
    /// Indices refer to positions in Pattern: the coincidence pairs close each loop, and the signed
    /// angles and sweeps use -π/2 to match the clockwise turns the builder produces. The list is
    /// built lazily because static initialisers run in textual order and Pattern's initialiser
    /// comes later, so reading Pattern.Count eagerly here would find it still null.
    /// </summary>
    static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(
      () => new List<IGeometryConstraint>
            {
        new SizeConstraint(Pattern.Count),
        new AxisAlignmentConstraint(0, Vector2D.YAxis),
        new CoincidentConstraint(0, 7, PointRelation.StartToEnd),
        new CoincidentConstraint(8, 15, PointRelation.StartToEnd),
        new ParallelismConstraint(0, 4),
        new ParallelismConstraint(2, 6),
        new ParallelismConstraint(0, 8),
        new ParallelismConstraint(8, 12),
        new ParallelismConstraint(10, 14),
        new SignedAngleConstraint(0, 2, new Radian(-Math.PI/2)),
        new SignedAngleConstraint(8, 10, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(1, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(3, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(5, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(7, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(9, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(11, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(13, new Radian(-Math.PI/2)),
        new ArcSweepConstraint(15, new Radian(-Math.PI/2)),
            });

    /// <summary>
    /// Sixteen entries alternating line and arc, eight per loop, matching the segment order the
    /// builder emits.
    /// </summary>
    internal new static IReadOnlyList<Type> Pattern
    {
      get;
    } = new List<Type>
        {
          typeof (LineSegment2D),
          typeof (Arc2D),
          typeof (LineSegment2D),
          typeof (Arc2D),
          typeof (LineSegment2D),
          typeof (Arc2D),
          typeof (LineSegment2D),
          typeof (Arc2D),
          typeof (LineSegment2D),
          typeof (Arc2D),
          typeof (LineSegment2D),
          typeof (Arc2D),
          typeof (LineSegment2D),
          typeof (Arc2D),
          typeof (LineSegment2D),
          typeof (Arc2D),
        };
  }
}
