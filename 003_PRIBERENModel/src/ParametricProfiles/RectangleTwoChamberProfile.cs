/*
 * Describes a rectangular tube split into two equal chambers by a middle wall, as a parametric
 * profile driven by width, height and one wall thickness held in millimeters. CalculateGeometry
 * converts the parameters to centimeters and rebuilds the outline as three closed four-segment
 * loops, along with the bounding box, nine insertion points and three dimension annotations. The
 * validators keep the thickness small enough that both chambers have a positive size. TryCreate
 * goes the other way: it checks a twelve-line segment list against the constraint set and, on a
 * match, reads width, height and thickness back from specific segments into a new instance.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.ParametricProfiles;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal class RectangleTwoChamberProfile : ParametricProfile
    {
        internal RectangleTwoChamberProfile()
            : base(ParametricProfileType.RectangleTwoChamber, ParametricProfileSubType.Sharp)
        {
            // With these defaults each chamber is (40 − 3·3)/2 = 15.5 mm wide, and both validators
            // pass (40 > 9, 30 > 6).
            Add(_Height, new Millimeter(30));
            Add(_Width, new Millimeter(40));
            Add(_Thickness, new Millimeter(3));
        }

        public override Material GetDefaultMaterial()
        {
            return Material.PlasticBlack;
        }

        private void CalculateGeometry(double width, double height, double thickness)
        {
            // Three walls of the given thickness share the width, and the rest is split between
            // the two chambers; with the defaults in centimeters, (4 − 0.9)/2 = 1.55, giving x3 =
            // 1.85, x4 = 2.15 and x5 = 3.7.
            double chamberSize = (width - 3 * thickness) / 2;
            double x1 = 0;
            double x2 = thickness;
            double x3 = thickness + chamberSize;
            double x4 = 2 * thickness + chamberSize;
            double x5 = width - thickness;
            double x6 = width;
            double y1 = 0;
            double y2 = thickness;
            double y3 = height - thickness;
            double y4 = height;

            Point2D p1 = new Point2D(x1, y1);
            Point2D p2 = new Point2D(x1, y4);
            Point2D p3 = new Point2D(x6, y4);
            Point2D p4 = new Point2D(x6, y1);
            Point2D p5 = new Point2D(x2, y2);
            Point2D p6 = new Point2D(x2, y3);
            Point2D p7 = new Point2D(x3, y3);
            Point2D p8 = new Point2D(x3, y2);
            Point2D p9 = new Point2D(x4, y2);
            Point2D p10 = new Point2D(x4, y3);
            Point2D p11 = new Point2D(x5, y3);
            Point2D p12 = new Point2D(x5, y2);

            // Segment order matters to TryCreate and to the constraints: 0–3 form the outer loop,
            // 4–7 the left chamber and 8–11 the right chamber. Each loop starts up its left edge,
            // then runs across its top, down its right edge and back.
            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(p1, p2),
                new LineSegment2D(p2, p3),
                new LineSegment2D(p3, p4),
                new LineSegment2D(p4, p1),
                new LineSegment2D(p5, p6),
                new LineSegment2D(p6, p7),
                new LineSegment2D(p7, p8),
                new LineSegment2D(p8, p5),
                new LineSegment2D(p9, p10),
                new LineSegment2D(p10, p11),
                new LineSegment2D(p11, p12),
                new LineSegment2D(p12, p9)
            };

            Point2D min = new Point2D(x1, y1);
            Point2D max = new Point2D(x6, y4);

            _Bounds = new BBox2D();
            _Bounds.Add(min);
            _Bounds.Add(max);

            double centerX = (max.X + min.X) / 2;
            double centerY = (max.Y + min.Y) / 2;

            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft, new Point2D(x1, y1) },
                { InsertPosition.CenterLeft, new Point2D(x1, centerY) },
                { InsertPosition.TopLeft, new Point2D(x1, y4) },
                { InsertPosition.BottomCenter, new Point2D(centerX, y1) },
                { InsertPosition.Center, new Point2D(centerX, centerY) },
                { InsertPosition.TopCenter, new Point2D(centerX, y4) },
                { InsertPosition.BottomRight, new Point2D(x6, y1) },
                { InsertPosition.CenterRight, new Point2D(x6, centerY) },
                { InsertPosition.TopRight, new Point2D(x6, y4) }
            };

            // All three dimensions are placed against the outline-only bounds, and their returned
            // boxes are merged afterwards so the final bounds also enclose the annotations. The
            // thickness dimension measures the bottom wall on the outer right edge, from p4 up to
            // y2.
            BBox2D dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, p1, p4, _Bounds);
            BBox2D dimHeight = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, p1, p2, _Bounds);
            BBox2D dimThickness = SetDimension(_Thickness, DimensionType.Vertical, DimensionDirection.Right, p4, new Point2D(x6, y2), _Bounds);
            _Bounds.Add(dimWidth);
            _Bounds.Add(dimHeight);
            _Bounds.Add(dimThickness);
        }

        protected override void CalculateGeometry()
        {
            // Geometry is built in centimeters even though parameters are stored in millimeters;
            // TryCreate relies on the same unit when reading lengths back.
            CalculateGeometry(
                _Parameters[_Width].Value.ToCentimeter().Value,
                _Parameters[_Height].Value.ToCentimeter().Value,
                _Parameters[_Thickness].Value.ToCentimeter().Value);
        }

        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            // The check is strict so that each chamber width (width − 3·thickness)/2 stays above
            // zero. For example, width 40 with thickness 14 fails because 40 > 42 is false, and
            // both parameters are reported.
            bool result = GetValue(_Width) > GetValue(_Thickness) * 3;
            conflictingParameters = result ? null : new[] { _Parameters[_Width], _Parameters[_Thickness] };
            return result;
        }

        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            bool result = GetValue(_Height) > GetValue(_Thickness) * 2;
            conflictingParameters = result ? null : new[] { _Parameters[_Height], _Parameters[_Thickness] };
            return result;
        }

        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _Width: return new List<ParamValidator> { ValidateWidth };
                case _Height: return new List<ParamValidator> { ValidateHeight };
                // Thickness appears in both limits, so changing it reruns both checks.
                case _Thickness: return new List<ParamValidator> { ValidateWidth, ValidateHeight };
                default: throw new ArgumentException("Unknown parameter: " + param.Name);
            }
        }

        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;

            double width = geometry[1].StartPoint.DistanceTo(geometry[1].EndPoint);
            double height = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);
            // This is the distance from the top of the left chamber's right edge (p7) to the top
            // of the right chamber's left edge (p10), which equals the middle wall thickness x4 −
            // x3.
            double thickness = geometry[6].StartPoint.DistanceTo(geometry[8].EndPoint);

            var result = new RectangleTwoChamberProfile();
            // Segment lengths are taken as centimeters, matching CalculateGeometry, and stored as
            // millimeters.
            result.SetValue(_Width, new Centimeter(width).ToMillimeter());
            result.SetValue(_Height, new Centimeter(height).ToMillimeter());
            result.SetValue(_Thickness, new Centimeter(thickness).ToMillimeter());
            return result;
        }

        internal static IReadOnlyList<IGeometryConstraint> Constraints { get { return _Constraints.Value; } }
        /// <summary>
        /// Lazy matters here because Pattern is declared later, and static initializers run in
        /// declaration order; building the list eagerly would read Pattern while it is still null.
        /// The constraints pin the outer loop's first edge to the Y axis, tie each loop's ends
        /// together, require opposite edges to be parallel and require each loop's first turn to be
        /// −π/2, as the generated loops are.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() => new List<IGeometryConstraint>
        {
            new SizeConstraint(Pattern.Count),
            new AxisAlignmentConstraint(0, Vector2D.YAxis),
            new CoincidentConstraint(0, 3, PointRelation.StartToEnd),
            new CoincidentConstraint(4, 7, PointRelation.StartToEnd),
            new CoincidentConstraint(8, 11, PointRelation.StartToEnd),
            new ParallelismConstraint(0, 2),
            new ParallelismConstraint(1, 3),
            new ParallelismConstraint(0, 4),
            new ParallelismConstraint(4, 6),
            new ParallelismConstraint(5, 7),
            new ParallelismConstraint(0, 8),
            new ParallelismConstraint(8, 10),
            new ParallelismConstraint(9, 11),
            new SignedAngleConstraint(0, 1, new Radian(-Math.PI / 2)),
            new SignedAngleConstraint(4, 5, new Radian(-Math.PI / 2)),
            new SignedAngleConstraint(8, 9, new Radian(-Math.PI / 2))
        });

        /// <summary>
        /// Twelve line segments; this count also feeds the SizeConstraint.
        /// </summary>
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D)
        };
    }
}
