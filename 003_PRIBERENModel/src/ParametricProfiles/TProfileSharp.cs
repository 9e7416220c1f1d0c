/*
 * Describes a T-shaped section with square corners where the stem meets the flange. Parameter
 * values in millimetres become, in centimetres, a closed eight-segment outline, a bounding box,
 * six insertion points and four dimensions. Per-parameter validators keep the width above the stem
 * thickness and the height above the flange thickness. TryCreate works the other way: it matches
 * an eight-segment outline against Pattern and Constraints and reads the width, height and both
 * thicknesses back from its segments. Those segments must follow the order CalculateGeometry uses
 * for _Geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    /// <summary>
    /// T Profile Sharp
    /// </summary>
    internal class TProfileSharp : TProfile
    {
        /// <summary>
        /// The flange spans y = 0 to v_thickness across the full width, and the stem, h_thickness
        /// wide, is centred on width / 2. Example: width 10 and h_thickness 0.8 give stem edges x3
        /// = 4.6 and x4 = 5.4, leaving 4.6 of flange on each side.
        /// </summary>
        private void CalculateGeometry(double width, double height, double v_thickness, double h_thickness)
        {
            double x1 = (width - h_thickness) / 2;
            double x2 = 0.0;
            double x3 = x1;
            double x4 = x1 + h_thickness;
            double x5 = width;

            double y1 = 0.0;
            double y2 = v_thickness;
            double y3 = height;

            // The points go up the left edge, along the left flange top, up the stem, across its
            // top, back down, along the right flange top and down the right edge. The eight
            // segments chain end to start, and the last returns to point1.
            var point1 = new Point2D(x2, y1);
            var point2 = new Point2D(x2, y2);
            var point3 = new Point2D(x3, y2);
            var point4 = new Point2D(x3, y3);
            var point5 = new Point2D(x4, y3);
            var point6 = new Point2D(x4, y2);
            var point7 = new Point2D(x5, y2);
            var point8 = new Point2D(x5, y1);

            // Pattern, Constraints and TryCreate rely on this index order: the left edge is 0, the
            // stem top is 3 and the bottom is 7.
            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(point1, point2),
                new LineSegment2D(point2, point3),
                new LineSegment2D(point3, point4),
                new LineSegment2D(point4, point5),
                new LineSegment2D(point5, point6),
                new LineSegment2D(point6, point7),
                new LineSegment2D(point7, point8),
                new LineSegment2D(point8, point1),
            };

            // Bounds...
            var pminB = new Point2D(x2, y1);
            var pmaxB = new Point2D(x5, y3);
            _Bounds = new BBox2D();
            _Bounds.Add(pminB);
            _Bounds.Add(pmaxB);

            // Insertion Points
            var av_X = (pmaxB.X + pminB.X) / 2.0;
            // av_X is width / 2 because the box starts at x = 0. The positions are the corners and
            // edge centres of the outline-only box.
            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                {InsertPosition.BottomLeft, new Point2D(x2, y1) },
                {InsertPosition.TopLeft, new Point2D(x2, y3) },
                {InsertPosition.BottomCenter, new Point2D(av_X, y1) },
                {InsertPosition.TopCenter, new Point2D(av_X, y3) },
                {InsertPosition.BottomRight, new Point2D(x5, y1) },
                {InsertPosition.TopRight, new Point2D(x5, y3) }
            };

            // Each dimension is created against the outline-only box, and all four are added to
            // _Bounds only afterwards.
            var dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, point1, point8, _Bounds);
            var dimHThick = SetDimension(_H_Thickness, DimensionType.Horizontal, DimensionDirection.Up, point4, point5, _Bounds);
            var dimHeight = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, point1, new Point2D(x2, y3), _Bounds);
            var dimVThick = SetDimension(_V_Thickness, DimensionType.Vertical, DimensionDirection.Right, point7, point8, _Bounds);

            _Bounds.Add(dimWidth);
            _Bounds.Add(dimHThick);
            _Bounds.Add(dimHeight);
            _Bounds.Add(dimVThick);
        }

        protected override void CalculateGeometry()
        {
            // Values are converted from the stored millimetres to centimetres, the unit used for
            // the outline and the one TryCreate assumes.
            CalculateGeometry(
                _Parameters[_Width].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_V_Thickness].Value.ToCentimeter().Value,
                _Parameters[_H_Thickness].Value.ToCentimeter().Value);
        }

        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            // The test is strict, so a stem as wide as the whole flange, which gives x1 = 0, is
            // rejected. On failure both parameters are reported; on success the out array is null.
            var isValid = GetValue(_Width) > GetValue(_H_Thickness);
            conflictingParameters = isValid
                ? null
                : new[]
                {
                    _Parameters[_Width],
                    _Parameters[_H_Thickness]
                };
            return isValid;
        }

        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            // The stem must rise above the flange top, so a height equal to v_thickness fails.
            var isValid = GetValue(_Height) > GetValue(_V_Thickness);
            conflictingParameters = isValid
                ? null
                : new[]
                {
                    _Parameters[_Height],
                    _Parameters[_V_Thickness]
                }; ;
            return isValid;
        }

        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            // Each thickness is checked only against the overall size it is subtracted from, so it
            // shares that size's validator. Any name not listed throws ArgumentException.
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

        internal TProfileSharp()
            : base(ParametricProfileSubType.Sharp)
        {
        }

        /// <summary>
        /// Built lazily, so the static Pattern below is initialised before Pattern.Count is read.
        /// The rules require eight segments and segment 0 aligned with Vector2D.YAxis. They require
        /// equal lengths for the outer edges (0, 6) and for the flange tops (1, 5). Segments 2, 4
        /// and 6 must be parallel to 0, and 3, 5 and 7 parallel to 1.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() =>
            new List<IGeometryConstraint>
            {
                new SizeConstraint(Pattern.Count),
                new AxisAlignmentConstraint(0, Vector2D.YAxis),
                new SignedAngleConstraint(1, 2, new Radian(_PI_Half)),
                new LengthEqualityConstraint(0, 6),
                new LengthEqualityConstraint(1, 5),
                new ParallelismConstraint(0, 2),
                new ParallelismConstraint(0, 4),
                new ParallelismConstraint(0, 6),
                new ParallelismConstraint(1, 3),
                new ParallelismConstraint(1, 5),
                new ParallelismConstraint(1, 7)
            });

        internal static IReadOnlyList<IGeometryConstraint> Constraints => _Constraints.Value;

        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D), // 0
            typeof(LineSegment2D), // 1
            typeof(LineSegment2D), // 2
            typeof(LineSegment2D), // 3
            typeof(LineSegment2D), // 4
            typeof(LineSegment2D), // 5
            typeof(LineSegment2D), // 6
            typeof(LineSegment2D)  // 7
        };

        /// <summary>
        /// Returns null if any constraint fails or the segment at 3 or 7 is not a line. Otherwise
        /// it measures the outline and builds a new profile.
        /// </summary>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            // constraints
            if (!AreConstraintsMet(Constraints, geometry)) return null;

            // pick up meaningful segments
            var horiz = geometry[3] as LineSegment2D;
            if (horiz == null) return null;
            var profile = geometry[7] as LineSegment2D;
            if (profile == null) return null;

            // calculate parameters
            var width = profile.StartPoint.DistanceTo(profile.EndPoint);
            // Example: a stem top from (4.6, 6) to (5.4, 6) and a bottom from (10, 0) to (0, 0)
            // have midpoints (5, 6) and (5, 0), giving a height of 6. This only holds when the
            // stem is centred over the bottom, as CalculateGeometry places it.
            var height = horiz.MiddlePoint.DistanceTo(profile.MiddlePoint);
            var horizThickness = horiz.StartPoint.DistanceTo(horiz.EndPoint);
            var vertThickness = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);

            // construct
            var result = new TProfileSharp();
            // Measured lengths are taken as centimetres and stored as millimetres.
            result.SetValue(_Width, new Centimeter(width).ToMillimeter());
            result.SetValue(_Height, new Centimeter(height).ToMillimeter());
            result.SetValue(_H_Thickness, new Centimeter(horizThickness).ToMillimeter());
            result.SetValue(_V_Thickness, new Centimeter(vertThickness).ToMillimeter());

            return result;
        }
    }
}
