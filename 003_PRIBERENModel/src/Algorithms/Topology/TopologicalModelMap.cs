/*
 * Matches a base topology to a surface-based target topology that uses the same vertex numbering,
 * producing an axis for each bar and a planar surface for each panel. The constructor runs its
 * steps in order. CreateBarEdgeMap pairs each bar-referencing base edge with a target edge by
 * vertex indices, MergeEdges turns each bar's paired edges into one Axis, and
 * CreatePanelSurfaceMap matches faces by their vertex-index sets. Any mismatch found along the way
 * throws during construction.
 */
using JetBrains.Annotations;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;
using static PRIBEREN.Model.Algorithms.TopologyAnalysis;

namespace PRIBEREN.Model.Algorithms.Topology
{
    public class TopologicalModelMap
    {
        private readonly TopologicalModel _BaseTopology;
        private readonly TopologicalModel _TargetTopology;
        private readonly bool _InvertAxes;

        public TopologicalModelMap(TopologicalModel baseTopology, TopologicalModel targetTopology)
        {
            // Surfaces is set only by the surface constructor of TopologicalModel, and
            // CreatePanelSurfaceMap indexes into it.
            if (targetTopology.Surfaces == null) throw new InvalidOperationException("target model must be based on surfaces");
            
            _BaseTopology = baseTopology;
            _TargetTopology = targetTopology;
            // Axes are reversed only when exactly one of the two models is inverted. When both are
            // inverted, there is no reversal.
            _InvertAxes = baseTopology.IsInverted ^ targetTopology.IsInverted;

            EdgeMap = CreateBarEdgeMap();
            // MergeEdges reads EdgeMap, so EdgeMap has to be built first.
            BarAxisMap = MergeEdges(EdgeMap, _InvertAxes);
            PanelSurfaceMap = CreatePanelSurfaceMap();
        }

        public Dictionary<IBar, Axis> BarAxisMap { get; }
        public Dictionary<IPanel, IPlanarSurface> PanelSurfaceMap { get; }

        private Dictionary<IBar, Tuple<List<GraphEdge>, List<GraphEdge>>> EdgeMap { get; }


        /// <summary>
        /// Linear search by index pair in either direction. It throws rather than returning null
        /// when nothing matches.
        /// </summary>
        private static GraphEdge FindEdge(GraphEdge edge, IReadOnlyCollection<GraphEdge> otherEdges)
        {
            var pair = (edge.startIndex, edge.endIndex);
            foreach (var other in otherEdges)
            {
                var pair2 = (other.startIndex, other.endIndex);
                if (pair == pair2 || pair == (pair2.endIndex, pair2.startIndex))
                    return other;
            }
            throw new Exception("No corresponding edge");
        }
        private Dictionary<IBar, Tuple<List<GraphEdge>, List<GraphEdge>>> CreateBarEdgeMap()
        {
            var map = new Dictionary<IBar, Tuple<List<GraphEdge>, List<GraphEdge>>>();
            // Matched edges are removed from this working copy, so each target edge pairs with at
            // most one base edge.
            var otherEdges = _TargetTopology.Edges.ToList();
            foreach (var edge in _BaseTopology.Edges)
            {
                if (edge.referencedBar == null) continue;
                var q = FindEdge(edge, otherEdges);
                otherEdges.Remove(q);
                // Both lists grow in step, so index i of the base list and index i of the target
                // list always hold a matched pair.
                if (!map.TryGetValue(edge.referencedBar, out var value))
                {
                    value = Tuple.Create(new List<GraphEdge> { edge }, new List<GraphEdge> { q });
                    map.Add(edge.referencedBar, value);
                }
                else
                {
                    var (first, second) = value;
                    first.Add(edge);
                    second.Add(q);
                }
            }

            return map;
        }

        private Dictionary<IPanel, IPlanarSurface> CreatePanelSurfaceMap()
        {
            // Zip pairs surface IDs with panel references by position and stops at the shorter
            // list.
            var panelToSurfaceId = _BaseTopology.Edges.SelectMany(e =>
                    e.surfaceIDs.Zip(e.panelRefs, (id, panel) => Tuple.Create(id, panel)))
                .ToList();

            var surfaceIdToPanel = new Dictionary<int, IPanel>();
            foreach (var mapping in panelToSurfaceId)
            {
                var (surfaceId, panel) = mapping;
                if (!surfaceIdToPanel.TryGetValue(surfaceId, out var value))
                {
                    surfaceIdToPanel.Add(surfaceId, panel);
                }
                else
                {
                    // A surface ID that appears on several edges must name the same panel instance
                    // each time. A different reference throws.
                    if (!ReferenceEquals(value, panel))
                        throw new Exception("wrong mapping of panels and surfaceIds");
                }
            }

            var srcGeometry = GetFaceGeometry(_BaseTopology);
            var dstGeometry = GetFaceGeometry(_TargetTopology);

            if (srcGeometry.Count != dstGeometry.Count)
                throw new Exception("mismatching surface count");

            var result = new Dictionary<IPanel, IPlanarSurface>();

            foreach (var entry in srcGeometry)
            {
                var key = entry.Key;
                var (surfaceId, edges) = entry.Value;
                // Faces are matched only by their vertex-index key, not by coordinates.
                dstGeometry.TryGetValue(key, out var matchingSurface);
                if (matchingSurface == null) throw new Exception("no matching surface found");

                var (surfaceId2, matEdges) = matchingSurface;

                // The target's surface ID is used as an index into its Surfaces list. The
                // surfaceIdToPanel indexer throws if that ID never received a panel, and Add
                // throws if one panel maps to two faces.
                result.Add(surfaceIdToPanel[surfaceId], _TargetTopology.Surfaces[surfaceId2]);
            }


            return result;
        }

        [NotNull]
        private static Dictionary<string, Tuple<int, List<GraphEdge>>> GetFaceGeometry([NotNull] TopologicalModel model)
        {
            var map = new Dictionary<int, List<GraphEdge>>();
            foreach (var edge in model.Edges)
            {
                foreach (var id in edge.surfaceIDs)
                {
                    if (map.TryGetValue(id, out var value))
                    {
                        value.Add(edge);
                    }
                    else
                    {
                        var l = new List<GraphEdge> { edge };
                        map.Add(id, l);
                    }
                }
            }

            var result = new Dictionary<string, Tuple<int, List<GraphEdge>>>();
            foreach (var edge in map)
            {
                var vertexIds = new List<int>(edge.Value.SelectMany(e => new[] { e.startIndex, e.endIndex }).Distinct());
                vertexIds.Sort();
                var key = vertexIds.Select(id => id.ToString()).Aggregate((x, y) => x + "," + y);
                result.Add(key, Tuple.Create(edge.Key, edge.Value));
            }

            return result;
        }

        /// <summary>
        /// For each bar, the ends of its edge chain are found by vertex index in both models. The
        /// axis runs between the target points, ordered by invertAxes, and its direction comes from
        /// the normals of the neighbouring faces.
        /// </summary>
        private static Dictionary<IBar, Axis> MergeEdges(Dictionary<IBar, Tuple<List<GraphEdge>, List<GraphEdge>>> barMap, bool invertAxes)
        {
            var result = new Dictionary<IBar, Axis>();
            foreach (var barInfo in barMap)
            {
                var (bar, (baseEdges, targetEdges)) = (barInfo.Key, barInfo.Value);

                var p1 = FindUniquePoints(baseEdges);
                // Picks the unique points that compare equal, using ==, to the route's start and
                // end. First throws if none matches.
                var first = p1.First(pair => pair.Value == bar.Route.Start).Key;
                var second = p1.First(pair => pair.Value == bar.Route.End).Key;

                var p2 = FindUniquePoints(targetEdges);
                if (!p2.ContainsKey(first) || !p2.ContainsKey(second))
                    throw new Exception("edges don't match");

                var normals = targetEdges.SelectMany(e => e.surfaceNormals).Distinct(VectorComparer.Default).ToList();

                // With a single normal, First and Last are the same vector, so the sum is twice it
                // and normalises back to it. With two normals, the result is their bisector:
                // (0,0,1) and (1,0,0) give about (0.707,0,0.707).
                if (normals.Count == 0 || normals.Count > 2)
                    throw new Exception("only two neighbouring faces allowed");

                var sum = normals.First().AsVector() + normals.Last().AsVector();
                var axis = invertAxes
                    ? new Axis(p2[second], p2[first], sum.AsUnitVector())
                    : new Axis(p2[first], p2[second], sum.AsUnitVector());
                result.Add(bar, axis);
            }
            return result;
        }

        /// <summary>
        /// Toggles each vertex index, so an index seen twice is removed. Shared joints cancel and
        /// the ends of a chain remain: edges 4-7 and 7-9 leave {4, 9}. An index seen three times
        /// would reappear.
        /// </summary>
        private static Dictionary<int, Point3D> FindUniquePoints([NotNull] List<GraphEdge> edges)
        {
            var set = new Dictionary<int, Point3D>();
            foreach (var edge in edges)
            {
                foreach (var tuple in GetPoints(edge))
                {
                    if (set.ContainsKey(tuple.Key))
                        set.Remove(tuple.Key);
                    else
                        set.Add(tuple.Key, tuple.Value);
                }
            }
            return set;
        }

        /// <summary>
        /// Yields the start point and then the end point, each with its vertex index.
        /// </summary>
        private static IEnumerable<KeyValuePair<int, Point3D>> GetPoints([NotNull] GraphEdge edge)
        {
            yield return new KeyValuePair<int, Point3D>(edge.startIndex, edge.start);
            yield return new KeyValuePair<int, Point3D>(edge.endIndex, edge.end);
        }
    }
}
