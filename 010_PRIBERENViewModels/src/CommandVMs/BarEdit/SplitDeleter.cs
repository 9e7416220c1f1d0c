using PRIBEREN.Model;
using PRIBEREN.Model.Bar.WorkTools;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>
    /// Finds the bars whose split by the current split tool is to be removed: bars that carry it
    /// but were taken off the list, or on which no cut class is split any more.
    /// </summary>
    public class SplitDeleter
    {
        private readonly IElement _Source;
        private readonly Func<ISplitTool> _GetSplit;
        private readonly List<IBar> _ToDelete = new List<IBar>();

        public SplitDeleter(IElement source, Func<ISplitTool> getSplit)
        {
            _Source = source;
            _GetSplit = getSplit;
        }

        public void Update(IEnumerable<BarEditData> bars)
        {
            _ToDelete.Clear();
            var tool = _GetSplit();
            if (tool == null)
                return;
            var splits = _Source.GetPlaneSplits(tool.Id);
            if (splits == null)
                return;
            foreach (var bar in splits.Keys)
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
        /// Removes the splits found by Update; true when the tool then splits no bar at all.
        /// </summary>
        public bool Delete()
        {
            var tool = _GetSplit();
            if (tool == null || _ToDelete.Count == 0)
                return false;
            foreach (var bar in _ToDelete)
                _Source.DeleteSplit(bar, tool.Id);
            _ToDelete.Clear();
            var remaining = _Source.GetPlaneSplits(tool.Id);
            return remaining == null || remaining.Count == 0;
        }
    }
}
