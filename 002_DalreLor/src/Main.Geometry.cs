/*
 * Geometry routines on polylines and regions. A polyline is a list of Vertex segments, each with a
 * start point, an end point and a bulge. Point positions along segments come from PointAt and
 * Piece, which the dashing and punching code both use. For boolean operations, ToPaths flattens
 * the arcs of both inputs at kStep into Clipper2 paths, and ClipperD combines them with the
 * even-odd rule. AddRegions then walks the result tree and calls FromPath, which uses OnCurve and
 * Snap to match polygon edges back to the input segments and restore their arcs. gVllRegions nests
 * loops by containment into regions, and text_to_regl feeds flattened glyph outlines into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Clipper2Lib;

namespace DalreLor
{
    /// <summary>
    /// Geometry functions of the native layer, in managed code. Regions are lists of closed
    /// polylines, the outer loop first and its holes after it; boolean operations flatten arcs for
    /// the polygon work (Clipper2) and give arcs back where the result runs along an input arc.
    /// </summary>
    public partial class Main
    {
        public static int Z = 2;

        /// <summary>The vector of length dist in the direction ang.</summary>
        public static Vector3d polar(double ang, double dist) => new Vector3d(dist * Math.Cos(ang), dist * Math.Sin(ang));

        /// <summary>Direction angle from p1 to p2 in [0, 2π).</summary>
        public static double angle(Point3d p1, Point3d p2) => Geom.Ang(p1, p2);

        #region Outlines

        /// <summary>Standard outlines: 22 a circle (parm[0] &lt; 0 its radius, &gt; 0 its diameter),
        /// 19 an arrow along +x from the origin (parm: length, head width). An unknown kind gives
        /// an empty polyline.</summary>
        public static VertexArray gOutline(int type, double[] parm) => gOutline(type, new Vector3d(), parm);

        /// <summary>
        /// Both shapes are placed relative to at. Missing parm entries default to a = 1 and b = a /
        /// 2.
        /// </summary>
        public static VertexArray gOutline(int type, Vector3d at, double[] parm)
        {
            var vl = new VertexArray();
            var o = at.asPoint();
            double a = parm != null && parm.Length > 0 ? parm[0] : 1.0;
            double b = parm != null && parm.Length > 1 ? parm[1] : a / 2.0;
            switch (type)
            {
                case 22:
                {
                    // A negative first value is taken as a radius and a positive one as a
                    // diameter. For example, {10} gives r = 5 and {-3} gives r = 3.
                    double r = a < 0 ? -a : a / 2.0;
                    var p0 = new Point3d(o.x + r, o.y, o.z);
                    var p1 = new Point3d(o.x - r, o.y, o.z);
                    // A bulge of 1 is a 180° sweep, so the two half circles, right to left and
                    // back, close the circle counter-clockwise.
                    vl.append(new Vertex(p0, p1, 1.0));
                    vl.append(new Vertex(p1, p0, 1.0));
                    break;
                }
                case 19:
                {
                    // The triangle has its base centred on o and is listed r, tip, l, so it runs
                    // counter-clockwise. With a = 10 and b = 4 the corners are (0,-2), (10,0) and
                    // (0,2).
                    var tip = new Point3d(o.x + a, o.y, o.z);
                    var l = new Point3d(o.x, o.y + b / 2.0, o.z);
                    var r = new Point3d(o.x, o.y - b / 2.0, o.z);
                    vl.append(new Vertex(r, tip));
                    vl.append(new Vertex(tip, l));
                    vl.append(new Vertex(l, r));
                    break;
                }
            }
            return vl;
        }

        #endregion

        #region Splitting, measuring

        /// <summary>Number of straight pieces an arc needs so that none leaves it by more than dif
        /// (1 for a straight segment).</summary>
        public static int gVxSplitDif(Vertex vx, double dif)
        {
            // A straight segment never needs splitting, and a tolerance of zero or less is not
            // honoured, so both cases give one piece.
            if (vx.bulg == 0.0 || dif <= 0.0)
                return 1;
            double r = vx.radius();
            // The included angle is 4·atan|bulge|, so a bulge of 1 gives π.
            double theta = 4.0 * Math.Atan(Math.Abs(vx.bulg));
            // The deviation can't exceed dif at any chord length here, so pieces are only kept to
            // at most half a turn each.
            if (dif >= r)
                return Math.Max(1, (int)Math.Ceiling(theta / Math.PI));
            // A chord spanning step has sagitta r(1 − cos(step/2)), and setting that equal to dif
            // gives step. For r = 10 and dif = 0.1, step ≈ 0.283, so a half circle needs
            // ceil(π/0.283) = 12 pieces.
            double step = 2.0 * Math.Acos(1.0 - dif / r);
            return Math.Max(1, (int)Math.Ceiling(theta / step));
        }

        /// <summary>The polyline with every arc replaced by n straight pieces.</summary>
        public static VertexArray gVlExpl(VertexArray vl, int n)
        {
            var r = new VertexArray();
            foreach (var v in vl.Items)
            {
                // With n of 1 or less, an arc is replaced by its straight chord and loses its
                // bulge.
                if (v.bulg == 0.0 || n <= 1)
                {
                    r.append(new Vertex(v.StartPoint, v.EndPoint));
                    continue;
                }
                // The tiny addition keeps rounding from adding a short extra piece. The returned
                // points are chained starting at the segment's start point.
                var pts = Geom.Flatten(v, 4.0 * Math.Atan(Math.Abs(v.bulg)) / n + 1e-12);
                var prev = v.StartPoint;
                foreach (var p in pts)
                {
                    r.append(new Vertex(prev, p));
                    prev = p;
                }
            }
            return r;
        }

        /// <summary>Dashes of a line type along the polyline: ltype holds lengths, positive for a
        /// dash, negative for a gap, zero for a dot, repeated; scale multiplies them. Without a
        /// pattern the polyline comes back whole.</summary>
        public static Vertex2Array gVlMeasure(VertexArray vl, double scale, double[] ltype)
        {
            var res = new Vertex2Array();
            // The period is the scaled sum of absolute lengths. A null or empty pattern, a zero
            // scale or an all-zero pattern gives back a copy of the whole polyline.
            double period = ltype == null ? 0.0 : ltype.Sum(d => Math.Abs(d)) * scale;
            if (ltype == null || ltype.Length == 0 || period <= 0.0)
            {
                res.append(new VertexArray(vl));
                return res;
            }
            // k is the current pattern element and left is what remains of it. Both carry over
            // from one segment to the next, so the pattern runs on across corners.
            int k = 0;
            double left = Math.Abs(ltype[0]) * scale;
            VertexArray cur = null;
            foreach (var v in vl.Items)
            {
                double len = v.bulgLen();
                double pos = 0.0;
                while (pos < len - 1e-12)
                {
                    // For example, with ltype {5,-2} on a segment of length 12: dash 0–5, gap 5–7,
                    // then a dash 7–12 that fills up exactly and is emitted.
                    double step = Math.Min(left, len - pos);
                    bool dash = ltype[k] > 0;
                    bool dot = ltype[k] == 0;
                    // A dot has a length of zero, so step is 0 and pos stays put. A one-point
                    // polyline is emitted, and the check below moves on to the next element.
                    if (dot)
                    {
                        var p = PointAt(v, pos);
                        var dv = new VertexArray();
                        dv.append(new Vertex(p, p));
                        res.append(dv);
                    }
                    else if (dash)
                    {
                        // The pieces of one dash are collected across segments, so a dash that
                        // runs over a corner stays one polyline.
                        if (cur == null)
                            cur = new VertexArray();
                        cur.append(Piece(v, pos, pos + step));
                    }
                    pos += step;
                    left -= step;
                    // When the element is used up, a finished dash is emitted and the pattern
                    // moves on cyclically.
                    if (left <= 1e-12)
                    {
                        if (dash && cur != null)
                        {
                            res.append(cur);
                            cur = null;
                        }
                        k = (k + 1) % ltype.Length;
                        left = Math.Abs(ltype[k]) * scale;
                    }
                }
            }
            // A dash cut short by the end of the polyline is still emitted.
            if (cur != null)
                res.append(cur);
            return res;
        }

        /// <summary>The point at arc length s along the segment.</summary>
        internal static Point3d PointAt(Vertex v, double s)
        {
            double len = v.bulgLen();
            // A zero-length segment gives its start point.
            double t = len <= 0 ? 0 : s / len;
            if (v.bulg == 0.0)
                return new Point3d(v.StartPoint.x + t * (v.EndPoint.x - v.StartPoint.x), v.StartPoint.y + t * (v.EndPoint.y - v.StartPoint.y),
                    v.StartPoint.z + t * (v.EndPoint.z - v.StartPoint.z));
            var c = v.center();
            double r = v.radius();
            double a0 = Math.Atan2(v.StartPoint.y - c.y, v.StartPoint.x - c.x);
            // The angle advances linearly with t over the signed sweep, so a negative bulge runs
            // clockwise. z is interpolated linearly, as on a straight segment.
            double a = a0 + 4.0 * Math.Atan(v.bulg) * t;
            return new Point3d(c.x + r * Math.Cos(a), c.y + r * Math.Sin(a), v.StartPoint.z + t * (v.EndPoint.z - v.StartPoint.z));
        }

        /// <summary>The part of the segment between arc lengths s0 and s1.</summary>
        internal static Vertex Piece(Vertex v, double s0, double s1)
        {
            double len = v.bulgLen();
            var a = PointAt(v, s0);
            var b = PointAt(v, s1);
            if (v.bulg == 0.0 || len <= 0)
                return new Vertex(a, b);
            // The piece gets a share of the sweep in proportion to its share of the length. The
            // middle half of a half circle (bulge 1) has θ = π/2 and bulge tan(π/8) ≈ 0.414.
            double theta = 4.0 * Math.Atan(v.bulg) * (s1 - s0) / len;
            return new Vertex(a, b, Math.Tan(theta / 4.0));
        }

        /// <summary>Moves every point onto the XY plane.</summary>
        public static void g2d(ref VertexArray vl)
        {
            // The points are changed in place.
            foreach (var v in vl.Items)
            {
                v.StartPoint.z = 0.0;
                v.EndPoint.z = 0.0;
            }
        }

        /// <summary>
        /// Each list is flattened and then stored back at its index.
        /// </summary>
        public static void g2d(ref Vertex2Array vll)
        {
            for (int i = 0; i < vll.len(); i++)
            {
                var vl = vll.getVertexArray(i);
                g2d(ref vl);
                vll.setVertexArrayAt(i, vl);
            }
        }

        /// <summary>The polyline split into its connected runs.</summary>
        public static Vertex2Array gVlToVll(VertexArray vl)
        {
            var res = new Vertex2Array();
            VertexArray cur = null;
            Point3d last = null;
            foreach (var v in vl.Items)
            {
                // A new run starts wherever a segment's start misses the previous end by more than
                // 1e-9.
                if (cur == null || last.distanceTo(v.StartPoint) > 1e-9)
                {
                    if (cur != null)
                        res.append(cur);
                    cur = new VertexArray();
                }
                cur.append(v);
                last = v.EndPoint;
            }
            if (cur != null)
                res.append(cur);
            return res;
        }

        #endregion

        #region Orientation, inside

        /// <summary>Turns a closed polyline counter-clockwise.</summary>
        public static bool gVlOrientSet(ref VertexArray vl)
        {
            var l = vl.Items;
            if (l.Count == 0)
                return false;
            // Open polylines are left as they are. A negative area is taken as clockwise. The
            // method returns false only for an empty list.
            if (Geom.IsClosed(l) && Geom.Area(l) < 0)
                Geom.Reverse(l);
            return true;
        }

        /// <summary>Orients a region: loops inside an odd number of others (holes) clockwise, the
        /// others counter-clockwise.</summary>
        public static bool gVllOrientSet(ref Vertex2Array vll)
        {
            var src = vll;
            int n = src.len();
            var loops = Enumerable.Range(0, n).Select(i => src.getVertexArray(i)).ToList();
            for (int i = 0; i < n; i++)
            {
                var l = loops[i].Items;
                if (l.Count == 0 || !Geom.IsClosed(l))
                    continue;
                // The nesting depth counts the other closed loops that contain the midpoint of
                // this loop's first segment.
                int depth = 0;
                for (int j = 0; j < n; j++)
                    if (j != i && Geom.IsClosed(loops[j].Items) && Geom.Inside(loops[j].Items, Geom.ArcMid(l[0])))
                        depth++;
                double a = Geom.Area(l);
                // Even depths get positive areas and odd depths negative ones. For an outer loop,
                // a hole and an island in the hole (depths 0, 1, 2), this gives counter-clockwise,
                // clockwise, counter-clockwise.
                if ((depth % 2 == 0 && a < 0) || (depth % 2 == 1 && a > 0))
                    Geom.Reverse(l);
                vll.setVertexArrayAt(i, loops[i]);
            }
            return true;
        }

        /// <summary>Is the point inside the closed polyline (XY)?</summary>
        public static bool gVlPtInside(VertexArray vl, Point3d pt) => Geom.Inside(vl.Items, pt);

        #endregion

        #region Offsets

        /// <summary>Moves each segment by its own distance (to the right of its direction for a
        /// positive one, i.e. outwards on a counter-clockwise loop) and joins the neighbours again.</summary>
        public static bool gVlSegmOffset(ref VertexArray vl, double[] offs)
        {
            // offs holds one distance per segment. On a null result the polyline is left unchanged
            // and the method returns false.
            var res = Geom.SegmentOffset(vl.Items, offs, true);
            if (res == null)
                return false;
            var l = vl.Items;
            l.Clear();
            l.AddRange(res);
            return true;
        }

        /// <summary>A band of width d along the polyline: the region between its offsets to
        /// both sides (d/2 each with center, else d to the left).</summary>
        public static Vertex2Array gVlThick(VertexArray vl, double d, bool center)
        {
            var l = vl.Items;
            var res = new Vertex2Array();
            if (l.Count == 0)
                return res;
            // With center, each side gets d/2. Without it, the band lies wholly to the left.
            double right = center ? d / 2.0 : 0.0, left = center ? d / 2.0 : d;
            var a = Geom.SegmentOffset(l, Enumerable.Repeat(right, l.Count).ToArray(), false);
            var b = Geom.SegmentOffset(l, Enumerable.Repeat(-left, l.Count).ToArray(), false);
            if (a == null || b == null)
                return res;
            // b is reversed so that the loop runs out along a, crosses a straight end cap, comes
            // back along b and closes with a second cap. For the line (0,0)–(10,0) with d = 2 and
            // center, the loop is (0,-1) → (10,-1) → (10,1) → (0,1) → (0,-1).
            Geom.Reverse(b);
            var loop = new VertexArray();
            foreach (var v in a)
                loop.append(v);
            loop.append(new Vertex(a[a.Count - 1].EndPoint, b[0].StartPoint));
            foreach (var v in b)
                loop.append(v);
            loop.append(new Vertex(b[b.Count - 1].EndPoint, a[0].StartPoint));
            res.append(loop);
            return res;
        }

        public static VertexArray gVlNormal(VertexArray vl, bool keepStartp) => new VertexArray(vl).norm(keepStartp);

        #endregion

        #region Extents

        /// <summary>
        /// Only x and y are widened, and z is kept. With min (0,0), max (10,5) and add 1, the box
        /// is (-1,-1)–(11,6). A null min means there were no extents, and the result is null.
        /// </summary>
        private static ArrayList Box(Point3d min, Point3d max, double add)
        {
            if (min == null)
                return null;
            return new ArrayList { new Point3d(min.x - add, min.y - add, min.z), new Point3d(max.x + add, max.y + add, max.z) };
        }

        /// <summary>Lower-left and upper-right corners, widened by add.</summary>
        public static ArrayList gVlExtmax(VertexArray vl, double add)
        {
            // The result is null when the polyline has no extents.
            Point3d a = null, b = null;
            return vl.extents(ref a, ref b) ? Box(a, b, add) : null;
        }

        public static ArrayList gVllExtmax(Vertex2Array vll, double add)
        {
            // Lists without extents are skipped. If every list is skipped, min stays null and Box
            // returns null.
            Point3d min = null, max = null;
            for (int i = 0; i < vll.len(); i++)
            {
                Point3d a = null, b = null;
                if (!vll.getVertexArray(i).extents(ref a, ref b))
                    continue;
                min = min == null ? a : new Point3d(Math.Min(min.x, a.x), Math.Min(min.y, a.y), Math.Min(min.z, a.z));
                max = max == null ? b : new Point3d(Math.Max(max.x, b.x), Math.Max(max.y, b.y), Math.Max(max.z, b.z));
            }
            return Box(min, max, add);
        }

        public static ArrayList gPlExtmax(Point3dArray pl, double add)
        {
            // An empty point list gives null.
            var l = pl.Items;
            if (l.Count == 0)
                return null;
            return Box(new Point3d(l.Min(p => p.x), l.Min(p => p.y), l.Min(p => p.z)), new Point3d(l.Max(p => p.x), l.Max(p => p.y), l.Max(p => p.z)), add);
        }

        #endregion

        #region View

        /// <summary>World to view: the view direction becomes the z axis, vctr the origin.</summary>
        public static Matrix3d gMtxView(Vector3d vdir, Point3d vctr, bool wcs)
            => new Matrix3d().setToPlaneToWorld(vdir).setTranslation(vctr.asVector()).invert();

        #endregion

        #region Regions

        /// <summary>
        /// Clipper2 rounds coordinates to this many decimal places.
        /// </summary>
        private const int kPrecision = 6;
        /// <summary>
        /// Arcs are flattened in steps of half a degree. OnCurve uses the same step to allow for
        /// the chord sagitta.
        /// </summary>
        private const double kStep = Math.PI / 360.0;

        /// <summary>
        /// Only x and y go into the path. The first point is the start of the first segment, and
        /// each segment then adds its flattened points.
        /// </summary>
        private static PathD ToPath(List<Vertex> l)
        {
            var p = new PathD();
            if (l.Count == 0)
                return p;
            p.Add(new PointD(l[0].StartPoint.x, l[0].StartPoint.y));
            foreach (var v in l)
                foreach (var q in Geom.Flatten(v, kStep))
                    p.Add(new PointD(q.x, q.y));
            // Clipper paths are implicitly closed, so a repeated closing point is dropped.
            if (p.Count > 1 && p[0] == p[p.Count - 1])
                p.RemoveAt(p.Count - 1);
            return p;
        }

        private static PathsD ToPaths(Vertex2Array vll)
        {
            var r = new PathsD();
            for (int i = 0; i < vll.len(); i++)
            {
                var l = vll.getVertexArray(i).Items;
                // Empty or open loops are left out of the boolean operation.
                if (l.Count > 0 && Geom.IsClosed(l))
                    r.Add(ToPath(l));
            }
            return r;
        }

        /// <summary>Back from a polygon to segments: runs of edges along one input segment become
        /// that segment again (an arc with its bulge), others stay straight.</summary>
        private static List<Vertex> FromPath(PathD path, List<Vertex> source, double z)
        {
            int n = path.Count;
            var pts = path.Select(p => new Point3d(p.x, p.y, z)).ToList();
            // The source segment each edge runs along (-1 for none).
            var on = new int[n];
            for (int i = 0; i < n; i++)
            {
                var a = pts[i]; var b = pts[(i + 1) % n];
                on[i] = -1;
                for (int s = 0; s < source.Count && on[i] < 0; s++)
                    if (OnCurve(source[s], a) && OnCurve(source[s], b) && OnCurve(source[s], Geom.Mid(a, b), true))
                        on[i] = s;
            }
            // Start at an edge that begins a run, so no run wraps around.
            int start = 0;
            // If every edge lies on one source, no edge begins a run and start stays 0.
            for (int i = 0; i < n; i++)
                if (on[i] < 0 || on[(i + n - 1) % n] != on[i])
                {
                    start = i;
                    break;
                }
            var res = new List<Vertex>();
            int k = 0;
            while (k < n)
            {
                int i = (start + k) % n;
                int s = on[i];
                int run = 1;
                // Unmatched edges (s < 0) always form runs of one edge.
                while (k + run < n && s >= 0 && on[(start + k + run) % n] == s)
                    run++;
                var a = pts[i];
                var b = pts[(i + run) % n];
                if (s >= 0 && source[s].bulg != 0.0)
                {
                    var src = source[s];
                    var c = src.center();
                    double r = src.radius();
                    // The run's ends are pulled onto the exact circle, removing flattening and
                    // rounding error.
                    a = Snap(a, c, r);
                    b = Snap(b, c, r);
                    // The sweep follows the points along the run, so a reversed run gets a
                    // negative bulge.
                    double sweep = 0.0;
                    for (int j = 0; j < run; j++)
                    {
                        var p = pts[(i + j) % n]; var q = pts[(i + j + 1) % n];
                        // Each step's angle is normalised to (−π, π]. For example, 360 edges of
                        // 0.5° each, counter-clockwise, sum to π and give a bulge of tan(π/4) = 1.
                        double d = Math.Atan2(q.y - c.y, q.x - c.x) - Math.Atan2(p.y - c.y, p.x - c.x);
                        while (d > Math.PI) d -= 2 * Math.PI;
                        while (d < -Math.PI) d += 2 * Math.PI;
                        sweep += d;
                    }
                    res.Add(new Vertex(a, b, Math.Tan(sweep / 4.0)));
                }
                else
                    res.Add(new Vertex(a, b));
                k += run;
            }
            return res;
        }

        private static Point3d Snap(Point3d p, Point3d c, double r)
        {
            double d = Geom.Dist2d(p, c);
            // A point at the centre has no direction, so it is kept unchanged.
            return d < Geom.Tol ? p : new Point3d(c.x + (p.x - c.x) * r / d, c.y + (p.y - c.y) * r / d, p.z);
        }

        /// <summary>Is p on the segment (within the flattening and rounding tolerance)?</summary>
        private static bool OnCurve(Vertex v, Point3d p, bool mid = false)
        {
            // The tolerance grows with the coordinate size. It is 2e-5 up to |x|, |y| = 1, and for
            // p = (500, 3) it is 0.01.
            double tol = 2e-5 * Math.Max(1.0, Math.Max(Math.Abs(p.x), Math.Abs(p.y)));
            if (v.bulg == 0.0)
            {
                double t = Geom.Param(v.StartPoint, v.EndPoint, p);
                var f = v.lotp(p);
                // On a straight segment, p must project within its ends and lie within tol of the
                // point v.lotp(p) returns.
                return t > -1e-9 && t < 1 + 1e-9 && Geom.Dist2d(f, p) <= tol;
            }
            var c = v.center();
            double r = v.radius();
            // The midpoint of a chord of the flattened arc lies inside the circle by at most the
            // sagitta of one step.
            double sag = mid ? r * (1 - Math.Cos(kStep / 2)) : 0.0;
            double d = Geom.Dist2d(c, p);
            // p is rejected if it lies outside the ring around the circle. The inner side of the
            // ring is widened by the sagitta allowance, with a small margin.
            if (d > r + tol || d < r - tol - sag * 1.01)
                return false;
            // The distance test checks the radius only. The snapped point is then checked against
            // the arc's angular range.
            return Geom.OnSegment(v, Snap(p, c, r), 1e-7);
        }

        private static bool RegionOp(ClipType op, Vertex2Array a, Vertex2Array b, ref Vertex3Array res)
        {
            // With a null input, the result is left untouched and the method returns false.
            if (a == null || b == null)
                return false;
            // The segments of both inputs are what FromPath matches edges against to restore arcs.
            var source = new List<Vertex>();
            double z = 0.0;
            foreach (var vll in new[] { a, b })
                for (int i = 0; i < vll.len(); i++)
                    source.AddRange(vll.getVertexArray(i).Items);
            if (source.Count > 0)
                z = source[0].StartPoint.z;
            var c = new ClipperD(kPrecision);
            // a is the subject and b the clip, so Difference gives a minus b. Overlaps are
            // resolved by the even-odd rule.
            c.AddSubject(ToPaths(a));
            c.AddClip(ToPaths(b));
            var tree = new PolyTreeD();
            if (!c.Execute(op, FillRule.EvenOdd, tree))
                return false;
            // res is replaced only on success.
            res = new Vertex3Array();
            AddRegions(tree, source, z, res);
            return true;
        }

        /// <summary>Each outer loop of the tree with its holes is one region; islands inside
        /// holes are regions of their own.</summary>
        private static void AddRegions(PolyPathD node, List<Vertex> source, double z, Vertex3Array res)
        {
            // The tree's children are outer loops, their children are holes, and the children of
            // holes are islands, which the recursion turns into separate regions.
            for (int i = 0; i < node.Count; i++)
            {
                var outer = node[i];
                var reg = new Vertex2Array();
                var ol = new VertexArray();
                foreach (var v in FromPath(outer.Polygon, source, z))
                    ol.append(v);
                // Outer loops are made counter-clockwise.
                gVlOrientSet(ref ol);
                reg.append(ol);
                for (int j = 0; j < outer.Count; j++)
                {
                    var hole = outer[j];
                    var hl = new VertexArray();
                    foreach (var v in FromPath(hole.Polygon, source, z))
                        hl.append(v);
                    // Holes are made clockwise, the reverse of their outer loop.
                    if (Geom.Area(hl.Items) > 0)
                        Geom.Reverse(hl.Items);
                    reg.append(hl);
                    // An island's region is appended before the region that holds its hole.
                    AddRegions(hole, source, z, res);
                }
                res.append(reg);
            }
        }

        public static bool gRegionUnion(Vertex2Array a, Vertex2Array b, ref Vertex3Array res) => RegionOp(ClipType.Union, a, b, ref res);

        public static bool gRegionSect(Vertex2Array a, Vertex2Array b, ref Vertex3Array res) => RegionOp(ClipType.Intersection, a, b, ref res);

        public static bool gRegionDiff(Vertex2Array a, Vertex2Array b, ref Vertex3Array res) => RegionOp(ClipType.Difference, a, b, ref res);

        /// <summary>Groups loops into regions: each loop with the loops directly inside it as
        /// holes. filterInvalid drops open or degenerate loops.</summary>
        public static Vertex3Array gVllRegions(Vertex2Array vll, bool filterInvalid, int mode)
        {
            // With filterInvalid, loops that are open or have an area no larger than 1e-12 are
            // dropped. Without it, they are kept.
            var loops = Enumerable.Range(0, vll.len()).Select(i => vll.getVertexArray(i))
                .Where(vl => !filterInvalid || (Geom.IsClosed(vl.Items) && Math.Abs(Geom.Area(vl.Items)) > 1e-12)).ToList();
            int n = loops.Count;
            var parent = new int[n];
            var depth = new int[n];
            // A loop's parent is the smallest closed loop that is larger in area and contains the
            // midpoint of the loop's first segment. An empty loop gets no parent.
            for (int i = 0; i < n; i++)
            {
                parent[i] = -1;
                double best = double.MaxValue;
                var probe = loops[i].Items.Count > 0 ? loops[i].Items[0].StartPoint : null;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || probe == null || !Geom.IsClosed(loops[j].Items))
                        continue;
                    double aj = Math.Abs(Geom.Area(loops[j].Items));
                    if (aj > Math.Abs(Geom.Area(loops[i].Items)) && aj < best && Geom.Inside(loops[j].Items, Geom.ArcMid(loops[i].Items[0])))
                    {
                        best = aj;
                        parent[i] = j;
                    }
                }
            }
            // The depth is the length of the parent chain.
            for (int i = 0; i < n; i++)
                for (int p = parent[i]; p >= 0; p = parent[p])
                    depth[i]++;
            var res = new Vertex3Array();
            for (int i = 0; i < n; i++)
            {
                // Odd depths are holes, so they are not regions of their own. For A containing
                // hole B, which contains island C (depths 0, 1, 2), the regions are {A, B} and
                // {C}.
                if (depth[i] % 2 != 0)
                    continue;
                var reg = new Vertex2Array(loops[i]);
                for (int j = 0; j < n; j++)
                    if (parent[j] == i)
                        reg.append(loops[j]);
                // The region is oriented on its own, so its outer loop becomes counter-clockwise
                // and its direct holes clockwise.
                gVllOrientSet(ref reg);
                res.append(reg);
            }
            return res;
        }

        #endregion

        #region Punching

        /// <summary>The pieces of vl inside the region (inside true) or outside it.</summary>
        public static Vertex2Array gVlPunchReg(VertexArray vl, Vertex2Array reg, bool inside)
        {
            var loops = Enumerable.Range(0, reg.len()).Select(i => reg.getVertexArray(i).Items).ToList();
            // A point is in the region when an odd number of its loops contain it (even-odd).
            Func<Point3d, bool> inReg = p => loops.Count(l => Geom.Inside(l, p)) % 2 == 1;
            return Punch(vl, loops, inReg, inside);
        }

        /// <summary>The pieces of vl1 outside the closed polyline vl (inside where inside is true).</summary>
        public static Vertex2Array gVlPunch(VertexArray vl1, VertexArray vl, bool inside)
        {
            var loop = vl.Items;
            return Punch(vl1, new List<List<Vertex>> { loop }, p => Geom.Inside(loop, p), inside);
        }

        private static Vertex2Array Punch(VertexArray vl, List<List<Vertex>> loops, Func<Point3d, bool> isIn, bool keepInside)
        {
            var res = new Vertex2Array();
            VertexArray cur = null;
            Point3d last = null;
            foreach (var v in vl.Items)
            {
                double len = v.bulgLen();
                // Each segment is cut at its ends and wherever it meets a segment of any loop. The
                // cuts are measured as arc length from its start.
                var cuts = new List<double> { 0.0, len };
                foreach (var l in loops)
                    foreach (var w in l)
                        foreach (var p in Geom.SegInters(v, w, 1e-9))
                            cuts.Add(ArcPos(v, p));
                // Positions outside the segment are dropped, and the rest are sorted.
                cuts = cuts.Where(s => s >= 0 && s <= len).OrderBy(s => s).ToList();
                for (int i = 0; i + 1 < cuts.Count; i++)
                {
                    // Pieces shorter than 1e-9, from repeated or touching intersections, are
                    // skipped.
                    if (cuts[i + 1] - cuts[i] < 1e-9)
                        continue;
                    var piece = Piece(v, cuts[i], cuts[i + 1]);
                    // Each piece is classified by its midpoint. For the line (0,0)–(10,0) against
                    // a square over x 2–4, the cuts are 0, 2, 4, 10, and only [2,4] is inside.
                    if (isIn(PointAt(v, (cuts[i] + cuts[i + 1]) / 2.0)) != keepInside)
                    {
                        if (cur != null)
                            res.append(cur);
                        cur = null;
                        continue;
                    }
                    // A kept piece continues the current run only when it joins the previous end.
                    if (cur == null || last.distanceTo(piece.StartPoint) > 1e-9)
                    {
                        if (cur != null)
                            res.append(cur);
                        cur = new VertexArray();
                    }
                    cur.append(piece);
                    last = piece.EndPoint;
                }
            }
            if (cur != null)
                res.append(cur);
            return res;
        }

        /// <summary>Arc length from the segment's start to its point p.</summary>
        internal static double ArcPos(Vertex v, Point3d p)
        {
            // On a line, the position is the projection parameter times the length.
            if (v.bulg == 0.0)
                return Geom.Param(v.StartPoint, v.EndPoint, p) * v.bulgLen();
            var c = v.center();
            double a0 = Math.Atan2(v.StartPoint.y - c.y, v.StartPoint.x - c.x);
            double ap = Math.Atan2(p.y - c.y, p.x - c.x);
            // The angle from the start to p is measured in the arc's turning direction, then times
            // the radius. On a counter-clockwise half circle of radius 5 starting at angle 0, a
            // point at π/2 is 7.85 along.
            double d = v.bulg > 0 ? Geom.Norm(ap - a0) : Geom.Norm(a0 - ap);
            return d * v.radius();
        }

        #endregion

        #region Text

        /// <summary>Outlines of the text of obj (entries TEXT, HEIGHT, ALIGN "BL".."TR") as
        /// regions; arcs of the glyphs are split finer than height/div. False where there is no
        /// text or no font to draw it with.</summary>
        public static bool text_to_regl(DataItem obj, ref Vertex3Array regl, double div)
        {
            // These are the start values that obj may override: height 1 and alignment
            // bottom-left.
            string text = null;
            double height = 1.0;
            string align = "BL";
            if (obj == null || !obj.get("TEXT", ref text) || string.IsNullOrEmpty(text))
                return false;
            obj.get("HEIGHT", ref height);
            obj.get("ALIGN", ref align);
            try
            {
                using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // The glyphs are laid out in the generic sans-serif family, regular style, at
                    // em size 100 from the origin, and scaled to height afterwards.
                    path.AddString(text, System.Drawing.FontFamily.GenericSansSerif, 0, 100f, new System.Drawing.PointF(0, 0), System.Drawing.StringFormat.GenericTypographic);
                    // The flattening tolerance is 100/div at em size 100, with div below 1 taken
                    // as 1, and never less than 0.01. With div 50 it is 2, which becomes height/50
                    // after scaling.
                    path.Flatten(new System.Drawing.Drawing2D.Matrix(), (float)Math.Max(0.01, 100.0 / Math.Max(div, 1.0)));
                    var pts = path.PathPoints;
                    var types = path.PathTypes;
                    var bounds = path.GetBounds();
                    double f = height / 100.0;
                    // The second letter of ALIGN picks the horizontal anchor: R for the right
                    // edge, C for the centre and anything else for the left.
                    double dx = align.Length > 1 && align[1] == 'R' ? -bounds.Right : align.Length > 1 && align[1] == 'C' ? -(bounds.Left + bounds.Right) / 2 : -bounds.Left;
                    // The first letter picks the vertical anchor: T, C or bottom. y is flipped
                    // because the drawing path's y points down. With "TR", the top-right corner of
                    // the bounds lands on the origin.
                    double dy = align.Length > 0 && align[0] == 'T' ? bounds.Top : align.Length > 0 && align[0] == 'C' ? (bounds.Top + bounds.Bottom) / 2 : bounds.Bottom;
                    var loops = new Vertex2Array();
                    VertexArray cur = null;
                    for (int i = 0; i < pts.Length; i++)
                    {
                        var p = new Point3d((pts[i].X + dx) * f, (dy - pts[i].Y) * f);
                        // A point type whose low three bits are zero starts a new figure and
                        // closes the previous one.
                        if ((types[i] & 7) == 0)
                        {
                            if (cur != null)
                                loops.append(cur.close());
                            cur = new VertexArray();
                        }
                        cur.append(p);
                        // The 0x80 flag marks the last point of a closed subpath.
                        if ((types[i] & 0x80) != 0)
                        {
                            loops.append(cur.close());
                            cur = null;
                        }
                    }
                    if (cur != null)
                        loops.append(cur.close());
                    // Open or degenerate figures are dropped here. A glyph with a counter becomes
                    // an outer loop with a hole.
                    regl = gVllRegions(loops, true, 0);
                    return regl.len() > 0;
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is TypeInitializationException || ex is DllNotFoundException || ex is ExternalException)
            {
                ExceptionLogger.logException(ex);
                return false;
            }
        }

        #endregion
    }
}
