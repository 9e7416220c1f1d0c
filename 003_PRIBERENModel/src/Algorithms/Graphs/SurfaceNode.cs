/*
 * Graph node for a planar surface: neighbours only need adjacent surfaces, while compatibility
 * requires the angle between the normals to be at most the limit passed to the constructor.
 */
using PRIBEREN.Model;

namespace PRIBEREN.Model.Algorithms.Graphs
{
    public class SurfaceNode : AbstractNode
    {
        #region Construction
        public SurfaceNode(IPlanarSurface surface, object associatedObject, double maxAngleBetweenNeighbors)
            : base(associatedObject)
        {            
            _Surface = surface;
            _MaxAngleBetweenNeighbors = maxAngleBetweenNeighbors;
        }
        #endregion

        #region Public methods
        public override bool Equals(object obj)
        {
            if (!(obj is SurfaceNode iNode))
                return false;

            // Equality uses the surface's IsEqualTo, which is why GetHashCode returns one
            // constant: that keeps equal nodes in the same hash bucket whatever IsEqualTo accepts.
            return iNode._Surface.IsEqualTo(_Surface);
        }
        #endregion

        #region Private methods
        internal override bool IsNeighbor(AbstractNode nodeToCheck)
        {
            if (nodeToCheck is SurfaceNode iNode && iNode._Surface.IsNeighbour(_Surface))
                return true;

            return false;
        }

        internal override bool IsCompatibleTo(AbstractNode neighbor)
        {
            if (!base.IsCompatibleTo(neighbor))
                return false;

            // The new node's limit is checked against each node in the graph, so with a limit of
            // 0.1 a surface must be within 0.1 of every surface present, not only of its
            // neighbour; the unit is whatever AngleTo returns.
            if (neighbor is SurfaceNode iNeighbor)
                return _Surface.Normal.AngleTo(iNeighbor._Surface.Normal) <= _MaxAngleBetweenNeighbors;

            // A node of another type is never compatible.
            return false;
        }

        public override int GetHashCode()
            => 624022146;
        #endregion

        #region Private fields
        private readonly IPlanarSurface _Surface;
        private readonly double _MaxAngleBetweenNeighbors;
        #endregion
    }
}
