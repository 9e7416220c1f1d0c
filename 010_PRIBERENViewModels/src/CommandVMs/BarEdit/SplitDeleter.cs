using PRIBEREN.Model;
using PRIBEREN.Model.Bar.WorkTools;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.BarEdit
{
    /// <summary>Removes the splits by the current split tool from the bars that no longer take them.</summary>
    public class SplitDeleter : BarToolDeleter<ISplitTool>
    {
        public SplitDeleter(IElement source, Func<ISplitTool> getSplit) : base(source, getSplit) { }

        protected override IEnumerable<IBar> GetBars(ISplitTool tool) => _Source.GetPlaneSplits(tool.Id)?.Keys ?? Enumerable.Empty<IBar>();

        protected override void Delete(IBar bar, ISplitTool tool) => _Source.DeleteSplit(bar, tool.Id);
    }
}
