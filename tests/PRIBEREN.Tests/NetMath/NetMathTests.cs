/*
 * Tests for the NetMath types: matrix inversion and rotation in 2D and 3D, projection of points
 * onto a plane and its crossing with a segment, arcs built from a bulge or from a centre and
 * angles, polygon union that keeps a hole, and point-in-polygon with a concave notch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;
using Xunit;

namespace PRIBEREN.Tests.NetMath
{
    public class MatrixTests
    {
        [Fact]
        public void InverseUndoesSkewedTransformation()
        {
            // The matrix has an origin and three axes that are not orthogonal, so its inverse is
            // more than a transpose.
            var m = new Matrix3D(new Point3D(1, -2, 3), new Vector3D(2, 0, 0), new Vector3D(1, 1, 0), new Vector3D(0, 1, 3));
            var p = new Point3D(4, -5, 6);

            Assert.True(p.Transformed(m).Transformed(m.Inverted()).Equals(p, 1e-9));
            Assert.True((m.Inverted() * m).IsEqualTo(Matrix3D.Identity, 1e-9));
            // ToCoordinateSystem maps world points into the given system.
            Assert.True(m.Origin.Transformed(Matrix3D.ToCoordinateSystem(m.Origin, m.XAxis, m.YAxis, m.ZAxis)).Equals(Point3D.Origin, 1e-9));
        }

        [Fact]
        public void RotationTurnsAboutPointAndAxis()
        {
            // A quarter turn about z through (1, 1) turns the offset (1, 0) of (2, 1, 5) into (0,
            // 1), which gives (1, 2, 5). The z value stays the same.
            var r3 = Matrix3D.CreateRotation(Math.PI / 2, new Point3D(1, 1, 0), Vector3D.ZAxis);
            Assert.True(new Point3D(2, 1, 5).Transformed(r3).Equals(new Point3D(1, 2, 5), 1e-9));

            // a * b applies b first: move to the origin, then rotate.
            var m2 = Matrix2D.CreateRotation(Math.PI / 2) * Matrix2D.CreateTranslation(new Vector2D(-1, 0));
            // The point (2, 0) is first moved to (1, 0), then turned a quarter to (0, 1).
            Assert.True(new Point2D(2, 0).Transformed(m2).Equals(new Point2D(0, 1), 1e-9));
            // A half turn about (2, 1) flips the offset (1, 0) of (3, 1) to (-1, 0), which gives
            // (1, 1).
            Assert.True(new Point2D(3, 1).Transformed(Matrix2D.CreateRotation(Math.PI, new Point2D(2, 1))).Equals(new Point2D(1, 1), 1e-9));
        }
    }

    public class PlaneTests
    {
        /// <summary>
        /// The normal is given with length 3, yet the distance from z = 7 is expected to be 5, so
        /// the normal is expected at unit length.
        /// </summary>
        private static readonly Plane _Plane = new Plane(new Point3D(0, 0, 2), new UnitVector3D(0, 0, 3));

        [Fact]
        public void ProjectionDropsThePointOntoThePlane()
        {
            Assert.Equal(5, _Plane.SignedDistanceTo(new Point3D(3, 4, 7)), 9);
            Assert.True(_Plane.Project(new Point3D(3, 4, 7)).Equals(new Point3D(3, 4, 2), 1e-9));
            Assert.True(Plane.FromPoints(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0)).Normal.Equals(Vector3D.ZAxis, 1e-9));
        }

        [Fact]
        public void SegmentMeetsPlaneOnlyWithinItsLength()
        {
            // The crossing segment spans z from 0 to 4 and passes the plane z = 2. The short one
            // stops at z = 1, below the plane.
            var crossing = new LineSegment3D(new Point3D(1, 1, 0), new Point3D(1, 1, 4));
            var shortOne = new LineSegment3D(new Point3D(1, 1, 0), new Point3D(1, 1, 1));

            Assert.True(crossing.GetIntersectionPoint(_Plane).Equals(new Point3D(1, 1, 2), 1e-9));
            Assert.True(shortOne.GetIntersectionPoint(_Plane).IsNull());
        }
    }

    public class ArcTests
    {
        [Fact]
        public void BulgeGivesCentreSideAndDirection()
        {
            // The bulge is the tangent of a quarter of the swept angle, so a 90 degree arc has
            // tan(pi/8). A positive bulge runs counter-clockwise about the origin, and a negative
            // bulge runs clockwise about (1, 1).
            double quarter = Math.Tan(Math.PI / 8);
            var ccw = new Arc2D(new Point2D(1, 0), new Point2D(0, 1), quarter);
            var cw = new Arc2D(new Point2D(1, 0), new Point2D(0, 1), -quarter);

            Assert.True(ccw.Center.Equals(Point2D.Origin, 1e-9));
            Assert.Equal(1, ccw.Radius, 9);
            Assert.False(ccw.IsClockwise);
            Assert.True(ccw.MiddlePoint.Equals(new Point2D(Math.Sqrt(0.5), Math.Sqrt(0.5)), 1e-9));
            Assert.True(cw.Center.Equals(new Point2D(1, 1), 1e-9));
            Assert.True(cw.IsClockwise);
            // A unit arc about (1, 1) from angle 0 to -pi/2 runs clockwise through a quarter turn,
            // so its bulge is -tan(pi/8).
            Assert.Equal(-quarter, new Arc2D(new Point2D(1, 1), 1, 0, -Math.PI / 2).Bulge, 9);
        }
    }

    public class PolygonTests
    {
        /// <summary>
        /// The corners lie counter-clockwise at height z = 5.
        /// </summary>
        private static Polygon3D Rect(double x0, double y0, double x1, double y1) =>
            new Polygon3D(new[] { new Point3D(x0, y0, 5), new Point3D(x1, y0, 5), new Point3D(x1, y1, 5), new Point3D(x0, y1, 5) });

        private static Polygon2D To2D(Polygon3D p) => new Polygon2D(p.GetPoints().Select(q => q.ToPoint2D()).ToArray());

        [Fact]
        public void UnionOfOverlappingSquaresKeepsTheHole()
        {
            // The square 0..2 with the hole 0.5..1 is joined with the square 1..3. The outline
            // becomes 0..3 by 0..2, and the hole stays clear of the second square.
            var first = new List<Polygon3D> { Rect(0, 0, 2, 2), Rect(0.5, 0.5, 1, 1) };
            var second = new List<Polygon3D> { Rect(1, 0, 3, 2) };

            var result = Polygon3D.Union(first, second, new UnitVector3D(0, 0, 1));

            Assert.Equal(2, result.Count);
            var outer = To2D(result[0]);
            var hole = To2D(result[1]);
            // The outline must have valid orientation and the hole the opposite one.
            Assert.True(outer.HasValidOrientation());
            Assert.False(hole.HasValidOrientation());
            Assert.True(outer.Covers(new Point2D(2.9, 1.9)) && !outer.Covers(new Point2D(3.1, 1)));
            Assert.True(hole.Covers(new Point2D(0.75, 0.75)) && !hole.Covers(new Point2D(1.5, 0.75)));
            Assert.All(result[0].GetPoints(), p => Assert.Equal(5, p.Z, 9));
            // The first rectangle lies inside the outline. The second reaches x = 3.5, past its
            // edge at x = 3.
            Assert.True(Rect(2, 0.5, 2.5, 1).CoveredBy(result[0], new Plane(new Point3D(0, 0, 5), new UnitVector3D(0, 0, 1))));
            Assert.False(Rect(2.5, 0.5, 3.5, 1).CoveredBy(result[0], new Plane(new Point3D(0, 0, 5), new UnitVector3D(0, 0, 1))));
        }

        [Fact]
        public void PointInPolygonHonoursConcaveNotch()
        {
            // An L shape: the square 0..2 without its upper right quarter.
            var l = new Polygon2D(new[] { new Point2D(0, 0), new Point2D(2, 0), new Point2D(2, 1), new Point2D(1, 1), new Point2D(1, 2), new Point2D(0, 2) });

            // The notch removes the square 1..2 by 1..2. The point (1.5, 1) lies on the notch's
            // lower edge and is still covered.
            Assert.True(l.Covers(new Point2D(0.5, 1.5)));
            Assert.False(l.Covers(new Point2D(1.5, 1.5)));
            Assert.True(l.Covers(new Point2D(1.5, 1)));
            // The hull drops the inner corner (1, 1) and keeps the other five points, which gives
            // five edges.
            Assert.Equal(5, l.GetConvexHull().EdgeCount());
        }
    }
}
