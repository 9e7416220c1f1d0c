/*
 * Wraps a graph of edges, vertices and generations built from one kind of input, either regions,
 * planar surfaces or bars, each through its own constructor. IsEqual rejects on count mismatches
 * and then runs CheckCollinearity in both directions. CheckCollinearity uses FindCorrespondingEdge
 * to pair edges by vertex indices. IsExternalBar and IsOverlapping test a bar's route against edge
 * segments within a 1e-6 tolerance.
 */
using JetBrains.Annotations;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static PRIBEREN.Model.Algorithms.TopologyAnalysis;

namespace PRIBEREN.Model.Algorithms.Topology
{
    using Region3D = PRIBEREN.Model.Geometry.Region3D;
    public class TopologicalModel
    {

        /// <summary>
        /// Only Regions is set here, so Surfaces and Bars stay null. TopologicalModelMap relies on
        /// a null Surfaces to reject targets that were not built from surfaces.
        /// </summary>
        public TopologicalModel([NotNull]List<Region3D> regions, [NotNull]List<GraphEdge> edges, [NotNull]List<GraphVertex> vertices, [NotNull]List<Generation> generations, bool isInverted)
        {
            Regions = regions;

            Edges = edges;
            Vertices = vertices;
            Generations = generations;
            IsInverted = isInverted;
        }

        public TopologicalModel([NotNull]List<IPlanarSurface> surfaces, [NotNull]List<GraphEdge> edges, [NotNull]List<GraphVertex> vertices, [NotNull]List<Generation> generations, bool isInverted)
        {
            Surfaces = surfaces;

            Edges = edges;
            Vertices = vertices;
            Generations = generations;
            IsInverted = isInverted;
        }

        public TopologicalModel([NotNull]List<IBar> bars, [NotNull]List<GraphEdge> edges, [NotNull]List<GraphVertex> vertices, [NotNull]List<Generation> generations, bool isInverted)
        {
            Bars = bars;

            Edges = edges;
            Vertices = vertices;
            Generations = generations;
            IsInverted = isInverted;
        }

        internal IReadOnlyList<GraphEdge> Edges { get; }
        internal IReadOnlyList<GraphVertex> Vertices { get; }
        internal IReadOnlyList<Generation> Generations { get; }
        internal IReadOnlyList<IBar> Bars { get; }
        internal IReadOnlyList<IPlanarSurface> Surfaces { get; }
        internal IReadOnlyList<Region3D> Regions { get; }

        /// <summary>
        /// TopologicalModelMap XORs this flag across two models to decide whether to reverse the
        /// axes it builds.
        /// </summary>
        internal bool IsInverted { get; }

        /// <summary>
        /// Comparison is structural and index-based. Vertex i is compared with vertex i, and
        /// generation i with generation i, so both graphs must share one vertex numbering.
        /// Positions are never compared directly.
        /// </summary>
        public bool IsEqual([NotNull]TopologicalModel other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (Vertices.Count != other.Vertices.Count) return false;
            if (Generations.Count != other.Generations.Count) return false;
            for (int i = 0; i < Generations.Count; i++)
            {
                if (Generations[i].vertexIndices.Count != other.Generations[i].vertexIndices.Count) return false;
            }
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (Vertices[i].adjacentEdges.Count != other.Vertices[i].adjacentEdges.Count) return false;
            }

            // Run both ways so that a bar split in either model must also pair up collinearly in
            // the other model.
            if (!CheckCollinearity(this, other)) return false;
            if (!CheckCollinearity(other, this)) return false;
             
            return true;
        }

        /// <summary>
        /// At each vertex, edges are grouped by their non-null bar. One edge passes and more than
        /// two fail. Exactly two edges must each map, by index pair, to edges in second that are
        /// collinear within 1e-6. For example, a bar split at vertex 5 into edges 2-5 and 5-8 needs
        /// matching edges in second that lie on one line.
        /// </summary>
        private static bool CheckCollinearity(TopologicalModel first, TopologicalModel second)
        {
            foreach (var vertex in first.Vertices)
            {
                foreach (var group in vertex.adjacentEdges.GroupBy(e => e.referencedBar))
                {
                    if (group.Key == null) continue;
                    var edges = group.ToList();

                    if (edges.Count <= 1) continue;
                    if (edges.Count > 2) return false;
                    var matching = FindCorrespondingEdge(edges.First(), second.Edges);
                    var matching2 = FindCorrespondingEdge(edges.Last(), second.Edges);

                    if (matching == null || matching2 == null) return false;
                    if (!matching.AsLineSegment().IsCollinearTo(matching2.AsLineSegment(), 1e-6))
                        return false;
                }
            }

            return true;
        }

        [CanBeNull]
        private static GraphEdge FindCorrespondingEdge(GraphEdge edge, IReadOnlyList<GraphEdge> other)
        {
            return other.FirstOrDefault(e =>
                e.startIndex == edge.startIndex && e.endIndex == edge.endIndex ||
                e.startIndex == edge.endIndex && e.endIndex == edge.startIndex);
        }


        /// <summary>
        /// True when at least one edge that references the bar, or that is collinear with and
        /// overlaps its route, is not internal. False if no edge qualifies.
        /// </summary>
        public bool IsExternalBar(IBar bar)
        {
            return Edges.Where(e => e.referencedBar == bar || IsOverlapping(e.AsLineSegment(), bar.Route.AsLineSegment())).Any(e => !e.isInternalEdge);
        }

        /// <summary>
        /// Both tests are required, so collinear segments that do not overlap do not count.
        /// </summary>
        internal static bool IsOverlapping(LineSegment3D line1, LineSegment3D line2)
        {
            return line1.IsCollinearTo(line2, 1e-6) && line1.OverlapWith(line2, 1e-6);
        }

        [Conditional("DEBUG")]
        public void Dump(string message)
        {
            foreach (var g in Generations)
            {
                var s = g.vertexIndices.Select(x => x.ToString()).Aggregate((x, y) => x + " " + y);
            }
        }
    }
}
