/*
 * Builds an L-shaped section whose inner corner is rounded by an arc, and recognises such an
 * outline from segments. The constructor adds _InnerRadius to the base defaults, and
 * CalculateGeometry reads width, height, inner radius and thickness in centimetres to fill
 * _Geometry, _Bounds, _InsertionPoints and the dimensions. Validators keep both legs longer than
 * thickness plus radius. TryCreate checks the segments against Constraints, requires segment 3 to
 * be an Arc2D, and stores the measured values as millimetres.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal class LProfileRounded : LProfile
    {
        #region Constructors

        internal LProfileRounded() : base(ParametricProfileSubType.Rounded)
        {
            Add(_InnerRadius, new Millimeter(4));
        }

        #endregion Constructors

        #region Geometry Calculation

        /// <summary>
        /// Coordinates are in centimetres; x2 and y2 are both thickness + radius, the arc centre.
        /// With the defaults (width 5, height 5, thickness 0.3, radius 0.4) the centre is (0.7,
        /// 0.7).
        /// </summary>
        private void CalculateGeometry(double width, double height, double radius, double thickness)
        {
            double x0 = 0;
            double x1 = thickness;
            double x2 = thickness + radius;
            double x3 = width;
            double y0 = 0;
            double y1 = thickness;
            double y2 = thickness + radius; //center;
            double y3 = height;

            // p3 at (thickness, thickness + radius) and p4 at (thickness + radius, thickness) are
            // each one radius from the arc centre. So the arc bridges the inner edge of the
            // vertical leg and the top of the horizontal leg.
            Point2D p0 = new Point2D(x0, y0);
            Point2D p1 = new Point2D(x0, y3);
            Point2D p2 = new Point2D(x1, y3);
            Point2D p3 = new Point2D(x1, y2);
            Point2D p4 = new Point2D(x2, y1);
            Point2D p5 = new Point2D(x3, y1);
            Point2D p6 = new Point2D(x3, y0);
            Arc2D arc = new Arc2D(new Point2D(x2, y2), radius, Math.PI, _PI_Half);

            // Seven segments, with the arc at index 3, where TryCreate casts and
            // ArcSweepConstraint checks; the last line returns to p0.
            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(p0, p1),
                new LineSegment2D(p1, p2),
                new LineSegment2D(p2, p3),
                arc,
                new LineSegment2D(p4, p5),
                new LineSegment2D(p5, p6),
                new LineSegment2D(p6, p0)
            };

            // Bounds and anchors use the outer rectangle from (0, 0) to (width, height), so the
            // rounded corner does not affect them.
            Point2D start = new Point2D(x0, y0);
            Point2D end = new Point2D(x3, y3);
            _Bounds = new BBox2D();
            _Bounds.Add(start); _Bounds.Add(end);

            double centerX = (end.X + start.X) / 2;
            double centerY = (end.Y + start.Y) / 2;
            // Eight anchors without Center, matching LProfile's available positions; with the
            // defaults, CenterRight is (5, 2.5).
            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft, new Point2D(x0, y0) },
                { InsertPosition.CenterLeft, new Point2D(x0, centerY) },
                { InsertPosition.TopLeft, new Point2D(x0, y3) },
                { InsertPosition.BottomCenter, new Point2D(centerX, y0) },
                { InsertPosition.TopCenter, new Point2D(centerX, y3) },
                { InsertPosition.BottomRight, new Point2D(x3, y0) },
                { InsertPosition.CenterRight, new Point2D(x3, centerY) },
                { InsertPosition.TopRight, new Point2D(x3, y3) }
            };

            //Dim x -----------------
            BBox2D dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, p0, p6, _Bounds);
            BBox2D dimThck = SetDimension(_Thickness, DimensionType.Vertical, DimensionDirection.Right, p5, p6, _Bounds);
            BBox2D dimH = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, p0, p1, _Bounds);
            // The radius dimension runs from arc.MiddlePoint to arc.Center, so it depends on the
            // arc object rather than on p3 or p4.
            BBox2D dimInnerRadius = SetDimension(_InnerRadius, DimensionType.Radial, DimensionDirection.Right, arc.MiddlePoint, arc.Center, _Bounds);


            // The dimension boxes are added only after all four dimensions are created.
            _Bounds.Add(dimWidth);
            _Bounds.Add(dimThck);
            _Bounds.Add(dimH);
            _Bounds.Add(dimInnerRadius);
        }

        protected override void CalculateGeometry()
        {
            // Values are converted to centimetres here; TryCreate reads segment lengths at the
            // same scale.
            CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_InnerRadius].Value.ToCentimeter().Value,
                _Parameters[_Thickness].Value.ToCentimeter().Value);
        }

        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            // The horizontal leg must reach past the rounded corner, so width has to exceed radius
            // + thickness, which equals x2. With thickness 3 mm and radius 4 mm, a width of 7 mm
            // fails and all three parameters are reported; on success the array is null.
            bool valid = GetValue(_Width) > GetValue(_InnerRadius) + GetValue(_Thickness);
            conflictingParameters = (valid) ? null : new[]
            {
                _Parameters[_Width], _Parameters[_InnerRadius], _Parameters[_Thickness]
            };
            return valid;
        }

        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            // Same rule for the vertical leg, since y2 is also radius + thickness.
            bool valid = GetValue(_Height) > GetValue(_InnerRadius) + GetValue(_Thickness);
            conflictingParameters = (valid) ? null : new[]
            {
                _Parameters[_Height], _Parameters[_InnerRadius], _Parameters[_Thickness],
            };
            return valid;
        }

        /// <summary>
        /// _Width and _Height each check only their own leg, while _InnerRadius and _Thickness
        /// appear in both sums and run both validators. Any other name throws ArgumentException.
        /// </summary>
        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _Width: return new List<ParamValidator>() { ValidateWidth };
                case _Height: return new List<ParamValidator>() { ValidateHeight };
                case _InnerRadius: return new List<ParamValidator>() { ValidateWidth,ValidateHeight };
                case _Thickness: return new List<ParamValidator>() { ValidateWidth, ValidateHeight };
            }
            throw new ArgumentException("Unknown parameter: " + param.Name);
        }

        #endregion Geometry Calculation

        #region Creation TryCreate Method

        /// <summary>
        /// Returns null when Constraints reject the segments or segment 3 is not an Arc2D. Radius
        /// comes from the arc, width from segment 6, height from segment 0, and thickness from
        /// segment 1, the top end of the vertical leg. All are read as centimetres and stored as
        /// millimetres.
        /// </summary>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;
            Arc2D arc = geometry[3] as Arc2D;
            if (arc == null)
                return null;
            double innerRadius = arc.Radius;
            double width = geometry[6].StartPoint.DistanceTo(geometry[6].EndPoint);
            double height = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);
            double thickness = geometry[1].StartPoint.DistanceTo(geometry[1].EndPoint);

            LProfileRounded profile = new LProfileRounded();
            profile.SetValue(_InnerRadius, new Centimeter(innerRadius).ToMillimeter());
            profile.SetValue(_Width, new Centimeter(width).ToMillimeter());
            profile.SetValue(_Height, new Centimeter(height).ToMillimeter());
            profile.SetValue(_Thickness, new Centimeter(thickness).ToMillimeter());
            return profile;
        }

        #endregion Creation TryCreate Method

        #region Geometry Constraints

        /// <summary>
        /// Built lazily, so Pattern, declared below, is initialised before its Count is read. It
        /// requires seven segments, a vertical segment 0, a right-angle turn from 1 to 2, and equal
        /// leg-end thicknesses (1 and 5). Verticals 0, 2, 5 and horizontals 1, 4, 6 must be
        /// parallel, and the arc must sweep a quarter turn.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints =
            new Lazy<IReadOnlyList<IGeometryConstraint>>(() => new List<IGeometryConstraint>
            {
                new SizeConstraint(Pattern.Count),
                new AxisAlignmentConstraint(0, Vector2D.YAxis),
                new SignedAngleConstraint(1, 2, new Radian(-Math.PI / 2)),
                new LengthEqualityConstraint(1, 5),
                new ParallelismConstraint(0, 2),
                new ParallelismConstraint(0, 5),
                new ParallelismConstraint(1, 4),
                new ParallelismConstraint(1, 6),
                new ArcSweepConstraint(3, new Radian(+Math.PI / 2))
            });

        internal static IReadOnlyList<IGeometryConstraint> Constraints => _Constraints.Value;
        /// <summary>
        /// Expected segment type per index; only index 3 is an arc.
        /// </summary>
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D), typeof(Arc2D),
            typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D),
        };

        #endregion Geometry Constraints
    }
}
