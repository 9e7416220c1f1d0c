/*
 * Builds a filled rectangle profile with square corners from width and height, and recognises a
 * four-line outline as one. CalculateGeometry() converts both parameters to centimetres and
 * rebuilds the outline, bounds, insertion points and dimensions. TryCreate reads the edge lengths
 * back into a new instance once the static constraints pass.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
    internal class RectangleFilledProfileSharp : RectangleFilledProfile
    {
        internal RectangleFilledProfileSharp() : base(ParametricProfileSubType.Sharp)
        { }

        private void CalculateGeometry(double width, double height)
        {
            // Corners go clockwise from the origin: left edge up, top, right edge down, bottom.
            // Width 5 and height 3 give (0,0), (0,3), (5,3) and (5,0), with the centre insertion
            // point at (2.5, 1.5).
            Point2D p0 = new Point2D(0, 0);
            Point2D p1 = new Point2D(0, height);
            Point2D p2 = new Point2D(width, height);
            Point2D p3 = new Point2D(width, 0);

            _Geometry = new List<ISegment2D>
            {
                new LineSegment2D(p0, p1),
                new LineSegment2D(p1, p2),
                new LineSegment2D(p2, p3),
                new LineSegment2D(p3, p0),
            };

            // Opposite corners p0 and p2 span the outline. Both dimensions are placed against this
            // box before it grows to take in their boxes.
            _Bounds = new BBox2D();
            _Bounds.Add(p0);
            _Bounds.Add(p2);

            double midLen = width / 2.0;
            double midHei = height / 2.0;

            _InsertionPoints = new Dictionary<InsertPosition, Point2D>
            {
                { InsertPosition.BottomLeft,    new Point2D(0, 0)               },
                { InsertPosition.CenterLeft,    new Point2D(0, midHei)          },
                { InsertPosition.TopLeft,       new Point2D(0, height)          },

                { InsertPosition.BottomCenter,  new Point2D(midLen, 0)          },
                { InsertPosition.Center,        new Point2D(midLen, midHei)     },
                { InsertPosition.TopCenter,     new Point2D(midLen, height)     },

                { InsertPosition.BottomRight,   new Point2D(width, 0)           },
                { InsertPosition.CenterRight,   new Point2D(width, midHei)      },
                { InsertPosition.TopRight,      new Point2D(width, height)      }
            };

            // Width is dimensioned along the bottom edge and height along the left edge.
            BBox2D widthBBox = SetDimension(_Width, DimensionType.Horizontal, DimensionDirection.Down, p0, p3, _Bounds);
            BBox2D heightBBox = SetDimension(_Height, DimensionType.Vertical, DimensionDirection.Left, p0, p1, _Bounds);

            _Bounds.Add(widthBBox);
            _Bounds.Add(heightBBox);
        }

        protected override void CalculateGeometry()
        {
            CalculateGeometry(_Parameters[_Width].Value.ToCentimeter().Value,
                              _Parameters[_Height].Value.ToCentimeter().Value);
        }

        /// <summary>
        /// Width and height have no cross-checks, so both return null; any other name throws.
        /// </summary>
        protected override IList<ParamValidator> GetValidators(ParametricProfileParameter param)
        {
            switch (param.Name)
            {
                case _Width:
                    return null;
                case _Height:
                    return null;
                default:
                    throw new ArgumentException($"Unknown parameter: {param.Name}");
            }
        }

        /// <summary>
        /// Returns null if the constraints fail. Otherwise width is the length of segment 1, the
        /// top edge, and height that of segment 0, the left edge, both read as centimetres and
        /// stored as millimetres.
        /// </summary>
        internal static ParametricProfile TryCreate(IReadOnlyList<ISegment2D> geometry)
        {
            if (!AreConstraintsMet(Constraints, geometry))
                return null;

            double width = geometry[1].StartPoint.DistanceTo(geometry[1].EndPoint);
            double height = geometry[0].StartPoint.DistanceTo(geometry[0].EndPoint);

            var result = new RectangleFilledProfileSharp();
            result.SetValue(_Width, new Centimeter(width).ToMillimeter());
            result.SetValue(_Height, new Centimeter(height).ToMillimeter());

            return result;
        }

        internal static IReadOnlyList<IGeometryConstraint> Constraints { get { return _Constraints.Value; } }

        /// <summary>
        /// Built lazily so that Pattern, initialised later in textual order, is already set when
        /// its count is read. The checks need four segments, a vertical first edge, parallel
        /// opposite edges, and the top edge a clockwise quarter-turn from the left one.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints = new Lazy<IReadOnlyList<IGeometryConstraint>>(() =>
        new List<IGeometryConstraint>
        {
            new SizeConstraint(Pattern.Count),
            new AxisAlignmentConstraint(0, Vector2D.YAxis),
            new ParallelismConstraint(0, 2),
            new ParallelismConstraint(1, 3),
            new SignedAngleConstraint(0, 1, -Radian.K_PIby2),
        });

        internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
        {
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
            typeof(LineSegment2D),
        };
    }
}
