/*
 * Builds an L-shaped section with a sharp inner corner from width, height and thickness, and
 * recognises such an outline from existing segments. CalculateGeometry reads the three parameters
 * in centimetres, and the private overload fills _Geometry, _Bounds, _InsertionPoints and three
 * dimensions. Validators keep each leg longer than the thickness. TryCreate checks segments
 * against Constraints and stores the measured values as millimetres on a new instance.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal class LProfileSharp : LProfile
    {
        #region Constructors

        /// <summary>
        /// No parameters beyond the height, width and thickness that LProfile adds.
        /// </summary>
        internal LProfileSharp() : base(ParametricProfileSubType.Sharp)
        {

        }

        #endregion Constructors

        #region Geometry Calculations

        /// <summary>
        /// With the defaults in centimetres (width 5, height 5, thickness 0.3), the inner corner p3
        /// is at (0.3, 0.3).
        /// </summary>
        private void CalculateGeometry(double width, double height, double thickness)
        {
            double x0 = 0;
            double x1 = thickness;
            double x2 = width;
            double y0 = 0;
            double y1 = thickness;
            double y2 = height;

            // The points go up the outer left edge, across the top of the vertical leg, and down
            // its inner edge to the corner. They then run along the top of the horizontal leg,
            // down its end and back along the bottom. TryCreate and Constraints index segments in
            // this order.
            Point2D p0 = new Point2D(x0, y0);
            Point2D p1 = new Point2D(x0, y2);
            Point2D p2 = new Point2D(x1, y2);
            Point2D p3 = new Point2D(x1, y1);
            Point2D p4 = new Point2D(x2, y1);
            Point2D p5 = new Point2D(x2, y0);

            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(p0, p1),
                new LineSegment2D(p1, p2),
                new LineSegment2D(p2, p3),
                new LineSegment2D(p3, p4),
                new LineSegment2D(p4, p5),
                new LineSegment2D(p5, p0)
            };

            // Bounds and anchors use the outer rectangle from (0, 0) to (width, height).
            Point2D start = new Point2D(x0, y0);
            Point2D end = new Point2D(x2, y2);
            _Bounds = new BBox2D();
            _Bounds.Add(start); _Bounds.Add(end);

            double centerX = (end.X + start.X) / 2;
            double centerY = (end.Y + start.Y) / 2;
            // Eight anchors without Center, matching LProfile; with the defaults, TopCenter is
            // (2.5, 5).
            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft, new Point2D(x0, y0) },
                { InsertPosition.CenterLeft, new Point2D(x0, centerY) },
                { InsertPosition.TopLeft, new Point2D(x0, y2) },
                { InsertPosition.BottomCenter, new Point2D(centerX, y0) },
                { InsertPosition.TopCenter, new Point2D(centerX, y2) },
                { InsertPosition.BottomRight, new Point2D(x2, y0) },
                { InsertPosition.CenterRight, new Point2D(x2, centerY) },
                { InsertPosition.TopRight, new Point2D(x2, y2) }
            };

            // Width goes below the bottom edge, thickness on the right against the end of the
            // horizontal leg, and height on the left.
            BBox2D dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, p0, p5, _Bounds);
            BBox2D dimThck = SetDimension(_Thickness, DimensionType.Vertical, DimensionDirection.Right, p4, p5, _Bounds);
            BBox2D dimH = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, p0, p1, _Bounds);


            _Bounds.Add(dimWidth);
            _Bounds.Add(dimThck);
            _Bounds.Add(dimH);
        }

        protected override void CalculateGeometry()
        {
            CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_Thickness].Value.ToCentimeter().Value);
        }

        /// <summary>
        /// If width equalled thickness, p3 and p4 would coincide and segment 3 would have zero
        /// length. For example, width and thickness of 3 mm fail and report both parameters.
        /// </summary>
        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            bool valid = GetValue(_Width) > GetValue(_Thickness);
            conflictingParameters = (valid) ? null : new[]
            {
                _Parameters[_Width], _Parameters[_Thickness]
            };
            return valid;
        }

        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            // Same for the vertical leg: a height equal to the thickness collapses segment 2, from
            // p2 to p3.
            bool valid = GetValue(_Height) > GetValue(_Thickness);
            conflictingParameters = (valid) ? null : new[]
            {
                _Parameters[_Height], _Parameters[_Thickness]
            };
            return valid;
        }

        /// <summary>
        /// Thickness affects both legs, so it runs both validators; unknown names throw
        /// ArgumentException.
        /// </summary>
        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _Width: return new List<ParamValidator>() { ValidateWidth };
                case _Height: return new List<ParamValidator>() { ValidateHeight };
                case _Thickness: return new List<ParamValidator>() { ValidateWidth, ValidateHeight };
            }
            throw new ArgumentException("Unknown parameter: " + param.Name);
        }

        #endregion Geometry Calculations

        #region Creation TryCreate Method

        /// <summary>
        /// Returns null when Constraints reject the segments. Width is segment 5 (bottom), height
        /// is segment 0 (left) and thickness is segment 1 (top of the vertical leg), read as
        /// centimetres and stored as millimetres.
        /// </summary>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;
            double width = geometry[5].StartPoint.DistanceTo(geometry[5].EndPoint);
            double height = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);
            double thickness = geometry[1].StartPoint.DistanceTo(geometry[1].EndPoint);

            LProfileSharp profile = new LProfileSharp();
            profile.SetValue(_Width, new Centimeter(width).ToMillimeter());
            profile.SetValue(_Height, new Centimeter(height).ToMillimeter());
            profile.SetValue(_Thickness, new Centimeter(thickness).ToMillimeter());
            return profile;
        }

        #endregion Creation TryCreate Method

        #region Geometry Constraints

        /// <summary>
        /// Built lazily, so Pattern is initialised first. It requires six segments, a vertical
        /// segment 0, a right-angle turn from 1 to 2, equal leg-end thicknesses (1 and 4), and
        /// parallel verticals 0, 2, 4 and horizontals 1, 3, 5.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints =
            new Lazy<IReadOnlyList<IGeometryConstraint>>(() => new List<IGeometryConstraint>
            {
                new SizeConstraint(Pattern.Count),
                new AxisAlignmentConstraint(0, Vector2D.YAxis),
                new SignedAngleConstraint(1, 2, new Radian(-Math.PI / 2)),
                new LengthEqualityConstraint(1, 4),
                new ParallelismConstraint(0, 2),
                new ParallelismConstraint(0, 4),
                new ParallelismConstraint(1, 3),
                new ParallelismConstraint(1, 5)
            });

        internal static IReadOnlyList<IGeometryConstraint> Constraints => _Constraints.Value;
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
             typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D), typeof(LineSegment2D),
             typeof(LineSegment2D)
        };

        #endregion Geometry Constraints
    }
}
