using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.ParametricProfiles
{
    /// <summary>
    /// Geometry constraint, which ensures that the specified geometrical element is parallel to the given axis.
    /// </summary>
    internal sealed class AxisAlignmentConstraint : IGeometryConstraint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="axis"></param>
        internal AxisAlignmentConstraint(int index, Vector2D axis)
        {
            Index = index;
            Axis = axis;
        }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index { get; }

        /// <summary>
        /// Related original axis.
        /// </summary>
        private Vector2D Axis { get; }

        /// <summary>
        /// Validation function.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool IsValid(IReadOnlyList<ISegment2D> geometry)
        {
            // A list too short to hold Index raises ArgumentException rather than returning false;
            // an Index of 3 needs at least four segments.
            if (geometry.Count <= Index)
            {
                throw new ArgumentException("number of segments not matching");
            }

            ISegment2D segment = geometry[Index];
            // Direction runs from start point to end point for any segment type, so for an arc it
            // is the chord direction, not a tangent. Only direction is tested; the segment's
            // position and length play no part.
            Vector2D direction = segment.StartPoint.VectorTo(segment.EndPoint);
            return direction.IsParallelTo(Axis, 1e-10);
        }
    }

    /// <summary>
    /// Geometry constraint, which ensures that two <see cref="LineSegment2D"/> samples are parallel.
    /// </summary>
    internal sealed class ParallelismConstraint : IGeometryConstraint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        internal ParallelismConstraint(int index1, int index2)
        {
            Index1 = index1;
            Index2 = index2;
        }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index1 { get; }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index2 { get; }

        /// <summary>
        /// Validation function.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool IsValid(IReadOnlyList<ISegment2D> geometry)
        {
            int count = geometry.Count;
            // Each index is checked on its own, and either one out of range throws.
            if (count <= Index1 || count <= Index2)
            {
                throw new ArgumentException("number of segments not matching");
            }

            // Only straight lines qualify, because the test uses each line's Direction. An arc at
            // either index throws instead of returning false.
            if (geometry[Index1] is not LineSegment2D sample1)
            {
                throw new ArgumentException("type of segments not matching");
            }

            if (geometry[Index2] is not LineSegment2D sample2)
            {
                throw new ArgumentException("type of segments not matching");
            }

            return sample1.Direction.IsParallelTo(sample2.Direction, 1e-10);
        }
    }

    /// <summary>
    /// Geometry constraint, which ensures that specified <see cref="Arc2D"/> has expected sweep angle.
    /// </summary>
    internal sealed class ArcSweepConstraint : IGeometryConstraint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expectedValue"></param>
        internal ArcSweepConstraint(int index, Radian expectedValue)
        {
            Index = index;
            ExpectedValue = expectedValue;
        }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index { get; }

        /// <summary>
        /// Expected value of parameter.
        /// </summary>
        private Radian ExpectedValue { get; }

        /// <summary>
        /// Validation function.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool IsValid(IReadOnlyList<ISegment2D> geometry)
        {
            if (geometry.Count <= Index)
            {
                throw new ArgumentException("number of segments not matching");
            }

            // The range test comes first, so a short list reports the count message even if it
            // holds no arc at all.
            if (geometry[Index] is not Arc2D arc)
            {
                throw new ArgumentException("type of segments not matching");
            }

            // Only the fourth output, the sweep, is kept. It is compared with ExpectedValue by
            // absolute difference, so the sign counts: a sweep of -π/2 fails against an expected
            // +π/2, while values within 1e-10 pass.
            arc.GetData(out Point2D _, out double _, out double _, out double sweep);
            return Math.Abs(sweep - ExpectedValue.Value) <= 1e-10;
        }
    }

    /// <summary>
    /// Geometry constraint, which ensures that the signed angle between two <see cref="LineSegment2D"/>s is as expected.
    /// </summary>
    internal sealed class SignedAngleConstraint : IGeometryConstraint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        /// <param name="expectedValue"></param>
        internal SignedAngleConstraint(int index1, int index2, Radian expectedValue)
        {
            Index1 = index1;
            Index2 = index2;
            ExpectedValue = expectedValue;
        }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index1 { get; }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index2 { get; }

        /// <summary>
        /// Expected value of parameter.
        /// </summary>
        private Radian ExpectedValue { get; }

        /// <summary>
        /// Validation function.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool IsValid(IReadOnlyList<ISegment2D> geometry)
        {
            int count = geometry.Count;
            if (count <= Index1 || count <= Index2)
            {
                throw new ArgumentException("number of segments not matching");
            }

            if (geometry[Index1] is not LineSegment2D sample1)
            {
                throw new ArgumentException("type of segments not matching");
            }

            if (geometry[Index2] is not LineSegment2D sample2)
            {
                throw new ArgumentException("type of segments not matching");
            }

            // The turn from the first line's direction to the second's is compared as returned,
            // with no reduction modulo 2π. The Constraints list of IProfileRounded expects -π/2
            // from segment 0, which points up, to segment 1, which points right.
            return Math.Abs(sample1.Direction.SignedAngleTo(sample2.Direction) - ExpectedValue.Value) <= 1e-10;
        }
    }

    /// <summary>
    /// Geometry constraint, which ensures that two points are coincident.
    /// </summary>
    internal sealed class CoincidentConstraint : IGeometryConstraint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        /// <param name="relation"></param>
        internal CoincidentConstraint(int index1, int index2, PointRelation relation)
        {
            Index1 = index1;
            Index2 = index2;
            Relation = relation;
        }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index1 { get; }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index2 { get; }

        /// <summary>
        /// Relation between start- and end-points.
        /// </summary>
        private PointRelation Relation { get; }

        /// <summary>
        /// Validation function.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool IsValid(IReadOnlyList<ISegment2D> geometry)
        {
            int count = geometry.Count;
            if (count <= Index1 || count <= Index2)
            {
                throw new ArgumentException("number of segments not matching");
            }

            // Relation picks which end of each segment is compared. StartToEnd and StartToStart
            // take the first segment's start, and any other value takes its end. StartToStart and
            // EndToStart take the second segment's start, and any other value takes its end.
            // EndToStart, for example, compares geometry[Index1].EndPoint with
            // geometry[Index2].StartPoint, which tests that two neighbours connect.
            Point2D point1 = Relation is PointRelation.StartToEnd or PointRelation.StartToStart ? geometry[Index1].StartPoint : geometry[Index1].EndPoint;
            Point2D point2 = Relation is PointRelation.StartToStart or PointRelation.EndToStart ? geometry[Index2].StartPoint : geometry[Index2].EndPoint;
            return point1.Equals(point2, 1e-10);
        }
    }

    /// <summary>
    /// Geometry constraint, which ensures that length of two <see cref="ISegment2D"/>s are equal.
    /// </summary>
    internal sealed class LengthEqualityConstraint : IGeometryConstraint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        internal LengthEqualityConstraint(int index1, int index2)
        {
            Index1 = index1;
            Index2 = index2;
        }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index1 { get; }

        /// <summary>
        /// Index of element.
        /// </summary>
        private int Index2 { get; }

        /// <summary>
        /// Validation function.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool IsValid(IReadOnlyList<ISegment2D> geometry)
        {
            int count = geometry.Count;
            if (count <= Index1 || count <= Index2)
            {
                throw new ArgumentException("number of segments not matching");
            }

            ISegment2D sample1 = geometry[Index1];
            ISegment2D sample2 = geometry[Index2];
            // Length is the straight distance between the end points, so for an arc it is the
            // chord, not the arc length; two quarter arcs of equal radius still compare equal.
            double length1 = sample1.StartPoint.DistanceTo(sample1.EndPoint);
            double length2 = sample2.StartPoint.DistanceTo(sample2.EndPoint);
            return Math.Abs(length1 - length2) <= 1e-10;
        }
    }

    /// <summary>
    /// Geometry constraint, which ensures that this collection has expected number of sample.
    /// </summary>
    internal sealed class SizeConstraint : IGeometryConstraint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="numberOfSegments"></param>
        internal SizeConstraint(int numberOfSegments)
        {
            ExpectedValue = numberOfSegments;
        }

        /// <summary>
        /// Expected value of parameter.
        /// </summary>
        private int ExpectedValue { get; }

        /// <summary>
        /// Validation function.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public bool IsValid(IReadOnlyList<ISegment2D> geometry)
        {
            // Only the count is compared. Segment types are not checked and nothing is thrown, so
            // an empty list passes only when ExpectedValue is 0.
            return geometry.Count == ExpectedValue;
        }
    }

    /// <summary>
    /// Parametric cross-section for "I" profiles.
    /// </summary>
    internal abstract class IProfile : ParametricProfile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="subType"></param>
        protected IProfile(ParametricProfileSubType subType) : base(ParametricProfileType.I, subType)
        {
            // The defaults are in millimeters. Together with the 7 mm inner radius added by
            // IProfileRounded, they satisfy both validators: width 55 > 2·7 + 4 = 18, and height
            // 100 > 2·7 + 2·6 = 26.
            Add(_Height, new Millimeter(100));
            Add(_Width, new Millimeter(55));
            Add(_V_Thickness, new Millimeter(6));
            Add(_H_Thickness, new Millimeter(4));
        }

        /// <summary>
        /// Gets the default material.
        /// </summary>
        /// <returns></returns>
        public override PRIBEREN.Model.Definitions.Properties.Material GetDefaultMaterial()
        {
            return PRIBEREN.Model.Definitions.Properties.Material.Steel;
        }
    }

    /// <summary>
    /// Parametric cross-section for rounded "I" profiles.
    /// </summary>
    internal class IProfileRounded : IProfile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        internal IProfileRounded() : base(ParametricProfileSubType.Rounded)
        {
            // The inner radius sets the four arcs where web and flanges meet. It enters both
            // validators and every x and y break of the outline.
            Add(_InnerRadius, new Millimeter(7));
        }

        /// <summary>
        /// Calculates geometry.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="radius"></param>
        /// <param name="v_thickness"></param>
        /// <param name="h_thickness"></param>
        private void CalculateGeometry(double width
                             , double height
                             , double radius
                             , double v_thickness
                             , double h_thickness)
        {
            // local coordinates
            var x0 = 0.0;
            // x1 is the flange part left of the web and its arcs: half of what remains of the
            // width after two radii and H_Thickness. In centimeters, the defaults width 5.5,
            // radius 0.7 and H_Thickness 0.4 give x1 = 1.85, x2 = 2.55, x3 = 2.95 and x4 = 3.65.
            // The web therefore spans x2 to x3, and the shape is symmetric about 2.75.
            var x1 = 0.5 * (width - 2 * radius - h_thickness);
            var x2 = x1 + radius;
            var x3 = x1 + radius + h_thickness;
            var x4 = width - x1;
            var x5 = width;

            // Rows run bottom to top. y1 is the top of the lower flange and y2 is where the lower
            // arcs end. y3 equals height - V_Thickness - radius, where the upper arcs start, and
            // y4 is the underside of the upper flange. The defaults give 0.6, 1.3, 8.7, 9.4 and
            // 10.
            var y0 = 0.0;
            var y1 = v_thickness;
            var y2 = v_thickness + radius;
            var y3 = v_thickness + radius + (height - 2 * (v_thickness + radius));
            var y4 = height - v_thickness;
            var y5 = height;

            // vertices
            var pnt1 = new Point2D(x0, y0);
            var pnt2 = new Point2D(x0, y1);
            var pnt3 = new Point2D(x1, y1);
            var pnt4 = new Point2D(x2, y2);
            var pnt5 = new Point2D(x2, y3);
            var pnt6 = new Point2D(x1, y4);
            var pnt7 = new Point2D(x0, y4);
            var pnt8 = new Point2D(x0, y5);
            var pnt9 = new Point2D(x5, y5);
            var pnt10 = new Point2D(x5, y4);
            var pnt11 = new Point2D(x4, y4);
            var pnt12 = new Point2D(x3, y3);
            var pnt13 = new Point2D(x3, y2);
            var pnt14 = new Point2D(x4, y1);
            var pnt15 = new Point2D(x5, y1);
            var pnt16 = new Point2D(x5, y0);
            // pnt17 to pnt20 lie off the outline and serve only as arc centers. Each sits one
            // radius away from both the web face and the flange face its arc joins.
            var pnt17 = new Point2D(x1, y2);
            var pnt18 = new Point2D(x1, y3);
            var pnt19 = new Point2D(x4, y3);
            var pnt20 = new Point2D(x4, y2);

            // samples
            var seg1 = new LineSegment2D(pnt1, pnt2);
            // The sixteen segments form one closed loop. It starts up the left edge of the lower
            // flange and runs clockwise, each segment ending where the next begins, until seg16
            // returns to pnt1. Position in the list matters, because TryCreate and the Constraints
            // list read segments by index.
            var seg2 = new LineSegment2D(pnt2, pnt3);
            // Read as center, radius, start angle and sweep, an arc's ends are implied rather than
            // given. Around pnt17 at radius r, angle -π/2 lands on (x1, y1) = pnt3 and angle 0
            // lands on (x2, y2) = pnt4. Any change to the x or y formulas must keep these implied
            // ends on the neighbouring lines.
            var seg3 = new Arc2D(pnt17, radius, -0.5 * Math.PI, 0.5 * Math.PI);
            var seg4 = new LineSegment2D(pnt4, pnt5);
            var seg5 = new Arc2D(pnt18, radius, 0.0, 0.5 * Math.PI);
            var seg6 = new LineSegment2D(pnt6, pnt7);
            var seg7 = new LineSegment2D(pnt7, pnt8);
            var seg8 = new LineSegment2D(pnt8, pnt9);
            var seg9 = new LineSegment2D(pnt9, pnt10);
            var seg10 = new LineSegment2D(pnt10, pnt11);
            // seg11 starts at angle π/2 above pnt19, which is pnt11, and turns a quarter circle to
            // pnt12. All four arcs sweep +π/2, which is what the ArcSweepConstraint entries
            // require.
            var seg11 = new Arc2D(pnt19, radius, 0.5 * Math.PI, 0.5 * Math.PI);
            var seg12 = new LineSegment2D(pnt12, pnt13);
            var seg13 = new Arc2D(pnt20, radius, Math.PI, 0.5 * Math.PI);
            var seg14 = new LineSegment2D(pnt14, pnt15);
            var seg15 = new LineSegment2D(pnt15, pnt16);
            var seg16 = new LineSegment2D(pnt16, pnt1);

            // The list keeps the segments in loop order, the same order as the Pattern type list.
            _Geometry = new List<ISegment2D>
            {
                seg1,
                seg2,
                seg3,
                seg4,
                seg5,
                seg6,
                seg7,
                seg8,
                seg9,
                seg10,
                seg11,
                seg12,
                seg13,
                seg14,
                seg15,
                seg16
            };

            // Only the four outer corners are added. Every other vertex and every arc lies inside
            // that rectangle, so it already spans the whole outline.
            _Bounds = new BBox2D();
            _Bounds.Add(pnt1);
            _Bounds.Add(pnt8);
            _Bounds.Add(pnt9);
            _Bounds.Add(pnt16);

            // y_half holds half the width and is used as an x coordinate; x_half holds half the
            // height and is used as a y coordinate. The nine points are the corners, edge
            // midpoints and center of the bounding rectangle, and with defaults the center is
            // (2.75, 5).
            var y_half = 0.5 * width;
            var x_half = 0.5 * height;
            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                 { InsertPosition.BottomLeft,   new Point2D(0,0)   },
                 { InsertPosition.CenterLeft,   new Point2D(0,x_half)   },
                 { InsertPosition.TopLeft,      new Point2D(0,height)   },
                 { InsertPosition.BottomCenter, new Point2D(y_half,0)   },
                 { InsertPosition.Center,       new Point2D(y_half,x_half)  },
                 { InsertPosition.TopCenter,    new Point2D(y_half,height)  },
                 { InsertPosition.BottomRight,  new Point2D(width,0)    },
                 { InsertPosition.CenterRight,  new Point2D(width,x_half) },
                 { InsertPosition.TopRight,     new Point2D(width,height)}
            };

            // Dimensions has to be set last, since they modify _Bounds

            var w_bounds = SetDimension(_Width,
                                        DimensionType.Horizontal,
                                        DimensionDirection.Down,
                                        pnt1,
                                        pnt16,
                                        _Bounds);

            // This dimension spans x2 to x3, the two web faces. It is placed at the top edge y5
            // and drawn upward, on the opposite side from the width dimension, which is drawn down
            // along the bottom.
            var hth_bounds = SetDimension(_H_Thickness,
                                          DimensionType.Horizontal,
                                          DimensionDirection.Up,
                                          new Point2D(x2, y5),
                                          new Point2D(x3, y5),
                                          _Bounds);

            // Height is measured along the left edge, from pnt1 to pnt8.
            var h_bounds = SetDimension(_Height,
                                        DimensionType.Vertical,
                                        DimensionDirection.Left,
                                        pnt1,
                                        pnt8,
                                        _Bounds);

            // V_Thickness is measured on the right edge, from pnt15 at y1 down to pnt16 at 0,
            // which spans the lower flange.
            var vth_bounds = SetDimension(_V_Thickness,
                                          DimensionType.Vertical,
                                          DimensionDirection.Right,
                                          pnt15,
                                          pnt16,
                                          _Bounds);

            // The radial dimension uses seg11, the upper right arc, running from its middle point
            // to its center.
            var ir_bounds = SetDimension(_InnerRadius,
                                         DimensionType.Radial,
                                         DimensionDirection.Right,
                                         seg11.MiddlePoint,
                                         seg11.Center,
                                         _Bounds);

            // The boxes returned by the five SetDimension calls are merged into _Bounds only after
            // all five calls have been made.
            _Bounds.Add(w_bounds);
            _Bounds.Add(hth_bounds);
            _Bounds.Add(h_bounds);
            _Bounds.Add(vth_bounds);
            _Bounds.Add(ir_bounds);
        }

        /// <summary>
        /// Calculates geometry.
        /// </summary>
        protected override void CalculateGeometry()
        {
            // Parameters set as millimeters are converted to centimeters, so the outline, bounds
            // and insertion points are all in centimeters; the default width of 55 mm becomes 5.5.
            var width = _Parameters[_Width].Value.ToCentimeter();
            var height = _Parameters[_Height].Value.ToCentimeter();
            var r = _Parameters[_InnerRadius].Value.ToCentimeter();
            var v_th = _Parameters[_V_Thickness].Value.ToCentimeter();
            var h_th = _Parameters[_H_Thickness].Value.ToCentimeter();

            CalculateGeometry(width.Value, height.Value, r.Value, v_th.Value, h_th.Value);
        }

        /// <summary>
        /// Validates width.
        /// </summary>
        /// <param name="conflictingParameters"></param>
        /// <returns></returns>
        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            // The test is strict. A width equal to 2·radius + H_Thickness would make x1 zero,
            // leaving no flange beyond the arcs, so it fails. On failure the three parameters
            // involved are returned as the conflict set; on success the out array is null.
            var result = GetValue(_Width) > GetValue(_InnerRadius) * 2 + GetValue(_H_Thickness);
            conflictingParameters = result ? null : new[] { _Parameters[_Width], _Parameters[_InnerRadius], _Parameters[_H_Thickness] };
            return result;
        }

        /// <summary>
        /// Validates height.
        /// </summary>
        /// <param name="conflictingParameters"></param>
        /// <returns></returns>
        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            // This test is strict too. At height = 2·radius + 2·V_Thickness, y2 equals y3, so the
            // straight web segments seg4 and seg12 would have zero length. The defaults give 100 >
            // 26.
            var result = GetValue(_Height) > GetValue(_InnerRadius) * 2 + GetValue(_V_Thickness) * 2;
            conflictingParameters = result ? null : new[] { _Parameters[_Height], _Parameters[_InnerRadius], _Parameters[_V_Thickness] };
            return result;
        }

        /// <summary>
        /// Gets collection of validators for specified parameter.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            // Each parameter gets the validators whose formulas contain it: H_Thickness only the
            // width test, V_Thickness only the height test, and the radius both. A name outside
            // these five throws.
            switch (param.Name)
            {
                case _Width: return new List<ParamValidator> { ValidateWidth };
                case _H_Thickness: return new List<ParamValidator> { ValidateWidth };
                case _Height: return new List<ParamValidator> { ValidateHeight };
                case _V_Thickness: return new List<ParamValidator> { ValidateHeight };
                case _InnerRadius: return new List<ParamValidator> { ValidateWidth, ValidateHeight };
                default: throw new ArgumentException("Unknown parameter: " + param.Name);
            }
        }

        /// <summary>
        /// Tries to create the concrete parametric profile definition from specified geometry. Null will be returned
        /// if definition could not be created.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            // The lazily built list requires exactly Pattern.Count (16) segments and segment 0
            // aligned with the Y axis. It needs quarter-turn signed angles from 0 to 1, 1 to 3 and
            // 3 to 5, and equal lengths for pairs (0,6), (3,11) and (7,15). Segments 3, 6, 8, 11
            // and 14 must be parallel to 0, and 5, 7, 9, 13 and 15 parallel to 1. Arcs 2, 4, 10
            // and 12 must sweep +π/2. If AreConstraintsMet reports false, no profile is built.
            if (!AreConstraintsMet(Constraints, geometry))
            {
                return null;
            }

            // get arc
            if (geometry[2] is not Arc2D arc)
            {
                return null;
            }

            // Binding arc by type here gives the inner radius directly from segment 2.
            var r = arc.Radius;
            // Values are read from the positions CalculateGeometry produces. The last segment is
            // the bottom edge, giving the width. The first segment's start to the seventh
            // segment's end is the left edge, giving the height. seg4's start to seg12's end
            // crosses the web at y2, giving H_Thickness. The first segment's length gives
            // V_Thickness.
            var width = geometry.Last().StartPoint.DistanceTo(geometry.Last().EndPoint);
            var height = geometry.First().StartPoint.DistanceTo(geometry[6].EndPoint);
            var h_th = geometry[3].StartPoint.DistanceTo(geometry[11].EndPoint);
            var v_th = geometry.First().StartPoint.DistanceTo(geometry.First().EndPoint);
            var profile = new IProfileRounded();
            // Measured values are taken as centimeters and converted back to millimeters, the
            // inverse of CalculateGeometry's conversion. An outline built from the defaults yields
            // 7, 55, 100, 4 and 6 mm again.
            profile.SetValue(_InnerRadius, new Centimeter(r).ToMillimeter());
            profile.SetValue(_Width, new Centimeter(width).ToMillimeter());
            profile.SetValue(_Height, new Centimeter(height).ToMillimeter());
            profile.SetValue(_H_Thickness, new Centimeter(h_th).ToMillimeter());
            profile.SetValue(_V_Thickness, new Centimeter(v_th).ToMillimeter());
            return profile;
        }

        /// <summary>
        /// Supported constraints.
        /// </summary>
        internal static IReadOnlyList<IGeometryConstraint> Constraints => _Constraints.Value;

        /// <summary>
        /// <see cref="IGeometryConstraint"/>s list.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() => new List<IGeometryConstraint>
        {
                // geometry pattern
                new SizeConstraint(Pattern.Count),

                // orientation
                new AxisAlignmentConstraint(0, Vector2D.YAxis),

                // connection
                new SignedAngleConstraint(0, 1, new Radian(-Math.PI / 2)),
                new SignedAngleConstraint(1, 3, new Radian(+Math.PI / 2)),
                new SignedAngleConstraint(3, 5, new Radian(+Math.PI / 2)),

                // same lengths
                new LengthEqualityConstraint(0, 6),
                new LengthEqualityConstraint(3, 11),
                new LengthEqualityConstraint(7, 15),

                // parallelism
                new ParallelismConstraint(0, 3),
                new ParallelismConstraint(0, 6),
                new ParallelismConstraint(0, 8),
                new ParallelismConstraint(0, 11),
                new ParallelismConstraint(0, 14),

                new ParallelismConstraint(1, 5),
                new ParallelismConstraint(1, 7),
                new ParallelismConstraint(1, 9),
                new ParallelismConstraint(1, 13),
                new ParallelismConstraint(1, 15),

                // arc parameters
                new ArcSweepConstraint(2, new Radian(0.5 *  Math.PI)),
                new ArcSweepConstraint(4, new Radian(0.5 *  Math.PI)),
                new ArcSweepConstraint(10, new Radian(0.5 *  Math.PI)),
                new ArcSweepConstraint(12, new Radian(0.5 *  Math.PI)),
            });

        /// <summary>
        /// Supported pattern.
        /// </summary>
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D)
        };
    }
}
