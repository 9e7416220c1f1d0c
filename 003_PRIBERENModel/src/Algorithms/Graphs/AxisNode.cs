/*
 * Graph node for an axis: two axes are neighbours only if they touch and are collinear within
 * 0.001, and every node in a graph must be collinear with each of the others.
 */
namespace PRIBEREN.Model.Algorithms.Graphs
{
    public class AxisNode : AbstractNode
    {
        #region Construction
        public AxisNode(Axis axis, object associatedObject)
            : base(associatedObject)
        {
            _Axis = axis;
        }
        #endregion

        #region Public methods
        public override bool Equals(object obj)
        {
            if (!(obj is AxisNode iNode))
                return false;

            // Equality allows a tolerance of 1E-6, which is why GetHashCode returns a constant:
            // nodes that are equal must hash alike, and nearly equal values could otherwise hash
            // differently.
            return iNode._Axis.IsEqualTo(_Axis, false, 1E-6);
        }
        #endregion

        #region Private methods
        internal override bool IsNeighbor(AbstractNode nodeToCheck)
        {
            if (nodeToCheck is AxisNode iNode && iNode._Axis.IsNeighbour(_Axis) && iNode._Axis.IsCollinearTo(_Axis, _CollinearityTolerance))
                return true;

            return false;
        }

        /// <summary>
        /// ConnectedGraph checks this against every node already present, so all axes in one graph
        /// stay collinear with each other.
        /// </summary>
        internal override bool IsCompatibleTo(AbstractNode neighbor)
        {
            if (!base.IsCompatibleTo(neighbor))
                return false;

            if (neighbor is AxisNode iNeighbor)
                return iNeighbor._Axis.IsCollinearTo(_Axis, _CollinearityTolerance);

            return false;
        }

        public override int GetHashCode()
            => 624021146;
        #endregion

        #region Private fields
        private readonly Axis _Axis;
        private const double _CollinearityTolerance = 0.001;
        #endregion
    }
}
