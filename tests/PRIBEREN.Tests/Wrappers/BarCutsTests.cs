/*
 * Checks the cut calculations of IntefaceBarCuts on simple outlines. calc_nt returns a 2D line of
 * segments across a profile contour for a given direction, mode and offsets. calc_gs returns cut
 * planes for two outlines with their 3D axes and up vectors. The contours are closed polygons,
 * mostly rectangles centred on the origin. Lines are compared as point lists, and planes are
 * checked by the signed distance of points from them.
 */
using System.Collections.Generic;
using System.Linq;
using BRAVATEC.Wrappers;
using PRIBEREN.NetMath;
using Xunit;

namespace PRIBEREN.Tests.Wrappers
{
    public class BarCutsTests
    {
        /// <summary>
        /// Takes the numbers as x, y pairs and joins each pair to the next; the modulo wraps the
        /// last pair back to the first, closing the loop, so four pairs give four segments, the
        /// fourth from (xy[6], xy[7]) to (xy[0], xy[1]).
        /// </summary>
        private static List<ISegment2D> Polygon(params double[] xy)
        {
            var segments = new List<ISegment2D>();
            for (int i = 0; i < xy.Length; i += 2)
                segments.Add(new LineSegment2D(new Point2D(xy[i], xy[i + 1]), new Point2D(xy[(i + 2) % xy.Length], xy[(i + 3) % xy.Length])));
            return segments;
        }

        private static List<List<ISegment2D>> Rectangle(double halfWidth, double halfHeight) =>
            new List<List<ISegment2D>> { Polygon(-halfWidth, -halfHeight, halfWidth, -halfHeight, halfWidth, halfHeight, -halfWidth, halfHeight) };

        /// <summary>
        /// The normal is the normalized cross product of P0→P1 and P0→P2, and the distance is P0→p
        /// dotted with it; its sign depends on the order of the three points, so the tests compare
        /// with zero or take the absolute value.
        /// </summary>
        private static double Distance(IntefaceBarCuts.Plane plane, Point3D p)
        {
            Vector3D n = plane.P0.VectorTo(plane.P1).VectorProduct(plane.P0.VectorTo(plane.P2)).Normalized();
            return plane.P0.VectorTo(p).ScalarProduct(n);
        }

        /// <summary>
        /// The first segment's start followed by every segment's end, so n connected segments give
        /// n + 1 points.
        /// </summary>
        private static Point2D[] Points(List<ISegment2D> line) =>
            new[] { line[0].StartPoint }.Concat(line.Select(s => s.EndPoint)).ToArray();

        [Fact]
        public void PlainButtEndsAtNearSideMovedByOffset()
        {
            var line = IntefaceBarCuts.calc_nt(Rectangle(5, 10), new Vector2D(2, 0), "0", new List<double> { 0.2 }, "BASIC", 0, 0, 0);

            // The rectangle's side at x = 5 moved outward by the offset 0.2, running from top to
            // bottom.
            Assert.Equal(new[] { new Point2D(5.2, 10), new Point2D(5.2, -10) }, Points(line));
        }

        [Fact]
        public void ContinuousPlainEndsAtFarSide()
        {
            var line = IntefaceBarCuts.calc_nt(Rectangle(5, 10), new Vector2D(1, 0), "1", new List<double> { 0 }, "BASIC", 0, 0, 0);

            // With "1" the opposite side, x = -5, is taken for the same direction, with no offset.
            Assert.Equal(new[] { new Point2D(-5, 10), new Point2D(-5, -10) }, Points(line));
        }

        [Fact]
        public void AxisModeCutsThroughTheOtherAxis()
        {
            var line = IntefaceBarCuts.calc_nt(Rectangle(5, 10), new Vector2D(1, 0), "0", new List<double> { 0 }, "AXIS", 0, 0, 0);

            // In "AXIS" mode the line runs through the centre, x = 0, instead of along a side.
            Assert.Equal(new[] { new Point2D(0, 10), new Point2D(0, -10) }, Points(line));
        }

        [Fact]
        public void ProfiledButtFollowsTheOutlineFacingTheBar()
        {
            // An L-shaped profile seen from above: high on the left, low on the right.
            var contour = new List<List<ISegment2D>> { Polygon(0, 0, 10, 0, 10, 4, 4, 4, 4, 10, 0, 10) };
            // Looking along (0, 1), the line follows the top outline: along the high part at y =
            // 10 to the step at x = 4, down to y = 4, then on to the right edge.
            var line = IntefaceBarCuts.calc_nt(contour, new Vector2D(0, 1), "Z", new List<double> { 0 }, "BASIC", 0, 0, 0);

            Assert.Equal(new[] { new Point2D(0, 10), new Point2D(4, 10), new Point2D(4, 4), new Point2D(10, 4) }, Points(line));
        }

        [Fact]
        public void DiagonalJoinsOuterAndInnerCorner()
        {
            // Bars 10 and 20 wide: the corners of their sides are (10, 5) inside and (-10, -5) outside.
            var planes = IntefaceBarCuts.calc_gs(Rectangle(5, 10), Rectangle(10, 10), "/", new List<double> { 0 },
                new LineSegment3D(new Point3D(100, 0, 0), new Point3D(0, 0, 0)), new LineSegment3D(new Point3D(0, 0, 0), new Point3D(0, 100, 0)),
                new UnitVector3D(0, 0, 1), new UnitVector3D(0, 0, 1), 0, 0);

            // Both corners lie on the one plane; the outer corner is tested at z = 7, away from
            // the plane of the bar axes.
            var plane = Assert.Single(planes);
            Assert.Equal(0, Distance(plane, new Point3D(10, 5, 0)), 6);
            Assert.Equal(0, Distance(plane, new Point3D(-10, -5, 7)), 6);
            // The mitre of the same bars halves the angle through the outer corner instead.
            var mitre = IntefaceBarCuts.calc_gs(Rectangle(5, 10), Rectangle(10, 10), "GX", new List<double> { 0 },
                new LineSegment3D(new Point3D(100, 0, 0), new Point3D(0, 0, 0)), new LineSegment3D(new Point3D(0, 0, 0), new Point3D(0, 100, 0)),
                new UnitVector3D(0, 0, 1), new UnitVector3D(0, 0, 1), 0, 0).Single();
            // Both points lie on the 45° line through the origin, which halves the right angle
            // between the bar along x and the bar along y.
            Assert.Equal(0, Distance(mitre, new Point3D(-10, -5, 0)), 6);
            Assert.Equal(0, Distance(mitre, new Point3D(0, 5, 0)), 6);
        }

        [Fact]
        public void BarsInOneLineAreCutSquare()
        {
            // Axes from -100 to 0 and from 0 to 100 on the x axis, so the joint is the plane x =
            // 0.
            var plane = IntefaceBarCuts.calc_gs(Rectangle(5, 10), Rectangle(5, 10), "GX", new List<double> { 0 },
                new LineSegment3D(new Point3D(-100, 0, 0), new Point3D(0, 0, 0)), new LineSegment3D(new Point3D(0, 0, 0), new Point3D(100, 0, 0)),
                new UnitVector3D(0, 0, 1), new UnitVector3D(0, 0, 1), 0, 0).Single();

            Assert.Equal(0, Distance(plane, new Point3D(0, 7, 3)), 9);
            // A point one unit further along x is one unit from the plane; the absolute value is
            // taken because the sign of the normal depends on how the plane's points are ordered.
            Assert.Equal(1, System.Math.Abs(Distance(plane, new Point3D(1, 7, 3))), 9);
        }
    }
}
