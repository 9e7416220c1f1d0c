/*
 * Describes a plane by a root point and a unit normal, and an infinite line by a point and a
 * normalised direction. Distances are measured along the normal or through a cross product with a
 * unit vector. The internal helper picks a perpendicular vector and builds a matrix into a plane's
 * local frame. Polygon3D uses that matrix to flatten points into XY.
 */
using System;

namespace PRIBEREN.NetMath
{
    /// <summary>
    /// 基点と法線で平面を定義します。
    /// </summary>
    public class Plane
    {
        public Plane(Point3D rootPoint, UnitVector3D normal) { RootPoint = rootPoint; Normal = normal.AsVector(); }

        public Point3D RootPoint { get; }
        /// <summary>単位長の法線。</summary>
        public Vector3D Normal { get; }

        /// <summary>3点を通る平面。法線は (p2-p1)×(p3-p1) の向きです。</summary>
        public static Plane FromPoints(Point3D p1, Point3D p2, Point3D p3) =>
            new Plane(p1, p1.VectorTo(p2).VectorProduct(p1.VectorTo(p3)).AsUnitVector());

        /// <summary>
        /// The distance is positive on the side the normal points to. It is a true distance only
        /// because Normal has unit length.
        /// </summary>
        public double SignedDistanceTo(Point3D p) => RootPoint.VectorTo(p).ScalarProduct(Normal);
        public double AbsoluteDistanceTo(Point3D p) => Math.Abs(SignedDistanceTo(p));
        /// <summary>
        /// Moves the point back along the normal by its signed distance, which leaves it on the
        /// plane.
        /// </summary>
        public Point3D Project(Point3D p) => p.Moved(Normal * -SignedDistanceTo(p));

        /// <summary>基点とは別の、平面上の点（基点から単位距離）。</summary>
        public Point3D PointOnPlane() => RootPoint.Moved(Helper.AnyPerpendicular(Normal));

        /// <summary>法線の向きを問わず、同じ平面ならtrue。</summary>
        public bool IsGeometricallyEqualTo(Plane other, double tolerance) => other != null &&
            Normal.VectorProduct(other.Normal).Length <= tolerance && AbsoluteDistanceTo(other.RootPoint) <= tolerance;
    }

    /// <summary>2点を通る3次元の直線。</summary>
    public class Line3D
    {
        public Line3D(Point3D p1, Point3D p2) { Point = p1; Direction = p1.VectorTo(p2).Normalized(); }
        public Point3D Point { get; }
        public Vector3D Direction { get; }
        /// <summary>
        /// With a unit direction, the cross product's length is the perpendicular distance to the
        /// line. The Length == 0 branch falls back to the distance from Point.
        /// </summary>
        public double DistanceTo(Point3D p) => Direction.Length == 0 ? Point.DistanceTo(p) : Point.VectorTo(p).VectorProduct(Direction).Length;
    }

    internal static class Helper
    {
        /// <summary>vに垂直な単位ベクトル。</summary>
        internal static Vector3D AnyPerpendicular(Vector3D v)
        {
            // Picks the basis axis with the smallest absolute component, which is the one least
            // parallel to v. For v = (0,0,1) that is X, and Z×X = (0,1,0).
            var a = Math.Abs(v.X) <= Math.Abs(v.Y) && Math.Abs(v.X) <= Math.Abs(v.Z) ? Vector3D.XAxis
                : Math.Abs(v.Y) <= Math.Abs(v.Z) ? Vector3D.YAxis : Vector3D.ZAxis;
            return v.VectorProduct(a).Normalized();
        }

        /// <summary>法線に垂直な平面の座標系（Zが法線）へ移す行列。</summary>
        internal static Matrix3D ToPlaneSystem(Point3D origin, Vector3D normal)
        {
            var z = normal.Normalized();
            var x = AnyPerpendicular(z);
            // The frame x, z×x, z is right-handed. Its inverse maps points to local coordinates
            // whose Z is the offset along the normal.
            return Matrix3D.ToCoordinateSystem(origin, x, z.VectorProduct(x), z);
        }
    }
}
