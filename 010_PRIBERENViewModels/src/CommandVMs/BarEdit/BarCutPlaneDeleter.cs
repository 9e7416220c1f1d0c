using PRIBEREN.Model;
using PRIBEREN.Model.Bar.WorkTools;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>
    /// Finds the bars whose cut by the current cut plane tool is to be removed: bars that carry it
    /// but were taken off the list, or on which no cut class is cut any more.
    /// </summary>
    public class BarCutPlaneDeleter
    {
        private readonly IElement _Source;
        private readonly Func<ICutPlaneTool> _GetCutPlane;
        private readonly List<IBar> _ToDelete = new List<IBar>();

        public BarCutPlaneDeleter(IElement source, Func<ICutPlaneTool> getCutPlane)
        {
            _Source = source;
            _GetCutPlane = getCutPlane;
        }

        public void Update(IEnumerable<BarEditData> bars)
        {
            _ToDelete.Clear();
            var tool = _GetCutPlane();
            if (tool == null)
                return;
            foreach (var bar in _Source.Bars)
            {
                var cutPlane = bar.GetCutPlane(tool.Id);
                if (cutPlane == null || cutPlane.Count == 0)
                    continue;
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
        /// Removes the cuts found by Update; true when the tool then cuts no bar at all.
        /// </summary>
        public bool Delete()
        {
            var tool = _GetCutPlane();
            if (tool == null || _ToDelete.Count == 0)
                return false;
            foreach (var bar in _ToDelete)
                bar.ClearCutPlane(tool.Id);
            _ToDelete.Clear();
            return !_Source.Bars.Any(bar => bar.GetCutPlane(tool.Id)?.Count > 0);
        }
    }
}
