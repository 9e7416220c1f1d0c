/*
 * Finds closed planar loops in a graph of line and arc edges. It walks from a start node along
 * edges that stay in one plane, taking at each step the edge with the smallest turning angle,
 * until the walk returns to the start. GetLoops drives the search: it prunes nodes with fewer than
 * two active neighbours, builds planes from arcs or from pairs of edges at each start node, and
 * calls SearchForLoop, which asks the next-edges strategy for the in-plane candidates. Once a node
 * has served as a start it is deactivated together with its edges. Nodes with collinear edges are
 * deferred and retried in further passes while new loops keep appearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.SurfaceReconstruction {
	public partial class LoopFinderVapa {

		private static readonly Degree _Degree0 = new Degree(0);
		private static readonly Degree _Degree360 = new Degree(360);


		/// <summary>
		/// in [mm]
		/// </summary>
		private static double _ToleranceCollinearity = 0;

		/// <summary>
		/// in [mm]
		/// </summary>
		internal double TolerancePointInPlane { private get; set; }

		private readonly Map _Map;
		/// <summary>
		/// This is the node the current walk began from. SearchForLoop closes a loop when it
		/// reaches this node again.
		/// </summary>
		private Node CurrentStartNode;
		private IStrategyNextEdges _StrategyNextEdges;

		public LoopFinderVapa(Map map, double toleranceCollinearity, double tolerancePointInPlane, NextEdgesStrategyType nextEdgesStrategyType) {
			_Map = map ?? throw new ArgumentNullException();
			// The collinearity tolerance is a static field, so each new instance overwrites the
			// value used by every instance and by the static HasNoCollinearity.
			_ToleranceCollinearity = toleranceCollinearity;
			TolerancePointInPlane = tolerancePointInPlane;
			CheckTolerance();

			_NextEdgesStrategy = nextEdgesStrategyType;
			// DistanceToPlane is the only strategy handled; any other value throws.
			if (NextEdgesStrategyType.DistanceToPlane == _NextEdgesStrategy) {
				_StrategyNextEdges = new StrategyNextEdgesByDistanceToPlane(TolerancePointInPlane);
			}
			else {
				throw new InvalidOperationException("Missing case. Programmer's mistake.");
			}
		}

		private NextEdgesStrategyType _NextEdgesStrategy;

		public CommonLoops GetLoops() {
			// Pruning first removes dangling chains so that no search starts or runs into a dead
			// branch.
			DeactivateUselessNodes();
			var loops = new CommonLoops();
			var nodes = new List<Node>(_Map.Nodes);

			var skipNodes = new List<Node>();
			bool hasNewLoops;
			do {
				hasNewLoops = false;

				foreach (var nodeI in nodes) {
					CurrentStartNode = nodeI;
					// A node with a collinear pair of active edges of the same type is deferred,
					// not searched, in this pass.
					var hasNoCoLiNeArIty = HasNoCollinearity(in _Map, in nodeI);
					if (!hasNoCoLiNeArIty) {
						skipNodes.Add(nodeI);
					}
					if (nodeI.Active && hasNoCoLiNeArIty) {
						var allNeighbours = GetUniqueNodes(nodeI.Neighbours);
						foreach (var neighbor in allNeighbours) {
							if (neighbor.Active) {
								var edgesFromStartToNeighbour = _Map.GetEdges(nodeI, neighbor);
								foreach (var edgeJI in edgesFromStartToNeighbour) {
									if (EdgeType.Arc == edgeJI.CommonEdge.Type) {
										// An arc fixes its own plane through its start, middle and
										// end points, so a single walk is enough.
										var loop = new CommonLoop { edgeJI.CommonEdge };
										var arc3D = edgeJI.Arc3D;
										var plane = CreatePlane(arc3D);
										var searchForLoopResult = SearchForLoop(edgeJI, nodeI, plane, loop);
										if (searchForLoopResult != null) {
											hasNewLoops = true;
											loops.Add(searchForLoopResult);
										}
									}
									else if (edgeJI.CommonEdge.Type == EdgeType.Line) {
										foreach (var node3 in allNeighbours) {
											if (node3.Active) {
												var edgesFromStartToNode3 = _Map.GetEdges(nodeI, node3);
												// This removes edgeJI so a line is never paired with
												// itself. Walking backwards keeps the remaining
												// indexes valid after RemoveAt.
												for (var i = edgesFromStartToNode3.Count - 1; i >= 0; i--) {
													if (edgeJI.ID == edgesFromStartToNode3[i].ID) {
														edgesFromStartToNode3.RemoveAt(i);
													}
												}
												foreach (var edgeToNode3J in edgesFromStartToNode3) {
													// Two distinct edges joining the same pair of nodes
													// form a two-edge loop directly, without a walk.
													if (edgeJI.DiffersInId(in edgeToNode3J) && edgeJI.HasSameNodes(in edgeToNode3J)) {
														var twoEdgeLoop = new CommonLoop { edgeJI.CommonEdge, edgeToNode3J.CommonEdge };
														hasNewLoops = true;
														loops.Add(twoEdgeLoop);
													}
													else if (EdgeType.Arc == edgeToNode3J.CommonEdge.Type) {
														var arcToNode3 = edgeToNode3J.Arc3D;
														var arcPlane = CreatePlane(arcToNode3);
														// The arc's plane is used only when both ends of the
														// line lie in it.
														if (IsInPlane(edgeJI, arcPlane)) {
															var arcPlaneLoop = new CommonLoop { edgeJI.CommonEdge };
															var arcPlaneResult = SearchForLoop(edgeJI, nodeI, arcPlane, arcPlaneLoop);
															if (arcPlaneResult != null) {
																hasNewLoops = true;
																loops.Add(arcPlaneResult);
															}
														}
													}
													else if (edgeToNode3J.CommonEdge.Type == EdgeType.Line) {
														var linePlaneLoop = new CommonLoop { edgeJI.CommonEdge };
														// For two lines, the plane is the one through the
														// start node and the far ends of both lines.
														var linePlane = Functions.CreatePlane(nodeI.CommonNode, neighbor.CommonNode, node3.CommonNode);
														var linePlaneResult = SearchForLoop(edgeJI, nodeI, linePlane, linePlaneLoop);
														if (linePlaneResult != null) {
															hasNewLoops = true;
															loops.Add(linePlaneResult);
														}
													}
												}
											}
										}
									}
								} // for (edge: edgesFromStartToNeighbour)
							}
						} // for (neighbour: allNeighbours)
						// Deactivation also deactivates every edge touching the node. Later walks
						// then stop at it, so each node serves as a start at most once, and
						// pruning may then remove neighbours left with fewer than two active
						// links.
						_Map.DeactivateNode(nodeI);
						DeactivateUselessNodes();
					}
				}

				// The next pass retries only the deferred nodes, because deactivations may have
				// removed their collinear edges. A pass that finds no new loop ends the search,
				// and any nodes still deferred are not retried.
				if (hasNewLoops) {
					nodes.Clear();
					foreach (var node in skipNodes) {
						nodes.Add(node);
					}
					skipNodes.Clear();
				}
			} while (hasNewLoops);

			return loops;
		}

		/// <summary>Removes duplicate nodes</summary>
		private static IList<Node> GetUniqueNodes(in IList<Node> nodes) {
			var uniqueNodes = new List<Node>();
			foreach (var node in nodes) {
				if (!uniqueNodes.Any((item) => item.CommonNode.Id.Equals(node.CommonNode.Id))) {
					uniqueNodes.Add(node);
				}
			}
			return uniqueNodes;
		}

		/// <summary>
		/// Only the two end nodes are tested against the tolerance, even for an arc.
		/// </summary>
		private bool IsInPlane(EdgeVector edgeToAnalyse, Plane plane) {
			var startNodeIsInPlane = plane.AbsoluteDistanceTo(edgeToAnalyse.StartNode.CommonNode.Geometry) <= TolerancePointInPlane;
			var endNodeIsInPlane = plane.AbsoluteDistanceTo(edgeToAnalyse.EndNode.CommonNode.Geometry) <= TolerancePointInPlane;
			return startNodeIsInPlane && endNodeIsInPlane;
		}

		private Plane CreatePlane(in Arc3D arc3D) {
			var startPoint = arc3D.StartPoint;
			var middlePoint = arc3D.MiddlePoint;
			var endPoint = arc3D.EndPoint;
			return Functions.CreatePlane(startPoint, middlePoint, endPoint);
		}

		private void CheckTolerance() {
			if (_ToleranceCollinearity < 0 || TolerancePointInPlane < 0) {
				throw new PriberenException<SurfaceReconstructionError>(SurfaceReconstructionError.InvalidToleranceValue, null, null);
			}
		}

		/// <summary>
		/// Depth-first search
		/// <para>See https://en.wikipedia.org/wiki/Tree_traversal</para>
		/// </summary>
		private CommonLoop SearchForLoop(EdgeVector edgeWeCameFrom, Node nodeWeCameFrom, Plane plane, CommonLoop loop) {
			Node nodeToAnalyze;
			if (edgeWeCameFrom.StartNode == nodeWeCameFrom) {
				nodeToAnalyze = edgeWeCameFrom.EndNode;
			}
			else {
				nodeToAnalyze = edgeWeCameFrom.StartNode;
			}

			if (nodeToAnalyze == CurrentStartNode) {
				return loop;
			}
			if (!nodeToAnalyze.Active) {
				return null;
			}

			var edgesInPlane = _StrategyNextEdges.GetPossibleEdges(_Map, nodeToAnalyze, edgeWeCameFrom, plane);
			if (edgesInPlane.Count == 0) {
				// Dead end
				return null;
			}
			// The angle comparison is needed only when there is a choice.
			var nextEdge = edgesInPlane.Count == 1 ? edgesInPlane[0] : GetEdgeWithSmallestAngle(in nodeToAnalyze, edgeWeCameFrom, edgesInPlane, plane);
			if (nextEdge == null) {
				return null;
			}

			var node3 = nextEdge.StartNode == nodeToAnalyze ? nextEdge.EndNode : nextEdge.StartNode;

			// Revisiting a node already on the loop aborts the walk; the start node is exempt so
			// the loop can close.
			if (node3 != CurrentStartNode && IsNodeVisited(node3, loop)) {
				return null;
			}

			loop.Add(nextEdge.CommonEdge);
			return SearchForLoop(nextEdge, nodeToAnalyze, plane, loop);
		}

		private bool IsNodeVisited(Node nodeToAnalyse, CommonLoop loop) {
			foreach (var item in loop) {
				if (nodeToAnalyse.CommonNode == item.StartNode || nodeToAnalyse.CommonNode == item.EndNode) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the distinct edges at the node by ID and tests every unordered pair of active
		/// edges of the same type, so a line is never compared with an arc. For lines to (1,0,0)
		/// and (-1,0,0) the cross product is zero, which counts as collinear, so the result is
		/// false.
		/// </summary>
		public static bool HasNoCollinearity(in Map map, in Node node) {
			var allEdges = new List<EdgeVector>();
			foreach (var neighbor in node.Neighbours) {
				var edges = map.GetEdges(node, neighbor);
				foreach (var currentEdge in edges) {
					if (!allEdges.Any((item) => currentEdge.ID == item.ID)) {
						allEdges.Add(currentEdge);
					}
				}
			}

			for (var i = 0; i < allEdges.Count() - 1; i++) {
				var edge0 = allEdges.ElementAt(i);
				if (!edge0.Active) {
					continue;
				}
				for (var k = i + 1; k < allEdges.Count(); k++) {
					var edge1 = allEdges.ElementAt(k);
					if (edge1.Active) {
						if (edge0.CommonEdge.Type == edge1.CommonEdge.Type) {
							if (IsCollinear(in node, edge0, edge1, _ToleranceCollinearity)) {
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The chord of the edge as a vector leaving the given node.
		/// </summary>
		private static Vector3D GetVectorWitOrginAtNode(EdgeVector edge, Node node)
			=> edge.StartNode == node ? edge.Vector3d : edge.Vector3d.Negated();

		/// <param name="edge">The edge we last visited</param>
		/// <param name="otherEdgesInPlane">All the edges in the current plane connected to node this one is connected to</param>
		public static EdgeVector GetEdgeWithSmallestAngle(in Node node, EdgeVector edge, List<EdgeVector> otherEdgesInPlane, Plane plane) {
			// Measures each candidate's chord, taken as leaving the node, by its signed angle from
			// the incoming chord about the negated plane normal, and wraps it into [0, 2π). An
			// arc's chord is first turned 0.01 rad in the sense given by the sign of its angle to
			// the arc's middle point, so an arc and a line sharing a chord do not tie. The
			// smallest angle wins and the first index wins ties: angles 1.2, 0.4 and 3.0 select
			// index 1. Callers pass at least two candidates.
			var planeNormalNegated = plane.Normal.Negated();
			var vector = GetVectorWitOrginAtNode(edge, node);
			if (edge.IsArc()) {
				var middleNode = node.CommonNode.Geometry.VectorTo(edge.CommonEdge.Arc3D.MiddlePoint);
				var value = vector.SignedAngleTo(middleNode, planeNormalNegated);
				var rotationPosToAlwaysHaveACounterclockwiseRotation2 = value > 0 ? 0.01 : -0.01;
				vector = vector.Transformed(Matrix3D.CreateRotation(rotationPosToAlwaysHaveACounterclockwiseRotation2, planeNormalNegated));
			}

			var angles = new List<double>(otherEdgesInPlane.Count);
			foreach (var edgeToAnalyze in otherEdgesInPlane) {
				var vectorNextEdge = GetVectorWitOrginAtNode(edgeToAnalyze, node);
				if (edgeToAnalyze.IsArc()) {
					var middleNode = node.CommonNode.Geometry.VectorTo(edgeToAnalyze.CommonEdge.Arc3D.MiddlePoint);
					var value = vectorNextEdge.SignedAngleTo(middleNode, planeNormalNegated);
					var rotationPosToAlwaysHaveACounterclockwiseRotation2 = value > 0 ? 0.01 : -0.01;
					vectorNextEdge = vectorNextEdge.Transformed(Matrix3D.CreateRotation(rotationPosToAlwaysHaveACounterclockwiseRotation2, planeNormalNegated));
				}

				var angle = vector.SignedAngleTo(vectorNextEdge, planeNormalNegated);
				angle = WrapAngle(angle);
				angles.Add(angle);
			}

			var minIndex = 0;
			var minAngle = 2 * Math.PI;
			for (var i = 0; i < angles.Count; i++) {
				var angle = angles[i];
				if (angle < minAngle) {
					minAngle = angle;
					minIndex = i;
				}
			}
			return otherEdgesInPlane[minIndex];
		}

		/// <summary>
		/// Maps any angle into [0, 2π): -π/2 becomes 3π/2 and 5π/2 becomes π/2.
		/// </summary>
		private static double WrapAngle(double angle) {
			angle %= 2 * Math.PI;
			if (angle < 0) {
				angle += 2 * Math.PI;
			}
			return angle;
		}

		/// <summary>
		/// The cross product of the arc normal and the radius to the node's end point lies in the
		/// arc plane, perpendicular to the radius. Of it and its negation, the one closer in angle
		/// to the direction toward the middle point is returned, so the tangent points into the
		/// arc.
		/// </summary>
		private static Vector3D GetTangent(in EdgeVector edge, in Node node) {
			if (edge == null || edge.Arc3D == null) {
				throw new NullReferenceException();
			}
			var nodeGeometry = node == edge.StartNode ? edge.Arc3D.StartPoint : edge.Arc3D.EndPoint;
			Vector3D radius = nodeGeometry - edge.Arc3D.Center;
			Vector3D tangent = edge.Arc3D.Normal.VectorProduct(radius);
			Vector3D toMiddle = edge.Arc3D.MiddlePoint - nodeGeometry;
			Vector3D negatedTangent = tangent.Negated();
			if (toMiddle.AngleTo(tangent) < toMiddle.AngleTo(negatedTangent)) {
				return tangent;
			}
			return negatedTangent;
		}

		/// <summary>
		/// Repeats until a whole sweep changes nothing, so deactivation cascades along chains. A
		/// tail A–B–C hanging off a cycle at C loses A in one sweep and B in a later one.
		/// </summary>
		private void DeactivateUselessNodes() {
			bool changed;
			do {
				changed = false;
				foreach (var node in _Map.Nodes) {
					if (node.Active) {
						var nrNeighbours = CountActiveNeighbours(node);
						if (nrNeighbours == 1 || nrNeighbours == 0) {
							_Map.DeactivateNode(node);
							changed = true;
						}
					}
				}
			} while (changed);
		}

		/// <summary>
		/// This counts list entries, so a neighbour listed twice counts twice.
		/// </summary>
		private int CountActiveNeighbours(Node node) {
			if (node == null) {
				throw new ArgumentNullException("Given node was null.");
			}
			var nrActiveNodes = 0;
			foreach (var neighbor in node.Neighbours) {
				if (neighbor.Active) {
					nrActiveNodes++;
				}
			}
			return nrActiveNodes;
		}

		public static bool IsCollinear(in Node node, EdgeVector edge0, EdgeVector edge1, double toleranceCollinearity) {
			// l = |v0| * |v1| * sin x
			// l = 0 => sin x = 0 => x = 0 => collinear

			var vector0 = GetVector(edge0, node);
			var vector1 = GetVector(edge1, node);
			// The cross product is not normalised, so its length scales with both vector lengths.
			// Vectors of length 10 and 20 at 0.001 rad give about 0.2. Reversing either vector
			// leaves the length unchanged, which is why line direction does not matter here.
			var vectorProduct = vector0.VectorProduct(vector1);
			return vectorProduct.Length <= toleranceCollinearity;
		}

		/// <summary>
		/// A line uses its stored vector whatever its direction, an arc uses its tangent at the
		/// node, and any other type throws.
		/// </summary>
		private static Vector3D GetVector(EdgeVector edge0, Node node) {
			switch (edge0.CommonEdge.Type) {
				case EdgeType.Line: {
						return edge0.Vector3d;
					}
				case EdgeType.Arc: {
						return GetTangent(in edge0, in node);
					}
				default: {
						throw new InvalidOperationException("Unhandled EdgeType.");
					}
			}
		}

		public enum NextEdgesStrategyType {
			DistanceToPlane,
		}
	}
}
