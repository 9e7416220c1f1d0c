/*
 * Grows axis-aligned bounding boxes by widening Min and Max with each added point, box or polygon.
 * Every Add changes the box in place and returns it, so calls can be chained. The extension
 * methods rely on the same pattern to pass one box through a sequence of bounded shapes. An empty
 * box keeps Min at +∞ and Max at −∞, so the first point added sets both corners.
 */
using System;
using System.Collections.Generic;

namespace PRIBEREN.NetMath
{
    /// <summary>2次元の境界ボックス。空のときMinは+∞、Maxは-∞です。</summary>
    public class BBox2D
    {
        public Point2D Min { get; private set; } = new Point2D(double.PositiveInfinity, double.PositiveInfinity);
        public Point2D Max { get; private set; } = new Point2D(double.NegativeInfinity, double.NegativeInfinity);
        /// <summary>
        /// The clamp makes an empty box (Max.X − Min.X = −∞) report 0. A box holding only the point
        /// (1,2) also has Width 0.
        /// </summary>
        public double Width => Math.Max(0, Max.X - Min.X);
        public double Height => Math.Max(0, Max.Y - Min.Y);
        public double Area => Width * Height;

        public BBox2D Add(Point2D p)
        {
            Min = new Point2D(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y));
            Max = new Point2D(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y));
            return this;
        }
        public BBox2D Add(BBox2D other)
        {
            // The Min.X <= Max.X test skips an empty box. Its infinite corners would otherwise
            // push this box out to ±∞. A null box is ignored as well.
            if (other != null && other.Min.X <= other.Max.X) { Add(other.Min); Add(other.Max); }
            return this;
        }
        public BBox2D Add(Polygon2D polygon)
        {
            // Each vertex goes through Add(Point2D), so a polygon with no points leaves the box
            // unchanged.
            foreach (var p in polygon.GetPoints()) Add(p);
            return this;
        }
    }

    /// <summary>3次元の境界ボックス。</summary>
    public class BBox3D
    {
        public Point3D Min { get; private set; } = new Point3D(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
        public Point3D Max { get; private set; } = new Point3D(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity);

        public BBox3D Add(Point3D p)
        {
            Min = new Point3D(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3D(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
            return this;
        }
        /// <summary>
        /// Bounds are inclusive. On an empty box every comparison fails because Min is +∞, so no
        /// point is contained.
        /// </summary>
        public bool Contains(Point3D p) => p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
    }

    /// <summary>線分（有界な図形）の列に対する拡張メソッド。</summary>
    public static class SegmentExtensions
    {
        /// <summary>すべての図形を境界ボックスに含めます。</summary>
        public static BBox2D ExtendBBox(this IEnumerable<IBounded2D> items, BBox2D bbox)
        {
            // The box each item returns is passed on to the next item. Items may therefore either
            // change the box in place or hand back a different one.
            foreach (var s in items) bbox = s.ExtendBBox(bbox);
            return bbox;
        }
        /// <summary>各線分のコピーからなるリスト。</summary>
        public static List<ISegment2D> Copy(this IEnumerable<ISegment2D> segments)
        {
            var result = new List<ISegment2D>();
            // Order is kept, and each element's own Copy decides what the copy shares with the
            // original.
            foreach (var s in segments) result.Add(s.Copy());
            return result;
        }
    }
}
