/*
 * Holds one loop of the planning map as an ordered list of nodes and the edges that join them,
 * together with a flatness state and an id taken from a global counter. Nodes added twice are
 * silently ignored, while an edge added twice throws. LoopId numbers loops in order of creation,
 * and the counter is reset whenever a new planning Map is built.
 */
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.Planing {
	public class Loop {

		internal List<Node> Nodes { get; }
		internal List<Edge> Edges { get; }

		public LoopId Id { get; }

		internal Loop(int capacity) {
			Nodes = new List<Node>(capacity);
			// The edge list gets one slot fewer than the node list; these are only starting sizes
			// and the lists still grow as needed.
			Edges = new List<Edge>(capacity - 1);
			// Each Loop consumes the next id, so ids depend on how many loops were created since
			// the last ResetId.
			Id = LoopId.GetNextLoopId();
		}

		public int Count { get => Nodes.Count; }

		public LoopState State;
		public enum LoopState {
			None,  // Initial state
			Awry,  // Awry: Unforeseen and unfortunate.
			Flat,  // Flat: Planar
		}

		/// <summary>
		/// Duplicates are detected by CommonNode Id, not by reference. This lets a caller add both
		/// ends of every edge while each node appears only once, in order of first appearance.
		/// </summary>
		internal void Add(Node node) {
			foreach (var entry in Nodes) {
				if (entry.CommonNode.Id == node.CommonNode.Id) {
					return;
				}
			}
			Nodes.Add(node);
		}

		/// <summary>
		/// Unlike nodes, a repeated edge is treated as a caller error, detected by CommonEdge Id.
		/// </summary>
		internal void Add(Edge edge) {
			foreach (var entry in Edges) {
				if (entry.CommonEdge.Id == edge.CommonEdge.Id) {
					throw new InvalidOperationException("Programmer's mistake. You should add an edge only once to a loop.");
				}
			}
			Edges.Add(edge);
		}

		public override string ToString() {
			var result = "Loop " + Id;
			switch (State) {
				case LoopState.None: { result += " none"; break; }
				case LoopState.Awry: { result += " awry"; break; }
				case LoopState.Flat: { result += " flat"; break; }
			}
			result += ": ";
			var cnt = 0;
			foreach (var nd in Nodes) {
				result += "" + nd;
				// The separator is skipped after the last node, so three nodes print as "a, b, c".
				if (cnt < Nodes.Count - 1) {
					result += ", ";
				}
				cnt++;
			}
			return result;
		}

		/// <returns>true if there is at least one node in Nodes that is not Pinned</returns>
		internal bool HasUnpinnedNodes() {
			foreach (var node in Nodes) {
				if (!node.Pinned) {
					return true;
				}
			}

			return false;
		}

		internal bool ContainsEdge(Edge otherEdge) {
			foreach (var edge in Edges) {
				// This uses object.Equals, which Edge does not override, so it matches only the
				// same Edge instance.
				if (edge.Equals(otherEdge)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the arithmetic mean of the node coordinates. For nodes at (0,0,0), (2,0,0) and
		/// (0,2,0) the centre is (2/3, 2/3, 0).
		/// </summary>
		public Point3D GetCenter() {
			var x = 0.0;
			var y = 0.0;
			var z = 0.0;
			foreach (var nd in Nodes) {
				x += nd.X;
				y += nd.Y;
				z += nd.Z;
			}
			// With no nodes, every component is 0.0/0.0, which is NaN.
			return new Point3D(x / Nodes.Count, y / Nodes.Count, z / Nodes.Count);
		}
	}

	public class LoopId {

		private static int _StartValue = 0;
		/// <summary>
		/// The counter is static, so it is shared by every map in the process.
		/// </summary>
		private static int _Value = _StartValue;

		public int Value { get; }

		private LoopId(int val) {
			Value = val;
		}

		public static LoopId GetNextLoopId() {
			return new LoopId(_Value++);
		}

		/// <summary>
		/// Map's constructor calls this, so the loops of each new map are numbered from
		/// _StartValue.
		/// </summary>
		public static void ResetId() {
			_Value = _StartValue;
		}

		public override bool Equals(object obj) {
			if (obj is LoopId other) {
				return this.Value == other.Value;
			}
			return false;
		}
		public override int GetHashCode() => Value.GetHashCode();
		public override string ToString() => Value.ToString();
	}
}
