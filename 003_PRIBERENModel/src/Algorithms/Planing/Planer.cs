/*
 * Flattens the loops of a map by pinning nodes and projecting the unpinned nodes onto planes
 * through pinned ones, spreading outward from a start loop. InitStartLoop must run before Run. It
 * picks the start loop, brings it to three pinned nodes and planes it. Run then repeatedly takes a
 * loop that shares an edge with an already planed loop, completes it to three pinned nodes and
 * planes it. After each loop, it also planes every loop that already has three pinned nodes.
 * Pinned flags live on the shared nodes, so each planed loop fixes the edges its neighbours start
 * from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIBEREN.Model.Algorithms.Common;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Algorithms.Planing
{
	public class Planer
	{
		private enum NextLoopsStrategy
		{
			AllEdgyLoops,
			OneEdgyLoop
		}

		private readonly Map _Map;

		private readonly double _TolerancePointInPlane;

		/// <summary>
		/// Also serves as the in-plane tolerance in IsLoopAwry, besides being passed to Node.Move.
		/// </summary>
		private readonly double _MinMoveDistance;

		private readonly double _ToleranceEdgeCollinearity;

		private List<Loop> _PinnedLoops;

		private bool _StartLoopInitialized;

		/// <summary>
		/// Static, so every Planer instance shares it. Each constructor resets it to OneEdgyLoop,
		/// and the static NextLoops and GetEdgyNeighbours read it.
		/// </summary>
		private static NextLoopsStrategy _NextLoopsStrategy;

		public Planer(Map map, in double tolerancePointInPlane, in double minMoveDistance, in double toleranceEdgeCollinearity)
		{
			_Map = map ?? throw new ArgumentNullException();
			_TolerancePointInPlane = tolerancePointInPlane;
			_MinMoveDistance = minMoveDistance;
			_ToleranceEdgeCollinearity = toleranceEdgeCollinearity;
			_NextLoopsStrategy = NextLoopsStrategy.OneEdgyLoop;
		}

		/// <summary>
		/// With -1 the smallest loop is used. Any other value must match a loop ID, or
		/// DetermineStart throws. The pinned-loop list is reset to just the start loop.
		/// </summary>
		public Loop InitStartLoop(int loopIndex = -1)
		{
			Loop result = DetermineStart(loopIndex);
			_PinnedLoops = new List<Loop> { result };
			_StartLoopInitialized = true;
			return result;
		}

		public Map Run()
		{
			if (!_StartLoopInitialized)
			{
				throw new Exception("Initialize the start-loop first with 'InitStartLoop'");
			}
			bool progress = true;
			// Ends when all nodes are pinned or when a pass adds no loop. The progress check keeps
			// loops that no neighbour can reach from spinning this forever.
			while (HasUnpinnedNodes() & progress)
			{
				int pinnedCountBefore = _PinnedLoops.Count;
				// Under OneEdgyLoop this yields at most one loop per pass.
				List<Loop> nextLoops = NextLoops(in _Map, in _PinnedLoops);
				foreach (Loop loop in nextLoops)
				{
					MakePlaneable(loop);
					DoPlane(loop.Nodes, in _MinMoveDistance, in _ToleranceEdgeCollinearity);
					_PinnedLoops.Add(loop);
					// Planing this loop can complete three pinned nodes on other loops. Those
					// loops are planed at once and appended to _PinnedLoops, so the next pass also
					// searches from them.
					PlaneLoopsWithAtLeast3PinnedNodes(_PinnedLoops);
				}
				progress = _PinnedLoops.Count > pinnedCountBefore;
			}
			return _Map;
		}

		[Conditional("DEBUG")]
		private void DebugOutInfoAboutMovement()
		{
			int movedCount = 0;
			foreach (Node node in _Map._Nodes)
			{
				if (node.CommonNode.Moved)
				{
					movedCount++;
				}
			}
		}

		[Conditional("DEBUG")]
		private void PrintLoops(List<Loop> loops)
		{
			string text = "vvv Loops " + loops.Count + " vvv\n";
			foreach (Loop loop in loops)
			{
				text = text + " " + ((loop != null) ? loop.ToString() : null) + "\n";
			}
			text += "^^^ Loops ^^^\n";
		}

		/// <summary>
		/// Pin3Nodes only accepts a loop with exactly two pinned neighbouring nodes, which is the
		/// case when just the ends of one shared edge are pinned.
		/// </summary>
		private static void MakePlaneable(Loop loop)
		{
			if (CountPinnedNodes(loop) < 3)
			{
				Pin3Nodes(loop);
			}
		}

		[Conditional("DEBUG")]
		public void AnalyzeMap()
		{
		}

		[Conditional("DEBUG")]
		private void FindAwryLoops()
		{
			foreach (Loop loop in _Map.Loops)
			{
				loop.State = (IsLoopAwry(loop) ? Loop.LoopState.Awry : Loop.LoopState.Flat);
			}
		}

		/// <summary>
		/// Loops with three or fewer nodes count as flat. Otherwise a plane is built from all
		/// nodes, and each node must lie within _MinMoveDistance of it.
		/// </summary>
		private bool IsLoopAwry(Loop loop)
		{
			if (loop.Count <= 3)
			{
				return false;
			}
			Plane plane = CreatePlane(loop.Nodes, in _ToleranceEdgeCollinearity, usePinnedOnly: false);
			foreach (Node node in loop.Nodes)
			{
				if (!Functions.IsInPlane(plane, node.CommonNode, _MinMoveDistance))
				{
					return true;
				}
			}
			return false;
		}

		internal static List<Loop> NextLoops(in Map map, in List<Loop> loopsToCheck)
		{
			switch (_NextLoopsStrategy)
			{
			case NextLoopsStrategy.AllEdgyLoops:
			case NextLoopsStrategy.OneEdgyLoop:
				return GetEdgyNeighbours(map, loopsToCheck);
			default:
				throw new InvalidOperationException("Missing case in switch.");
			}
		}

		/// <summary>
		/// A candidate must differ from the checked loop, still have unpinned nodes, and share an
		/// edge with the checked loop. OneEdgyLoop returns on the first hit. AllEdgyLoops only
		/// stops scanning that candidate's edges, so a candidate next to several checked loops is
		/// added once per checked loop.
		/// </summary>
		internal static List<Loop> GetEdgyNeighbours(Map map, List<Loop> loopsToCheck)
		{
			List<Loop> neighbours = new List<Loop>();
			foreach (Loop checkedLoop in loopsToCheck)
			{
				foreach (Loop candidate in map.Loops)
				{
					if (!(candidate.Id == checkedLoop.Id) && candidate.HasUnpinnedNodes())
					{
						foreach (Edge edge in candidate.Edges)
						{
							if (!checkedLoop.ContainsEdge(edge))
							{
								continue;
							}
							neighbours.Add(candidate);
							if (_NextLoopsStrategy == NextLoopsStrategy.AllEdgyLoops)
							{
								break;
							}
							if (_NextLoopsStrategy == NextLoopsStrategy.OneEdgyLoop)
							{
								return neighbours;
							}
						}
					}
				}
			}
			return neighbours;
		}

		private bool HasUnpinnedNodes()
		{
			return _Map.HasUnpinnedNodes();
		}

		private Loop DetermineStart(int loopIndex = -1)
		{
			// FindSmallestLoop returns null when the map has no loops.
			Loop loop = ((loopIndex == -1) ? FindSmallestLoop() : GetLoopById(_Map.Loops, loopIndex));
			Pin3Nodes(loop);
			DoPlane(loop.Nodes, in _MinMoveDistance, in _ToleranceEdgeCollinearity);
			return loop;
		}

		private static Loop GetLoopById(IList<Loop> loops, int id)
		{
			foreach (Loop loop in loops)
			{
				if (loop.Id.Value == id)
				{
					return loop;
				}
			}
			throw new InvalidOperationException("This loop ID does not exist: " + id);
		}

		/// <summary>
		/// When fewer than three nodes are pinned, exactly two must be pinned, and they must be
		/// neighbours, or this throws. The third node is chosen among nodes adjacent to either
		/// pinned node. The chosen one makes the plane through the three nodes closest, in summed
		/// absolute distance, to all other nodes of the loop.
		/// </summary>
		private static void Pin3Nodes(Loop loop)
		{
			if (loop.Count < 3)
			{
				throw new InvalidOperationException("A loop must have at least 3 nodes.");
			}
			int pinnedCount = CountPinnedNodes(loop);
			if (3 - pinnedCount > 0)
			{
				if (pinnedCount != 2)
				{
					throw new InvalidOperationException("There should be exactly 2 pinned nodes. Programmer's mistake.");
				}
				IList<Node> pinnedNodes = GetPinnedNodes(loop);
				Node first = pinnedNodes[0];
				Node second = pinnedNodes[1];
				if (!first.Neighbours.Contains(second))
				{
					throw new InvalidOperationException("Why are nodes no neighbours? Programmer's mistake.");
				}
				Dictionary<Node, double> distanceSums = new Dictionary<Node, double>();
				foreach (Node candidate in loop.Nodes)
				{
					if (candidate == first || candidate == second || (!candidate.Neighbours.Contains(first) && !candidate.Neighbours.Contains(second)))
					{
						continue;
					}
					Plane plane = Plane.FromPoints(first.CommonNode.Geometry, second.CommonNode.Geometry, candidate.CommonNode.Geometry);
					double distanceSum = 0.0;
					foreach (Node other in loop.Nodes)
					{
						if (other != first && other != second && other != candidate)
						{
							distanceSum += plane.AbsoluteDistanceTo(other.CommonNode.Geometry);
						}
					}
					distanceSums.Add(candidate, distanceSum);
				}
				// The strict comparison keeps the first of equal sums in dictionary enumeration
				// order.
				double smallestSum = double.MaxValue;
				Node bestNode = null;
				foreach (KeyValuePair<Node, double> item in distanceSums)
				{
					if (item.Value < smallestSum)
					{
						smallestSum = item.Value;
						bestNode = item.Key;
					}
				}
				if (bestNode == null)
				{
					throw new InvalidOperationException("Could not find a third best node. Programmer's mistake.");
				}
				bestNode.Pinned = true;
			}
			if (CountPinnedNodes(loop) < 3)
			{
				throw new InvalidOperationException("Could not pin 3 nodes.");
			}
		}

		private static IList<Node> GetPinnedNodes(Loop loop)
		{
			List<Node> pinnedNodes = new List<Node>();
			foreach (Node node in loop.Nodes)
			{
				if (node.Pinned)
				{
					pinnedNodes.Add(node);
				}
			}
			return pinnedNodes;
		}

		private static int CountPinnedNodes(Loop loop)
		{
			return CountPinnedNodes(loop.Nodes);
		}

		private static int CountPinnedNodes(IList<Node> nodes)
		{
			int count = 0;
			foreach (Node node in nodes)
			{
				if (node.Pinned)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Scanning stops once the current smallest has three or fewer nodes, the minimum Pin3Nodes
		/// accepts. On equal counts the earlier loop is kept.
		/// </summary>
		private Loop FindSmallestLoop()
		{
			if (_Map.Loops.Count == 0)
			{
				return null;
			}
			Loop smallest = _Map.Loops[0];
			foreach (Loop loop in _Map.Loops)
			{
				if (smallest.Count <= 3)
				{
					break;
				}
				if (loop.Count < smallest.Count)
				{
					smallest = loop;
				}
			}
			return smallest;
		}

		private void PlaneLoopsWithAtLeast3PinnedNodes(List<Loop> pinnedLoops)
		{
			// The list is queried again after each batch, because planing may pin nodes that
			// complete three pinned nodes on another loop.
			for (List<Loop> unpinnedLoopsWith3PinnedNodes = GetUnpinnedLoopsWith3PinnedNodes(); unpinnedLoopsWith3PinnedNodes.Count > 0; unpinnedLoopsWith3PinnedNodes = GetUnpinnedLoopsWith3PinnedNodes())
			{
				foreach (Loop loop in unpinnedLoopsWith3PinnedNodes)
				{
					DoPlane(loop.Nodes, in _MinMoveDistance, in _ToleranceEdgeCollinearity);
					pinnedLoops.Add(loop);
				}
				unpinnedLoopsWith3PinnedNodes.Clear();
			}
		}

		/// <summary>
		/// Collects loops with at least three pinned nodes and at least one unpinned node. Fully
		/// pinned loops are left out.
		/// </summary>
		private List<Loop> GetUnpinnedLoopsWith3PinnedNodes()
		{
			List<Loop> loops = new List<Loop>();
			foreach (Loop loop in _Map.Loops)
			{
				int pinnedCount = 0;
				foreach (Node node in loop.Nodes)
				{
					if (node.Pinned)
					{
						pinnedCount++;
					}
				}
				bool hasUnpinned = pinnedCount < loop.Count;
				if (pinnedCount >= 3 & hasUnpinned)
				{
					loops.Add(loop);
				}
			}
			return loops;
		}

		/// <summary>
		/// The plane goes through three non-collinear pinned nodes. Every unpinned node is moved
		/// along the plane normal by its negated signed distance, together with minMoveDistance.
		/// The same list is returned.
		/// </summary>
		public static IList<Node> DoPlane(IList<Node> nodes, in double minMoveDistance, in double toleranceEdgeCollinearity)
		{
			Plane plane = CreatePlane(nodes, in toleranceEdgeCollinearity, usePinnedOnly: true);
			foreach (Node node in nodes)
			{
				if (node.Pinned)
				{
					continue;
				}
				// Negating the signed distance gives the offset along the normal that reaches the
				// plane: a node 0.3 above the plane gets -0.3.
				double distance = -plane.SignedDistanceTo(new Point3D(node.X, node.Y, node.Z));
				Vector3D normal = plane.Normal;
				node.Move(in normal, in distance, in minMoveDistance);
			}
			return nodes;
		}

		/// <summary>
		/// Takes consecutive triples of candidates, wrapping around, and uses the first
		/// non-collinear one. With usePinnedOnly and no such triple, it pins one unpinned neighbour
		/// that belongs to nodes and retries. That repeats until all nodes are pinned, after which
		/// a missing triple throws.
		/// </summary>
		private static Plane CreatePlane(IList<Node> nodes, in double toleranceEdgeCollinearity, bool usePinnedOnly = true)
		{
			if (nodes.Count < 3)
			{
				throw new InvalidOperationException("There must be at least 3 nodes to create a plane. Programmer's mistake.");
			}
			List<Node> planeNodes = new List<Node>(3);
			do
			{
				IList<Node> candidates;
				if (usePinnedOnly)
				{
					candidates = new List<Node>();
					foreach (Node node in nodes)
					{
						if (node.Pinned)
						{
							candidates.Add(node);
						}
					}
				}
				else
				{
					candidates = nodes;
				}
				for (int i = 0; i < candidates.Count; i++)
				{
					int index = i;
					// The modulo wraps the triple around the list: with 4 candidates, i = 3 gives
					// indices 3, 0, 1.
					int index2 = (i + 1) % candidates.Count;
					int index3 = (i + 2) % candidates.Count;
					if (!Functions.IsCollinear(candidates[index].CommonNode, candidates[index2].CommonNode, candidates[index3].CommonNode, toleranceEdgeCollinearity))
					{
						planeNodes.Add(candidates[index]);
						planeNodes.Add(candidates[index2]);
						planeNodes.Add(candidates[index3]);
						break;
					}
				}
				if (planeNodes.Count < 3)
				{
					if (!usePinnedOnly)
					{
						throw new InvalidOperationException("This code path should only be run, if usePinnedOnly is set.");
					}
					bool pinnedNewNode = false;
					foreach (Node candidate in candidates)
					{
						foreach (Node neighbour in candidate.Neighbours)
						{
							bool isInNodes = nodes.Contains(neighbour);
							if (!neighbour.Pinned & isInNodes)
							{
								neighbour.Pinned = true;
								pinnedNewNode = true;
								break;
							}
						}
						if (pinnedNewNode)
						{
							break;
						}
					}
				}
			}
			while (planeNodes.Count < 3 && CountPinnedNodes(nodes) != nodes.Count);
			if (planeNodes.Count < 3)
			{
				throw new InvalidOperationException("Could not find 3 nodes to create a plane.");
			}
			return Plane.FromPoints(new Point3D(planeNodes[0].X, planeNodes[0].Y, planeNodes[0].Z), new Point3D(planeNodes[1].X, planeNodes[1].Y, planeNodes[1].Z), new Point3D(planeNodes[2].X, planeNodes[2].Y, planeNodes[2].Z));
		}

		[Conditional("DEBUG")]
		public void DebugOut(bool beforePlaning)
		{
		}
	}
}
