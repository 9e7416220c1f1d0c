/*
 * Provides 2D and 3D closed polygons stored as vertex lists. The 2D type supports signed area,
 * orientation, point-in-polygon tests and the convex hull. 3D polygons are moved into a plane's
 * local frame with Helper.ToPlaneSystem and flattened to Clipper2 PathD in XY. They are clipped
 * there, and the results are mapped back with the inverse matrix. HasValidOrientation treats
 * clockwise as valid, and Union returns its outer ring clockwise and its holes counter-clockwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace PRIBEREN.NetMath
{
    /// <summary>頂点の列で定義される2次元の閉じた多角形。</summary>
    public class Polygon2D
    {
        private readonly List<Point2D> _Points;

        public Polygon2D(Point2D[] points) { _Points = points.ToList(); }

        /// <summary>
        /// Returns the internal list itself, so changes to it change the polygon.
        /// </summary>
        public List<Point2D> GetPoints() => _Points;
        /// <summary>
        /// The closing edge from the last vertex back to the first is implicit, so edges equal
        /// vertices.
        /// </summary>
        public int EdgeCount() => _Points.Count;

        /// <summary>符号付き面積（反時計回りで正）。</summary>
        internal static double SignedArea(IList<Point2D> pts)
        {
            double a = 0;
            for (int i = 0, n = pts.Count; i < n; i++)
                a += pts[i].X * pts[(i + 1) % n].Y - pts[(i + 1) % n].X * pts[i].Y;
            return a / 2;
        }

        /// <summary>時計回り（符号付き面積が負）ならtrue。</summary>
        public bool HasValidOrientation() => SignedArea(_Points) < 0;

        /// <summary>点が多角形の内部または辺上にあればtrue。</summary>
        public bool Covers(Point2D p)
        {
            int n = _Points.Count;
            bool inside = false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                Point2D a = _Points[j], b = _Points[i];
                // Boundary points return true at once, using the segment's default tolerance, so
                // edges count as covered.
                if (new LineSegment2D(a, b).Contains(p)) return true;
                // Casts a ray toward +X and toggles on each edge crossed. The first test requires
                // a.Y ≠ b.Y, so the division never divides by zero.
                if ((b.Y > p.Y) != (a.Y > p.Y) && p.X < (a.X - b.X) * (p.Y - b.Y) / (a.Y - b.Y) + b.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>凸包（反時計回り、共線の点は除く）。</summary>
        public Polygon2D GetConvexHull()
        {
            // Duplicates are removed and the points are sorted by X, then Y, as the monotone-chain
            // hull needs.
            var pts = _Points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            // Fewer than three distinct points are returned as they are.
            if (pts.Count < 3) return new Polygon2D(pts.ToArray());
            double Cross(Point2D o, Point2D a, Point2D b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
            var hull = new Point2D[2 * pts.Count];
            int k = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                while (k >= 2 && Cross(hull[k - 2], hull[k - 1], pts[i]) <= 0) k--;
                hull[k++] = pts[i];
            }
            // t = k + 1 keeps the upper-hull pass from popping points that belong to the finished
            // lower hull.
            for (int i = pts.Count - 2, t = k + 1; i >= 0; i--)
            {
                while (k >= t && Cross(hull[k - 2], hull[k - 1], pts[i]) <= 0) k--;
                hull[k++] = pts[i];
            }
            // The last stored point repeats the first one and is dropped by Take(k − 1).
            return new Polygon2D(hull.Take(k - 1).ToArray());
        }
    }

    /// <summary>頂点の列で定義される、平面上の3次元の閉じた多角形。</summary>
    public class Polygon3D
    {
        /// <summary>
        /// This is the number of decimal places passed to Clipper, which also scales the area
        /// tolerance in CoveredBy.
        /// </summary>
        private const int Precision = 6;
        private readonly List<Point3D> _Points;

        public Polygon3D(Point3D[] points) { _Points = points.ToList(); }

        public List<Point3D> GetPoints() => _Points;

        /// <summary>
        /// Z is dropped after the transform, so only points lying on the plane keep their shape.
        /// </summary>
        private PathD ToPath(Matrix3D to) => new PathD(_Points.Select(p => { var q = p.Transformed(to); return new PointD(q.X, q.Y); }));

        /// <summary>
        /// 平面上で、この多角形が他の多角形に覆われていればtrue（はみ出す面積がない）。
        /// </summary>
        public bool CoveredBy(Polygon3D other, Plane plane)
        {
            var to = Helper.ToPlaneSystem(plane.RootPoint, plane.Normal);
            var mine = new PathsD { ToPath(to) };
            // The difference leaves the part of this polygon that lies outside other.
            var rest = Clipper.Difference(mine, new PathsD { other.ToPath(to) }, FillRule.NonZero, Precision);
            double perimeter = 0;
            for (int i = 0; i < _Points.Count; i++) perimeter += _Points[i].DistanceTo(_Points[(i + 1) % _Points.Count]);
            // The leftover area may be up to 10⁻⁵ × max(1, perimeter). A perimeter of 40 allows
            // 4e-4.
            return Math.Abs(Clipper.Area(rest)) <= Math.Pow(10, -Precision + 1) * Math.Max(1, perimeter);
        }

        /// <summary>
        /// 2つの領域（各リストは外周と穴）の和を、法線normalの平面上で求めます。結果の最初は外周
        /// （法線側から見て時計回り）、残りはその穴（反時計回り）です。
        /// </summary>
        public static List<Polygon3D> Union(List<Polygon3D> first, List<Polygon3D> second, UnitVector3D normal)
        {
            // The first vertex of all the polygons becomes the frame origin. First throws when
            // neither list has any points.
            var origin = first.Concat(second).SelectMany(p => p._Points).First();
            var to = Helper.ToPlaneSystem(origin, normal.AsVector());
            var from = to.Inverted();
            var clipper = new ClipperD(Precision);
            clipper.AddSubject(new PathsD(first.Select(p => p.ToPath(to))));
            clipper.AddClip(new PathsD(second.Select(p => p.ToPath(to))));
            var tree = new PolyTreeD();
            // EvenOdd fill decides which regions are solid. The tree keeps holes as children of
            // their outer rings.
            clipper.Execute(ClipType.Union, FillRule.EvenOdd, tree);

            var result = new List<Polygon3D>();
            PolyPathD outer = null;
            for (int i = 0; i < tree.Count; i++)
                if (outer == null || Math.Abs(Clipper.Area(tree[i].Polygon)) > Math.Abs(Clipper.Area(outer.Polygon))) outer = tree[i];
            if (outer == null) return result;
            result.Add(FromPath(outer.Polygon, from, true));
            for (int i = 0; i < outer.Count; i++) result.Add(FromPath(outer[i].Polygon, from, false));
            return result;
        }

        private static Polygon3D FromPath(PathD path, Matrix3D from, bool clockwise)
        {
            var pts = path.Select(p => new Point2D(p.x, p.y)).ToList();
            // A negative signed area means clockwise in the local XY, and the ring is reversed
            // whenever that does not match the requested direction.
            if ((Polygon2D.SignedArea(pts) < 0) != clockwise) pts.Reverse();
            // Each 2D point is cast to 3D and mapped back into global coordinates.
            return new Polygon3D(pts.Select(p => ((Point3D)p).Transformed(from)).ToArray());
        }
    }
}
