// Stand-in for the Autodesk Inventor API: transient geometry (points, vectors, matrices, planes, lines, arcs, boxes) doing their maths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public class Point
    {
        public Point(double x = 0, double y = 0, double z = 0) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point Copy() => new Point(X, Y, Z);

        public double DistanceTo(Point Point) => VectorTo(Point).Length;

        public bool IsEqualTo(Point Point, double Tolerance = 1e-8) => DistanceTo(Point) <= Tolerance;

        /// <summary>Moves the point by the matrix (columns are the axes, column 4 the translation).</summary>
        public void TransformBy(Matrix Matrix)
        {
            var m = Matrix.M;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3];
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3];
            double z = m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3];
            X = x; Y = y; Z = z;
        }

        public void TranslateBy(Vector Vector) { X += Vector.X; Y += Vector.Y; Z += Vector.Z; }

        public Vector VectorTo(Point Point) => new Vector(Point.X - X, Point.Y - Y, Point.Z - Z);
    }

    public class Vector
    {
        public Vector(double x = 0, double y = 0, double z = 0) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public UnitVector AsUnitVector() => new UnitVector(X, Y, Z);

        public Vector CrossProduct(Vector Vector) => new Vector(Y * Vector.Z - Z * Vector.Y, Z * Vector.X - X * Vector.Z, X * Vector.Y - Y * Vector.X);

        public double DotProduct(Vector Vector) => X * Vector.X + Y * Vector.Y + Z * Vector.Z;

        public void Normalize()
        {
            double l = Length;
            if (l == 0) throw new InvalidOperationException("A zero vector has no direction.");
            X /= l; Y /= l; Z /= l;
        }

        public void ScaleBy(double Scale) { X *= Scale; Y *= Scale; Z *= Scale; }

        public void TransformBy(Matrix Matrix)
        {
            var m = Matrix.M;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z;
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z;
            double z = m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z;
            X = x; Y = y; Z = z;
        }
    }

    /// <summary>A direction: always of length one.</summary>
    public class UnitVector
    {
        public UnitVector(double x = 1, double y = 0, double z = 0)
        {
            double l = Math.Sqrt(x * x + y * y + z * z);
            if (l == 0) throw new ArgumentException("A zero vector has no direction.");
            X = x / l; Y = y / l; Z = z / l;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Vector AsVector() => new Vector(X, Y, Z);

        public UnitVector Copy() => new UnitVector(X, Y, Z);

        public UnitVector CrossProduct(UnitVector UnitVector) => AsVector().CrossProduct(UnitVector.AsVector()).AsUnitVector();

        public double DotProduct(UnitVector UnitVector) => X * UnitVector.X + Y * UnitVector.Y + Z * UnitVector.Z;

        public bool IsParallelTo(UnitVector UnitVector, double Tolerance = 1e-8) => Math.Abs(Math.Abs(DotProduct(UnitVector)) - 1) <= Tolerance;

        internal UnitVector Transformed(Matrix m)
        {
            var v = AsVector();
            v.TransformBy(m);
            return v.AsUnitVector();
        }

        /// <summary>Turned about the axis by the angle (right hand).</summary>
        internal UnitVector Rotated(UnitVector axis, double angle)
        {
            var v = AsVector();
            var k = axis.AsVector();
            var kxv = k.CrossProduct(v);
            double c = Math.Cos(angle), s = Math.Sin(angle), kv = k.DotProduct(v) * (1 - c);
            return new UnitVector(v.X * c + kxv.X * s + k.X * kv, v.Y * c + kxv.Y * s + k.Y * kv, v.Z * c + kxv.Z * s + k.Z * kv);
        }
    }

    /// <summary>A 4x4 transformation: columns 1 to 3 are the axes, column 4 the translation.</summary>
    public class Matrix
    {
        internal double[,] M = new double[4, 4];

        public Matrix() => SetToIdentity();

        public void SetToIdentity()
        {
            M = new double[4, 4];
            for (int i = 0; i < 4; i++) M[i, i] = 1;
        }

        public Matrix Copy() => new Matrix { M = (double[,])M.Clone() };

        public Vector Translation => new Vector(M[0, 3], M[1, 3], M[2, 3]);

        public void SetTranslation(Vector Translation, bool ResetRotation = false)
        {
            if (ResetRotation) SetToIdentity();
            M[0, 3] = Translation.X; M[1, 3] = Translation.Y; M[2, 3] = Translation.Z;
        }

        public void SetCoordinateSystem(Point Origin, Vector XAxis, Vector YAxis, Vector ZAxis)
        {
            SetToIdentity();
            var axes = new[] { XAxis, YAxis, ZAxis };
            for (int c = 0; c < 3; c++) { M[0, c] = axes[c].X; M[1, c] = axes[c].Y; M[2, c] = axes[c].Z; }
            M[0, 3] = Origin.X; M[1, 3] = Origin.Y; M[2, 3] = Origin.Z;
        }

        public void GetCoordinateSystem(out Point Origin, out Vector XAxis, out Vector YAxis, out Vector ZAxis)
        {
            Origin = new Point(M[0, 3], M[1, 3], M[2, 3]);
            XAxis = new Vector(M[0, 0], M[1, 0], M[2, 0]);
            YAxis = new Vector(M[0, 1], M[1, 1], M[2, 1]);
            ZAxis = new Vector(M[0, 2], M[1, 2], M[2, 2]);
        }

        /// <summary>Applies the given matrix after this one: this = Matrix * this.</summary>
        public void TransformBy(Matrix Matrix) => M = Multiply(Matrix.M, M);

        public void Invert()
        {
            int n = 4;
            var a = (double[,])M.Clone();
            var inv = new double[n, n];
            for (int i = 0; i < n; i++) inv[i, i] = 1;
            for (int c = 0; c < n; c++)
            {
                int p = c;
                for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-15) throw new InvalidOperationException("The matrix cannot be inverted.");
                for (int k = 0; k < n; k++) { (a[c, k], a[p, k]) = (a[p, k], a[c, k]); (inv[c, k], inv[p, k]) = (inv[p, k], inv[c, k]); }
                double d = a[c, c];
                for (int k = 0; k < n; k++) { a[c, k] /= d; inv[c, k] /= d; }
                for (int r = 0; r < n; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c];
                    for (int k = 0; k < n; k++) { a[r, k] -= f * a[c, k]; inv[r, k] -= f * inv[c, k]; }
                }
            }
            M = inv;
        }

        internal static double[,] Multiply(double[,] a, double[,] b)
        {
            int n = a.GetLength(0);
            var r = new double[n, n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    for (int k = 0; k < n; k++)
                        r[i, j] += a[i, k] * b[k, j];
            return r;
        }
    }

    public class Point2d
    {
        public Point2d(double x = 0, double y = 0) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }

        public Point2d Copy() => new Point2d(X, Y);

        public double DistanceTo(Point2d Point) => Math.Sqrt((Point.X - X) * (Point.X - X) + (Point.Y - Y) * (Point.Y - Y));

        public void TransformBy(Matrix2d Matrix)
        {
            var m = Matrix.M;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2];
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2];
            X = x; Y = y;
        }
    }

    public class Vector2d
    {
        public Vector2d(double x = 0, double y = 0) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>A 3x3 transformation of the plane: columns 1 and 2 are the axes, column 3 the translation.</summary>
    public class Matrix2d
    {
        internal double[,] M = new double[3, 3];

        public Matrix2d() { for (int i = 0; i < 3; i++) M[i, i] = 1; }

        public void set_Cell(int Row, int Column, double Value) => M[Row - 1, Column - 1] = Value;

        public void SetCoordinateSystem(Point2d Origin, Vector2d XAxis, Vector2d YAxis)
        {
            M = new double[,] { { XAxis.X, YAxis.X, Origin.X }, { XAxis.Y, YAxis.Y, Origin.Y }, { 0, 0, 1 } };
        }

        public void GetCoordinateSystem(out Point2d Origin, out Vector2d XAxis, out Vector2d YAxis)
        {
            Origin = new Point2d(M[0, 2], M[1, 2]);
            XAxis = new Vector2d(M[0, 0], M[1, 0]);
            YAxis = new Vector2d(M[0, 1], M[1, 1]);
        }

        /// <summary>The rotation about the center that turns one direction into the other.</summary>
        public void SetToRotateTo(Vector2d FromVector, Vector2d ToVector, Point2d Center = null)
        {
            double a = Math.Atan2(ToVector.Y, ToVector.X) - Math.Atan2(FromVector.Y, FromVector.X);
            double c = Math.Cos(a), s = Math.Sin(a), cx = Center?.X ?? 0, cy = Center?.Y ?? 0;
            M = new double[,] { { c, -s, cx - c * cx + s * cy }, { s, c, cy - s * cx - c * cy }, { 0, 0, 1 } };
        }

        /// <summary>Applies the given matrix after this one: this = Matrix * this.</summary>
        public void TransformBy(Matrix2d Matrix) => M = Inventor.Matrix.Multiply(Matrix.M, M);
    }

    public class Plane
    {
        public Plane(Point rootPoint, UnitVector normal) { RootPoint = rootPoint; Normal = normal; }

        public Point RootPoint { get; }
        public UnitVector Normal { get; }

        public IndexedBool2 IsCoplanarTo => new IndexedBool2((p, tol) =>
        {
            var other = (Plane)p;
            double t = tol == null ? 1e-8 : Convert.ToDouble(tol);
            return Normal.IsParallelTo(other.Normal, t) && Math.Abs(DistanceTo(other.RootPoint)) <= t;
        });

        public IndexedBool2 IsPerpendicularTo => new IndexedBool2((p, tol) =>
            Math.Abs(Normal.DotProduct(((Plane)p).Normal)) <= (tol == null ? 1e-8 : Convert.ToDouble(tol)));

        /// <summary>Distance of the point from the plane (not signed).</summary>
        public double DistanceTo(Point Point) => Math.Abs(RootPoint.VectorTo(Point).DotProduct(Normal.AsVector()));

        internal Plane Transformed(Matrix m)
        {
            var p = RootPoint.Copy();
            p.TransformBy(m);
            return new Plane(p, Normal.Transformed(m));
        }
    }

    public class Line
    {
        public Line(Point rootPoint, UnitVector direction) { RootPoint = rootPoint; Direction = direction; }

        public Point RootPoint { get; }
        public UnitVector Direction { get; }

        public double DistanceTo(Point Point) => RootPoint.VectorTo(Point).CrossProduct(Direction.AsVector()).Length;
    }

    public class LineSegment
    {
        public LineSegment(Point startPoint, Point endPoint) { StartPoint = startPoint; EndPoint = endPoint; }

        public Point StartPoint { get; }
        public Point EndPoint { get; }
        public Point MidPoint => new Point((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2, (StartPoint.Z + EndPoint.Z) / 2);
        public UnitVector Direction => StartPoint.VectorTo(EndPoint).AsUnitVector();
    }

    public class Arc3d
    {
        public Arc3d(Point center, UnitVector normal, UnitVector referenceVector, double radius, double startAngle, double sweepAngle)
        {
            Center = center; Normal = normal; ReferenceVector = referenceVector; Radius = radius; StartAngle = startAngle; SweepAngle = sweepAngle;
        }

        public Point Center { get; }
        public UnitVector Normal { get; }
        public UnitVector ReferenceVector { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double SweepAngle { get; }

        public void GetArcData(ref double[] Center, ref double[] AxisVector, ref double[] RefVector, out double Radius, out double StartAngle, out double SweepAngle)
        {
            Center = new[] { this.Center.X, this.Center.Y, this.Center.Z };
            AxisVector = new[] { Normal.X, Normal.Y, Normal.Z };
            RefVector = new[] { ReferenceVector.X, ReferenceVector.Y, ReferenceVector.Z };
            Radius = this.Radius; StartAngle = this.StartAngle; SweepAngle = this.SweepAngle;
        }
    }

    public class Arc2d
    {
        public Arc2d(Point2d center, double radius, double startAngle, double sweepAngle) { Center = center; Radius = radius; StartAngle = startAngle; SweepAngle = sweepAngle; }

        public Point2d Center { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double SweepAngle { get; }

        public void GetArcData(ref double[] Center, out double Radius, out double StartAngle, out double SweepAngle)
        {
            Center = new[] { this.Center.X, this.Center.Y };
            Radius = this.Radius; StartAngle = this.StartAngle; SweepAngle = this.SweepAngle;
        }
    }

    public class Cylinder
    {
        public Cylinder(Point basePoint, UnitVector axisVector, double radius) { BasePoint = basePoint; AxisVector = axisVector; Radius = radius; }

        public Point BasePoint { get; }
        public UnitVector AxisVector { get; }
        public double Radius { get; }
    }

    public class Box
    {
        public Box(Point minPoint = null, Point maxPoint = null) { MinPoint = minPoint ?? new Point(); MaxPoint = maxPoint ?? new Point(); }

        public Point MinPoint { get; set; }
        public Point MaxPoint { get; set; }

        public Box Copy() => new Box(MinPoint.Copy(), MaxPoint.Copy());

        public void Extend(Point Point)
        {
            MinPoint = new Point(Math.Min(MinPoint.X, Point.X), Math.Min(MinPoint.Y, Point.Y), Math.Min(MinPoint.Z, Point.Z));
            MaxPoint = new Point(Math.Max(MaxPoint.X, Point.X), Math.Max(MaxPoint.Y, Point.Y), Math.Max(MaxPoint.Z, Point.Z));
        }

        public bool Contains(Point Point) => Point.X >= MinPoint.X && Point.X <= MaxPoint.X && Point.Y >= MinPoint.Y && Point.Y <= MaxPoint.Y && Point.Z >= MinPoint.Z && Point.Z <= MaxPoint.Z;

        internal static Box Of(IEnumerable<Point> points)
        {
            var l = points.ToList();
            if (l.Count == 0) return new Box();
            return new Box(new Point(l.Min(p => p.X), l.Min(p => p.Y), l.Min(p => p.Z)), new Point(l.Max(p => p.X), l.Max(p => p.Y), l.Max(p => p.Z)));
        }

        internal static Box Union(IEnumerable<Box> boxes) => Of(boxes.SelectMany(b => new[] { b.MinPoint, b.MaxPoint }));

        internal Box Transformed(Matrix m)
            => Of(new[] { MinPoint.X, MaxPoint.X }.SelectMany(x => new[] { MinPoint.Y, MaxPoint.Y }.SelectMany(y => new[] { MinPoint.Z, MaxPoint.Z }
                .Select(z => { var p = new Point(x, y, z); p.TransformBy(m); return p; }))));
    }

    public class Box2d
    {
        public Box2d(Point2d minPoint = null, Point2d maxPoint = null) { MinPoint = minPoint ?? new Point2d(); MaxPoint = maxPoint ?? new Point2d(); }

        public Point2d MinPoint { get; set; }
        public Point2d MaxPoint { get; set; }
    }

    /// <summary>Creates the transient geometry objects.</summary>
    public class TransientGeometry
    {
        public Point CreatePoint(double XCoord = 0, double YCoord = 0, double ZCoord = 0) => new Point(XCoord, YCoord, ZCoord);
        public Point2d CreatePoint2d(double XCoord = 0, double YCoord = 0) => new Point2d(XCoord, YCoord);
        public Vector CreateVector(double XCoord = 0, double YCoord = 0, double ZCoord = 0) => new Vector(XCoord, YCoord, ZCoord);
        public Vector2d CreateVector2d(double XCoord = 0, double YCoord = 0) => new Vector2d(XCoord, YCoord);
        public UnitVector CreateUnitVector(double XCoord = 1, double YCoord = 0, double ZCoord = 0) => new UnitVector(XCoord, YCoord, ZCoord);
        public Matrix CreateMatrix() => new Matrix();
        public Matrix2d CreateMatrix2d() => new Matrix2d();
        public Box CreateBox() => new Box();
        public Plane CreatePlane(Point RootPoint, Vector Normal) => new Plane(RootPoint.Copy(), Normal.AsUnitVector());
        public Line CreateLine(Point RootPoint, Vector Direction) => new Line(RootPoint.Copy(), Direction.AsUnitVector());
        public LineSegment CreateLineSegment(Point StartPoint, Point EndPoint) => new LineSegment(StartPoint.Copy(), EndPoint.Copy());

        public Arc3d CreateArc3d(Point Center, UnitVector Normal, UnitVector ReferenceVector, double Radius, double StartAngle, double SweepAngle)
            => new Arc3d(Center.Copy(), Normal, ReferenceVector, Radius, StartAngle, SweepAngle);

        /// <summary>The points where a line meets a plane (the curves and surfaces the stand-in knows).</summary>
        public ObjectsEnumerator CurveSurfaceIntersection(object Curve, object Surface, object Tolerance = null)
        {
            // Any surface other than a plane, and any curve other than a line or a line segment,
            // throws ArgumentException from Geo in this stub, unlike Inventor, which intersects
            // general curves and surfaces.
            var plane = Geo.PlaneOf(Surface);
            Point root; UnitVector dir; bool bounded = false; Point end = null;
            if (Curve is LineSegment seg) { root = seg.StartPoint; dir = seg.Direction; bounded = true; end = seg.EndPoint; }
            else { var line = Geo.LineOf(Curve); root = line.RootPoint; dir = line.Direction; }
            double denom = dir.DotProduct(plane.Normal);
            if (Math.Abs(denom) < 1e-12) return new ObjectsEnumerator(new object[0]);
            double t = root.VectorTo(plane.RootPoint).DotProduct(plane.Normal.AsVector()) / denom;
            if (bounded && (t < -1e-9 || t > root.DistanceTo(end) + 1e-9)) return new ObjectsEnumerator(new object[0]);
            return new ObjectsEnumerator(new object[] { new Point(root.X + dir.X * t, root.Y + dir.Y * t, root.Z + dir.Z * t) });
        }
    }

    /// <summary>Reads the geometry of the entities that work features and sketches are built on.</summary>
    internal static class Geo
    {
        public static Point PointOf(object o)
        {
            switch (o)
            {
                case Point p: return p.Copy();
                case WorkPoint w: return w.Point.Copy();
                case Vertex v: return v.Point.Copy();
                case SketchPoint s: return s.Geometry3d;
                default: throw new ArgumentException("No point can be read from " + o?.GetType().Name + ".");
            }
        }

        public static Line LineOf(object o)
        {
            switch (o)
            {
                case Line l: return l;
                case WorkAxis a: return a.Line;
                case LineSegment s: return new Line(s.StartPoint, s.Direction);
                case Edge e: return new Line(e.StartVertex.Point, e.StartVertex.Point.VectorTo(e.StopVertex.Point).AsUnitVector());
                case SketchLine s: var g = s.Geometry3d; return new Line(g.StartPoint, g.Direction);
                default: throw new ArgumentException("No line can be read from " + o?.GetType().Name + ".");
            }
        }

        public static UnitVector DirectionOf(object o) => o is UnitVector u ? u : o is Vector v ? v.AsUnitVector() : LineOf(o).Direction;

        public static Plane PlaneOf(object o)
        {
            switch (o)
            {
                case Plane p: return p;
                case WorkPlane w: return w.Plane;
                case Face f when f.Geometry is Plane fp: return fp;
                default: throw new ArgumentException("No plane can be read from " + o?.GetType().Name + ".");
            }
        }

        public static UnitVector AnyPerpendicular(UnitVector n)
            => (Math.Abs(n.X) < 0.9 ? new UnitVector(1, 0, 0) : new UnitVector(0, 1, 0)).CrossProduct(n);

        /// <summary>The origin and axes of a planar entity: a work plane's own, else the plane's root point and any axes in it.</summary>
        public static void PositionOf(object planar, out Point origin, out UnitVector x, out UnitVector y)
        {
            if (planar is WorkPlane wp)
            {
                wp.GetPosition(out origin, out x, out y);
                return;
            }
            var plane = PlaneOf(planar);
            origin = plane.RootPoint.Copy();
            x = AnyPerpendicular(plane.Normal);
            y = plane.Normal.CrossProduct(x);
        }
    }
}
