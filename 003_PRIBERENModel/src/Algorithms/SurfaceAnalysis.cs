/*
 * Describes how a set of 3D line segments connect, taken either from an element's bars or from
 * planar surface edges. The result is a list of nodes, one per distinct segment end point. Each
 * node counts, within a tolerance, how many segments end at it and how many pass through it.
 * IsTopologySimilar compares two such lists only by how many nodes share each pair of counts,
 * ignoring positions.
 */
using PRIBEREN.Model.Algorithms.Topology;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms
{
    public static class SurfaceAnalysis
    {
        private static List<Node3D> GetTopology(IEnumerable<ISegment3D> lineSegments, double tolerance)
        {
            // Distinct end points are gathered with Point3D's own equality, not with the tolerance
            // used for counting below.
            var nodes = new HashSet<Point3D>();
            foreach (var lSegment in lineSegments)
            {
                nodes.Add(lSegment.StartPoint);
                nodes.Add(lSegment.EndPoint);
            }
            var node3DList = new List<Node3D>();
            foreach (var node in nodes)
            {
                Node3D newNode = new Node3D(node);
                foreach (var lSegment in lineSegments)
                {
                    // A segment ending at the point counts as incoming; otherwise, a segment
                    // containing it counts as continuous. For A-B and B-C, B gets 2 incoming; for
                    // A-C with B lying on it, B gets 1 continuous.
                    if (node.Equals(lSegment.StartPoint, tolerance) || node.Equals(lSegment.EndPoint, tolerance))
                        newNode.IncomingAxisCount++;
                    else if (lSegment.Contains(newNode.Position, tolerance))
                        newNode.ContinuousAxisCount++;
                }
                node3DList.Add(newNode);
            }
            return node3DList;
        }

        public static List<Node3D> GetTopology(IElement element, double tolerance = 1e-07)
        {
            List<ISegment3D> lineSegments = new List<ISegment3D>();
            foreach (var bar in element.Bars)
            {
                // Each bar contributes its route as one straight segment.
                lineSegments.Add(bar.Route.AsLineSegment());
            }
            return GetTopology(lineSegments, tolerance);
        }

        public static List<Node3D> GetTopology(IEnumerable<IPlanarSurface> surfaces, double tolerance = 1e-07)
        {
            // Adjacent surfaces share edges, so an edge is kept only if it is not geometrically
            // equal, within tolerance, to any segment already kept.
            bool HasSegment(List<ISegment3D> data, LineSegment3D lSegment)
            {
                foreach (var item in data)
                {
                    if (lSegment.GeometryEquals(item as LineSegment3D, tolerance))
                    {
                        return true;
                    }
                }
                return false;
            }
            var lineSegments = new List<ISegment3D>();
            foreach (var surface in surfaces)
            {
                foreach (LineSegment3D lSegment in surface.Geometry.GetSegments())
                {
                    if (lSegment != null)
                    {
                        if (!HasSegment(lineSegments, lSegment))
                        {
                            lineSegments.Add(lSegment);
                        }
                    }
                }
            }

            return GetTopology(lineSegments, tolerance);
        }

        public static bool IsTopologySimilar(List<Node3D> topology1, List<Node3D> topology2)
        {
            if (topology1.Count != topology2.Count)
                return false;

            // SortedDictionary keeps keys in the same order in both maps, so SequenceEqual
            // compares them key by key; e.g. nodes (1,0), (2,0), (1,0) give {(1,0): 2, (2,0): 1}.
            var sumMap1 = new SortedDictionary<Tuple<int, int>, int>();
            var sumMap2 = new SortedDictionary<Tuple<int, int>, int>();

            foreach (var node in topology1)
            {
                var key = Tuple.Create(node.IncomingAxisCount, node.ContinuousAxisCount);
                int currentCount;
                if (sumMap1.TryGetValue(key, out currentCount))
                    sumMap1[key]++;
                else
                    sumMap1.Add(key, 1);
            }
            foreach (var node in topology2)
            {
                var key = Tuple.Create(node.IncomingAxisCount, node.ContinuousAxisCount);
                int currentCount;
                if (sumMap2.TryGetValue(key, out currentCount))
                    sumMap2[key]++;
                else
                    sumMap2.Add(key, 1);
            }
            // The result is true only when both maps hold the same count pairs with the same
            // number of nodes for each.
            return sumMap1.SequenceEqual(sumMap2);
        }
    }
}
