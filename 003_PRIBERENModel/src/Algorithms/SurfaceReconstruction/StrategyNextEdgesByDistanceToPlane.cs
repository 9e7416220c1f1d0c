/*
 * Supplies the candidate next edges for a loop walk. These are the active edges from the node to
 * active neighbours lying within tolerance of the plane, excluding the edge the walk arrived on.
 * SearchForLoop calls it at every step and then picks among the results by angle.
 */
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.NetMath;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.SurfaceReconstruction {
	internal class StrategyNextEdgesByDistanceToPlane : IStrategyNextEdges {

		private readonly double _TolerancePointInPlane;

		public StrategyNextEdgesByDistanceToPlane(double tolerancePointInPlane) {
			_TolerancePointInPlane = tolerancePointInPlane;
		}

		public List<EdgeVector> GetPossibleEdges(Map map, Node node, EdgeVector excludeEdge, Plane plane) {
			// The initial capacity is one below the neighbour count, because the incoming edge is
			// excluded.
			var neighborCount = node.Neighbours.Count() - 1;
			var edgesInPlane = new List<EdgeVector>(neighborCount);

			void collectEdgesInPlane(EdgeVector edge) {
				// Edges are deduplicated by ID, since a neighbour listed twice would yield the
				// same edges again.
				if (!edgesInPlane.Any((item) => item.ID == edge.ID)) {
					edgesInPlane.Add(edge);
				}
			}

			foreach (var neighbor in node.Neighbours) {
				if (neighbor.Active && Functions.IsInPlane(plane, neighbor.CommonNode, _TolerancePointInPlane)) {
					foreach (var edge in map.GetEdges(node, neighbor)) {
						if (edge.Active && edge.ID != excludeEdge.ID) {
							if (edge.CommonEdge.Type == EdgeType.Line) {
								collectEdgesInPlane(edge);
							}
							else if (edge.CommonEdge.Type == EdgeType.Arc) {
								// For an arc, having its far end in the plane is not enough; its
								// middle point must lie in the plane too, otherwise the arc bends
								// out of it.
								if (Functions.IsInPlane(plane, edge.Arc3D.MiddlePoint, _TolerancePointInPlane)) {
									collectEdgesInPlane(edge);
								}
							}
						}
					}
				}
			}

			return edgesInPlane;
		}
	}
}
