/*
 * Keeps a set of nodes that stays connected. A node joins only if it neighbours an existing node
 * and is compatible with all of them, and removal is checked so the rest remains reachable. Add
 * links the new node in both directions with each neighbour. CanRemove hides a node and runs a
 * depth-first visit over AdjacentNodes using the IsVisited flags, which it overwrites on every
 * call. Nodes are looked up by their associated object rather than by node instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.Graphs
{
    public class ConnectedGraph<TNode>
        where TNode : AbstractNode
    {
        #region Public methods
        /// <summary>
        /// Add a new node, if it is a neighbour to an existing node.
        /// </summary>
        /// <param name="newNode">The new node to add.</param>
        public void Add(TNode newNode)
        {
            // The first node needs no neighbour; it starts the graph.
            if (_Nodes.Count == 0)
            {
                _Nodes.Add(newNode);
                return;
            }

            // A node that fails this test is dropped without notice; call CanAdd to find out
            // beforehand.
            if (IsConnectable(newNode))
            {
                foreach (var node in _Nodes)
                {
                    if (node.IsNeighbor(newNode))
                    {
                        // Connecting both directions lets traversal run either way along the link.
                        newNode.Connect(node);
                        node.Connect(newNode);
                    }
                }

                _Nodes.Add(newNode);
            }
        }

        public bool CanAdd(TNode node)
        {
            if (_Nodes.Count == 0)
            {
                return true;
            }
            else if (_Nodes.Contains(node))
            {
                return false; //the incoming node is already contained
            }

            if (IsConnectable(node))
            {
                return true;
            }

            return false;
        }

        private bool IsConnectable(TNode newNode)
        {
            bool isNeighbor = false;
            foreach (var node in _Nodes)
            {
                if (node.IsNeighbor(newNode))
                {
                    isNeighbor = true;
                    break;
                }
            }

            if (!isNeighbor)
                return false;

            // Compatibility is checked against every node, not just the neighbours: a SurfaceNode
            // whose normal is too far from that of any surface already present is refused.
            foreach (var node in _Nodes)
            {
                if (!newNode.IsCompatibleTo(node))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// After removing the node from the graph, the graph must not decay.
        /// </summary>
        /// <returns>True, if node may removed, because all the other nodes can still be reached.</returns>
        public bool CanRemove(TNode nodeToCheck)
        {
            if (!_Nodes.Contains(nodeToCheck))
                return false;

            // With one or two nodes, what remains is at most one node, which is connected
            // trivially.
            if (_Nodes.Count <= 2)
                return true;

            // A node with at most one neighbour is a leaf, so removing it cannot split the rest.
            if (nodeToCheck.AdjacentNodes.Count <= 1)
                return true;

            try
            {
                _HiddenNode = nodeToCheck; //I would like to avoid a Clone for performance reasons, so in the following method the graph can act as if the node would be removed, although it is just hidden
                // The visit starts from a neighbour of the hidden node. For the chain A-B-C,
                // hiding B starts the visit at A; A's only neighbour is B, so nothing is visited,
                // C stays unvisited and the result is false.
                AbstractNode startNode = nodeToCheck.AdjacentNodes.First();
                SetEveryNodeUnvisited();
                VisitAll(startNode);
                return IsEveryNodeVisited();
            }
            finally
            {
                _HiddenNode = null;
            }
        }

        private void SetEveryNodeUnvisited()
        {
            foreach (var node in _Nodes)
                node.IsVisited = false;
        }

        private bool IsEveryNodeVisited()
        {
            foreach (var node in _Nodes)
            {
                // The hidden node is exempt from this check, since it counts as removed.
                if (!node.IsVisited && node != _HiddenNode)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The method is recursive, so the call depth grows with the length of the path being
        /// visited. The start node is marked visited only when it is reached again through another
        /// node.
        /// </summary>
        private void VisitAll(AbstractNode startNode)
        {
            foreach (var adjacentNode in startNode.AdjacentNodes)
            {
                if (!adjacentNode.IsVisited && adjacentNode != _HiddenNode)
                {
                    adjacentNode.IsVisited = true;
                    VisitAll(adjacentNode);
                }
            }
        }

        public void Remove(object associatedObject)
        {
            // Callers pass the wrapped object, such as the bar or panel, not the node.
            if (associatedObject is TNode)
                throw new ArgumentException($"The {nameof(associatedObject)} must not be the TNode, but the contained object.");

            var nodeToRemove = TryGet(associatedObject);
            if (nodeToRemove == null)
                return;

            // Only the neighbours drop their link; the removed node keeps its own AdjacentNodes.
            foreach (var adjacentNode in nodeToRemove.AdjacentNodes)
                adjacentNode.Disconnect(nodeToRemove);

            _Nodes.Remove(nodeToRemove);
        }

        public TNode TryGet(object associatedObject)
        {
            if (associatedObject is TNode)
                throw new ArgumentException($"The {nameof(associatedObject)} must not be the TNode, but the contained object.");
            
            foreach (var node in _Nodes)
            {
                // Returns the first node whose associated object equals the argument by that
                // object's Equals, or null if none does.
                if (node.AssociatedObject.Equals(associatedObject))
                    return node;
            }

            return null;
        }

        public int Count => _Nodes.Count;

        public void Clear()
        {
            _HiddenNode = null;
            _Nodes.Clear();
        }

        public IList<TAssociatedObject> GetAssociatedObjects<TAssociatedObject>()
        {
            var objects = new List<object>(_Nodes.Count);
            foreach (var node in _Nodes)
                objects.Add(node.AssociatedObject);

            // Cast throws InvalidCastException if any associated object is not a
            // TAssociatedObject, and ToList forces that check at once.
            return objects.Cast<TAssociatedObject>().ToList();
        }
        #endregion

        #region Private fields
        private readonly ICollection<TNode> _Nodes = new List<TNode>();
        /// <summary>
        /// Set only during CanRemove, and cleared in its finally block and in Clear.
        /// </summary>
        private TNode _HiddenNode = null;
        #endregion
    }
}
