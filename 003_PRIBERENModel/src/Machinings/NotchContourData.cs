/*
 * Carries one notch contour: edge offsets, an active flag and a latch chain id, all fixed at
 * construction. The offsets list is stored as passed, not copied.
 */
using System.Collections.Generic;

using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model.Machinings
{
    public class NotchContourData
    {
        public NotchContourData(List<Millimeter> offsets, bool active, BarPartDefinitionOccurenceID latchChainId)
        {
            EdgesOffsets = offsets;
            IsActive = active;
            LatchChainId = latchChainId;
        }

        public bool IsActive { get; }
        public List<Millimeter> EdgesOffsets { get; }
        public BarPartDefinitionOccurenceID LatchChainId { get; }
    }
}
