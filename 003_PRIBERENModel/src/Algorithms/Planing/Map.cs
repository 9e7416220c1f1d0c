/*
 * Builds the planning graph from a CommonMap: it wraps every node, links neighbours, wraps edges,
 * and then rebuilds each common loop as a Loop. The constructor resets loop numbering and sets the
 * static edge tolerance before any edges are built. FindNode and FindEdge look up wrappers by
 * their common object, so nodes must exist before edges and loops refer to them. IsValid and
 * ToString report on the resulting loops.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Algorithms.Common;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.Planing {

	public class Map {

		public IList<Loop> Loops { get; }
		internal readonly IList<Node> _Nodes;
		internal readonly IList<Edge> _Edges;

		public Map(CommonMap commonMap, double tolerance) {
			if (commonMap.Loops == null) {
				// Only Loops is checked here; Nodes and Edges are read without a check in
				// CreateFrom.
				throw new InvalidOperationException("Loops must not be null.");
			}
			LoopId.ResetId();
			// This must come before CreateFrom, because Edge.Equals reads this static tolerance.
			Edge.SetTolerance(tolerance);
			Loops = new List<Loop>();
			_Nodes = new List<Node>();
			_Edges = new List<Edge>();
			CreateFrom(commonMap);
		}

		public void Add(Loop loop) {
			Loops.Add(loop);
		}

		internal bool HasUnpinnedNodes() {
			foreach (var node in _Nodes) {
				// A single unpinned node anywhere in the map makes this true.
				if (!node.Pinned) return true;
			}
			return false;
		}

		public override string ToString() {
			string mapSummary() {
				return string.Format("Map has {0} loops with {1} nodes:\n", Loops.Count, _Nodes.Count);
			}
			string loopStates() {
				var result = "  States:";
				// The number of states is the largest enum value plus one, so None, Awry and Flat
				// (0..2) give three counters indexed by (int)State.
				var len = 1 + (int)Enum.GetValues(typeof(Loop.LoopState)).Cast<Loop.LoopState>().Max();
				var counts = new List<int>();
				for (var idx = 0; idx < len; idx++) {
					counts.Add(0);
				}
				foreach (var loop in Loops) {
					counts[(int)loop.State]++;
				}
				for (var idx = 0; idx < counts.Count; idx++) {
					result += "\n    " + (Loop.LoopState)idx + " " + counts[idx];
				}
				result += "\n";
				return result;
			}

			var result = mapSummary();
			result += loopStates();
			foreach (var item in Loops) {
				result += "  " + item + "\n";
			}
			// The state summary is printed both before and after the list of loops.
			result += loopStates();
			return result;
		}

		/// <summary>
		/// A map is valid only if it has at least one loop and every loop has three or more
		/// distinct nodes. A two-edge loop therefore makes the map invalid.
		/// </summary>
		public static bool IsValid(Map map) {
			if (map == null) {
				return false;
			}
			if (map.Loops.Count == 0) {
				return false;
			}
			foreach (var loop in map.Loops) {
				if (loop.Count < 3) {
					return false;
				}
			}
			return true;
		}

		public Loop CreateLoop(in int nrItemsInLoop) {
			var result = new Loop(nrItemsInLoop);
			Loops.Add(result);
			return result;
		}

		/// <summary>
		/// This is a linear scan that returns null when no node has that id.
		/// </summary>
		public Node GetNodeById(int nodeId) {
			foreach (var n in _Nodes) {
				if (n.CommonNode.Id.Value == nodeId) {
					return n;
				}
			}
			return null;
		}

		/// <summary>
		/// There are three passes in a fixed order. All nodes are wrapped first so that the
		/// neighbour and edge-endpoint lookups can resolve. Then neighbour lists are linked, and
		/// then edges are wrapped. Loops come last because they refer to both.
		/// </summary>
		private void CreateFrom(CommonMap commonMap) {
			foreach (var commonNode in commonMap.Nodes) {
				_Nodes.Add(new Node(commonNode));
			}
			foreach (var commonNode in commonMap.Nodes) {
				var node = FindNode(commonNode);
				foreach (var neighbor in commonNode.Neighbours) {
					node.Neighbours.Add(FindNode(neighbor));
				}
			}
			foreach (var commonEdge in commonMap.Edges) {
				_Edges.Add(new Edge(commonEdge, FindNode(commonEdge.StartNode), FindNode(commonEdge.EndNode)));
			}

			foreach (var commonLoop in commonMap.Loops) {
				// Each common loop becomes a new Loop registered in Loops; its edges are resolved
				// to the existing Edge wrappers, not copied.
				var loop = CreateLoop(commonLoop.Count);
				foreach (var commonEdge in commonLoop) {
					var edge = FindEdge(commonEdge);
					loop.Add(edge);
					var startNode = FindNode(commonEdge.StartNode);
					var endNode = FindNode(commonEdge.EndNode);

					// We would not need to add the nodes explicitly because the edges already belong to them.
					// But we add them explicitly here to the loop to avoid a bug.
					loop.Add(startNode);
					// Because Loop.Add(Node) skips duplicates, the shared end of consecutive edges
					// is stored once. Node order therefore follows the order in which the edges
					// are traversed.
					loop.Add(endNode);
				}
			}
		}

		/// <summary>
		/// Wrappers are matched to their CommonNode with ==, and an unknown node throws.
		/// </summary>
		private Node FindNode(CommonNode commonNode) {
			foreach (var node in _Nodes) {
				if (commonNode == node.CommonNode) {
					return node;
				}
			}
			throw new InvalidOperationException("There should be a node. Programmer's mistake.");
		}

		private Edge FindEdge(CommonEdge commonEdge) {
			foreach (var edge in _Edges) {
				if (commonEdge == edge.CommonEdge) {
					return edge;
				}
			}
			throw new InvalidOperationException("There should be an edge. Programmer's mistake.");
		}
	}
}
