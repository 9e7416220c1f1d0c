using PRIBEREN.Model;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>
    /// Finds the bars whose split or cut by the current tool is to be removed: bars that carry it
    /// but were taken off the list, or on which no cut class is split or cut any more.
    /// </summary>
    public abstract class BarToolDeleter<TTool> where TTool : class
    {
        protected readonly IElement _Source;
        private readonly Func<TTool> _GetTool;
        private readonly List<IBar> _ToDelete = new List<IBar>();

        protected BarToolDeleter(IElement source, Func<TTool> getTool)
        {
            _Source = source;
            _GetTool = getTool;
        }

        /// <summary>The bars of the element that the tool splits or cuts.</summary>
        protected abstract IEnumerable<IBar> GetBars(TTool tool);

        protected abstract void Delete(IBar bar, TTool tool);

        public void Update(IEnumerable<BarEditData> bars)
        {
            _ToDelete.Clear();
            var tool = _GetTool();
            if (tool == null)
                return;
            foreach (var bar in GetBars(tool))
            {
                var data = bars.FirstOrDefault(item => item.Bar == bar);
                if (data == null || !data.SplitCutClassData.Any(cutClass => cutClass.DoSplit))
                    _ToDelete.Add(bar);
            }
        }

        public bool HasChanges()
        {
            return _ToDelete.Count > 0;
        }

        /// <summary>
        /// Removes the splits or cuts found by Update; true when the tool then splits or cuts no
        /// bar at all.
        /// </summary>
        public bool Delete()
        {
            var tool = _GetTool();
            if (tool == null || _ToDelete.Count == 0)
                return false;
            foreach (var bar in _ToDelete)
                Delete(bar, tool);
            _ToDelete.Clear();
            return !GetBars(tool).Any();
        }
    }
}
