/*
 * Offsets a chain of 2D segments, each by its own distance. The segments are turned into a
 * DalreLor VertexArray, oriented with Main.gVlOrientSet, and offset with Main.gVlSegmOffset.
 * Orientation can reorder or reverse segments, so offsets can first be remapped from the caller's
 * order to the oriented order by matching end points. Results come back as a segment list or as a
 * MaterialRegion built by appending one-segment regions. A missing offset list, a count mismatch,
 * an empty chain and a failed offset all throw.
 */
using DalreLor;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms
{
    /// <summary>
    /// Offsets each segment of an open or closed chain by its own distance, through the DalreLor
    /// library.
    /// </summary>
    public static class OffsetCalculator
    {
        /// <summary>
        /// An empty list yields null rather than an empty array.
        /// </summary>
        private static double[] ToDoubleArray(List<double> offsets)
        {
            if (offsets.Count == 0)
                return null;
            int size = offsets.Count();
            double[] cOffsets = new double[size];
            for (int i = 0; i < size; i++)
            {
                cOffsets[i] = offsets[i];
            }
            return cOffsets;
        }

        /// <summary>
        /// Lines and arcs become vertices at z = 0, with arcs keeping their bulge. Segments of any
        /// other type are passed over without an error, so the result can hold fewer vertices than
        /// there were segments. Empty input yields null.
        /// </summary>
        private static VertexArray ToVertexArray(IEnumerable<ISegment2D> segments)
        {
            if (segments.Count() == 0)
                return null;

            VertexArray vl = new VertexArray();
            foreach (var segment in segments)
            {
                Point3d p1 = new Point3d(segment.StartPoint.X, segment.StartPoint.Y, 0);
                Point3d p2 = new Point3d(segment.EndPoint.X, segment.EndPoint.Y, 0);
                if (segment is LineSegment2D)
                {
                    vl.append(new Vertex(p1, p2));
                }
                else if (segment is Arc2D)
                {
                    Arc2D arc = (Arc2D)segment;
                    vl.append(new Vertex(p1, p2, arc.Bulge));
                }
            }
            return vl;
        }
        /// <summary>
        /// In array order, a vertex whose bulge is exactly zero becomes a line segment and any
        /// other becomes an arc.
        /// </summary>
        private static List<ISegment2D> ToList(VertexArray vl)
        {
            List<ISegment2D> segments = new List<ISegment2D>();
            for (int i = 0; i < vl.len(); i++)
            {
                Vertex v = vl.getVertex(i);
                ISegment2D s;
                if (v.bulg == 0)
                {
                    s = new LineSegment2D(new Point2D(v.p1.x, v.p1.y), new Point2D(v.p2.x, v.p2.y));
                }
                else
                {
                    s = new Arc2D(new Point2D(v.p1.x, v.p1.y), new Point2D(v.p2.x, v.p2.y), v.bulg);
                }
                segments.Add(s);
            }
            return segments;
        }

        /// <summary>
        /// The region is grown from the first segment by appending one-segment regions in order; an
        /// empty array yields null.
        /// </summary>
        private static MaterialRegion ToMaterialRegion(VertexArray vl)
        {
            List<ISegment2D> segments = ToList(vl);
            if (segments.Count > 0)
            {
                var region = new MaterialRegion(segments[0]);
                for (int i = 1; i < segments.Count(); i++)
                {
                    region.Append(new MaterialRegion(segments[i]));
                }
                return region;
            }
            return null;
        }
        /// <summary>
        /// Uses the same distance for every segment, e.g. a four-segment region with offset 2 gives
        /// [2, 2, 2, 2]. Reordering is requested but leaves a uniform list unchanged.
        /// </summary>
        public static MaterialRegion CalculateOffset(MaterialRegion region, double offset)
        {
            var offsets = new List<double>();
            for(int i = 0, count = region.Count(); i < count; i++)
            {
                offsets.Add(offset);
            }
            return CalculateOffset(region, offsets, true);
        }

        /// <summary>
        /// Maps each offset from the caller's original order to the oriented order by matching
        /// end points, allowing reversed segments. An oriented segment with no match keeps an
        /// offset of zero, and duplicate segments all take the last match.
        /// </summary>
        private static double[] ReorderOffsets(VertexArray segments, VertexArray segmentsOrig, double[] offsets)
        {
            // The result is indexed by position in the oriented array and sized from the offsets,
            // whose count the caller has already checked against the segment count.
            double[] newOffsets = new double[offsets.Length];

            for (int i = 0; i < segments.len(); i++)
            {
                var segment = segments.getVertex(i);
                for (int j = 0; j < segmentsOrig.len(); j++)
                {
                    var segmentOrig = segmentsOrig.getVertex(j);
                    if ((segment.p1.Equals(segmentOrig.p1) && segment.p2.Equals(segmentOrig.p2))
                        || (segment.p1.Equals(segmentOrig.p2) && segment.p2.Equals(segmentOrig.p1)))
                    {
                        newOffsets[i] = offsets[j];
                    }
                }
            }
            return newOffsets;
        }

        private static VertexArray _CalculateOffset(IEnumerable<ISegment2D> segments, List<double> offsets, bool reorderOffset)
        {
            if (offsets == null)
            {
                throw new Exception("No offset list");
            }
            // This conversion runs before the count check. An empty offset list with an empty
            // chain therefore passes that check and is rejected below as "No vertex list".
            double[] offs = ToDoubleArray(offsets);
            if (segments.Count() != offsets.Count)
            {
                throw new Exception("Wrong offsets count");
            }
            VertexArray vl = ToVertexArray(segments);
            if (vl == null)
            {
                throw new Exception("No vertex list");
            }
            // A copy of the unoriented vertices is kept because ReorderOffsets matches against the
            // caller's original order.
            VertexArray vlOrig = new VertexArray(vl);
            // Orientation replaces vl via ref; after this, offsets given in the caller's order
            // only line up with vl once they are reordered.
            Main.gVlOrientSet(ref vl);
            if (reorderOffset)
            {
                offs = ReorderOffsets(vl, vlOrig, offs);
            }
            // On failure an exception is thrown, so the caller can tell a failed offset from a
            // zero one.
            bool result = Main.gVlSegmOffset(ref vl, offs);
            if (!result)
            {
                throw new Exception("Offset calculation failed");
            }

            return vl;
        }

        public static List<ISegment2D> CalculateOffset(List<ISegment2D> segments, List<double> offsets, bool reorderOffset)
        {
            VertexArray vl = _CalculateOffset(segments, offsets, reorderOffset);
            if (vl != null)
            {
                return ToList(vl);
            }
            return segments.Copy();
        }
        public static MaterialRegion CalculateOffset(MaterialRegion region, List<double> offsets, bool reorderOffset)
        {
            // The region itself is passed as the segment sequence, so its segment count must equal
            // the number of offsets.
            VertexArray vl = _CalculateOffset(region, offsets, reorderOffset);
            if (vl != null)
            {
                return ToMaterialRegion(vl);
            }
            return region.Copy();
        }
    }
}
