/*
 * Defines line segments and circular arcs in 2D and 3D. The 2D types implement ISegment2D with
 * in-place Transform, Move and SwapDirection, a Contains test with tolerance, and ExtendBBox for
 * BBox2D. Arc2D stores endpoints, centre, radius and angles together, and its mutators update them
 * together so they stay consistent. LineSegment3D builds distances, collinearity, overlap and
 * plane intersection on its Parameter and PointAt helpers. Arc3D cannot be changed after
 * construction and computes its points from centre, normal, reference direction and angles.
 */
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.NetMath
{
    /// <summary>2次元の直線分。</summary>
    [DataContract(Namespace = "")]
    public class LineSegment2D : ISegment2D
    {
        public LineSegment2D(Point2D startPoint, Point2D endPoint) { StartPoint = startPoint; EndPoint = endPoint; }

        [DataMember] public Point2D StartPoint { get; set; }
        [DataMember] public Point2D EndPoint { get; set; }
        /// <summary>始点から終点へのベクトル（長さは線分の長さ）。</summary>
        public Vector2D Direction => StartPoint.VectorTo(EndPoint);
        public Point2D MiddlePoint => Point2D.Middle(StartPoint, EndPoint);

        public void SwapDirection() { var s = StartPoint; StartPoint = EndPoint; EndPoint = s; }
        public ISegment2D Copy() => new LineSegment2D(StartPoint, EndPoint);
        /// <summary>
        /// Changes this segment in place, while Transformed returns a new one.
        /// </summary>
        public void Transform(Matrix2D matrix) { StartPoint = StartPoint.Transformed(matrix); EndPoint = EndPoint.Transformed(matrix); }
        public LineSegment2D Transformed(Matrix2D matrix) => new LineSegment2D(StartPoint.Transformed(matrix), EndPoint.Transformed(matrix));
        public void Move(Vector2D vector) { StartPoint = StartPoint.Moved(vector); EndPoint = EndPoint.Moved(vector); }
        public bool Contains(Point2D point) => Contains(point, Point2D.Tolerance);
        public bool Contains(Point2D point, double tolerance)
        {
            // Finds the nearest point on the segment by clamping the projection parameter to
            // [0,1]. From (0,0)–(10,0), the point (12,0.5) gives t = 1.2, clamped to 1, so its
            // distance from (10,0) is about 2.06.
            var d = StartPoint.VectorTo(EndPoint);
            double len2 = d.ScalarProduct(d);
            // A zero-length segment uses t = 0 and measures from StartPoint.
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, StartPoint.VectorTo(point).ScalarProduct(d) / len2));
            return StartPoint.Moved(d * t).DistanceTo(point) <= tolerance;
        }
        /// <summary>
        /// The endpoints are enough for a straight segment.
        /// </summary>
        public BBox2D ExtendBBox(BBox2D bbox) => bbox.Add(StartPoint).Add(EndPoint);
    }

    /// <summary>
    /// 2次元の円弧。中心、半径、開始角、スイープ角（反時計回りが正）で定義されます。
    /// </summary>
    [DataContract(Namespace = "")]
    public class Arc2D : ISegment2D
    {
        /// <summary>中心、半径、開始角、スイープ角から円弧を作ります。</summary>
        public Arc2D(Point2D center, double radius, double startAngle, double sweepAngle)
        {
            // Angles are in radians, and the endpoints are computed once here from the centre
            // form.
            Center = center; Radius = radius; StartAngle = startAngle; SweepAngle = sweepAngle;
            StartPoint = PointAt(center, radius, startAngle);
            EndPoint = PointAt(center, radius, startAngle + sweepAngle);
        }

        /// <summary>
        /// 始点、終点、バルジ（スイープ角/4の正接、正なら反時計回り）から円弧を作ります。
        /// </summary>
        public Arc2D(Point2D startPoint, Point2D endPoint, double bulge)
        {
            StartPoint = startPoint; EndPoint = endPoint;
            // The sweep is found by inverting bulge = tan(sweep/4). A bulge of 1 gives π, a
            // counter-clockwise semicircle.
            SweepAngle = 4 * Math.Atan(bulge);
            var chord = startPoint.VectorTo(endPoint);
            double c = chord.Length;
            // A chord equals 2R|sin(sweep/2)|, so a semicircle with chord 2 has radius 1.
            Radius = c / (2 * Math.Abs(Math.Sin(SweepAngle / 2)));
            // 弦の中点から中心までの符号付き距離（左側が正）
            double d = c / 2 * (1 - bulge * bulge) / (2 * bulge);
            // The chord rotated 90° counter-clockwise and divided by its length is the unit normal
            // pointing to the left.
            var left = new Vector2D(-chord.Y, chord.X) / c;
            Center = Point2D.Middle(startPoint, endPoint).Moved(left * d);
            // The start angle is recomputed from the derived centre.
            StartAngle = Center.VectorTo(startPoint).Angle();
        }

        public static Arc2D FromStartEndSweep(Point2D startPoint, Point2D endPoint, double sweepAngle) =>
            new Arc2D(startPoint, endPoint, Math.Tan(sweepAngle / 4));

        /// <summary>中心、半径、開始角、スイープ角で決まる円弧の中点。</summary>
        public static Point2D CalculateMiddlePoint(Point2D center, double radius, double startAngle, double sweepAngle) =>
            PointAt(center, radius, startAngle + sweepAngle / 2);

        private static Point2D PointAt(Point2D c, double r, double a) => new Point2D(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));

        [DataMember] public Point2D StartPoint { get; private set; }
        [DataMember] public Point2D EndPoint { get; private set; }
        [DataMember] public Point2D Center { get; private set; }
        [DataMember] public double Radius { get; private set; }
        [DataMember] public double StartAngle { get; private set; }
        [DataMember] public double SweepAngle { get; private set; }
        /// <summary>
        /// Inverse of the bulge constructor: Bulge is tan(sweep/4).
        /// </summary>
        public double Bulge => Math.Tan(SweepAngle / 4);
        public bool IsClockwise => SweepAngle < 0;
        public Point2D MiddlePoint => CalculateMiddlePoint(Center, Radius, StartAngle, SweepAngle);

        public void GetData(out Point2D center, out double radius, out double startAngle, out double sweepAngle)
        {
            center = Center; radius = Radius; startAngle = StartAngle; sweepAngle = SweepAngle;
        }

        public void SwapDirection()
        {
            var s = StartPoint; StartPoint = EndPoint; EndPoint = s;
            // The old end angle becomes the new start angle and the sweep is negated. Start 0 with
            // sweep π/2 becomes start π/2 with sweep −π/2.
            StartAngle += SweepAngle; SweepAngle = -SweepAngle;
        }
        /// <summary>
        /// MemberwiseClone copies all the stored properties at once.
        /// </summary>
        public ISegment2D Copy() => (Arc2D)MemberwiseClone();

        /// <summary>相似変換（回転、移動、拡大、鏡映）で円弧を変形します。</summary>
        public void Transform(Matrix2D matrix)
        {
            // The determinant's absolute value is the area scale, so its square root scales the
            // radius. Uniform scaling by 2 gives det 4 and doubles the radius.
            double det = matrix.XAxis.X * matrix.YAxis.Y - matrix.YAxis.X * matrix.XAxis.Y;
            StartPoint = StartPoint.Transformed(matrix); EndPoint = EndPoint.Transformed(matrix); Center = Center.Transformed(matrix);
            Radius *= Math.Sqrt(Math.Abs(det));
            // A negative determinant means a reflection, which reverses the direction of the
            // sweep.
            if (det < 0) SweepAngle = -SweepAngle;
            // The start angle is recomputed from the transformed centre and start point, so
            // rotation and reflection are both covered.
            StartAngle = Center.VectorTo(StartPoint).Angle();
        }
        public void Move(Vector2D vector) { StartPoint = StartPoint.Moved(vector); EndPoint = EndPoint.Moved(vector); Center = Center.Moved(vector); }

        public bool Contains(Point2D point) => Contains(point, Point2D.Tolerance);
        public bool Contains(Point2D point, double tolerance)
        {
            // A point off the circle by more than tolerance is rejected before any angle
            // arithmetic.
            if (Math.Abs(Center.DistanceTo(point) - Radius) > tolerance) return false;
            // Endpoints within tolerance count as contained even if their angle falls just outside
            // the sweep.
            if (point.Equals(StartPoint, tolerance) || point.Equals(EndPoint, tolerance)) return true;
            return IsInSweep(Center.VectorTo(point).Angle());
        }

        /// <summary>角度aが円弧のスイープ内にあるか。</summary>
        private bool IsInSweep(double a)
        {
            // Measures the angle from the start in the direction of the sweep. C# % keeps the sign
            // of the dividend, so the next line folds the result into [0, 2π). In degrees, start
            // 350 and sweep +20 with a = 5 gives −345, then 15 ≤ 20.
            double rel = (a - StartAngle) * Math.Sign(SweepAngle);
            rel %= 2 * Math.PI;
            if (rel < 0) rel += 2 * Math.PI;
            return rel <= Math.Abs(SweepAngle);
        }

        public BBox2D ExtendBBox(BBox2D bbox)
        {
            bbox.Add(StartPoint).Add(EndPoint);
            // A circle reaches its extreme X and Y at 0, π/2, π and 3π/2, so each of these inside
            // the sweep adds its point to the box.
            for (int i = 0; i < 4; i++)
                if (IsInSweep(i * Math.PI / 2)) bbox.Add(PointAt(Center, Radius, i * Math.PI / 2));
            return bbox;
        }
    }

    /// <summary>3次元の直線分。</summary>
    public class LineSegment3D : ISegment3D
    {
        public LineSegment3D(Point3D startPoint, Point3D endPoint) { StartPoint = startPoint; EndPoint = endPoint; }

        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }
        /// <summary>
        /// Unlike the 2D segment, this direction is returned as a unit vector.
        /// </summary>
        public UnitVector3D Direction => StartPoint.VectorTo(EndPoint).AsUnitVector();
        public Point3D MiddlePoint => new Point3D((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2, (StartPoint.Z + EndPoint.Z) / 2);
        public double Length => StartPoint.DistanceTo(EndPoint);

        public void SwapDirection() { var s = StartPoint; StartPoint = EndPoint; EndPoint = s; }
        public ISegment3D Copy() => new LineSegment3D(StartPoint, EndPoint);
        public void Transform(Matrix3D matrix) { StartPoint = StartPoint.Transformed(matrix); EndPoint = EndPoint.Transformed(matrix); }
        public LineSegment3D Transformed(Matrix3D matrix) => new LineSegment3D(StartPoint.Transformed(matrix), EndPoint.Transformed(matrix));
        public void Move(Vector3D direction) { StartPoint = StartPoint.Moved(direction); EndPoint = EndPoint.Moved(direction); }

        /// <summary>点を線分上へ射影したときのパラメータ（始点0、終点1）。</summary>
        private double Parameter(Point3D p)
        {
            var d = StartPoint.VectorTo(EndPoint);
            double len2 = d.ScalarProduct(d);
            // t = ((p − s)·d)/|d|². For (0,0,0)–(10,0,0), the point (4,3,0) gives t = 0.4. A
            // zero-length segment gives 0.
            return len2 == 0 ? 0 : StartPoint.VectorTo(p).ScalarProduct(d) / len2;
        }
        private Point3D PointAt(double t) => StartPoint.Moved(StartPoint.VectorTo(EndPoint) * t);

        /// <summary>線分を延長した直線までの距離。</summary>
        public double DistanceTo(Point3D p) => PointAt(Parameter(p)).DistanceTo(p);
        /// <summary>線分（端点まで）への最短距離。</summary>
        public double DistanceToLineSegment(Point3D p) => PointAt(Math.Max(0, Math.Min(1, Parameter(p)))).DistanceTo(p);

        /// <summary>
        /// The default tolerance is Point2D.Tolerance, the same one the 2D types use.
        /// </summary>
        public bool Contains(Point3D point) => Contains(point, Point2D.Tolerance);
        public bool Contains(Point3D point, double tolerance) => DistanceToLineSegment(point) <= tolerance;

        /// <summary>始点どうし、終点どうしが一致すればtrue。</summary>
        public bool Equals(ISegment3D other, double tolerance) => other != null &&
            StartPoint.Equals(other.StartPoint, tolerance) && EndPoint.Equals(other.EndPoint, tolerance);
        /// <summary>向きを問わず、同じ端点を持てばtrue。</summary>
        public bool GeometryEquals(LineSegment3D other, double tolerance) => other != null && (Equals(other, tolerance) ||
            (StartPoint.Equals(other.EndPoint, tolerance) && EndPoint.Equals(other.StartPoint, tolerance)));

        /// <summary>他の線分の両端がこの線分の直線上にあればtrue。</summary>
        public bool IsCollinearTo(LineSegment3D other, double tolerance) =>
            DistanceTo(other.StartPoint) <= tolerance && DistanceTo(other.EndPoint) <= tolerance;

        /// <summary>同一直線上にあり、長さtoleranceを超えて重なればtrue。</summary>
        public bool OverlapWith(LineSegment3D other, double tolerance)
        {
            double len = Length;
            if (len == 0 || !IsCollinearTo(other, tolerance)) return false;
            // a and b are other's endpoints measured along this segment in length units. The
            // overlap is the intersection of [0, len] with [min, max]. For len 10 and other
            // spanning 8 to 15, the overlap is 10 − 8 = 2.
            double a = Parameter(other.StartPoint) * len, b = Parameter(other.EndPoint) * len;
            return Math.Min(len, Math.Max(a, b)) - Math.Max(0, Math.Min(a, b)) > tolerance;
        }

        /// <summary>端点を共有していればtrue（つながった線分）。</summary>
        public bool IsNeighbour(LineSegment3D other, double tolerance) =>
            StartPoint.Equals(other.StartPoint, tolerance) || StartPoint.Equals(other.EndPoint, tolerance) ||
            EndPoint.Equals(other.StartPoint, tolerance) || EndPoint.Equals(other.EndPoint, tolerance);

        /// <summary>線分と平面の交点。平行なとき、または交点が線分外のときはPoint3D.Null。</summary>
        public Point3D GetIntersectionPoint(Plane plane)
        {
            double d0 = plane.SignedDistanceTo(StartPoint), d1 = plane.SignedDistanceTo(EndPoint);
            // Equal signed distances mean the segment is parallel to the plane. It returns
            // StartPoint only when the segment lies in the plane.
            if (d0 == d1) return d0 == 0 ? StartPoint : Point3D.Null;
            // Interpolates where the signed distance reaches zero. d0 = 2 and d1 = −2 give t =
            // 0.5.
            double t = d0 / (d0 - d1);
            // Converts the length tolerance into parameter units, so intersections just past
            // either end still count.
            double eps = Point2D.Tolerance / Math.Max(Length, Point2D.Tolerance);
            return t < -eps || t > 1 + eps ? Point3D.Null : PointAt(t);
        }
    }

    /// <summary>
    /// 3次元の円弧。中心、法線、参照ベクトル（開始角0の向き）、半径、開始角、スイープ角で定義されます。
    /// </summary>
    public class Arc3D
    {
        public Arc3D(Point3D center, Vector3D normal, Vector3D reference, double radius, double startAngle, double sweepAngle)
        {
            // Both vectors are normalised, and Reference is used without projecting it onto the
            // plane.
            Center = center; Normal = normal.AsUnitVector(); Reference = reference.AsUnitVector();
            Radius = radius; StartAngle = startAngle; SweepAngle = sweepAngle;
        }

        public static Point3D CalculateMiddlePoint(Point3D center, Vector3D normal, Vector3D reference, double radius, double startAngle, double sweepAngle) =>
            PointAt(center, normal.AsUnitVector(), reference.AsUnitVector(), radius, startAngle + sweepAngle / 2);

        /// <summary>
        /// The angle runs from the reference toward Normal × reference, which is counter-clockwise
        /// when viewed from the normal side.
        /// </summary>
        private static Point3D PointAt(Point3D c, UnitVector3D n, UnitVector3D r, double radius, double a) =>
            c.Moved(r * (radius * Math.Cos(a)) + n.VectorProduct(r) * (radius * Math.Sin(a)));

        public Point3D Center { get; }
        public UnitVector3D Normal { get; }
        public UnitVector3D Reference { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double SweepAngle { get; }
        public double Bulge => Math.Tan(SweepAngle / 4);
        /// <summary>
        /// The points are computed on every call from the stored centre, vectors and angles.
        /// </summary>
        public Point3D StartPoint => PointAt(Center, Normal, Reference, Radius, StartAngle);
        public Point3D EndPoint => PointAt(Center, Normal, Reference, Radius, StartAngle + SweepAngle);
        public Point3D MiddlePoint => PointAt(Center, Normal, Reference, Radius, StartAngle + SweepAngle / 2);

        public void GetData(ref Point3D center, ref Vector3D normal, ref Vector3D reference, ref double radius, ref double startAngle, ref double sweepAngle)
        {
            // Every ref argument is overwritten and the incoming values are ignored.
            center = Center; normal = Normal; reference = Reference; radius = Radius; startAngle = StartAngle; sweepAngle = SweepAngle;
        }
    }
}
