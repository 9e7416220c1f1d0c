/*
 * Builds a per-segment count of the bars reached from one element reference and hands those counts
 * to the active drawing's Update, together with the 3D/2D choice and the delete flag. The
 * constructor is protected, so only derived classes create it. They supply the drawing, element
 * reference, model requester and progress reporter.
 */
using PRIBEREN.ViewModels.Core;
using System.Collections.Generic;

using PRIBEREN.Model;
using System.Windows;
using PRIBEREN.Model.Helpers;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class DwgUpdateVM : CommandVM
    {
        protected readonly IManufacturingDrawing _ActiveDrawing;
        private readonly IProgressReporter _ProgressReporter;
        private readonly IElementRef _ElementRef;
        private readonly ModelRequester _ModelRequester;

        public ManufacturingDrawingObjectsFilter MdoFilter { get; set; } = ManufacturingDrawingObjectsFilter._3D2D;
        protected DwgUpdateVM(IManufacturingDrawing activeDrawing, IElementRef elementRef, ModelRequester requester, IProgressReporter progressReporter) :
            base()
        {
            _ActiveDrawing = activeDrawing;
            _ProgressReporter = progressReporter;
            _ElementRef = elementRef;
            _ModelRequester = requester;
        }

        public bool DoDelete { get; set; }

        protected override bool OnApply()
        {
            // The bars are fetched through the static ModelRequester call, not the _ModelRequester
            // instance; each item pairs a bar (Reference) with the context it appears in.
            var bars = ModelRequester.GetBars(_ElementRef);
            Dictionary<IBarPartSegment, int> segmentCounts = new Dictionary<IBarPartSegment, int>();
            foreach (ContextDependentInstance<IBar> b in bars)
                foreach (IBarPartSegment segment in BarHelper.Segments(b.Reference))
                    if (MdoFilter == ManufacturingDrawingObjectsFilter.Mode2D || MdoFilter == ManufacturingDrawingObjectsFilter._3D2D || _ModelRequester.IsVisible(segment, b.Context))
                    {
                        // A segment reached through several bar instances is tallied per instance:
                        // reached twice, it ends with a count of 2.
                        if (segmentCounts.TryGetValue(segment, out int value))
                            segmentCounts[segment] = value + 1;
                        else
                            segmentCounts[segment] = 1;
                    }
            // The second argument is true only in _3D2D mode. OnApply ignores any outcome of
            // Update and always returns true.
            _ActiveDrawing.Update(segmentCounts, MdoFilter == ManufacturingDrawingObjectsFilter._3D2D, DoDelete, _ProgressReporter);
            return true;
        }
    }
}
