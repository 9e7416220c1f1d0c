using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model
{
    public interface IManufacturingDrawing
    {
        /// <summary>
        /// Gets native manufacturing drawing object from platform.
        /// Should be always cast to Platform<See cref="ManufacturingDrawing"/>  object.
        /// </summary>
        object NativeObject { get; }

        /// <summary>
        /// sheetOnly limits the update to the sheets. doDelete allows drawings to be deleted.
        /// segmentData stores custom values for each segment.
        /// </summary>
        void Update(Dictionary<IBarPartSegment, int> segmentData, bool sheetOnly, bool doDelete, IProgressReporter progress);

        /// <summary>
        /// Creates or updates drawings.
        /// </summary>
        /// <param name="segmentData">Storage for custom segment information</param>
        /// <param name="progress">Progress object for report</param>
        /// <param name="useBreaks">Indicator value if the drawing having breaks</param>
        void GenerateSheets(Dictionary<IBarPartSegment, int> segmentData, bool useBreaks, IProgressReporter progress);
    }
}
