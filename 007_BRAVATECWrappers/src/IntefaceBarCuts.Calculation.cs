using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;

namespace BRAVATEC.Wrappers
{
    public partial class IntefaceBarCuts
    {
        private const double Eps = 1e-9;

        /// <summary>
        /// The line along which a bar ends at another bar, in the other bar's profile plane. The
        /// bar lies on the side the direction points to. Codes: "0" plain butt and "Z" profiled
        /// butt (and "X", "") end at the other profile's near side, "1" continuous plain and "S"
        /// continuous profiled run on to its far side; plain cuts are one straight line across the
        /// profile, profiled ones follow the profile outline as seen from the bar (arcs as chords
        /// of at most 10°). Mode "AXIS" cuts straight through the other bar's axis (the profile
        /// origin). The first offset moves the line towards the bar. The segments run from the
        /// right to the left of the direction. isShadow, isFirstCutOrthogonal and zAngle do not
        /// change the line.
        /// </summary>
        public static List<ISegment2D> calc_nt(List<List<ISegment2D>> contours, Vector2D direction, string cutCode, List<double> cutOffset, string cutMode, int isShadow, int isFirstCutOrthogonal, double zAngle)
        {
            var result = new List<ISegment2D>();
            Vector2D d = direction.Normalized();
            if (d.Length < Eps || contours == null)
                return result;
            // (u, v) with v along the direction; u is the direction turned clockwise.
            var u = new Vector2D(d.Y, -d.X);
            var edges = new List<Tuple<Point2D, Point2D>>();
            foreach (var contour in contours)
            {
                foreach (var segment in contour)
                {
                    var points = Chords(segment);
                    for (int i = 0; i + 1 < points.Count; i++)
                        edges.Add(Tuple.Create(new Point2D(points[i].AsVector().ScalarProduct(u), points[i].AsVector().ScalarProduct(d)), new Point2D(points[i + 1].AsVector().ScalarProduct(u), points[i + 1].AsVector().ScalarProduct(d))));
                }
            }
            if (edges.Count == 0)
                return result;

            bool farSide = cutCode == "1" || cutCode == "S";
            bool plain = cutCode == "0" || cutCode == "1" || cutMode == "AXIS";
            double offset = cutOffset?.Count > 0 ? cutOffset[0] : 0;
            var all = edges.SelectMany(e => new[] { e.Item1, e.Item2 }).ToList();
            double uMin = all.Min(p => p.X), uMax = all.Max(p => p.X);

            var line = new List<Point2D>();
            if (plain)
            {
                double v = cutMode == "AXIS" ? 0 : (farSide ? all.Min(p => p.Y) : all.Max(p => p.Y));
                line.Add(new Point2D(uMin, v));
                line.Add(new Point2D(uMax, v));
            }
            else
            {
                line = Envelope(edges, farSide);
            }

            for (int i = 0; i + 1 < line.Count; i++)
            {
                Point2D start = ToPlane(line[i], u, d, offset), end = ToPlane(line[i + 1], u, d, offset);
                if (start.DistanceTo(end) > Eps)
                    result.Add(new LineSegment2D(start, end));
            }
            return result;
        }

        /// <summary>
        /// The cut planes of a bar meeting another bar at a corner ("GX" mitre, "/" diagonal),
        /// each given by three points. The bars are worked out from their axes, their profile
        /// planes (x along axis direction × normal, y along the normal turned about the axis by
        /// the facade angle) and the x extent of their contours. The mitre plane halves the angle
        /// between the bars and passes through the corner where their outer sides meet; the
        /// diagonal plane joins the outer and the inner corner. The first offset moves the plane
        /// towards the bar. Other codes and bars lying in one direction give no plane.
        /// </summary>
        public static List<Plane> calc_gs(List<List<ISegment2D>> barContours, List<List<ISegment2D>> otherContours, string cutCode, List<double> cutOffset, LineSegment3D barAxis, LineSegment3D otherAxis, UnitVector3D barNormal, UnitVector3D otherNormal, double barFacadeAngle, double otherFacadeAngle)
        {
            var planes = new List<Plane>();
            if (cutCode != "GX" && cutCode != "/")
                return planes;

            Vector3D axis1 = barAxis.StartPoint.VectorTo(barAxis.EndPoint).Normalized();
            Vector3D axis2 = otherAxis.StartPoint.VectorTo(otherAxis.EndPoint).Normalized();
            Point3D joint = ClosestPoint(barAxis.StartPoint, axis1, otherAxis.StartPoint, axis2);
            if (joint.IsNull())
            {
                // Bars in one line meet at the bar's end nearest to the other bar.
                joint = new[] { barAxis.StartPoint, barAxis.EndPoint }.OrderBy(p => Math.Min(p.DistanceTo(otherAxis.StartPoint), p.DistanceTo(otherAxis.EndPoint))).First();
            }
            // Directions from the joint into each bar.
            Vector3D d1 = joint.DistanceTo(barAxis.StartPoint) <= joint.DistanceTo(barAxis.EndPoint) ? axis1 : axis1.Negated();
            Vector3D d2 = joint.DistanceTo(otherAxis.StartPoint) <= joint.DistanceTo(otherAxis.EndPoint) ? axis2 : axis2.Negated();

            Vector3D normal = d1 - d2;
            Vector3D bisector = d1 + d2;
            if (normal.Length < Eps)
                return planes;
            normal = normal.Normalized();

            Vector3D side1 = axis1.VectorProduct(barNormal.AsVector().Transformed(Matrix3D.CreateRotation(barFacadeAngle, axis1))).Normalized();
            Vector3D side2 = axis2.VectorProduct(otherNormal.AsVector().Transformed(Matrix3D.CreateRotation(otherFacadeAngle, axis2))).Normalized();
            Point3D outer = joint, inner = joint;
            if (bisector.Length > Eps)
            {
                // Each bar's inner side faces the other bar.
                XRange(barContours, out double min1, out double max1);
                XRange(otherContours, out double min2, out double max2);
                bool toOther1 = side1.ScalarProduct(d2) >= 0, toOther2 = side2.ScalarProduct(d1) >= 0;
                inner = ClosestPoint(joint + side1 * (toOther1 ? max1 : min1), d1, joint + side2 * (toOther2 ? max2 : min2), d2);
                outer = ClosestPoint(joint + side1 * (toOther1 ? min1 : max1), d1, joint + side2 * (toOther2 ? min2 : max2), d2);
            }

            Vector3D across = bisector.Length > Eps ? d1.VectorProduct(d2).Normalized() : side1;
            Point3D root = outer;
            Vector3D inPlane = bisector.Length > Eps ? bisector.Normalized() : d1.VectorProduct(side1).Normalized();
            if (cutCode == "/" && !inner.IsNull() && !outer.IsNull() && inner.DistanceTo(outer) > Eps)
            {
                inPlane = outer.VectorTo(inner).Normalized();
                normal = inPlane.VectorProduct(across).Normalized();
                if (normal.ScalarProduct(d1) < 0)
                    normal = normal.Negated();
            }
            if (root.IsNull())
                root = joint;

            double offset = cutOffset?.Count > 0 ? cutOffset[0] : 0;
            root = root + normal * offset;
            planes.Add(new Plane(root, root + inPlane, root + across));
            return planes;
        }

        /// <summary>
        /// Start and end of a line, or the points of an arc at steps of at most 10°.
        /// </summary>
        private static List<Point2D> Chords(ISegment2D segment)
        {
            if (segment is Arc2D arc)
            {
                arc.GetData(out Point2D center, out double radius, out double startAngle, out double sweepAngle);
                int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweepAngle) / (Math.PI / 18)));
                var points = new List<Point2D> { arc.StartPoint };
                for (int i = 1; i < steps; i++)
                {
                    double angle = startAngle + sweepAngle * i / steps;
                    points.Add(new Point2D(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)));
                }
                points.Add(arc.EndPoint);
                return points;
            }
            return new List<Point2D> { segment.StartPoint, segment.EndPoint };
        }

        /// <summary>
        /// The outline seen from +v (near side) or from -v (far side), over growing u: per
        /// interval between the edges' end and crossing points, the edge with the largest (or
        /// smallest) v; pieces that do not meet are joined by a straight line.
        /// </summary>
        private static List<Point2D> Envelope(List<Tuple<Point2D, Point2D>> edges, bool farSide)
        {
            var slanted = edges.Where(e => Math.Abs(e.Item2.X - e.Item1.X) > Eps).ToList();
            var breaks = new List<double>();
            foreach (var e in edges)
            {
                breaks.Add(e.Item1.X);
                breaks.Add(e.Item2.X);
            }
            for (int i = 0; i < slanted.Count; i++)
            {
                for (int j = i + 1; j < slanted.Count; j++)
                {
                    if (Crossing(slanted[i], slanted[j], out double u))
                        breaks.Add(u);
                }
            }
            breaks.Sort();

            var line = new List<Point2D>();
            for (int i = 0; i + 1 < breaks.Count; i++)
            {
                double a = breaks[i], b = breaks[i + 1];
                if (b - a <= Eps)
                    continue;
                double middle = (a + b) / 2;
                Tuple<Point2D, Point2D> best = null;
                foreach (var e in slanted)
                {
                    if (middle < Math.Min(e.Item1.X, e.Item2.X) || middle > Math.Max(e.Item1.X, e.Item2.X))
                        continue;
                    if (best == null || (farSide ? At(e, middle) < At(best, middle) : At(e, middle) > At(best, middle)))
                        best = e;
                }
                if (best == null)
                    continue;
                var start = new Point2D(a, At(best, a));
                var end = new Point2D(b, At(best, b));
                if (line.Count == 0 || line.Last().DistanceTo(start) > Eps)
                    line.Add(start);
                // A piece going on in the same direction replaces the last point.
                if (line.Count >= 2 && Math.Abs(Cross(line[line.Count - 2], line[line.Count - 1], end)) <= Eps * Math.Max(1, line[line.Count - 2].DistanceTo(end)))
                    line[line.Count - 1] = end;
                else
                    line.Add(end);
            }
            return line;
        }

        private static double At(Tuple<Point2D, Point2D> edge, double u)
        {
            return edge.Item1.Y + (edge.Item2.Y - edge.Item1.Y) * (u - edge.Item1.X) / (edge.Item2.X - edge.Item1.X);
        }

        private static double Cross(Point2D a, Point2D b, Point2D c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool Crossing(Tuple<Point2D, Point2D> e1, Tuple<Point2D, Point2D> e2, out double u)
        {
            u = 0;
            double rx = e1.Item2.X - e1.Item1.X, ry = e1.Item2.Y - e1.Item1.Y;
            double sx = e2.Item2.X - e2.Item1.X, sy = e2.Item2.Y - e2.Item1.Y;
            double denominator = rx * sy - ry * sx;
            if (Math.Abs(denominator) < Eps)
                return false;
            double qx = e2.Item1.X - e1.Item1.X, qy = e2.Item1.Y - e1.Item1.Y;
            double t = (qx * sy - qy * sx) / denominator;
            double s = (qx * ry - qy * rx) / denominator;
            if (t <= 0 || t >= 1 || s <= 0 || s >= 1)
                return false;
            u = e1.Item1.X + t * rx;
            return true;
        }

        private static Point2D ToPlane(Point2D uv, Vector2D u, Vector2D d, double offset)
        {
            return new Point2D(uv.X * u.X + (uv.Y + offset) * d.X, uv.X * u.Y + (uv.Y + offset) * d.Y);
        }

        private static void XRange(List<List<ISegment2D>> contours, out double min, out double max)
        {
            var xs = (contours ?? new List<List<ISegment2D>>()).SelectMany(c => c).SelectMany(Chords).Select(p => p.X).ToList();
            min = xs.Count > 0 ? xs.Min() : 0;
            max = xs.Count > 0 ? xs.Max() : 0;
        }

        /// <summary>
        /// The middle of the shortest link between two lines; Null for parallel lines.
        /// </summary>
        private static Point3D ClosestPoint(Point3D p1, Vector3D d1, Point3D p2, Vector3D d2)
        {
            Vector3D w = p2.VectorTo(p1);
            double a = d1.ScalarProduct(d1), b = d1.ScalarProduct(d2), c = d2.ScalarProduct(d2);
            double denominator = a * c - b * b;
            if (Math.Abs(denominator) < Eps)
                return Point3D.Null;
            double t = (b * d2.ScalarProduct(w) - c * d1.ScalarProduct(w)) / denominator;
            double s = (a * d2.ScalarProduct(w) - b * d1.ScalarProduct(w)) / denominator;
            Point3D q1 = p1 + d1 * t, q2 = p2 + d2 * s;
            return new Point3D((q1.X + q2.X) / 2, (q1.Y + q2.Y) / 2, (q1.Z + q2.Z) / 2);
        }
    }
}
