/*
 * Builds the outline of a sharp-cornered I-shaped section from four parameters, and recognises
 * such an outline in existing segments. The parameterless CalculateGeometry override reads width,
 * height, flange thickness (_V_Thickness) and web width (_H_Thickness) from _Parameters in
 * centimetres. It hands them to the private overload, which fills _Geometry, _Bounds and
 * _InsertionPoints and places the dimensions. GetValidators pairs each parameter with the rule it
 * takes part in. TryCreate runs the reverse path: it checks the segments against Constraints,
 * measures the four values from fixed segment indices and stores them as millimetres on a new
 * profile.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal class IProfileSharp : IProfile
    {
        #region Constructors

        internal IProfileSharp() : base(ParametricProfileSubType.Sharp)
        {

        }

        #endregion Constructors

        #region Geometry Calculation

        /// <summary>
        /// Coordinates are in centimetres. The web is centred: x2 and x1 sit h_thickness apart
        /// around width / 2, so width 10 and h_thickness 4 give x2 = 3 and x1 = 7. The flanges
        /// occupy y from 0 to v_thickness and from height - v_thickness to height.
        /// </summary>
        private void CalculateGeometry(double width, double height, double v_thickness,
            double h_thickness)
        {
            double x2 = (width - h_thickness) / 2;
            double x0 = 0;
            double x1 = x2 + h_thickness;
            double x3 = width;
            double y0 = 0;
            double y1 = v_thickness;
            double y2 = height - v_thickness;
            double y3 = height;

            // The points run from the bottom-left corner up the left end of the bottom flange, in
            // to the web, up the web, out along the top flange, and back down the right side.
            // TryCreate and the constraint indices depend on this order.
            Point2D p0 = new Point2D(x0, y0);
            Point2D p1 = new Point2D(x0, y1);
            Point2D p2 = new Point2D(x2, y1);
            Point2D p3 = new Point2D(x2, y2);
            Point2D p4 = new Point2D(x0, y2);
            Point2D p5 = new Point2D(x0, y3);
            Point2D p6 = new Point2D(x3, y3);
            Point2D p7 = new Point2D(x3, y2);
            Point2D p8 = new Point2D(x1, y2);
            Point2D p9 = new Point2D(x1, y1);
            Point2D p10 = new Point2D(x3, y1);
            Point2D p11 = new Point2D(x3, y0);

            // Twelve segments, each ending where the next begins; segment i runs from p(i) to
            // p(i+1), and the last one closes back to p0.
            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(p0, p1),
                new LineSegment2D(p1, p2),
                new LineSegment2D(p2, p3),
                new LineSegment2D(p3, p4),
                new LineSegment2D(p4, p5),
                new LineSegment2D(p5, p6),
                new LineSegment2D(p6, p7),
                new LineSegment2D(p7, p8),
                new LineSegment2D(p8, p9),
                new LineSegment2D(p9, p10),
                new LineSegment2D(p10, p11),
                new LineSegment2D(p11, p0)
            };

            // p0 and p6 are opposite corners of the outline, so these two points give the box of
            // the bare shape before the dimension boxes widen it.
            _Bounds = new BBox2D();
            _Bounds.Add(p0); _Bounds.Add(p6);

            double halfWidth = width / 2;
            double halfHeight = height / 2;
            // Nine anchors on the outer rectangle, including Center; with width 10 and height 20,
            // Center is (5, 10).
            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft, new Point2D(0, 0) },
                { InsertPosition.CenterLeft, new Point2D(0, halfHeight) },
                { InsertPosition.TopLeft, new Point2D(0, height) },
                { InsertPosition.BottomCenter, new Point2D(halfWidth, 0) },
                { InsertPosition.Center, new Point2D(halfWidth, halfHeight) },
                { InsertPosition.TopCenter, new Point2D(halfWidth, height) },
                { InsertPosition.BottomRight, new Point2D(width, 0) },
                { InsertPosition.CenterRight, new Point2D(width, halfHeight) },
                { InsertPosition.TopRight, new Point2D(width, height) }
            };

            // Width is dimensioned below the bottom edge. Web width is dimensioned above the top
            // edge between the x2 and x1 verticals, measured at y3 rather than on the web itself.
            // Height goes on the left, and flange thickness on the right against p10 to p11.
            BBox2D dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, p0, p11, _Bounds);
            BBox2D dimInnerDepth = SetDimension(_H_Thickness, DimensionType.Horizontal, DimensionDirection.Up, new Point2D(x2, y3), new Point2D(x1, y3), _Bounds);
            BBox2D dimH = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, p0, p5, _Bounds);
            BBox2D dimTh = SetDimension(_V_Thickness, DimensionType.Vertical, DimensionDirection.Right, p10, p11, _Bounds);

            // The final bounds cover the outline plus all four dimension boxes.
            _Bounds.Add(dimWidth);
            _Bounds.Add(dimInnerDepth);
            _Bounds.Add(dimH);
            _Bounds.Add(dimTh);
        }

        protected override void CalculateGeometry()
        {
            // Each parameter value is converted to centimetres before being passed on; TryCreate
            // assumes the same centimetre scale when it reads segment lengths back.
            CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_V_Thickness].Value.ToCentimeter().Value,
                _Parameters[_H_Thickness].Value.ToCentimeter().Value);
        }

        /// <summary>
        /// The web must be narrower than the whole width, otherwise x2 would be zero or negative
        /// (width 4 and h_thickness 4 give x2 = 0). On failure both involved parameters are
        /// reported; on success the out array is null.
        /// </summary>
        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            bool valid = GetValue(_Width) > GetValue(_H_Thickness);
            conflictingParameters = (valid) ? null :
                new[] { _Parameters[_Width], _Parameters[_H_Thickness] };
            return valid;
        }

        /// <summary>
        /// Both flanges together must be thinner than the height, or y2 would not lie above y1;
        /// height 10 with v_thickness 5 gives y1 = y2 = 5 and fails.
        /// </summary>
        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            bool valid = GetValue(_Height) > GetValue(_V_Thickness) * 2;
            conflictingParameters = (valid) ? null :
                new[] { _Parameters[_Height], _Parameters[_V_Thickness] };
            return valid;
        }

        /// <summary>
        /// Changing _Width or _H_Thickness rechecks the width rule, and changing _Height or
        /// _V_Thickness rechecks the height rule. Any other name throws ArgumentException.
        /// </summary>
        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _Width: return new List<ParamValidator>() { ValidateWidth };
                case _H_Thickness: return new List<ParamValidator>() { ValidateWidth };
                case _Height: return new List<ParamValidator>() { ValidateHeight };
                case _V_Thickness: return new List<ParamValidator>() { ValidateHeight };
            }
            throw new ArgumentException("Unknown parameter: " + param.Name);
        }

        #endregion Geometry Calculation

        #region Creation TryCreate Method

        /// <summary>
        /// Returns null when the segments do not match Constraints. Otherwise width comes from
        /// segment 11 (bottom edge) and height from p0 to p5 (start of segment 0 to end of segment
        /// 4). Web width comes from p2 to p9 across the bottom of the web, and flange thickness
        /// from segment 0. Lengths are read as centimetres and stored as millimetres.
        /// </summary>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;
            double width = geometry[11].StartPoint.DistanceTo(geometry[11].EndPoint);
            double height = geometry[0].StartPoint.DistanceTo(geometry[4].EndPoint);
            double h_thickness = geometry[2].StartPoint.DistanceTo(geometry[8].EndPoint);
            double v_thickness = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);

            IProfileSharp profile = new IProfileSharp();
            profile.SetValue(_Width, new Centimeter(width).ToMillimeter());
            profile.SetValue(_Height, new Centimeter(height).ToMillimeter());
            profile.SetValue(_H_Thickness, new Centimeter(h_thickness).ToMillimeter());
            profile.SetValue(_V_Thickness, new Centimeter(v_thickness).ToMillimeter());
            return profile;
        }

        #endregion Creation TryCreate Method

        #region Geometry Constraints

        /// <summary>
        /// Built on first access to Constraints; because the lambda runs then, Pattern, declared
        /// below, is already initialised when Pattern.Count is read. Segment 0 must be vertical,
        /// and the first three corners have fixed turns. Flange thicknesses (0, 4), web sides (2,
        /// 8) and top and bottom widths (5, 11) must be equal, and two groups of sides must be
        /// parallel.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints =
            new Lazy<IReadOnlyList<IGeometryConstraint>>(() => new List<IGeometryConstraint>
            {
                new SizeConstraint(Pattern.Count),
                new AxisAlignmentConstraint(0, Vector2D.YAxis),
                new SignedAngleConstraint(0, 1, new Radian(-Math.PI / 2)),
                new SignedAngleConstraint(1, 2, new Radian(+Math.PI / 2)),
                new SignedAngleConstraint(2, 3, new Radian(+Math.PI / 2)),
                new LengthEqualityConstraint(0, 4),
                new LengthEqualityConstraint(2, 8),
                new LengthEqualityConstraint(5, 11),
                new ParallelismConstraint(0, 2),
                new ParallelismConstraint(0, 4),
                new ParallelismConstraint(0, 6),
                new ParallelismConstraint(1, 3),
                new ParallelismConstraint(1, 5),
                new ParallelismConstraint(1, 7)
            });

        internal static IReadOnlyList<IGeometryConstraint> Constraints => _Constraints.Value;
        /// <summary>
        /// The segment types expected at each index, twelve line segments in all.
        /// </summary>
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D),
            typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D),
            typeof(LineSegment2D), typeof(LineSegment2D),
        };

        #endregion Geometry Constraints
    }
}
