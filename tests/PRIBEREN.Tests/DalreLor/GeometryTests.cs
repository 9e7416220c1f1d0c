/*
 * Exercises the DalreLor geometry routines with xUnit: intersecting and orienting regions whose
 * outlines carry arcs, offsetting closed and open polylines, bulge arithmetic, matrix transforms,
 * copying a display item and looking up messages with a fallback. Each expected value follows from
 * simple rectangles and circular arcs, so it can be traced by hand. Approx.Near compares doubles
 * to a given number of decimals. RegionTests' Area helper turns an outline into a signed area, so
 * one number checks orientation and the arc part of a result together.
 */
using System;
using System.Linq;
using DalreLor;
using Xunit;
using static PRIBEREN.Tests.DalreLor.Approx;

namespace PRIBEREN.Tests.DalreLor
{
    /// <summary>
    /// The tolerance is half a unit in the last decimal asked for: with 4 digits, a difference of
    /// up to 0.00005 passes.
    /// </summary>
    internal static class Approx
    {
        /// <summary>Equal to the given number of decimals.</summary>
        public static void Near(double expected, double actual, int digits)
            => Assert.True(Math.Abs(expected - actual) <= 0.5 * Math.Pow(10, -digits), $"expected {expected}, got {actual}");
    }

    public class RegionTests
    {
        /// <summary>
        /// The corners run (x0,y0), (x1,y0), (x1,y1), (x0,y1), which is counter-clockwise when x1
        /// &gt; x0 and y1 &gt; y0, so Area of such a loop is positive.
        /// </summary>
        private static VertexArray Rect(double x0, double y0, double x1, double y1)
        {
            var vl = new VertexArray();
            vl.append(new Point3d(x0, y0));
            vl.append(new Point3d(x1, y0));
            vl.append(new Point3d(x1, y1));
            vl.append(new Point3d(x0, y1));
            return vl.close();
        }

        /// <summary>
        /// Sums the signed area of every loop: counter-clockwise loops count positive and clockwise
        /// ones negative, so a hole turned against its outer loop is subtracted.
        /// </summary>
        private static double Area(Vertex2Array reg)
        {
            double a = 0;
            for (int i = 0; i < reg.len(); i++)
            {
                var vl = reg.getVertexArray(i);
                for (int j = 0; j < vl.len(); j++)
                {
                    var v = vl.getVertex(j);
                    // The shoelace term of the chord from p1 to p2.
                    a += (v.p1.x * v.p2.y - v.p2.x * v.p1.y) / 2;
                    if (v.bulg != 0)
                    {
                        // A bulge is tan(θ/4), so θ = 4·atan|bulge|, and the circular segment r²(θ
                        // − sin θ)/2 is added on the side the sign gives. For example, bulge 1
                        // gives θ = π and adds πr²/2.
                        double th = 4 * Math.Atan(Math.Abs(v.bulg)), r = v.radius();
                        a += Math.Sign(v.bulg) * r * r * (th - Math.Sin(th)) / 2;
                    }
                }
            }
            return a;
        }

        [Fact]
        public void IntersectionKeepsOverlapAndItsArc()
        {
            // A rectangle with a half-circle end (bulge 1) cut by a rectangle over the arc.
            var vl = new VertexArray();
            vl.append(new Vertex(new Point3d(0, 0), new Point3d(10, 0)));
            vl.append(new Vertex(new Point3d(10, 0), new Point3d(10, 4), 1.0));
            vl.append(new Vertex(new Point3d(10, 4), new Point3d(0, 4)));
            vl.append(new Vertex(new Point3d(0, 4), new Point3d(0, 0)));
            var a = new Vertex2Array(vl);
            var b = new Vertex2Array(Rect(8, -1, 20, 5));
            var res = new Vertex3Array();

            // The overlap is the 2 × 4 strip from x = 8 to 10 plus the half disc of radius 2
            // centred on (10,2), which reaches x = 12 inside b. That gives one region of area 8 +
            // 2π that keeps its single bulge-1 arc.
            Assert.True(Main.gRegionSect(a, b, ref res));

            Assert.Equal(1, res.len());
            var outl = res.getVertex2Array(0).getVertexArray(0);
            var arcs = Enumerable.Range(0, outl.len()).Select(outl.getVertex).Where(v => v.bulg != 0).ToList();
            Assert.Single(arcs);
            Near(1.0, arcs[0].bulg, 6);
            Near(2 * 4 + Math.PI * 4 / 2, Area(res.getVertex2Array(0)), 4);
        }

        [Fact]
        public void OrientSetTurnsHoleAgainstOuterLoop()
        {
            var reg = new Vertex2Array(Rect(0, 0, 10, 10));
            reg.append(Rect(2, 2, 4, 4));
            // Rect builds both loops counter-clockwise, so orienting must keep the outer loop
            // positive and turn the hole negative.
            Main.gVllOrientSet(ref reg);
            Assert.True(Area(new Vertex2Array(reg.getVertexArray(0))) > 0);
            Assert.True(Area(new Vertex2Array(reg.getVertexArray(1))) < 0);
        }
    }

    public class OffsetTests
    {
        [Fact]
        public void ClosedLoopGrowsOutwardsPerSegment()
        {
            var vl = new VertexArray();
            vl.append(new Point3d(0, 0));
            vl.append(new Point3d(10, 0));
            vl.append(new Point3d(10, 5));
            vl.append(new Point3d(0, 5));
            vl.close();
            Assert.True(Main.gVlOrientSet(ref vl));

            // Offsets apply per segment in order: bottom by 1 to y = −1, right by 2 to x = 12, top
            // by 1 to y = 6, left by 2 to x = −2.
            Assert.True(Main.gVlSegmOffset(ref vl, new[] { 1.0, 2.0, 1.0, 2.0 }));

            Assert.Equal(4, vl.len());
            Point3d min = null, max = null;
            vl.extents(ref min, ref max);
            Near(-2, min.x, 9);
            Near(-1, min.y, 9);
            Near(12, max.x, 9);
            Near(6, max.y, 9);
            Assert.True(vl.isClosed());
        }

        [Fact]
        public void OpenPolylineKeepsItsEndsAndArcCentre()
        {
            var vl = new VertexArray();
            vl.append(new Vertex(new Point3d(0, 0), new Point3d(10, 0)));
            vl.append(new Vertex(new Point3d(10, 0), new Point3d(10, 10), 1.0));

            // The line moves to y = 1. The arc from (10,0) to (10,10) has centre (10,5) and radius
            // 5; it shrinks to radius 4, so its end moves to (10,9) and its start meets the line
            // at (10,1).
            vl.offset(-1.0, false);

            Assert.Equal(2, vl.len());
            var line = vl.getVertex(0);
            var arc = vl.getVertex(1);
            Near(0, line.p1.x, 9);
            Near(1, line.p1.y, 9);
            Near(10, line.p2.x, 9);
            Near(1, line.p2.y, 9);
            Near(10, arc.center().x, 9);
            Near(5, arc.center().y, 9);
            Near(4, arc.radius(), 9);
            Near(9, arc.p2.y, 9);
        }
    }

    public class BulgeTests
    {
        [Fact]
        public void QuarterArcHasCentreRadiusLengthAndTangent()
        {
            // bulge tan(90°/4): a counter-clockwise quarter circle from (1,0) to (0,1).
            var vx = new Vertex(new Point3d(1, 0), new Point3d(0, 1), Math.Tan(Math.PI / 8));

            Near(0, vx.center().x, 9);
            Near(0, vx.center().y, 9);
            Near(1, vx.radius(), 9);
            Near(Math.PI / 2, vx.bulgLen(), 9);
            Near(Math.PI / 2, vx.wTan(vx.p1), 9);
            Near(Math.Sqrt(0.5), vx.mid().x, 9);
            // (2,2) lies on the 45° ray, so its foot on the unit circle is (√0.5, √0.5), which is
            // also the arc's midpoint.
            var foot = vx.lotp(new Point3d(2, 2));
            Near(Math.Sqrt(0.5), foot.y, 9);
            Assert.Equal(3, Main.gVlExpl(new VertexArray(vx), 3).len());
        }

        [Fact]
        public void MirrorTurnsArcDirection()
        {
            var vx = new Vertex(new Point3d(1, 0), new Point3d(-1, 0), 1.0);
            // The axes x, −y, z mirror across the x axis. The counter-clockwise half circle
            // through (0,1) becomes the clockwise one through (0,−1), so the bulge turns to −1.
            var mirror = new Matrix3d().setCoordSystem(Point3d.kOrigin, Vector3d.kXAxis, new Vector3d(0, -1, 0), Vector3d.kZAxis);
            vx.transformBy(mirror);
            Assert.Equal(-1.0, vx.bulg);
            Near(-1, vx.mid().y, 9);
        }
    }

    public class MatrixTests
    {
        [Fact]
        public void RotationAboutPointAndItsInverse()
        {
            // Rotating (2,1,5) by 90° about (1,1): the offset (1,0) becomes (0,1), giving (1,2,5);
            // z is untouched.
            var m = new Matrix3d().setToRotation(Math.PI / 2, Vector3d.kZAxis, new Point3d(1, 1));
            var p = new Point3d(2, 1, 5).transformBy(m);
            Near(1, p.x, 9);
            Near(2, p.y, 9);
            Near(5, p.z, 9);

            var back = new Point3d(p).transformBy(m.inverse());
            Near(2, back.x, 9);
            Near(1, back.y, 9);
            Assert.True(m.multiply(m.inverse()).isEqualTo(Matrix3d.kIdentity));
        }

        [Fact]
        public void MultiplyAppliesRightMatrixFirst()
        {
            var t = new Matrix3d().setToTranslation(new Vector3d(10, 0, 0));
            var s = new Matrix3d().setToScaling(2);
            // (1,1) is translated first to (11,1) and then scaled to (22,2); scaling first would
            // give (12,2).
            var p = new Point3d(1, 1).transformBy(s.multiply(t));
            Near(22, p.x, 9);
            Near(2, p.y, 9);
        }
    }

    public class DisplayItemTests
    {
        [Fact]
        public void FreshItemCanBeCopied()
        {
            var fresh = new DisplayItemInterface();
            // Assigning from a freshly built item must succeed and leave the stack, line type and
            // geometry text of the copy null.
            var copy = new DisplayItemInterface().op_Assign(ref fresh);
            Assert.Null(copy.stack);
            Assert.Null(copy.line_type);
            Assert.Null(copy.geomTxt);
        }
    }

    public class MessageTests
    {
        [Fact]
        public void MissingKeyFallsBackToDefault()
        {
            // An unknown key yields the given default text. Without a default, the key itself
            // comes back.
            Assert.Equal("Can't load assembly", Main.msgGet("ATH_TEST_MISSING_KEY", "Can't load assembly"));
            Assert.Equal("Fallback", new Message("ATH_TEST_MISSING_KEY", "Fallback").Resolve());
            Assert.Equal("ATH_TEST_MISSING_KEY", Main.msgGet("ATH_TEST_MISSING_KEY"));
        }
    }
}
