/*
 * Builds the search graph from a CommonMap by wrapping nodes, linking neighbours and wrapping
 * edges, in that order so that lookups resolve. Active flags on nodes and edges are the state the
 * loop finder changes as it works. DeactivateNode switches off a node with all its edges, and
 * ActivateAll restores everything.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Algorithms.Common;

namespace PRIBEREN.Model.Algorithms.SurfaceReconstruction {
	public class Map {

		public readonly IList<Node> Nodes;
		public readonly IList<EdgeVector> Edges;

		public Map(CommonMap commonMap) {
			Nodes = new List<Node>(commonMap.Nodes.Count);
			Edges = new List<EdgeVector>(commonMap.Edges.Count);
			CreateFrom(commonMap);
		}

		private void CreateFrom(CommonMap commonMap) {
			foreach (var commonNode in commonMap.Nodes) {
				Nodes.Add(new Node(commonNode));
			}
			foreach (var commonNode in commonMap.Nodes) {
				var node = FindNode(commonNode);
				foreach (var neighbor in commonNode.Neighbours) {
					node.Neighbours.Add(FindNode(neighbor));
				}
			}
			foreach (var commonEdge in commonMap.Edges) {
				Edges.Add(new EdgeVector(commonEdge, FindNode(commonEdge.StartNode), FindNode(commonEdge.EndNode)));
			}
		}

		private Node FindNode(CommonNode commonNode) {
			foreach (var node in Nodes) {
				if (commonNode == node.CommonNode) {
					return node;
				}
			}
			throw new InvalidOperationException("There should be a node. Programmer's mistake.");
		}

		/// <summary>
		/// Returns a new list of every edge joining the two nodes; several parallel edges, such as
		/// a line and an arc, may be returned. Because the list is new, callers may remove items
		/// from it.
		/// </summary>
		internal IList<EdgeVector> GetEdges(Node node1, Node node2) {
			var connectingEdges = new List<EdgeVector>();
			foreach (var edge in Edges) {
				if (edge.Equals(node1, node2)) {
					connectingEdges.Add(edge);
				}
			}
			return connectingEdges;
		}

		/// <summary>
		/// Every edge touching the node goes inactive with it.
		/// </summary>
		internal void DeactivateNode(Node node) {
			node.Deactivate();
			foreach (var edge in Edges) {
				if (edge.HasNode(node)) {
					edge.Deactivate();
				}
			}
		}

		public void ActivateAll() {
			foreach (var node in Nodes) {
				node.Active = true;
			}
			foreach (var edge in Edges) {
				edge.Active = true;
			}
		}
	}
}
