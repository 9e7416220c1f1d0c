/*
 * Describes a round tube as a parametric profile with width as the outer diameter plus a wall
 * thickness, both in millimeters. CalculateGeometry works in centimeters and draws an outer and an
 * inner circle, each as two half arcs around the shared center (r, r). It then fills in the square
 * bounds, nine insertion points and dimensions for width and thickness. A single validator keeps
 * the inner radius positive and runs for either parameter, and TryCreate matches a four-arc list
 * against the constraints and reads both values back from the arcs.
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
    internal class RoundHollowProfile : ParametricProfile
    {
        internal RoundHollowProfile()
            : base(ParametricProfileType.RoundHollow, ParametricProfileSubType.Rounded)
        {
            Add(_Width, new Millimeter(50));
            Add(_Thickness, new Millimeter(3));
        }

        public override Material GetDefaultMaterial()
        {
            return Material.Alu;
        }

        private void CalculateGeometry(double width, double thickness)
        {
            double outerRadius = width / 2;
            // With the defaults in centimeters, width 5 and thickness 0.3 give an outer radius of
            // 2.5 and an inner radius of 2.2.
            double innerRadius = (width - 2 * thickness) / 2;
            var center = new Point2D(outerRadius, outerRadius);

            var arc1 = new Arc2D(center, outerRadius, Math.PI, -Math.PI);
            var arc2 = new Arc2D(center, outerRadius, 0, -Math.PI);
            var arc3 = new Arc2D(center, innerRadius, Math.PI, -Math.PI);
            var arc4 = new Arc2D(center, innerRadius, 0, -Math.PI);

            _Geometry = new List<ISegment2D> { arc1, arc2, arc3, arc4 };

            _Bounds = new BBox2D();
            _Bounds.Add(new Point2D(0, 0));
            _Bounds.Add(new Point2D(width, width));

            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft, new Point2D(0, 0) },
                { InsertPosition.CenterLeft, new Point2D(0, outerRadius) },
                { InsertPosition.TopLeft, new Point2D(0, width) },
                { InsertPosition.BottomCenter, new Point2D(outerRadius, 0) },
                { InsertPosition.Center, new Point2D(outerRadius, outerRadius) },
                { InsertPosition.TopCenter, new Point2D(outerRadius, width) },
                { InsertPosition.BottomRight, new Point2D(width, 0) },
                { InsertPosition.CenterRight, new Point2D(width, outerRadius) },
                { InsertPosition.TopRight, new Point2D(width, width) }
            };

            BBox2D dimWidth = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, new Point2D(0, 0), new Point2D(width, 0), _Bounds);
            // Thickness is measured between the end points of the first outer arc and the first
            // inner arc. Both dimension boxes are placed against the outline bounds and only
            // merged into them afterwards.
            BBox2D dimThickness = SetDimension(_Thickness, DimensionType.Horizontal, DimensionDirection.Right, arc1.EndPoint, arc3.EndPoint, _Bounds);
            _Bounds.Add(dimWidth);
            _Bounds.Add(dimThickness);
        }

        protected override void CalculateGeometry()
        {
            CalculateGeometry(
                _Parameters[_Width].Value.ToCentimeter().Value,
                _Parameters[_Thickness].Value.ToCentimeter().Value);
        }

        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            // The check is strict so that innerRadius (width − 2·thickness)/2 stays above zero;
            // width 50 with thickness 25 fails because 50 > 50 is false.
            bool result = GetValue(_Width) > GetValue(_Thickness) * 2;
            conflictingParameters = result ? null : new[] { _Parameters[_Width], _Parameters[_Thickness] };
            return result;
        }

        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _Width: return new List<ParamValidator> { ValidateWidth };
                case _Thickness: return new List<ParamValidator> { ValidateWidth };
                default: throw new ArgumentException("Unknown parameter: " + param.Name);
            }
        }

        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;

            double width = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);
            // The start of outer arc 0 and the end of inner arc 3 lie on the same side of the
            // circle, so their distance is the outer minus the inner radius, e.g. 2.5 − 2.2 = 0.3
            // cm for the defaults.
            double thickness = geometry[0].StartPoint.DistanceTo(geometry[3].EndPoint);

            var result = new RoundHollowProfile();
            result.SetValue(_Width, new Centimeter(width).ToMillimeter());
            result.SetValue(_Thickness, new Centimeter(thickness).ToMillimeter());
            return result;
        }

        internal static IReadOnlyList<IGeometryConstraint> Constraints { get { return _Constraints.Value; } }
        /// <summary>
        /// Lazy defers reading Pattern, which is initialized after this field. Each pair of arcs
        /// must join start to end, all four must sweep −π, and the first arc must be aligned with
        /// the X axis.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() => new List<IGeometryConstraint>
        {
            new SizeConstraint(Pattern.Count),
            new AxisAlignmentConstraint(0, Vector2D.XAxis),
            new CoincidentConstraint(0, 1, PointRelation.StartToEnd),
            new CoincidentConstraint(2, 3, PointRelation.StartToEnd),
            new ArcSweepConstraint(0, new Radian(-Math.PI)),
            new ArcSweepConstraint(1, new Radian(-Math.PI)),
            new ArcSweepConstraint(2, new Radian(-Math.PI)),
            new ArcSweepConstraint(3, new Radian(-Math.PI))
        });

        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(Arc2D),
            typeof(Arc2D),
            typeof(Arc2D),
            typeof(Arc2D)
        };
    }
}
