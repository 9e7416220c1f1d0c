/*
 * Tests for profile geometry and cut algorithms: the contour of a parametric hollow rectangle,
 * refusal of an impossible wall thickness, mitre cut planes, notch boolean operations, and surface
 * orientation in topology analysis. Helpers build a closed rectangle from four line segments, a
 * bounding box from segment ends, and an edge chain from a flat list of coordinates.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using Xunit;

namespace PRIBEREN.Tests.Model
{
    public class GeometryTests
    {
        /// <summary>
        /// Single throws when no parameter, or more than one, carries the name.
        /// </summary>
        private static ParametricProfileParameter Parameter(ParametricProfile profile, string name) =>
            profile.GetParameters().Single(p => p.Name == name);

        /// <summary>
        /// With x0 &lt; x1 and y0 &lt; y1, the edges run right, up, left and down, and each one
        /// ends where the next begins.
        /// </summary>
        private static List<ISegment2D> Rectangle(double x0, double y0, double x1, double y1) => new List<ISegment2D>
        {
            new LineSegment2D(new Point2D(x0, y0), new Point2D(x1, y0)),
            new LineSegment2D(new Point2D(x1, y0), new Point2D(x1, y1)),
            new LineSegment2D(new Point2D(x1, y1), new Point2D(x0, y1)),
            new LineSegment2D(new Point2D(x0, y1), new Point2D(x0, y0)),
        };

        /// <summary>
        /// Only segment start and end points feed the box. Add returns the box, which lets the two
        /// calls be chained.
        /// </summary>
        private static BBox2D Bounds(MaterialProfile profile)
        {
            var box = new BBox2D();
            foreach (var segment in profile.Segments)
                box.Add(segment.StartPoint).Add(segment.EndPoint);
            return box;
        }

        [Fact]
        public void HollowRectangleContourFollowsItsParametersInCentimetres()
        {
            var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);

            Assert.True(profile.SetValue(Parameter(profile, ParametricProfile._Width), new Millimeter(60)));
            Assert.True(profile.SetValue(Parameter(profile, ParametricProfile._Height), new Millimeter(40)));
            Assert.True(profile.SetValue(Parameter(profile, ParametricProfile._Thickness), new Millimeter(2)));

            // Values set in millimetres come back in centimetres. A 60 by 40 mm outline gives the
            // corner (6, 4), and a 2 mm wall puts the inner corners at 0.2 and (5.8, 3.8). The
            // eight start points are the four outer corners and the four inner corners.
            var points = profile.GetGeometry().Select(s => s.StartPoint).ToList();
            Assert.Equal(8, points.Count);
            Assert.Contains(new Point2D(6, 4), points);
            Assert.Contains(new Point2D(0.2, 0.2), points);
            Assert.Contains(new Point2D(5.8, 3.8), points);
        }

        [Fact]
        public void WallThickerThanHalfTheWidthInvalidatesTheProfile()
        {
            var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
            profile.SetValue(Parameter(profile, ParametricProfile._Width), new Millimeter(60));

            // A 30 mm wall on a 60 mm width leaves no hollow. SetValue reports false, and the
            // geometry becomes null.
            Assert.False(profile.SetValue(Parameter(profile, ParametricProfile._Thickness), new Millimeter(30)));
            Assert.Null(profile.GetGeometry());
        }

        [Fact]
        public void MitreOfRightAngleCornerBisectsTheCorner()
        {
            var up = new UnitVector3D(0, 0, 1);
            // A 4 by 6 rectangle centred on the origin serves as the cross-section of both bars.
            var section = new List<MaterialRegion> { MaterialRegion.ToMaterialRegion(Rectangle(-2, -3, 2, 3)) };
            var horizontal = new BarCutCalculator.BarCutData(new Axis(new Point3D(0, 0, 0), new Point3D(100, 0, 0), up), section, BarDefinitionType.Standard, Matrix3D.Identity);
            var vertical = new BarCutCalculator.BarCutData(new Axis(new Point3D(100, 0, 0), new Point3D(100, 100, 0), up), section, BarDefinitionType.Standard, Matrix3D.Identity);

            // The horizontal bar ends at (100, 0, 0), where the vertical bar starts, forming a
            // right-angle corner.
            var planes = BarCutCalculator.CalculateCutPlanes(horizontal, vertical, new PartCutParams { Kind = BarCutKind.MITERED });

            Assert.NotEmpty(planes);
            // x + y = 100 is the plane through the corner point (100, 0) at 45 degrees to both bar
            // axes. Each of the three points defining the cut plane must satisfy it to six
            // decimals.
            foreach (var p in new[] { planes[0].P0, planes[0].P1, planes[0].P2 })
                Assert.Equal(100, p.X + p.Y, 6);
        }

        [Fact]
        public void ButtCutsAreRefusedAsCutPlanes()
        {
            var data = new BarCutCalculator.BarCutData(new Axis(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new UnitVector3D(0, 0, 1)), new List<MaterialRegion>(), BarDefinitionType.Standard, Matrix3D.Identity);

            // ThrowsAny accepts any exception type. The section is empty here, so only the butt
            // kind is under test.
            Assert.ThrowsAny<System.Exception>(() => BarCutCalculator.CalculateCutPlanes(data, data, new PartCutParams { Kind = BarCutKind.PLAIN_BUTT }));
        }

        [Fact]
        public void NotchRemovesTheOverlapAndIntersectionKeepsIt()
        {
            var profile = new MaterialProfile(Rectangle(0, 0, 10, 10), Material.Alu);
            var notch = MaterialRegion.ToMaterialRegion(Rectangle(5, 5, 15, 15));

            // The 10 by 10 square minus the square from 5 to 15 leaves an L with six edges, and it
            // keeps the profile's material. The intersection is the square from (5, 5) to (10,
            // 10).
            var rest = NotchCalculator.Difference(profile, notch);
            var overlap = NotchCalculator.Intersection(profile, notch);

            Assert.Single(rest);
            Assert.Equal(6, rest[0].Segments.Count);
            Assert.Equal(Material.Alu, rest[0].Material);
            var box = Bounds(Assert.Single(overlap));
            Assert.Equal(new Point2D(5, 5), box.Min);
            Assert.Equal(new Point2D(10, 10), box.Max);
        }

        /// <summary>
        /// Consecutive coordinate pairs become points, and each edge joins one point to the next,
        /// so n points give n - 1 edges. The condition i + 3 &lt; length ensures both end
        /// coordinates exist. For example, Chain(0,0,1,0,1,1) gives (0,0)-(1,0) and (1,0)-(1,1).
        /// </summary>
        private static List<TopologyAnalysis.GraphEdge> Chain(params double[] xy)
        {
            var edges = new List<TopologyAnalysis.GraphEdge>();
            for (int i = 0; i + 3 < xy.Length; i += 2)
                edges.Add(new TopologyAnalysis.GraphEdge(new Point3D(xy[i], xy[i + 1], 0), new Point3D(xy[i + 2], xy[i + 3], 0)));
            return edges;
        }

        [Fact]
        public void ClockwiseUShapedSurfaceKeepsItsOrientationLikeARectangle()
        {
            var up = new UnitVector3D(0, 0, 1);
            // The square runs (0,0), (0,3), (3,3), (3,0), back to (0,0), which is clockwise seen
            // along +z. The U shape follows the same outline but dips down to y = 1 between x = 1
            // and x = 2.
            var rectangle = new TopologyAnalysis.SurfaceOrientation(Chain(0, 0, 0, 3, 3, 3, 3, 0, 0, 0), up, false);
            var u = new TopologyAnalysis.SurfaceOrientation(Chain(0, 0, 0, 3, 1, 3, 1, 1, 2, 1, 2, 3, 3, 3, 3, 0, 0, 0), up, false);

            // unflipped, the first pair starts with the first edge run backwards, to (0,0)
            Assert.Equal(0, rectangle.SurfaceEdgeNeighbors[0].Item1.end.DistanceTo(new Point3D(0, 0, 0)), 9);
            Assert.Equal(0, u.SurfaceEdgeNeighbors[0].Item1.end.DistanceTo(new Point3D(0, 0, 0)), 9);
        }

        [Fact]
        public void SurfaceWithAGapInItsBorderIsOrientedWithoutHanging()
        {
            // The first chain is open, and a separate edge lies far away, so the border never
            // closes.
            var edges = Chain(0, 0, 1, 0, 1, 1);
            edges.AddRange(Chain(5, 5, 6, 5));

            // Wait returns false when construction has not finished within ten seconds. An
            // exception thrown inside the task comes out of Wait as an AggregateException, not as
            // false.
            Assert.True(System.Threading.Tasks.Task.Run(() => new TopologyAnalysis.SurfaceOrientation(edges, new UnitVector3D(0, 0, 1), false)).Wait(10000));
        }
    }
}
