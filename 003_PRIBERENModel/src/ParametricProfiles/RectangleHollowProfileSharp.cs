/*
 * Builds a hollow rectangle with square corners from width, height and wall thickness, and
 * recognises one in an existing eight-line segment list. The override converts the parameters to
 * centimetres, and the private builder fills the inherited geometry, bounds, insertion point and
 * dimension fields. Width and height edits are guarded by checks against twice the thickness.
 * TryCreate validates the segments against Constraints before reading the three lengths back off
 * fixed indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
  internal class RectangleHollowProfileSharp : RectangleHollowProfile
  {
    /// <summary>
    /// Only the base subtype setup is needed; this variant registers no extra parameters.
    /// </summary>
    internal RectangleHollowProfileSharp()
      : base(ParametricProfileSubType.Sharp)
    {
    }

    /// <summary>
    /// Lengths are in centimetres, with the outer bottom-left corner at the origin. The outer loop
    /// is segments 0–3 and the inner loop 4–7, each starting on the left edge going up and running
    /// clockwise. For width 10, height 6 and thickness 0.5, the inner loop spans (0.5,0.5) to
    /// (9.5,5.5).
    /// </summary>
    void CalculateGeometry(double width, double height, double thickness)
    {
      const double left = 0.0;
      double left_in = thickness;
      double right_in = width - thickness;
      double right = width;
      const double bottom = 0.0;
      double bottom_in = thickness;
      double top_in = height - thickness;
      double top = height;


      var outer_BL = new Point2D(left, bottom);
      var outer_TL = new Point2D(left, top);
      var outer_TR = new Point2D(right, top);
      var outer_BR = new Point2D(right,  bottom);
      var inner_BL = new Point2D(left_in, bottom_in);
      var inner_TL = new Point2D(left_in, top_in);
      var inner_TR = new Point2D(right_in, top_in);
      var inner_BR = new Point2D(right_in, bottom_in);

      _Geometry = new List<ISegment2D>()
                  {
                    // outer contour
                    new LineSegment2D(outer_BL, outer_TL),
                    new LineSegment2D(outer_TL, outer_TR),
                    new LineSegment2D(outer_TR, outer_BR),
                    new LineSegment2D(outer_BR, outer_BL),
                    // inner contour
                    new LineSegment2D(inner_BL, inner_TL),
                    new LineSegment2D(inner_TL, inner_TR),
                    new LineSegment2D(inner_TR, inner_BR),
                    new LineSegment2D(inner_BR, inner_BL)
                  };
      // The box starts as the bare outer rectangle; dimension boxes are merged in only after all
      // three are placed, so each SetDimension call sees the same profile-only box.
      _Bounds = new BBox2D();
      _Bounds.Add(outer_BL);
      _Bounds.Add(outer_TR);

      // The right-hand insertion points use width directly, the same value as right.
      var halfWidth = width/2;
      var halfHeight = height/2;
      _InsertionPoints = new Dictionary<InsertPosition, Point2D>
                         {
                           {InsertPosition.BottomLeft, new Point2D(left, bottom)},
                           {InsertPosition.CenterLeft, new Point2D(left, halfHeight)},
                           {InsertPosition.TopLeft, new Point2D(left, top)},
                           {InsertPosition.BottomCenter, new Point2D(halfWidth, bottom)},
                           {InsertPosition.Center, new Point2D(halfWidth, halfHeight)},
                           {InsertPosition.TopCenter, new Point2D(halfWidth, top)},
                           {InsertPosition.BottomRight, new Point2D(width, bottom)},
                           {InsertPosition.CenterRight, new Point2D(width, halfHeight)},
                           {InsertPosition.TopRight, new Point2D(width, top)}
                         };

      var boxHorizontal = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down,
                                       outer_BL, outer_BR, _Bounds);
      var boxVertical = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, outer_BL,
                                     outer_TL, _Bounds);
      // Thickness is dimensioned across the right wall at mid-height, from the inner right edge to
      // the outer one.
      var boxThickness = SetDimension(_Thickness, DimensionType.Horizontal, DimensionDirection.Right,
                                      new Point2D(right_in, halfHeight), new Point2D(right, halfHeight), _Bounds);

      _Bounds.Add(boxHorizontal);
      _Bounds.Add(boxVertical);
      _Bounds.Add(boxThickness);
    }

    /// <summary>
    /// Parameters go in as centimetres, matching the unit TryCreate assumes for measured geometry.
    /// </summary>
    protected override void CalculateGeometry()
    {
      CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value, _Parameters[_Height].Value.ToCentimeter().Value,
                        _Parameters[_Thickness].Value.ToCentimeter().Value);
    }

    /// <summary>
    /// A wall thickness of half the width or more leaves no inner gap. Width 10 with thickness 5
    /// fails and returns width and thickness as the conflict; otherwise the list is null.
    /// </summary>
    bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
    {
      var conv = GetValue(_Width) > GetValue(_Thickness)*2;
      conflictingParameters = conv ? null : new[] { _Parameters[_Width], _Parameters[_Thickness] };
      return conv;
    }

    /// <summary>
    /// Same rule as ValidateWidth, applied to height.
    /// </summary>
    bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
    {
      var conv = GetValue(_Height) > GetValue(_Thickness)*2;
      conflictingParameters = conv ? null : new[] { _Parameters[_Height], _Parameters[_Thickness] };
      return conv;
    }

    /// <summary>
    /// Thickness appears in both formulas, so it gets both checks; any other parameter name throws
    /// ArgumentException.
    /// </summary>
    protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
    {
      switch (param.Name)
      {
        case _Width:
          return new List<ParamValidator>
                 {
                   ValidateWidth
                 };
        case _Height:
          return new List<ParamValidator>
                 {
                   ValidateHeight
                 };
        case _Thickness:
          return new List<ParamValidator>
                 {
                   ValidateWidth,
                   ValidateHeight
                 };
        default:
          throw new ArgumentException("Unknown parameter: " + param.Name);
      }
    }

    /// <summary>
    /// Returns null when the constraints fail or either left edge is not a line.
    /// </summary>
    internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
    {
      if(!AreConstraintsMet(Constraints, geometry))
      {
        return null;
      }

      var line1 = geometry[0] as LineSegment2D;
      if(line1 == null)
      {
        return null;
      }
      var line2 = geometry[4] as LineSegment2D;
      if(line2 == null)
      {
        return null;
      }

      // Width is the top edge length and height the left edge length. Thickness is the distance
      // between the midpoints of the outer and inner left edges, which are (0, 3) and (0.5, 3) for
      // height 6 and thickness 0.5.
      var width = geometry[1].StartPoint.DistanceTo(geometry[1].EndPoint);
      var height = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);
      var thickness = line1.MiddlePoint.DistanceTo(line2.MiddlePoint);

      var profile = new RectangleHollowProfileSharp();
      // Lengths are read as centimetres and passed on in millimetres.
      profile.SetValue(_Width, new Centimeter(width).ToMillimeter());
      profile.SetValue(_Height, new Centimeter(height).ToMillimeter());
      profile.SetValue(_Thickness, new Centimeter(thickness).ToMillimeter());
      return profile;
    }

    /// <summary>
    /// Hides the base member only when reached through this class. Lazy defers building the list
    /// until Pattern, which is initialised later in textual order, has been set.
    /// </summary>
    internal new static IReadOnlyList<IGeometryConstraint> Constraints { get { return _Constraints.Value; } }

    /// <summary>
    /// Indices 0–3 are the outer loop and 4–7 the inner; the coincidence pairs close each loop, and
    /// the -π/2 angles match the clockwise turns the builder emits.
    /// </summary>
    static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(
      () => new List<IGeometryConstraint>
            {
        new SizeConstraint(Pattern.Count),
        new AxisAlignmentConstraint(0, Vector2D.YAxis),
        new CoincidentConstraint(0, 3, PointRelation.StartToEnd),
        new CoincidentConstraint(4, 7, PointRelation.StartToEnd),
        new ParallelismConstraint(0, 2),
        new ParallelismConstraint(1, 3),
        new ParallelismConstraint(0, 4),
        new ParallelismConstraint(4, 6),
        new ParallelismConstraint(5, 7),
        new SignedAngleConstraint(0, 1, new Radian(-Math.PI/2)),
        new SignedAngleConstraint(4, 5, new Radian(-Math.PI/2)),
            });

    /// <summary>
    /// Eight lines, four per loop, in the order the builder emits them.
    /// </summary>
    internal new static IReadOnlyList<Type> Pattern { get; } = new List<Type>
                                                                {
                                                                  typeof (LineSegment2D),
                                                                  typeof (LineSegment2D),
                                                                  typeof (LineSegment2D),
                                                                  typeof (LineSegment2D),
                                                                  typeof (LineSegment2D),
                                                                  typeof (LineSegment2D),
                                                                  typeof (LineSegment2D),
                                                                  typeof (LineSegment2D)
                                                                };
  }
}
