using PRIBEREN.Model;
using PRIBEREN.Model.Bar.WorkTools;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>Removes the cuts by the current cut plane tool from the bars that no longer take them.</summary>
    public class BarCutPlaneDeleter : BarToolDeleter<ICutPlaneTool>
    {
        public BarCutPlaneDeleter(IElement source, Func<ICutPlaneTool> getCutPlane) : base(source, getCutPlane) { }

        protected override IEnumerable<IBar> GetBars(ICutPlaneTool tool) => _Source.Bars.Where(bar => bar.GetCutPlane(tool.Id)?.Count > 0);

        protected override void Delete(IBar bar, ICutPlaneTool tool) => bar.ClearCutPlane(tool.Id);
    }
}
