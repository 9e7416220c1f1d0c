/*
 * Represents 2D and 3D affine transforms as an origin plus one axis vector per dimension, which
 * are the translation and the columns of the linear part. Points are mapped to the origin plus the
 * axes weighted by their coordinates, while vectors skip the origin. The * operator maps the right
 * operand's origin and axes through the left one, so a*b applies b first. The factories build
 * translation, reflection, scaling and rotation, and a rotation about a centre is composed as
 * translate back, rotate, then translate to the origin. Inverted returns a new matrix, whereas
 * Invert and Transform(matrix) overwrite this instance through the private Set.
 */
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.NetMath
{
    /// <summary>
    /// 2次元のアフィン変換を、原点と2つの軸で定義します。点pは Origin + XAxis*p.X + YAxis*p.Y に移ります。
    /// </summary>
    [DataContract(Namespace = "")]
    public class Matrix2D
    {
        public Matrix2D(Point2D origin, Vector2D xAxis, Vector2D yAxis) { Origin = origin; XAxis = xAxis; YAxis = yAxis; }
        /// <summary>Y軸はX軸を反時計回りに90°回したものです。</summary>
        public Matrix2D(Point2D origin, Vector2D xAxis) : this(origin, xAxis, new Vector2D(-xAxis.Y, xAxis.X)) { }

        [DataMember] public Point2D Origin { get; private set; }
        [DataMember] public Vector2D XAxis { get; private set; }
        [DataMember] public Vector2D YAxis { get; private set; }

        public static Matrix2D Identity => new Matrix2D(Point2D.Origin, Vector2D.XAxis, Vector2D.YAxis);
        public static Matrix2D CreateTranslation(Vector2D v) => new Matrix2D(v.AsPoint(), Vector2D.XAxis, Vector2D.YAxis);
        /// <summary>
        /// Only the X axis is negated, so (3,4) maps to (−3,4), a mirror across the Y axis.
        /// </summary>
        public static Matrix2D CreateYReflection() => new Matrix2D(Point2D.Origin, Vector2D.XAxis.Negated(), Vector2D.YAxis);
        /// <summary>
        /// The angle is in radians. For π/2, XAxis becomes (0,1) and YAxis becomes (−1,0), so (1,0)
        /// maps to (0,1).
        /// </summary>
        public static Matrix2D CreateRotation(double angle) =>
            new Matrix2D(Point2D.Origin, new Vector2D(Math.Cos(angle), Math.Sin(angle)), new Vector2D(-Math.Sin(angle), Math.Cos(angle)));
        /// <summary>点centerを中心とする回転。</summary>
        public static Matrix2D CreateRotation(double angle, Point2D center) =>
            CreateTranslation(center.AsVector()) * CreateRotation(angle) * CreateTranslation(center.AsVector().Negated());
        /// <summary>全体座標を、原点と軸で与えられた座標系の座標へ移す行列。</summary>
        public static Matrix2D ToCoordinateSystem(Point2D origin, Vector2D xAxis, Vector2D yAxis) => new Matrix2D(origin, xAxis, yAxis).Inverted();

        public Matrix2D Copy() => new Matrix2D(Origin, XAxis, YAxis);
        /// <summary>
        /// Points include the Origin offset, while the vector overload on the next line applies
        /// only the axes, so translation does not move vectors.
        /// </summary>
        public Point2D Transform(Point2D p) => new Point2D(Origin.X + XAxis.X * p.X + YAxis.X * p.Y, Origin.Y + XAxis.Y * p.X + YAxis.Y * p.Y);
        public Vector2D Transform(Vector2D v) => new Vector2D(XAxis.X * v.X + YAxis.X * v.Y, XAxis.Y * v.X + YAxis.Y * v.Y);
        /// <summary>この変換の後に行列mを適用します。</summary>
        public void Transform(Matrix2D m) => Set(m * this);
        public Matrix2D Transformed(Matrix2D m) => m * this;
        public Matrix2D Inverted()
        {
            // The determinant is the 2D cross product of the axes and is zero when they are
            // parallel.
            double det = XAxis.X * YAxis.Y - YAxis.X * XAxis.Y;
            // Only a determinant smaller than 1e-300 in magnitude is rejected. Nearly singular
            // matrices are still inverted and produce very large entries.
            if (Math.Abs(det) < 1e-300) throw new InvalidOperationException("Matrix2D is singular.");
            // With XAxis (a,b) and YAxis (c,d), the inverse linear part has columns (d,−b)/det and
            // (−c,a)/det.
            var x = new Vector2D(YAxis.Y / det, -XAxis.Y / det);
            var y = new Vector2D(-YAxis.X / det, XAxis.X / det);
            // The new origin is the inverse linear part applied to Origin, then negated, so the
            // old origin maps to (0,0). A translation by (2,3) inverts to origin (−2,−3) with unit
            // axes.
            var o = new Point2D(-(x.X * Origin.X + y.X * Origin.Y), -(x.Y * Origin.X + y.Y * Origin.Y));
            return new Matrix2D(o, x, y);
        }
        public void Invert() => Set(Inverted());
        /// <summary>
        /// This compares with a fixed tolerance of 1e-10, using the point and vector tolerance
        /// comparisons.
        /// </summary>
        public bool IsEqualTo(Matrix2D other) => IsEqualTo(other, 1e-10);
        public bool IsEqualTo(Matrix2D other, double tolerance) => other != null &&
            Origin.Equals(other.Origin, tolerance) && XAxis.Equals(other.XAxis, tolerance) && YAxis.Equals(other.YAxis, tolerance);

        private void Set(Matrix2D m) { Origin = m.Origin; XAxis = m.XAxis; YAxis = m.YAxis; }

        /// <summary>a*b は先にb、次にaを適用します。</summary>
        public static Matrix2D operator *(Matrix2D a, Matrix2D b) => new Matrix2D(a.Transform(b.Origin), a.Transform(b.XAxis), a.Transform(b.YAxis));
        /// <summary>
        /// Two nulls are equal through ReferenceEquals. A single null gives false, because the type
        /// pattern in Equals(object) fails on null.
        /// </summary>
        public static bool operator ==(Matrix2D a, Matrix2D b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(Matrix2D a, Matrix2D b) => !(a == b);
        /// <summary>
        /// Equality uses the components' own ==. Use IsEqualTo for a comparison with a tolerance.
        /// </summary>
        public override bool Equals(object obj) => obj is Matrix2D m && Origin == m.Origin && XAxis == m.XAxis && YAxis == m.YAxis;
        public override int GetHashCode() => Origin.GetHashCode() ^ XAxis.GetHashCode() ^ YAxis.GetHashCode();
    }

    /// <summary>
    /// 3次元のアフィン変換を、原点と3つの軸で定義します。点pは Origin + XAxis*p.X + YAxis*p.Y + ZAxis*p.Z に移ります。
    /// </summary>
    public class Matrix3D
    {
        public Matrix3D(Point3D origin, Vector3D xAxis, Vector3D yAxis, Vector3D zAxis) { Origin = origin; XAxis = xAxis; YAxis = yAxis; ZAxis = zAxis; }

        public Point3D Origin { get; private set; }
        public Vector3D XAxis { get; private set; }
        public Vector3D YAxis { get; private set; }
        public Vector3D ZAxis { get; private set; }

        public static Matrix3D Identity => new Matrix3D(Point3D.Origin, Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis);
        public static Matrix3D CreateTranslation(Vector3D v) => new Matrix3D(v.AsPoint(), Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis);
        /// <summary>
        /// Scales uniformly about the origin and leaves no translation.
        /// </summary>
        public static Matrix3D CreateScaling(double s) => new Matrix3D(Point3D.Origin, Vector3D.XAxis * s, Vector3D.YAxis * s, Vector3D.ZAxis * s);
        public static Matrix3D CreateXRotation(double angle) => CreateRotation(angle, Vector3D.XAxis);
        /// <summary>原点を通る軸axisの周りの回転（右ねじの向きが正）。</summary>
        public static Matrix3D CreateRotation(double angle, Vector3D axis)
        {
            // The axis is normalised first, so any non-zero length gives the same rotation.
            var u = axis.Normalized();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            // This is Rodrigues' rotation formula. With u = Z and angle π/2, Rot(X) gives 0·X +
            // (Z×X)·1 + 0 = (0,1,0).
            Vector3D Rot(Vector3D v) => v * c + u.VectorProduct(v) * s + u * (u.ScalarProduct(v) * (1 - c));
            // The rotated basis vectors are exactly the columns of the rotation, which are the
            // axes this type stores.
            return new Matrix3D(Point3D.Origin, Rot(Vector3D.XAxis), Rot(Vector3D.YAxis), Rot(Vector3D.ZAxis));
        }
        /// <summary>点centerを通る軸axisの周りの回転。</summary>
        public static Matrix3D CreateRotation(double angle, Point3D center, Vector3D axis) =>
            CreateTranslation(center.AsVector()) * CreateRotation(angle, axis) * CreateTranslation(center.AsVector().Negated());
        /// <summary>全体座標を、原点と軸で与えられた座標系の座標へ移す行列。</summary>
        public static Matrix3D ToCoordinateSystem(Point3D origin, Vector3D xAxis, Vector3D yAxis, Vector3D zAxis) =>
            new Matrix3D(origin, xAxis, yAxis, zAxis).Inverted();

        public Matrix3D Copy() => new Matrix3D(Origin, XAxis, YAxis, ZAxis);
        /// <summary>
        /// Adds Origin to the linear part, which matches the 2D point transform.
        /// </summary>
        public Point3D Transform(Point3D p) => (Origin.AsVector() + Transform(p.AsVector())).AsPoint();
        public Vector3D Transform(Vector3D v) => XAxis * v.X + YAxis * v.Y + ZAxis * v.Z;
        /// <summary>この変換の後に行列mを適用します。</summary>
        public void Transform(Matrix3D m) => Set(m * this);
        public Matrix3D Transformed(Matrix3D m) => m * this;
        public Matrix3D Inverted()
        {
            // 軸を列とする行列の逆行列は、余因子（外積）を行とする行列を行列式で割ったものです。
            Vector3D r0 = YAxis.VectorProduct(ZAxis), r1 = ZAxis.VectorProduct(XAxis), r2 = XAxis.VectorProduct(YAxis);
            // The triple product X·(Y×Z) is the determinant and is zero when the three axes are
            // coplanar.
            double det = XAxis.ScalarProduct(r0);
            if (Math.Abs(det) < 1e-300) throw new InvalidOperationException("Matrix3D is singular.");
            // After division the cross products are the rows of the inverse. For the identity, r0
            // = Y×Z = X and det = 1.
            r0 /= det; r1 /= det; r2 /= det;
            // The rows are transposed into columns because Matrix3D stores its axes as columns.
            var x = new Vector3D(r0.X, r1.X, r2.X);
            var y = new Vector3D(r0.Y, r1.Y, r2.Y);
            var z = new Vector3D(r0.Z, r1.Z, r2.Z);
            var o = Origin.AsVector();
            // Each component of the new origin is minus one row of the inverse dotted with Origin,
            // so the old origin maps to (0,0,0).
            return new Matrix3D(new Point3D(-r0.ScalarProduct(o), -r1.ScalarProduct(o), -r2.ScalarProduct(o)), x, y, z);
        }
        public void Invert() => Set(Inverted());
        public bool IsEqualTo(Matrix3D other, double tolerance) => other != null && Origin.Equals(other.Origin, tolerance) &&
            XAxis.Equals(other.XAxis, tolerance) && YAxis.Equals(other.YAxis, tolerance) && ZAxis.Equals(other.ZAxis, tolerance);

        /// <summary>
        /// Overwrites all four components from m. Invert and Transform(matrix) both rely on this.
        /// </summary>
        private void Set(Matrix3D m) { Origin = m.Origin; XAxis = m.XAxis; YAxis = m.YAxis; ZAxis = m.ZAxis; }

        /// <summary>a*b は先にb、次にaを適用します。</summary>
        public static Matrix3D operator *(Matrix3D a, Matrix3D b) =>
            new Matrix3D(a.Transform(b.Origin), a.Transform(b.XAxis), a.Transform(b.YAxis), a.Transform(b.ZAxis));
        /// <summary>
        /// Behaves like the 2D operator: two nulls are equal, and one null alone is not.
        /// </summary>
        public static bool operator ==(Matrix3D a, Matrix3D b) => ReferenceEquals(a, b) || (!(a is null) && a.Equals(b));
        public static bool operator !=(Matrix3D a, Matrix3D b) => !(a == b);
        public override bool Equals(object obj) => obj is Matrix3D m && Origin == m.Origin && XAxis == m.XAxis && YAxis == m.YAxis && ZAxis == m.ZAxis;
        public override int GetHashCode() => Origin.GetHashCode() ^ XAxis.GetHashCode() ^ YAxis.GetHashCode() ^ ZAxis.GetHashCode();
    }
}
