/*
 * Provides plane geometry for bulge polyline segments, along with the point, vector and segment
 * helpers that use it. Every higher routine builds on the chord, radius and centre of a single
 * segment. Flatten feeds the even-odd test and the bitmap drawing. Intersect walks every pair of
 * segments: CurveInters finds where the carrying lines or circles cross, and OnSegment keeps only
 * the points that lie on both segments. SegmentOffset moves each segment sideways, then trims
 * neighbours to the crossing nearest the old corner. Most Point3d, Vector3d and Vertex members
 * change the object in place and return it.
 */
using System;
using System.Collections.Generic;

namespace DalreLor
{
    /// <summary>
    /// Plane geometry of bulge polylines (the native layer's part, in managed code). A segment runs
    /// from StartPoint to EndPoint; its bulge is tan(θ/4) of the included angle θ, positive
    /// counter-clockwise. Arcs lie in the XY plane; z is carried along.
    /// </summary>
    internal static class Geom
    {
        /// <summary>
        /// Absolute tolerance for zero-length chords, coincident points and near-parallel tests.
        /// IsClosed uses the looser 1e-6 instead.
        /// </summary>
        public const double Tol = 1e-9;

        public static double Chord(Vertex v) => Dist2d(v.StartPoint, v.EndPoint);

        public static double Dist2d(Point3d a, Point3d b) => Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));

        public static double Radius(Vertex v)
        {
            double b = Math.Abs(v.bulg);
            // Uses r = c(1+b²)/(4b). For example, chord 2 with bulge 1 (a semicircle) gives 2·2/4
            // = 1. A straight segment gives infinity.
            return b == 0.0 ? double.PositiveInfinity : Chord(v) * (1.0 + b * b) / (4.0 * b);
        }

        public static Point3d Center(Vertex v)
        {
            double c = Chord(v);
            var m = Mid(v.StartPoint, v.EndPoint);
            if (v.bulg == 0.0 || c == 0.0)
                return m;
            double dx = (v.EndPoint.x - v.StartPoint.x) / c, dy = (v.EndPoint.y - v.StartPoint.y) / c;
            // Signed distance from the chord midpoint to the centre, measured along the left
            // normal (-dy, dx). Chord 2 with bulge 0.5 gives h = 2·0.75/2 = 0.75 and radius 1.25,
            // which matches √(1.25²−1). Bulge 1 gives h = 0, so the centre is the midpoint. Beyond
            // a semicircle (|b| > 1), h changes sign and the centre moves across the chord.
            double h = c * (1.0 - v.bulg * v.bulg) / (4.0 * v.bulg);
            return new Point3d(m.x - dy * h, m.y + dx * h, m.z);
        }

        public static Point3d Mid(Point3d a, Point3d b) => new Point3d((a.x + b.x) / 2, (a.y + b.y) / 2, (a.z + b.z) / 2);

        /// <summary>Point halfway along the segment (on the arc for a bulge).</summary>
        public static Point3d ArcMid(Vertex v)
        {
            var m = Mid(v.StartPoint, v.EndPoint);
            double c = Chord(v);
            if (v.bulg == 0.0 || c == 0.0)
                return m;
            double dx = (v.EndPoint.x - v.StartPoint.x) / c, dy = (v.EndPoint.y - v.StartPoint.y) / c;
            // The sagitta is (c/2)·tan(θ/4) = b·c/2, applied along (dy, -dx), which is to the
            // right for a positive bulge. Chord 2 with bulge 1 puts the point 1 unit right of the
            // chord midpoint.
            double s = v.bulg * c / 2.0;
            return new Point3d(m.x + dy * s, m.y - dx * s, m.z);
        }

        public static double Length(Vertex v)
        {
            if (v.bulg == 0.0)
                return v.StartPoint.distanceTo(v.EndPoint);
            // For example, bulge 1 gives θ = π and r = c/2, so the length is π·c/2.
            double theta = 4.0 * Math.Atan(Math.Abs(v.bulg));
            return Radius(v) * theta;
        }

        public static double Ang(Point3d a, Point3d b) => Norm(Math.Atan2(b.y - a.y, b.x - a.x));

        public static double Norm(double a)
        {
            // The C# % keeps the sign of a, so negative results are shifted up. The result lies in
            // [0, 2π).
            a %= 2 * Math.PI;
            if (a < 0)
                a += 2 * Math.PI;
            return a;
        }

        /// <summary>Points along the segment, the start excluded, the end included; arcs are split
        /// so that no piece turns more than maxStep radians.</summary>
        public static List<Point3d> Flatten(Vertex v, double maxStep)
        {
            var r = new List<Point3d>();
            if (v.bulg != 0.0 && Chord(v) > Tol)
            {
                var c = Center(v);
                double rad = Radius(v);
                // The bulge is signed here, not absolute, so the sweep follows the segment's
                // direction from the start angle.
                double theta = 4.0 * Math.Atan(v.bulg);
                // At least two pieces are used, so every real arc yields one or more interior
                // points. For θ = π and maxStep = π/36, n = 36, giving 35 interior points plus the
                // end. z is interpolated linearly in i/n.
                int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(theta) / maxStep));
                double a0 = Math.Atan2(v.StartPoint.y - c.y, v.StartPoint.x - c.x);
                for (int i = 1; i < n; i++)
                {
                    double a = a0 + theta * i / n;
                    double z = v.StartPoint.z + (v.EndPoint.z - v.StartPoint.z) * i / n;
                    r.Add(new Point3d(c.x + rad * Math.Cos(a), c.y + rad * Math.Sin(a), z));
                }
            }
            // For a straight or zero-chord segment, the list holds only this end point.
            r.Add(new Point3d(v.EndPoint));
            return r;
        }

        public static bool IsClosed(List<Vertex> l)
            => l.Count > 0 && l[0].StartPoint.distanceTo(l[l.Count - 1].EndPoint) <= 1e-6;

        /// <summary>Signed area of the closed loop (arcs included): positive counter-clockwise.</summary>
        public static double Area(List<Vertex> l)
        {
            double a = 0.0;
            foreach (var v in l)
            {
                // Shoelace term for the chord. For an arc, the circular segment r²(θ − sinθ)/2
                // between chord and arc is added for a positive bulge and subtracted for a
                // negative one. Chord 2 with bulge 1 adds π/2.
                a += (v.StartPoint.x * v.EndPoint.y - v.EndPoint.x * v.StartPoint.y) / 2.0;
                if (v.bulg != 0.0)
                {
                    double r = Radius(v);
                    double theta = 4.0 * Math.Atan(Math.Abs(v.bulg));
                    double seg = r * r * (theta - Math.Sin(theta)) / 2.0;
                    a += v.bulg > 0 ? seg : -seg;
                }
            }
            return a;
        }

        public static void Reverse(List<Vertex> l)
        {
            // Reversing the list alone would leave every segment pointing the old way. revert also
            // swaps each segment's ends and negates its bulge, so the shape stays the same and
            // Area changes sign.
            l.Reverse();
            foreach (var v in l)
                v.revert();
        }

        /// <summary>Normal of the plane the polyline lies in; the z axis for a counter-clockwise
        /// or straight plane loop.</summary>
        public static Vector3d Normal(List<Vertex> l)
        {
            double nx = 0, ny = 0, nz = 0;
            foreach (var v in l)
            {
                var a = v.StartPoint; var b = v.EndPoint;
                // Newell's sums use only the chord endpoints; bulges play no part. The CCW unit
                // square (0,0),(1,0),(1,1),(0,1) gives nz = 2, so the result is +z.
                nx += (a.y - b.y) * (a.z + b.z);
                ny += (a.z - b.z) * (a.x + b.x);
                nz += (a.x - b.x) * (a.y + b.y);
            }
            double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // An empty list, or one whose points are all collinear, gives sums near zero; the z
            // axis is returned instead.
            if (len < Tol)
                return new Vector3d(0, 0, 1);
            return new Vector3d(nx / len, ny / len, nz / len);
        }

        /// <summary>Even-odd crossing test in XY; the arcs are taken along.</summary>
        public static bool Inside(List<Vertex> l, Point3d p)
        {
            // The first start point is added once. Each Flatten call adds the rest of its segment
            // in 2° pieces, so arcs are tested through their chords.
            var pts = new List<Point3d>();
            if (l.Count > 0)
                pts.Add(l[0].StartPoint);
            foreach (var v in l)
                pts.AddRange(Flatten(v, Math.PI / 90));
            bool inside = false;
            // j trails i, and the first pair is (last, first), which closes the ring even when the
            // polyline is open. Dividing by (b.y − a.y) is reached only when the y-straddle test
            // has passed, so that difference is never zero.
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                var a = pts[i]; var b = pts[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            return inside;
        }

        #region Intersection of underlying curves

        /// <summary>Intersections of the lines or circles carrying two segments.</summary>
        public static List<Point3d> CurveInters(Vertex a, Vertex b)
        {
            var r = new List<Point3d>();
            // A segment with a chord below Tol is treated as a line even when it carries a bulge,
            // because its centre and radius would not be meaningful.
            bool la = a.bulg == 0.0 || Chord(a) < Tol, lb = b.bulg == 0.0 || Chord(b) < Tol;
            if (la && lb)
            {
                var p = LineLine(a.StartPoint, a.EndPoint, b.StartPoint, b.EndPoint);
                if (p != null)
                    r.Add(p);
            }
            else if (la)
                r.AddRange(LineCircle(a.StartPoint, a.EndPoint, Center(b), Radius(b)));
            else if (lb)
                r.AddRange(LineCircle(b.StartPoint, b.EndPoint, Center(a), Radius(a)));
            else
                r.AddRange(CircleCircle(Center(a), Radius(a), Center(b), Radius(b)));
            return r;
        }

        public static Point3d LineLine(Point3d p1, Point3d p2, Point3d p3, Point3d p4)
        {
            double d1x = p2.x - p1.x, d1y = p2.y - p1.y, d2x = p4.x - p3.x, d2y = p4.y - p3.y;
            double den = d1x * d2y - d1y * d2x;
            double l1 = Math.Sqrt(d1x * d1x + d1y * d1y), l2 = Math.Sqrt(d2x * d2x + d2y * d2y);
            // den is the cross product of the two directions. Dividing by the length product gives
            // the sine of their angle, and the lines count as parallel (null) when it is at most
            // 1e-12; for very short lines the test is taken as absolute against 1e-12 instead.
            if (Math.Abs(den) <= 1e-12 * Math.Max(1.0, l1 * l2))
                return null;
            // t is the parameter along p1→p2 and is not limited to [0, 1]. z is interpolated along
            // the first line.
            double t = ((p3.x - p1.x) * d2y - (p3.y - p1.y) * d2x) / den;
            return new Point3d(p1.x + t * d1x, p1.y + t * d1y, p1.z + t * (p2.z - p1.z));
        }

        /// <summary>Parameter of p along p1→p2 (0 at p1, 1 at p2).</summary>
        public static double Param(Point3d p1, Point3d p2, Point3d p)
        {
            double dx = p2.x - p1.x, dy = p2.y - p1.y;
            double l2 = dx * dx + dy * dy;
            // Projects p onto the infinite line. For p1 = (0,0), p2 = (2,0), p = (1,5) the result
            // is 0.5. A zero-length line gives 0.
            return l2 == 0 ? 0 : ((p.x - p1.x) * dx + (p.y - p1.y) * dy) / l2;
        }

        public static List<Point3d> LineCircle(Point3d p1, Point3d p2, Point3d c, double r)
        {
            var res = new List<Point3d>();
            double dx = p2.x - p1.x, dy = p2.y - p1.y;
            double a = dx * dx + dy * dy;
            if (a == 0)
                return res;
            double fx = p1.x - c.x, fy = p1.y - c.y;
            // Substituting p1 + t·d into the circle equation gives a·t² + b·t + cc = 0 over the
            // whole line.
            double b = 2 * (fx * dx + fy * dy), cc = fx * fx + fy * fy - r * r;
            double disc = b * b - 4 * a * cc;
            // A slightly negative discriminant, relative to a·r², is accepted as a tangent touch
            // and clamped to zero below. An exact zero yields one point, otherwise two. z is taken
            // from p1.
            if (disc < -1e-9 * a * r * r)
                return res;
            disc = Math.Sqrt(Math.Max(0, disc));
            foreach (double t in disc == 0 ? new[] { -b / (2 * a) } : new[] { (-b - disc) / (2 * a), (-b + disc) / (2 * a) })
                res.Add(new Point3d(p1.x + t * dx, p1.y + t * dy, p1.z));
            return res;
        }

        public static List<Point3d> CircleCircle(Point3d c1, double r1, Point3d c2, double r2)
        {
            var res = new List<Point3d>();
            double d = Dist2d(c1, c2);
            // Returns nothing for concentric circles, for circles too far apart, or when one
            // circle lies inside the other.
            if (d < Tol || d > r1 + r2 + Tol || d < Math.Abs(r1 - r2) - Tol)
                return res;
            // a is the distance from c1 to the common chord along the centre line, and h is the
            // half chord. c1 = (0,0), c2 = (8,0), r1 = r2 = 5 give a = 4 and h = 3, so the points
            // are (4,−3) then (4,3).
            double a = (r1 * r1 - r2 * r2 + d * d) / (2 * d);
            double h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
            double mx = c1.x + a * (c2.x - c1.x) / d, my = c1.y + a * (c2.y - c1.y) / d;
            res.Add(new Point3d(mx + h * (c2.y - c1.y) / d, my - h * (c2.x - c1.x) / d, c1.z));
            // Circles that touch (h near zero) give a single point.
            if (h > 1e-12)
                res.Add(new Point3d(mx - h * (c2.y - c1.y) / d, my + h * (c2.x - c1.x) / d, c1.z));
            return res;
        }

        /// <summary>Does the point (known to be on the carrying curve) lie on the segment?</summary>
        public static bool OnSegment(Vertex v, Point3d p, double tol)
        {
            // Points within tol of either end are accepted before any angle test, which absorbs
            // rounding at the endpoints.
            if (p.distanceTo(v.StartPoint) <= tol || p.distanceTo(v.EndPoint) <= tol)
                return true;
            if (v.bulg == 0.0)
            {
                double t = Param(v.StartPoint, v.EndPoint, p);
                return t >= 0 && t <= 1;
            }
            var c = Center(v);
            double a0 = Math.Atan2(v.StartPoint.y - c.y, v.StartPoint.x - c.x);
            double ap = Math.Atan2(p.y - c.y, p.x - c.x);
            double theta = 4.0 * Math.Atan(v.bulg);
            // Measures the sweep from the start to p in the arc's own direction, within [0, 2π).
            // For a CCW arc of θ = π/2 starting at angle 0, p at π/4 gives π/4 (on the arc). p at
            // −π/4 gives 7π/4 (off the arc).
            double d = theta > 0 ? Norm(ap - a0) : Norm(a0 - ap);
            return d <= Math.Abs(theta) + 1e-9;
        }

        /// <summary>Intersection points of two segments.</summary>
        public static List<Point3d> SegInters(Vertex a, Vertex b, double tol)
        {
            var r = new List<Point3d>();
            // Candidates lie on the full lines or circles; only those on both segments are kept.
            foreach (var p in CurveInters(a, b))
                if (OnSegment(a, p, tol) && OnSegment(b, p, tol))
                    r.Add(p);
            return r;
        }

        public static Point3dArray Intersect(List<Vertex> a, List<Vertex> b, VertexIntFlag flags)
        {
            var res = new List<KeyValuePair<double, Point3d>>();
            // Running length of the segments of a that come before v. Together with Main.ArcPos(v,
            // p), it forms the sort key that orders points along a.
            double along = 0;
            foreach (var v in a)
            {
                foreach (var w in b)
                    foreach (var p in SegInters(v, w, Tol))
                    {
                        // kNoEndThis drops points within Tol of either end of v, and kNoEndOther
                        // does the same for w. kDistinctPoints drops a point already found, for
                        // example a shared vertex reported by two neighbouring segments.
                        if ((flags & VertexIntFlag.kNoEndThis) != 0 && (p.distanceTo(v.StartPoint) < Tol || p.distanceTo(v.EndPoint) < Tol))
                            continue;
                        if ((flags & VertexIntFlag.kNoEndOther) != 0 && (p.distanceTo(w.StartPoint) < Tol || p.distanceTo(w.EndPoint) < Tol))
                            continue;
                        if ((flags & VertexIntFlag.kNoTan) != 0 && Touches(v, w, p))
                            continue;
                        if ((flags & VertexIntFlag.kDistinctPoints) != 0 && res.Exists(e => e.Value.distanceTo(p) < Tol))
                            continue;
                        res.Add(new KeyValuePair<double, Point3d>(along + Main.ArcPos(v, p), p));
                    }
                // Added only after all of v's points have been keyed, so each key uses the length
                // before v.
                along += Length(v);
            }
            res.Sort((x, y) => x.Key.CompareTo(y.Key));
            var r = new Point3dArray();
            foreach (var e in res)
                r.append(e.Value);
            return r;
        }

        /// <summary>Do the segments only touch at p (same tangent direction there)?</summary>
        private static bool Touches(Vertex v, Vertex w, Point3d p)
        {
            double a = v.wTan(p), b = w.wTan(p);
            // The test uses the sine of the angle difference, so tangents running in opposite
            // directions also count as touching.
            double d = Math.Abs(Math.Sin(a - b));
            return d < 1e-9;
        }

        #endregion

        #region Offset

        /// <summary>One segment moved sideways by d: to the right of its direction for d &gt; 0
        /// (outwards on a counter-clockwise loop). An arc keeps its centre and angle.</summary>
        public static Vertex OffsetSeg(Vertex v, double d)
        {
            double c = Chord(v);
            // Zero-length segments are copied without being moved.
            if (c < Tol)
                return new Vertex(v);
            if (v.bulg == 0.0)
            {
                // (dy, −dx)/c is the unit normal to the right. Offsetting (0,0)→(2,0) by d = 1
                // gives (0,−1)→(2,−1).
                double nx = (v.EndPoint.y - v.StartPoint.y) / c, ny = -(v.EndPoint.x - v.StartPoint.x) / c;
                return new Vertex(new Point3d(v.StartPoint.x + nx * d, v.StartPoint.y + ny * d, v.StartPoint.z),
                    new Point3d(v.EndPoint.x + nx * d, v.EndPoint.y + ny * d, v.EndPoint.z));
            }
            var ctr = Center(v);
            double r = Radius(v);
            // A counter-clockwise arc has its centre on the left: moving right enlarges it.
            double nr = v.bulg > 0 ? r + d : r - d;
            // An arc shrunk to nothing returns null, which makes SegmentOffset return null.
            if (nr <= Tol)
                return null;
            // Scaling both ends about the centre by nr/r keeps the included angle, so the bulge
            // carries over unchanged. With r = 2, d = 1 and a CCW arc, the ends move 1.5 times as
            // far from the centre.
            Func<Point3d, Point3d> scale = p => new Point3d(ctr.x + (p.x - ctr.x) * nr / r, ctr.y + (p.y - ctr.y) * nr / r, p.z);
            return new Vertex(scale(v.StartPoint), scale(v.EndPoint), v.bulg);
        }

        /// <summary>Sets a new end point on an arc or line, keeping an arc's centre.</summary>
        private static void Trim(Vertex v, Point3d p, bool atStart, Point3d centre)
        {
            if (atStart) v.StartPoint = p; else v.EndPoint = p;
            if (v.bulg != 0.0 && centre != null)
            {
                // The bulge is rebuilt from the angles of the new ends about the kept centre,
                // sweeping in the bulge's direction. Ends at angles 0 and π/2 on a CCW arc give θ
                // = π/2 and bulge tan(π/8) ≈ 0.414.
                double a0 = Math.Atan2(v.StartPoint.y - centre.y, v.StartPoint.x - centre.x);
                double a1 = Math.Atan2(v.EndPoint.y - centre.y, v.EndPoint.x - centre.x);
                double theta = v.bulg > 0 ? Norm(a1 - a0) : -Norm(a0 - a1);
                // Coincident ends are read as a full turn, not as an empty arc.
                if (Math.Abs(theta) < 1e-12)
                    theta = v.bulg > 0 ? 2 * Math.PI : -2 * Math.PI;
                v.bulg = Math.Tan(theta / 4.0);
            }
        }

        /// <summary>Every segment moved by its own distance; neighbours are trimmed or extended to
        /// meet again, and where they cannot meet (parallel) a joining line is put in.</summary>
        public static List<Vertex> SegmentOffset(List<Vertex> src, double[] offs, bool closeLoop)
        {
            // Returns null for no segments, no offsets or too few offsets. Extra offsets are
            // ignored.
            if (src.Count == 0 || offs == null || offs.Length < src.Count)
                return null;
            // The last-to-first corner is joined only when the source loop is closed and closeLoop
            // is set.
            bool closed = IsClosed(src) && closeLoop;
            var segs = new List<Vertex>();
            var centres = new List<Point3d>();
            for (int i = 0; i < src.Count; i++)
            {
                var o = OffsetSeg(src[i], offs[i]);
                if (o == null)
                    return null;
                segs.Add(o);
                // The source centre is recorded before any trimming, so that Trim can rebuild
                // bulges about it later. An offset arc keeps this same centre.
                centres.Add(o.bulg != 0.0 ? Center(src[i]) : null);
            }
            var joins = new List<Vertex>[segs.Count];
            int n = segs.Count;
            // For a closed loop, the extra step joins segment n−1 back to segment 0.
            int last = closed ? n : n - 1;
            for (int i = 0; i < last; i++)
            {
                int j = (i + 1) % n;
                var a = segs[i]; var b = segs[j];
                // Line–circle and circle–circle crossings can give two candidates. The one nearest
                // the original shared vertex is taken.
                var corner = src[i].EndPoint;
                if (a.EndPoint.distanceTo(b.StartPoint) <= Tol)
                    continue;
                Point3d best = null;
                double bestD = double.MaxValue;
                foreach (var p in CurveInters(a, b))
                {
                    double d = p.distanceTo(corner);
                    if (d < bestD) { bestD = d; best = p; }
                }
                if (best != null)
                {
                    // Moves a's end and b's start to the same point, in place in segs.
                    Trim(a, best, false, centres[i]);
                    Trim(b, best, true, centres[j]);
                }
                else
                {
                    (joins[i] = new List<Vertex>()).Add(new Vertex(a.EndPoint, b.StartPoint));
                }
            }
            var res = new List<Vertex>();
            // Each join line is inserted right after segment i. For example, (0,0)→(1,0) and
            // (1,0)→(2,0) offset by 1 and 2 become parallel lines (0,−1)→(1,−1) and (1,−2)→(2,−2),
            // linked by the join line (1,−1)→(1,−2).
            for (int i = 0; i < n; i++)
            {
                res.Add(segs[i]);
                if (joins[i] != null)
                    res.AddRange(joins[i]);
            }
            return res;
        }

        #endregion
    }

    public partial class Point3d
    {
        /// <summary>
        /// Exact comparison with no tolerance; a null argument gives false.
        /// </summary>
        public bool Equals(Point3d p) => p != null && p.x == x && p.y == y && p.z == z;

        public double distanceTo(Point3d p) => Math.Sqrt((p.x - x) * (p.x - x) + (p.y - y) * (p.y - y) + (p.z - z) * (p.z - z));

        /// <summary>
        /// Transforms a new point and leaves this one unchanged.
        /// </summary>
        public Point3d getTransformedCopy(Matrix3d mtx) => new Point3d(this).transformBy(mtx);

        /// <summary>Transforms this point in place and returns it.</summary>
        public Point3d transformBy(Matrix3d mtx)
        {
            // Values() is read as a row-major 4×4 matrix. Entries 3, 7 and 11 add the translation,
            // and the bottom row is not used.
            double[] m = mtx.Values();
            double nx = m[0] * x + m[1] * y + m[2] * z + m[3];
            double ny = m[4] * x + m[5] * y + m[6] * z + m[7];
            double nz = m[8] * x + m[9] * y + m[10] * z + m[11];
            // All three results are computed before any is assigned, so x and y are not
            // overwritten while still needed.
            x = nx; y = ny; z = nz;
            return this;
        }

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", x, y, z);
    }

    public partial class Vector3d
    {
        public double length() => Math.Sqrt(x * x + y * y + z * z);

        /// <summary>Normalises in place; a null vector stays null.</summary>
        public Vector3d normalize()
        {
            double l = length();
            if (l > 0)
            {
                x /= l; y /= l; z /= l;
            }
            return this;
        }

        /// <summary>Transforms this vector in place (no translation) and returns it.</summary>
        public Vector3d transformBy(Matrix3d mtx)
        {
            double[] m = mtx.Values();
            // The translation entries 3, 7 and 11 are skipped, so only rotation, scale and shear
            // apply.
            double nx = m[0] * x + m[1] * y + m[2] * z;
            double ny = m[4] * x + m[5] * y + m[6] * z;
            double nz = m[8] * x + m[9] * y + m[10] * z;
            x = nx; y = ny; z = nz;
            return this;
        }

        public Vector3d crossProduct(Vector3d v) => new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);

        /// <summary>The cross product this × v, as the callers name it.</summary>
        public Vector3d multiply(Vector3d v) => crossProduct(v);

        /// <summary>The sum as a new vector.</summary>
        public Vector3d sum(Vector3d v) => new Vector3d(x + v.x, y + v.y, z + v.z);

        /// <summary>The length.</summary>
        public double abs() => length();

        /// <summary>
        /// Uses an absolute tolerance of 1e-10 per component; a null argument gives false.
        /// </summary>
        public bool isEqualTo(Vector3d v) => v != null && Math.Abs(v.x - x) < 1e-10 && Math.Abs(v.y - y) < 1e-10 && Math.Abs(v.z - z) < 1e-10;

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", x, y, z);
    }

    public partial class Vertex
    {
        /// <summary>Start point under the name the callers use.</summary>
        public Point3d p1
        {
            get { return StartPoint; }
            set { StartPoint = value; }
        }

        /// <summary>End point under the name the callers use.</summary>
        public Point3d p2
        {
            get { return EndPoint; }
            set { EndPoint = value; }
        }

        public Point3d center() => Geom.Center(this);

        public Point3d mid() => Geom.ArcMid(this);

        public double radius() => Geom.Radius(this);

        /// <summary>Reverses this segment in place.</summary>
        public Vertex revert()
        {
            var p = StartPoint;
            StartPoint = EndPoint;
            EndPoint = p;
            // Negating the bulge makes the swapped ends trace the same arc backwards.
            bulg = -bulg;
            return this;
        }

        /// <summary>Moves the start point; keepAngle keeps an arc's included angle (its bulge),
        /// otherwise the segment becomes straight.</summary>
        public Vertex setStartPoint(Point3d p, bool keepAngle)
        {
            StartPoint = new Point3d(p);
            // Without keepAngle the bulge is dropped and the segment becomes straight.
            if (!keepAngle)
                bulg = 0.0;
            return this;
        }

        public Vertex setEndPoint(Point3d p, bool keepAngle)
        {
            EndPoint = new Point3d(p);
            if (!keepAngle)
                bulg = 0.0;
            return this;
        }

        public double bulgLen() => Geom.Length(this);

        /// <summary>Foot of the perpendicular from p onto the segment's line (onto its circle for
        /// an arc).</summary>
        public Point3d lotp(Point3d p)
        {
            if (bulg == 0.0 || Geom.Chord(this) < Geom.Tol)
            {
                // Projects onto the infinite line, so the foot can lie beyond either end. A
                // zero-length segment returns its start point.
                double t = Geom.Param(StartPoint, EndPoint, p);
                return new Point3d(StartPoint.x + t * (EndPoint.x - StartPoint.x), StartPoint.y + t * (EndPoint.y - StartPoint.y),
                    StartPoint.z + t * (EndPoint.z - StartPoint.z));
            }
            var c = center();
            double r = radius(), d = Geom.Dist2d(c, p);
            // A p at the centre has no direction, so the start point is returned.
            if (d < Geom.Tol)
                return new Point3d(StartPoint);
            // Scales p out to the radius along the ray from the centre; p's z is kept.
            return new Point3d(c.x + (p.x - c.x) * r / d, c.y + (p.y - c.y) * r / d, p.z);
        }

        /// <summary>Direction angle (radians) of the tangent at the point p of the segment, in the
        /// segment's running direction.</summary>
        public double wTan(Point3d p)
        {
            if (bulg == 0.0)
                return Geom.Ang(StartPoint, EndPoint);
            var c = center();
            double radial = Math.Atan2(p.y - c.y, p.x - c.x);
            // The tangent is the radial angle plus 90° for a CCW arc, minus 90° for a CW one. For
            // a CCW arc centred at the origin, p = (1,0) gives π/2.
            return Geom.Norm(bulg > 0 ? radial + Math.PI / 2 : radial - Math.PI / 2);
        }

        public Vertex transformBy(Matrix3d mtx)
        {
            // A mirroring matrix turns the arc's direction.
            double[] m = mtx.Values();
            // Determinant of the XY part. A negative value means a mirror, which flips the sweep
            // direction; for example, m0 = −1 and m5 = 1 give −1. The end points are transformed
            // in place.
            double det = m[0] * m[5] - m[1] * m[4];
            StartPoint.transformBy(mtx);
            EndPoint.transformBy(mtx);
            if (det < 0)
                bulg = -bulg;
            return this;
        }

        /// <summary>Intersection points with another segment (see VertexArray.intersectWith).</summary>
        public Point3dArray intersectWith(Vertex vx, VertexIntFlag flags) => Geom.Intersect(new List<Vertex> { this }, new List<Vertex> { vx }, flags);

        public Vertex move(Vector3d v)
        {
            StartPoint = StartPoint.move(v);
            EndPoint = EndPoint.move(v);
            return this;
        }

        /// <summary>Rotates about the z axis through the origin, or through the given base point.</summary>
        public Vertex rotate(double ang) => rotate(ang, Point3d.kOrigin);

        public Vertex rotate(double ang, Point3d basePt) => transformBy(new Matrix3d().setToRotation(ang, Vector3d.kZAxis, basePt));
    }
}
