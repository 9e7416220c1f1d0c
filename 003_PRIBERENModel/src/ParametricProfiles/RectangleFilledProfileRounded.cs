/*
 * Builds a filled rectangle profile with four equal rounded corners from width, height and
 * outer-radius parameters, and recognises such a shape in an existing outline. CalculateGeometry()
 * converts the stored parameters to centimetres and rebuilds the outline, bounds, insertion points
 * and dimensions in one pass. The validators tie width and height to the radius. TryCreate checks
 * an eight-segment outline against the static constraints and reads radius, width and height back
 * into a new instance.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal class RectangleFilledProfileRounded : RectangleFilledProfile
    {
        internal RectangleFilledProfileRounded() : base(ParametricProfileSubType.Rounded)
        {
            // Default corner radius of 2 mm, so by default the validators need width and height
            // above 4 mm.
            Add(_OuterRadius, new Millimeter(2));
        }

        /// <summary>
        /// Bias values sit one radius in from the low edges and limit values one radius in from the
        /// high edges. With width 10, height 6 and radius 2, X runs 0, 2, 8, 10 and Y runs 0, 2, 4,
        /// 6.
        /// </summary>
        private void CalculateGeometry(double width, double height, double radius)
        {
            double minX = 0;
            double biasX = radius;
            double limitX = width - radius;
            double maxX = width;

            double minY = 0;
            double biasY = radius;
            double limitY = height - radius;
            double maxY = height;

            // p0 to p7 are where straight edges meet arcs, going clockwise from the bottom of the
            // left edge; the "a" points are the arc centres, one radius in from each corner.
            Point2D p0 = new Point2D(minX, biasY);
            Point2D p1 = new Point2D(minX, limitY);
            Point2D p2 = new Point2D(biasX, maxY);
            Point2D p3 = new Point2D(limitX, maxY);
            Point2D p4 = new Point2D(maxX, limitY);
            Point2D p5 = new Point2D(maxX, biasY);
            Point2D p6 = new Point2D(limitX, minY);
            Point2D p7 = new Point2D(biasX, minY);
            Point2D p1a = new Point2D(biasX, limitY);
            Point2D p2a = new Point2D(limitX, limitY);
            Point2D p4a = new Point2D(limitX, biasY);
            Point2D p5a = new Point2D(biasX, biasY);


            // Each arc turns a clockwise quarter-turn from its start angle, so arc3 runs from p1
            // to p2, arc2 from p3 to p4, arc1 from p5 to p6 and arc0 from p7 back to p0, closing
            // the outline.
            Arc2D arc3 = new Arc2D(p1a, radius, Math.PI, -Radian.K_PIby2);
            Arc2D arc2 = new Arc2D(p2a, radius, Radian.K_PIby2, -Radian.K_PIby2);
            Arc2D arc1 = new Arc2D(p4a, radius, 0.0, -Radian.K_PIby2);
            Arc2D arc0 = new Arc2D(p5a, radius, Radian.K_3PIby2, -Radian.K_PIby2);

            // Lines sit at even indices and arcs at odd ones; Pattern, Constraints and TryCreate
            // all rely on this order.
            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(p0, p1),
                arc3,
                new LineSegment2D(p2, p3),
                arc2,
                new LineSegment2D(p4, p5),
                arc1,
                new LineSegment2D(p6, p7),
                arc0,
            };

            Point2D pMin = new Point2D(minX, minY);
            Point2D pMax = new Point2D(maxX, maxY);

            // All three dimensions are placed against the plain outline box before any of their
            // own boxes are added.
            _Bounds = new BBox2D();
            _Bounds.Add(pMin);
            _Bounds.Add(pMax);

            double midX = (pMax.X + pMin.X) / 2.0;
            double midY = (pMax.Y + pMin.Y) / 2.0;

            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft,    new Point2D(minX, minY)  },
                { InsertPosition.CenterLeft,    new Point2D(minX, midY)  },
                { InsertPosition.TopLeft,       new Point2D(minX, maxY)  },
                { InsertPosition.BottomCenter,  new Point2D(midX, minY)  },
                { InsertPosition.Center,        new Point2D(midX, midY)  },
                { InsertPosition.TopCenter,     new Point2D(midX, maxY)  },
                { InsertPosition.BottomRight,   new Point2D(maxX, minY)  },
                { InsertPosition.CenterRight,   new Point2D(maxX, midY)  },
                { InsertPosition.TopRight,      new Point2D(maxX, maxY)  }
            };

            BBox2D widthBBox = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, new Point2D(minX, minY), new Point2D(maxX, minY), _Bounds);
            BBox2D heightBBox = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, new Point2D(minX, minY), new Point2D(minX, maxY), _Bounds);
            // The radius dimension is drawn from the middle of the top-right arc towards its
            // centre.
            BBox2D radiusBBox = SetDimension(_OuterRadius, DimensionType.Radial, DimensionDirection.Right, arc2.MiddlePoint, arc2.Center, _Bounds);

            _Bounds.Add(widthBBox);
            _Bounds.Add(heightBBox);
            _Bounds.Add(radiusBBox);
        }

        protected override void CalculateGeometry()
        {
            // Centimetres are the unit the geometry is built in and the unit TryCreate reads back.
            CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value,
                              _Parameters[_Height].Value.ToCentimeter().Value,
                              _Parameters[_OuterRadius].Value.ToCentimeter().Value);
        }

        /// <summary>
        /// Strictly greater, because the top and bottom edges have length width minus twice the
        /// radius. Width 4 mm with the 2 mm default radius fails. On failure both parameters are
        /// reported; on success the array is null.
        /// </summary>
        private bool ValidateWidth(out ParametricProfileParameter[] conflictingParameters)
        {
            bool isValid = GetValue(_Width) > (GetValue(_OuterRadius) * 2.0);
            conflictingParameters = isValid ? null : new ParametricProfileParameter[] 
            {
                _Parameters[_Width],
                _Parameters[_OuterRadius]
            };
            return isValid;
        }

        /// <summary>
        /// The same rule applies to height, which keeps the left and right edges longer than zero.
        /// </summary>
        private bool ValidateHeight(out ParametricProfileParameter[] conflictingParameters)
        {
            bool isValid = GetValue(_Height) > (GetValue(_OuterRadius) * 2.0);
            conflictingParameters = isValid ? null : new ParametricProfileParameter[]
            {
                _Parameters[_Height],
                _Parameters[_OuterRadius]
            };
            return isValid;
        }

        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _Width:
                    return new List<ParamValidator> { new ParamValidator(ValidateWidth) };
                case _Height:
                    return new List<ParamValidator>() { new ParamValidator(ValidateHeight) };
                // A new radius can break either edge rule, so both checks run.
                case _OuterRadius:
                    return new List<ParamValidator>()
                    {
                        new ParamValidator(ValidateWidth),
                        new ParamValidator(ValidateHeight)
                    };
                default:
                    throw new ArgumentException($"Unknown parameter: {param.Name}");
            }
        }

        /// <summary>
        /// Returns null if the constraints fail or segment 1 is not an arc, and takes the radius
        /// from that arc alone. Width runs from the start of the left edge to the end of the right
        /// edge, (0, r) to (w, r). Height runs from the start of the top edge to the end of the
        /// bottom edge, (r, h) to (r, 0). Lengths are read as centimetres and stored as
        /// millimetres.
        /// </summary>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;

            Arc2D arc = geometry[1] as Arc2D;

            if (arc is null)
                return null;

            double radius = arc.Radius;
            double width = geometry[0].StartPoint.DistanceTo(geometry[4].EndPoint);
            double height = geometry[2].StartPoint.DistanceTo(geometry[6].EndPoint);

            var result = new RectangleFilledProfileRounded();
            result.SetValue(_OuterRadius, new Centimeter(radius).ToMillimeter());
            result.SetValue(_Width, new Centimeter(width).ToMillimeter());
            result.SetValue(_Height, new Centimeter(height).ToMillimeter());

            return result;
        }

        internal static IReadOnlyList<IGeometryConstraint> Constraints { get { return _Constraints.Value; } }

        /// <summary>
        /// Static initializers run in textual order, so Pattern, declared below, would still be
        /// null if this list were built eagerly. The checks need eight segments and a vertical
        /// first edge. Opposite edges must be parallel, the top edge must be a clockwise
        /// quarter-turn from the left one, and each arc must sweep -π/2.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() =>
        new List<IGeometryConstraint>
        {
            new SizeConstraint(Pattern.Count),
            new AxisAlignmentConstraint(0, Vector2D.YAxis),
            new ParallelismConstraint(0, 4),
            new ParallelismConstraint(2, 6),
            new SignedAngleConstraint(0, 2, -Radian.K_PIby2),
            new ArcSweepConstraint(1, -Radian.K_PIby2),
            new ArcSweepConstraint(3, -Radian.K_PIby2),
            new ArcSweepConstraint(5, -Radian.K_PIby2),
            new ArcSweepConstraint(7, -Radian.K_PIby2),
        });

        /// <summary>
        /// Constraints takes its length, eight, as the required segment count.
        /// </summary>
        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
            typeof(LineSegment2D),
            typeof(Arc2D),
        };


    }
}
