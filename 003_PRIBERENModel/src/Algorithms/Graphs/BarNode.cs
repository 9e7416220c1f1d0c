/*
 * Graph node for a bar in a given context. Two bars are neighbours only if they share the context,
 * have equal route normals and parallel route directions within 0.001, and their routes are
 * neighbours. Compatibility is inherited unchanged, so any neighbouring bar can join a graph.
 */
using System;
using PRIBEREN.Model.Helpers;
namespace PRIBEREN.Model.Algorithms.Graphs
{
    public class BarNode : AbstractNode
    {
        #region Construction
        public BarNode(ContextDependentInstance<IBar> bar)
            : base(bar)
        {
            _IBar = bar;
        }
        #endregion

        #region Public methods
        public override bool Equals(object obj)
        {
            if (!(obj is BarNode node))
                return false;

            return node._IBar.Equals(_IBar);
        }
        #endregion

        #region Private methods
        internal override bool IsNeighbor(AbstractNode nodeToCheck)
        {
            if (!(nodeToCheck is BarNode iNode))
                return false;

            // Bars from different contexts never connect, whatever their geometry.
            if (_IBar.Context != iNode._IBar.Context)
                return false;

            // Each failed test returns false at once, so IsNeighbour is checked only for bars
            // whose orientation matches.
            if (!_IBar.Reference.Route.Normal.Equals(iNode._IBar.Reference.Route.Normal, _CollinearityTolerance))
                return false;

            if (!_IBar.Reference.Route.Direction.IsParallel(iNode._IBar.Reference.Route.Direction, _CollinearityTolerance))
                return false;

            if (!_IBar.Reference.Route.IsNeighbour(iNode._IBar.Reference.Route))
                return false;

            return true;
        }

        /// <summary>
        /// Adds the base hash, which comes from the wrapped bar.
        /// </summary>
        public override int GetHashCode()
            => 624022166 + base.GetHashCode();
        #endregion

        #region Private fields
        private readonly ContextDependentInstance<IBar> _IBar;
        private const double _CollinearityTolerance = 0.001;
        #endregion
    }
}
