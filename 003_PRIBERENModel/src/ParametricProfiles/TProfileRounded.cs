/*
 * Describes a T-shaped section with rounded fillets where the stem meets the flange. Parameter
 * values are converted from millimetres to centimetres and turned into a closed ten-segment
 * outline, a bounding box, six insertion points and five dimensions. Edits are checked by
 * validators chosen per parameter, so the width and height stay large enough for the fillet radius
 * and thicknesses. TryCreate works the other way: it matches an existing ten-segment outline
 * against the static Pattern and Constraints lists and reads the five parameters back from its
 * segments. Segment indices in Pattern, Constraints and TryCreate all follow the order in which
 * CalculateGeometry builds _Geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    /// <summary>
    /// T Profile Rounded
    /// </summary>
    internal class TProfileRounded : TProfile
    {
        /// <summary>
        /// Lays the flange from y = 0 to v_thickness and centres the stem, h_thickness wide, on
        /// width / 2, with a fillet of the given radius on each side. Example: width 10, radius 1.1
        /// and h_thickness 0.8 give x2 = 3.5, stem edges x4 = 4.6 and x5 = 5.4, and x6 = 6.5, so
        /// the stem is centred at 5.
        /// </summary>
        private void CalculateGeometry(double width, double height, double radius, double v_thickness, double h_thickness)
        {
            double x1 = 0.0;
            // x2 is where the flange top stops and the left fillet starts. It stays positive only
            // while width > 2·radius + h_thickness, which ValidateWidth checks.
            double x2 = (width - (2 * radius) - h_thickness) / 2;
            double x3 = x2;
            double x4 = x2 + radius;
            double x5 = x2 + radius + h_thickness;
            double x6 = width - x2;
            double x7 = x2 + radius + h_thickness;
            double x8 = x2 + radius;
            double x9 = width;

            double y1 = 0.0;
            double y2 = v_thickness;
            double y3 = v_thickness + radius;
            double y4 = height;

            // The points run up the left edge, along the flange top, up the stem, across its top,
            // back down and out to the right edge. Each segment ends where the next one starts,
            // and the last segment closes back at point1.
            var point1 = new Point2D(x1, y1);
            var point2 = new Point2D(x1, y2);
            var point3 = new Point2D(x2, y2);
            var point4 = new Point2D(x4, y3);
            var point5 = new Point2D(x4, y4);
            var point6 = new Point2D(x5, y4);
            var point7 = new Point2D(x5, y3);
            var point8 = new Point2D(x6, y2);
            var point9 = new Point2D(x9, y2);
            var point10 = new Point2D(x9, y1);

            // Each fillet centre sits one radius above the flange top and one radius beside the
            // stem. That puts it exactly radius away from both points its arc joins: pointB1 from
            // point3 and point4, and pointB2 from point7 and point8.
            var pointB1 = new Point2D(x3, y3);
            var pointB2 = new Point2D(x6, y3);

            Arc2D seg3 = new Arc2D(pointB1, radius, 3 * _PI_Half, _PI_Half);
            Arc2D seg7 = new Arc2D(pointB2, radius, Math.PI, _PI_Half);

            // This order must match Pattern and the indices used by Constraints and TryCreate: the
            // arcs are at 2 and 6, the stem top is at 4, the left edge is at 0 and the bottom is
            // at 9.
            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(point1, point2),
                new LineSegment2D(point2, point3),
                seg3,
                new LineSegment2D(point4, point5),
                new LineSegment2D(point5, point6),
                new LineSegment2D(point6, point7),
                seg7,
                new LineSegment2D(point8, point9),
                new LineSegment2D(point9, point10),
                new LineSegment2D(point10, point1),
            };

            // Bounds...
            var pminB = new Point2D(x1, y1);
            var pmaxB = new Point2D(x9, y4);
            _Bounds = new BBox2D();
            _Bounds.Add(pminB);
            _Bounds.Add(pmaxB);

            // Insertion Points
            var av_X = (pmaxB.X + pminB.X) / 2.0;
            // av_X equals width / 2 because the box starts at x = 0. The six positions are the
            // corners and edge centres of the outline box, taken before any dimension enlarges it.
            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                {InsertPosition.BottomLeft, new Point2D(x1, y1) },
                {InsertPosition.TopLeft, new Point2D(x1, y4) },
                {InsertPosition.BottomCenter, new Point2D(av_X, y1) },
                {InsertPosition.TopCenter, new Point2D(av_X, y4) },
                {InsertPosition.BottomRight, new Point2D(x9, y1) },
                {InsertPosition.TopRight, new Point2D(x9, y4) }
            };

            // All five SetDimension calls receive _Bounds while it still holds only the outline
            // box. The dimensions are added to it only after all of them have been created.
            var dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, point1, point10, _Bounds);
            var dimHThick = SetDimension(_H_Thickness, DimensionType.Horizontal, DimensionDirection.Up, point5, point6, _Bounds);
            var dimHeight = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, point1, new Point2D(x1, y4), _Bounds);
            var dimVThick = SetDimension(_V_Thickness, DimensionType.Vertical, DimensionDirection.Right, point9, point10, _Bounds);
            // The radius dimension runs from the midpoint of the right fillet arc to its centre.
            var dimRadius = SetDimension(_InnerRadius, DimensionType.Radial, DimensionDirection.Right, seg7.MiddlePoint, seg7.Center, _Bounds);

            // Growing the box by each dimension makes the bounds cover the annotations as well as
            // the shape.
            _Bounds.Add(dimWidth);
            _Bounds.Add(dimHThick);
            _Bounds.Add(dimHeight);
            _Bounds.Add(dimVThick);
            _Bounds.Add(dimRadius);
        }

        protected override void CalculateGeometry()
        {
            // Parameters are stored in millimetres, but the outline is built in centimetres, the
            // same unit TryCreate assumes when it reads lengths back.
            CalculateGeometry(
                _Parameters[_Width].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_InnerRadius].Value.ToCentimeter().Value,
                _Parameters[_V_Thickness].Value.ToCentimeter().Value,
                _Parameters[_H_Thickness].Value.ToCentimeter().Value);
        }

        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            // Checks that the flange reaches past both fillets and the stem. The test is strict,
            // so equality, which would leave x2 at zero, is rejected. Example: width 10 against 2
            // × 1.1 + 0.8 = 3.0 passes. On failure the three parameters involved are returned; on
            // success the out array is null.
            var isValid = GetValue(_Width) > GetValue(_InnerRadius) * 2.0 + GetValue(_H_Thickness);
            conflictingParameters = isValid
                ? null
                : new[]
                {
                    _Parameters[_Width],
                    _Parameters[_InnerRadius],
                    _Parameters[_H_Thickness]
                };
            return isValid;
        }

        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            // The stem must rise above the top of the fillets at y = v_thickness + radius. A
            // height exactly equal to that sum is rejected.
            var isValid = GetValue(_Height) > GetValue(_InnerRadius) + GetValue(_V_Thickness);
            conflictingParameters = isValid
                ? null
                : new[]
                {
                    _Parameters[_Height],
                    _Parameters[_InnerRadius],
                    _Parameters[_V_Thickness]
                }; ;
            return isValid;
        }

        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            // The inner radius enters both the width and the height checks, so a change to it runs
            // both validators. Any name not listed throws ArgumentException.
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
                case _InnerRadius:
                    return new List<ParamValidator>
                    {
                        ValidateWidth,
                        ValidateHeight
                    };
                case _H_Thickness:
                    return new List<ParamValidator>
                    {
                        ValidateWidth
                    };
                case _V_Thickness:
                    return new List<ParamValidator>
                    {
                        ValidateHeight
                    };
                default: throw new ArgumentException("Unknown parameter: " + param.Name);
            }
        }

        internal TProfileRounded()
            : base(ParametricProfileSubType.Rounded)
        {
            // Only the radius is added here. The width, height and thickness values read by
            // CalculateGeometry are not added in this constructor.
            Add(_InnerRadius, new Millimeter(11)); // k
        }


        /// <summary>
        /// Lazy defers building the list until Constraints is first read, by which time the static
        /// Pattern declared below has been initialised. The rules require ten segments and segment
        /// 0 aligned with Vector2D.YAxis. They require equal lengths for 0 and 8 and for the flange
        /// tops 1 and 7. Segments 3, 5 and 8 must be parallel to 0, and 4, 7 and 9 parallel to 1.
        /// Both arcs must sweep _PI_Half.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() =>
             new List<IGeometryConstraint>
             {
                new SizeConstraint(Pattern.Count),
                new AxisAlignmentConstraint(0, Vector2D.YAxis),
                new SignedAngleConstraint(1, 3, new Radian(_PI_Half)),
                new LengthEqualityConstraint(0, 8),
                new LengthEqualityConstraint(1, 7),
                new ParallelismConstraint(0, 3),
                new ParallelismConstraint(0, 5),
                new ParallelismConstraint(0, 8),
                new ParallelismConstraint(1, 4),
                new ParallelismConstraint(1, 7),
                new ParallelismConstraint(1, 9),
                new ArcSweepConstraint(2, new Radian(_PI_Half)),
                new ArcSweepConstraint(6, new Radian(_PI_Half))
             });

        internal static IReadOnlyList<IGeometryConstraint> Constraints => _Constraints.Value;

        /// <summary>
        /// Gives the expected segment type at each index, in the same order as the outline
        /// CalculateGeometry builds.
        /// </summary>
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D), // 0
            typeof(LineSegment2D), // 1
            typeof(Arc2D),         // 2
            typeof(LineSegment2D), // 3
            typeof(LineSegment2D), // 4
            typeof(LineSegment2D), // 5
            typeof(Arc2D),         // 6
            typeof(LineSegment2D), // 7
            typeof(LineSegment2D), // 8
            typeof(LineSegment2D)  // 9
        };

        /// <summary>
        /// Returns null if any constraint fails or a needed segment has the wrong type. Otherwise
        /// it builds a new profile from the measured lengths.
        /// </summary>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            // constraints
            if (!AreConstraintsMet(Constraints, geometry))
                return null;

            // pick up meaningful segments
            var arcSegment = geometry[2] as Arc2D;
            if (arcSegment == null)
                return null;
            var horizSegment = geometry[4] as LineSegment2D;
            if (horizSegment == null)
                return null;
            var profileSegment = geometry[9] as LineSegment2D;
            if (profileSegment == null)
                return null;

            // calculate parameters
            var innerRadius = arcSegment.Radius;
            var width = profileSegment.StartPoint.DistanceTo(profileSegment.EndPoint);
            // This is the distance between the midpoints of the stem top (4) and the bottom edge
            // (9). It equals the height when the stem sits centred over the bottom, as
            // CalculateGeometry places it.
            var height = horizSegment.MiddlePoint.DistanceTo(profileSegment.MiddlePoint);
            var horizThickness = horizSegment.StartPoint.DistanceTo(horizSegment.EndPoint);
            var verticalThickness = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);

            // construct
            var result = new TProfileRounded();
            // Measured lengths are taken as centimetres, matching CalculateGeometry, and stored as
            // millimetres.
            result.SetValue(_InnerRadius, new Centimeter(innerRadius).ToMillimeter());
            result.SetValue(_Width, new Centimeter(width).ToMillimeter());
            result.SetValue(_Height, new Centimeter(height).ToMillimeter());
            result.SetValue(_H_Thickness, new Centimeter(horizThickness).ToMillimeter());
            result.SetValue(_V_Thickness, new Centimeter(verticalThickness).ToMillimeter());

            return result;
        }
    }
}
