/*
 * Defines value types for 2D and 3D geometry: points, free vectors, and a 3D vector kept at unit
 * length. Points and vectors convert into each other with AsVector and AsPoint, and the difference
 * of two points is a vector. Transforms are handed to the matrix's Transform. 2D types widen
 * implicitly to 3D with Z = 0 and narrow explicitly by dropping Z. Each type has two kinds of
 * equality: exact per-component equality, which backs ==, Equals and GetHashCode, and a tolerance
 * overload that compares the Euclidean length of the difference.
 */
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.NetMath
{
    /// <summary>
    /// 2次元の点を定義します。
    /// </summary>
    [DataContract(Namespace = "")]
    public struct Point2D : IEquatable<Point2D>
    {
        internal const double Tolerance = 1e-6;

        public Point2D(double x, double y) { X = x; Y = y; }

        [DataMember] public double X { get; set; }
        [DataMember] public double Y { get; set; }

        public static Point2D Origin => new Point2D(0, 0);

        /// <summary>
        /// Averages each coordinate, so (0, 0) and (2, 4) give (1, 2).
        /// </summary>
        public static Point2D Middle(Point2D p1, Point2D p2) => new Point2D((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);

        public Vector2D AsVector() => new Vector2D(X, Y);
        public double DistanceTo(Point2D other) => VectorTo(other).Length;
        public Vector2D VectorTo(Point2D other) => new Vector2D(other.X - X, other.Y - Y);
        public Point2D Moved(Vector2D v) => new Point2D(X + v.X, Y + v.Y);
        public Point2D Transformed(Matrix2D m) => m.Transform(this);
        /// <summary>
        /// The tolerance is a radius: (0, 0) and (0.6, 0.8) are 1 apart, so they match for any
        /// tolerance of 1 or more. Points that match this way can still have different hash codes,
        /// because GetHashCode follows only the exact Equals.
        /// </summary>
        public bool Equals(Point2D other, double tolerance) => DistanceTo(other) <= tolerance;
        public bool Equals(Point2D other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Point2D p && Equals(p);
        /// <summary>
        /// Multiplication binds tighter than ^, so this is (hash of X * 397) XOR hash of Y.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();
        public override string ToString() => $"({X}, {Y})";

        public static Point2D operator +(Point2D p, Vector2D v) => p.Moved(v);
        public static bool operator ==(Point2D a, Point2D b) => a.Equals(b);
        public static bool operator !=(Point2D a, Point2D b) => !a.Equals(b);
        /// <summary>
        /// Widening sets Z to 0, and the explicit conversion back drops Z, so a round trip from 3D
        /// loses any nonzero Z.
        /// </summary>
        public static implicit operator Point3D(Point2D p) => new Point3D(p.X, p.Y, 0);
        public static explicit operator Point2D(Point3D p) => new Point2D(p.X, p.Y);
    }

    /// <summary>
    /// 3次元の点を定義します。
    /// </summary>
    public struct Point3D : IEquatable<Point3D>
    {
        /// <summary>
        /// The two-argument form places the point in the Z = 0 plane.
        /// </summary>
        public Point3D(double x, double y) : this(x, y, 0) { }
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>無効な点（すべての座標がNaN）。</summary>
        public static Point3D Null => new Point3D(double.NaN, double.NaN, double.NaN);
        public static Point3D Origin => new Point3D(0, 0, 0);

        /// <summary>
        /// Any NaN coordinate counts, not only the all-NaN value that Null returns.
        /// </summary>
        public bool IsNull() => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);
        public Vector3D AsVector() => new Vector3D(X, Y, Z);
        public Point2D ToPoint2D() => new Point2D(X, Y);
        public double DistanceTo(Point3D other) => VectorTo(other).Length;
        /// <summary>距離の2乗。</summary>
        public double QDistanceTo(Point3D other) { var v = VectorTo(other); return v.ScalarProduct(v); }
        public Vector3D VectorTo(Point3D other) => new Vector3D(other.X - X, other.Y - Y, other.Z - Z);
        public Point3D Moved(Vector3D v) => new Point3D(X + v.X, Y + v.Y, Z + v.Z);
        public Point3D Transformed(Matrix3D m) => m.Transform(this);
        /// <summary>
        /// Overwrites this struct in place. Called on a struct returned by a property, or on a
        /// readonly field, it changes only a copy.
        /// </summary>
        public void Transform(Matrix3D m) { this = m.Transform(this); }
        public bool Equals(Point3D other, double tolerance) => DistanceTo(other) <= tolerance;
        /// <summary>
        /// double.Equals treats NaN as equal to NaN, so Null == Null is true, while Point2D's ==
        /// comparison would be false for NaN. Use IsNull to test for the invalid point.
        /// </summary>
        public bool Equals(Point3D other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
        public override bool Equals(object obj) => obj is Point3D p && Equals(p);
        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        public override string ToString() => $"({X}, {Y}, {Z})";

        /// <summary>
        /// Gives the vector from p2 to p1: (3, 1, 0) - (1, 1, 0) = (2, 0, 0).
        /// </summary>
        public static Vector3D operator -(Point3D p1, Point3D p2) => p2.VectorTo(p1);
        public static Point3D operator +(Point3D p, Vector3D v) => p.Moved(v);
        public static Point3D operator -(Point3D p, Vector3D v) => new Point3D(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static bool operator ==(Point3D a, Point3D b) => a.Equals(b);
        public static bool operator !=(Point3D a, Point3D b) => !a.Equals(b);
    }

    /// <summary>
    /// 2次元のベクトルを定義します。
    /// </summary>
    [DataContract(Namespace = "")]
    public struct Vector2D : IEquatable<Vector2D>
    {
        public Vector2D(double x, double y) { X = x; Y = y; }

        [DataMember] public double X { get; set; }
        [DataMember] public double Y { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y);

        public static Vector2D XAxis => new Vector2D(1, 0);
        public static Vector2D YAxis => new Vector2D(0, 1);

        /// <summary>X軸からの角度 (-π..π]。</summary>
        public double Angle() => Math.Atan2(Y, X);
        /// <summary>他のベクトルまでの反時計回りを正とする角度 (-π..π]。</summary>
        public double AngleTo(Vector2D other) => SignedAngleTo(other);
        /// <summary>他のベクトルまでの反時計回りを正とする角度 (-π..π]。</summary>
        public double SignedAngleTo(Vector2D other) => Math.Atan2(X * other.Y - Y * other.X, ScalarProduct(other));
        public Point2D AsPoint() => new Point2D(X, Y);
        /// <summary>
        /// Compares the length of the difference vector, so the tolerance is a radius around this
        /// vector's tip.
        /// </summary>
        public bool Equals(Vector2D other, double tolerance) => (this - other).Length <= tolerance;
        public bool Equals(Vector2D other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2D v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();
        public override string ToString() => $"({X}, {Y})";
        /// <summary>
        /// The cross-product magnitude divided by both lengths is the sine of the angle between the
        /// vectors. Opposite directions therefore count as parallel. For (1, 0) and (-2, 0.001) the
        /// cross product is 0.001, the length product is about 2, and the ratio is about 0.0005.
        /// </summary>
        public bool IsParallelTo(Vector2D other, double tolerance)
        {
            double l = Length * other.Length;
            // The l > 0 check makes a zero-length vector never parallel to anything and avoids
            // dividing by zero.
            return l > 0 && Math.Abs(X * other.Y - Y * other.X) / l <= tolerance;
        }
        public Vector2D Negated() => new Vector2D(-X, -Y);
        /// <summary>
        /// A zero vector is returned unchanged, so the result is not always of length 1.
        /// </summary>
        public Vector2D Normalized() { double l = Length; return l == 0 ? this : new Vector2D(X / l, Y / l); }
        public double ScalarProduct(Vector2D other) => X * other.X + Y * other.Y;
        public Vector2D Transformed(Matrix2D m) => m.Transform(this);

        public static Vector2D operator *(Vector2D v, double d) => new Vector2D(v.X * d, v.Y * d);
        public static Vector2D operator *(double d, Vector2D v) => v * d;
        /// <summary>
        /// No check for d = 0; dividing by zero gives infinite or NaN components.
        /// </summary>
        public static Vector2D operator /(Vector2D v, double d) => new Vector2D(v.X / d, v.Y / d);
        public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);
        public static Vector2D operator -(Vector2D a, Vector2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);
        public static bool operator ==(Vector2D a, Vector2D b) => a.Equals(b);
        public static bool operator !=(Vector2D a, Vector2D b) => !a.Equals(b);
        /// <summary>
        /// Lets a 2D vector be passed wherever a Vector3D is expected, with Z = 0.
        /// </summary>
        public static implicit operator Vector3D(Vector2D v) => new Vector3D(v.X, v.Y, 0);
        public static explicit operator Vector2D(Vector3D v) => new Vector2D(v.X, v.Y);
    }

    /// <summary>
    /// 3次元のベクトルを定義します。
    /// </summary>
    public struct Vector3D : IEquatable<Vector3D>
    {
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// Null here is the zero vector, unlike Point3D.Null, which is all NaN.
        /// </summary>
        public static Vector3D Null => new Vector3D(0, 0, 0);
        public static Vector3D XAxis => new Vector3D(1, 0, 0);
        public static Vector3D YAxis => new Vector3D(0, 1, 0);
        public static Vector3D ZAxis => new Vector3D(0, 0, 1);

        /// <summary>
        /// Normalizes through the UnitVector3D constructor; a length of 1e-12 or less becomes (0,
        /// 0, 0).
        /// </summary>
        public UnitVector3D AsUnitVector() => new UnitVector3D(X, Y, Z);
        public Point3D AsPoint() => new Point3D(X, Y, Z);
        /// <summary>他のベクトルとのなす角 [0..π]。</summary>
        public double AngleTo(Vector3D other) => Math.Atan2(VectorProduct(other).Length, ScalarProduct(other));
        /// <summary>
        /// 参照ベクトルの向きから見て反時計回りを正とする、他のベクトルまでの角度 (-π..π]。
        /// </summary>
        public double SignedAngleTo(Vector3D other, Vector3D reference)
        {
            // Atan2 of the cross-product length and the dot product gives the unsigned angle,
            // which stays accurate near 0 and π.
            var cross = VectorProduct(other);
            double angle = Math.Atan2(cross.Length, ScalarProduct(other));
            // The sign comes from which side of the reference the cross product points to. X to Y
            // with reference Z gives +π/2, and with reference -Z gives -π/2. When the cross
            // product is zero or perpendicular to the reference, the angle stays positive.
            return cross.ScalarProduct(reference) < 0 ? -angle : angle;
        }
        public bool Equals(Vector3D other, double tolerance) => (this - other).Length <= tolerance;
        public bool Equals(Vector3D other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
        public override bool Equals(object obj) => obj is Vector3D v && Equals(v);
        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        public override string ToString() => $"({X}, {Y}, {Z})";
        public Vector3D Negated() => new Vector3D(-X, -Y, -Z);
        /// <summary>
        /// A zero vector comes back as is rather than dividing by 0.
        /// </summary>
        public Vector3D Normalized() { double l = Length; return l == 0 ? this : this / l; }
        public double ScalarProduct(Vector3D other) => X * other.X + Y * other.Y + Z * other.Z;
        /// <summary>
        /// Right-handed cross product: XAxis × YAxis = ZAxis, and swapping the operands negates the
        /// result.
        /// </summary>
        public Vector3D VectorProduct(Vector3D o) => new Vector3D(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public Vector3D Transformed(Matrix3D m) => m.Transform(this);

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator *(Vector3D v, double d) => new Vector3D(v.X * d, v.Y * d, v.Z * d);
        public static Vector3D operator *(double d, Vector3D v) => v * d;
        public static Vector3D operator /(Vector3D v, double d) => new Vector3D(v.X / d, v.Y / d, v.Z / d);
        public static bool operator ==(Vector3D a, Vector3D b) => a.Equals(b);
        public static bool operator !=(Vector3D a, Vector3D b) => !a.Equals(b);
    }

    /// <summary>
    /// 長さ1の3次元ベクトルを定義します。長さがほぼ0（1e-12以下）から作られたものはInvalid (0,0,0) です。
    /// </summary>
    public struct UnitVector3D : IEquatable<UnitVector3D>
    {
        /// <summary>
        /// Scales the input to length 1, so (3, 0, 4) is stored as (0.6, 0, 0.8).
        /// </summary>
        public UnitVector3D(double x, double y, double z)
        {
            double l = Math.Sqrt(x * x + y * y + z * z);
            // Written as !(l > 1e-12) so that a NaN length, for which every comparison is false,
            // also yields the (0, 0, 0) value.
            if (!(l > 1e-12)) { X = Y = Z = 0; }
            else { X = x / l; Y = y / l; Z = z / l; }
        }

        /// <summary>
        /// Get-only, so only the constructor sets the components; Negate can still replace the
        /// whole struct.
        /// </summary>
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>
        /// Invalid is the only zero-length value this type can hold; exact Equals against it tells
        /// whether a construction collapsed.
        /// </summary>
        public static UnitVector3D Invalid => new UnitVector3D(0, 0, 0);

        public Vector3D AsVector() => new Vector3D(X, Y, Z);
        /// <summary>
        /// Works like the tolerance Equals of Vector3D, applied to the normalized components.
        /// </summary>
        public bool Equals(UnitVector3D other, double roughness) => (AsVector() - other.AsVector()).Length <= roughness;
        public bool Equals(UnitVector3D other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
        public override bool Equals(object obj) => obj is UnitVector3D v && Equals(v);
        /// <summary>
        /// Hashes the same components that Equals compares, so exactly equal values share a hash.
        /// </summary>
        public override int GetHashCode() => AsVector().GetHashCode();
        public override string ToString() => AsVector().ToString();
        /// <summary>同じ向きまたは逆向きならtrue。</summary>
        public bool IsParallel(UnitVector3D other, double tolerance) => AsVector().VectorProduct(other.AsVector()).Length <= tolerance;
        /// <summary>他のベクトルとのなす角 [0..π]。</summary>
        public double AngleTo(Vector3D other) => AsVector().AngleTo(other);
        /// <summary>
        /// Goes through the constructor again, so Invalid stays Invalid.
        /// </summary>
        public UnitVector3D Negated() => new UnitVector3D(-X, -Y, -Z);
        /// <summary>
        /// Replaces this value in place; as with Point3D.Transform, calling it on a copy leaves the
        /// original unchanged.
        /// </summary>
        public void Negate() { this = Negated(); }
        public double ScalarProduct(Vector3D other) => AsVector().ScalarProduct(other);
        public double SignedAngleTo(Vector3D other, Vector3D reference) => AsVector().SignedAngleTo(other, reference);
        /// <summary>
        /// Normalizes again after the transform, so any scaling in the matrix is dropped. A
        /// transform that shrinks the vector to length 1e-12 or less yields Invalid.
        /// </summary>
        public UnitVector3D Transformed(Matrix3D m) => m.Transform(AsVector()).AsUnitVector();
        /// <summary>
        /// The cross product is normalized, so a parallel or zero operand gives Invalid instead of
        /// a short vector.
        /// </summary>
        public UnitVector3D VectorProduct(Vector3D other) => AsVector().VectorProduct(other).AsUnitVector();

        /// <summary>
        /// Scaling leaves the unit type, because the result no longer has length 1.
        /// </summary>
        public static Vector3D operator *(UnitVector3D u, double d) => u.AsVector() * d;
        public static Vector3D operator *(double d, UnitVector3D u) => u.AsVector() * d;
        public static bool operator ==(UnitVector3D a, UnitVector3D b) => a.Equals(b);
        public static bool operator !=(UnitVector3D a, UnitVector3D b) => !a.Equals(b);
        /// <summary>
        /// There is only an implicit conversion to Vector3D; going back requires AsUnitVector,
        /// which normalizes.
        /// </summary>
        public static implicit operator Vector3D(UnitVector3D u) => u.AsVector();
    }
}
