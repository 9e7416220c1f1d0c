/*
 * Graph node for a panel: two panels are neighbours when their surfaces are neighbours and their
 * normals are equal within 0.001. Compatibility is inherited unchanged, so any neighbouring panel
 * is accepted.
 */
using System;

namespace PRIBEREN.Model.Algorithms.Graphs
{
    public class PanelNode : AbstractNode
    {
        #region Construction
        public PanelNode(IPanel panel)
            : base(panel)
        {
            _IPanel = panel;
        }
        #endregion

        #region Public methods
        public override bool Equals(object obj)
        {
            if (!(obj is PanelNode node))
                return false;

            return node._IPanel.Equals(_IPanel);
        }
        #endregion

        #region Private methods
        internal override bool IsNeighbor(AbstractNode nodeToCheck)
        {
            if (!(nodeToCheck is PanelNode iNode))
                return false;

            // Surface adjacency is tested first, and the normal comparison decides only for
            // adjacent surfaces.
            if (_IPanel.Surface.IsNeighbour(iNode._IPanel.Surface))
                return _IPanel.Surface.Normal.Equals(iNode._IPanel.Surface.Normal, _CollinearityTolerance);

            return false;
        }

        /// <summary>
        /// Adds a fixed offset to the hash of the wrapped panel.
        /// </summary>
        public override int GetHashCode()
            => 624022166 + base.GetHashCode();
        #endregion

        #region Private fields
        private readonly IPanel _IPanel;
        private const double _CollinearityTolerance = 0.001;
        #endregion
    }
}
