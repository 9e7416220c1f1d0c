/*
 * Describes a solid round bar as a parametric profile with a single width parameter, its diameter
 * in millimeters. CalculateGeometry converts the width to centimeters and draws the circle as two
 * half arcs around the center (r, r), so the shape sits in the square from the origin to (width,
 * width), with nine insertion points on that square. TryCreate accepts a two-arc list that meets
 * the constraints and reads the diameter back from the first arc.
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
    internal class RoundFilledProfile : ParametricProfile
    {
        internal RoundFilledProfile()
            : base(ParametricProfileType.RoundFilled, ParametricProfileSubType.Rounded)
        {
            Add(_Width, new Millimeter(50));
        }

        public override Material GetDefaultMaterial()
        {
            return Material.Alu;
        }

        private void CalculateGeometry(double width)
        {
            // With the 50 mm default, width is 5 cm, giving a radius of 2.5 and a center at (2.5,
            // 2.5).
            double radius = width / 2;
            var center = new Point2D(radius, radius);
            var arc1 = new Arc2D(center, radius, Math.PI, -Math.PI);
            var arc2 = new Arc2D(center, radius, 0, -Math.PI);

            _Geometry = new List<ISegment2D> { arc1, arc2 };

            _Bounds = new BBox2D();
            _Bounds.Add(new Point2D(0, 0));
            _Bounds.Add(new Point2D(width, width));

            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft, new Point2D(0, 0) },
                { InsertPosition.CenterLeft, new Point2D(0, radius) },
                { InsertPosition.TopLeft, new Point2D(0, width) },
                { InsertPosition.BottomCenter, new Point2D(radius, 0) },
                { InsertPosition.Center, new Point2D(radius, radius) },
                { InsertPosition.TopCenter, new Point2D(radius, width) },
                { InsertPosition.BottomRight, new Point2D(width, 0) },
                { InsertPosition.CenterRight, new Point2D(width, radius) },
                { InsertPosition.TopRight, new Point2D(width, width) }
            };

            // The width dimension runs along the bottom edge of the bounds, and its box is added
            // afterwards so the bounds include the annotation.
            BBox2D dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, new Point2D(0, 0), new Point2D(width, 0), _Bounds);
            _Bounds.Add(dimWidth);
        }

        protected override void CalculateGeometry()
        {
            CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value);
        }

        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            // Width has no cross-parameter check, so null is returned instead of a list; any other
            // parameter name throws.
            if (param.Name == _Width)
                return null;
            else
                throw new ArgumentException("Unknown parameter: " + param.Name);
        }

        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;

            // The first arc is a half circle, so the distance between its endpoints is the
            // diameter; it is read as centimeters and stored as millimeters.
            double width = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);

            var result = new RoundFilledProfile();
            result.SetValue(_Width, new Centimeter(width).ToMillimeter());
            return result;
        }

        internal static IReadOnlyList<IGeometryConstraint> Constraints { get { return _Constraints.Value; } }
        /// <summary>
        /// Lazy defers reading Pattern, which is initialized after this field. The first arc must
        /// be aligned with the X axis, and both arcs must sweep −π.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() => new List<IGeometryConstraint>
        {
            new SizeConstraint(Pattern.Count),
            new AxisAlignmentConstraint(0, Vector2D.XAxis),
            new ArcSweepConstraint(0, new Radian(-Math.PI)),
            new ArcSweepConstraint(1, new Radian(-Math.PI))
        });

        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(Arc2D),
            typeof(Arc2D)
        };
    }
}
