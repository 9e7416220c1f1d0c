/*
 * Base class for the nodes of ConnectedGraph: it wraps an associated object and keeps a set of
 * adjacent nodes and a visited flag used during traversal. Subclasses decide equality and which
 * nodes are neighbours, and they may restrict which nodes are compatible.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Algorithms.Graphs
{
    public abstract class AbstractNode
    {
        #region Construction
        protected AbstractNode(object associatedObject)
        {
            AssociatedObject = associatedObject;
        }
        #endregion

        #region Properties
        internal object AssociatedObject { get; }

        /// <summary>
        /// Needed for grahic algorithm in ConnectedGraph.
        /// </summary>
        internal bool IsVisited { get; set; }
        #endregion

        #region Internal methods
        /// <summary>
        /// Check, if this instance is a neigbor of the given node.
        /// </summary>
        internal abstract bool IsNeighbor(AbstractNode iNode);
        
        /// <summary>
        /// Connect the two nodes.
        /// </summary>
        internal void Connect(AbstractNode node)
        {
            // Duplicates are judged by the subclass's Equals and GetHashCode, because
            // AdjacentNodes is a HashSet.
            if (AdjacentNodes.Contains(node))
                return;

            AdjacentNodes.Add(node);
        }

        internal void Disconnect(AbstractNode node)
        {
            AdjacentNodes.Remove(node);
        }

        internal ICollection<AbstractNode> AdjacentNodes { get; } = new HashSet<AbstractNode>();

        public abstract override bool Equals(object obj);

        public override int GetHashCode()
        {
            // Every subclass shown either replaces this hash or adds to it.
            return AssociatedObject.GetHashCode();
        }

        internal virtual bool IsCompatibleTo(AbstractNode other)
        {
            // By default every node is compatible; subclasses narrow this.
            return true;
        }
        #endregion
    }
}
