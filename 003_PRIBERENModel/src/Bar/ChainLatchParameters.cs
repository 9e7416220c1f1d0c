/*
 * Holds a latch axis gap and a list of activity flags, both set once in the constructor and
 * exposed read-only.
 */
using System.Collections.Generic;

using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Bar
{
    public class ChainLatchParameters
    {
        public ChainLatchParameters(Millimeter axisGapLatch, List<bool> activitiyStates)
        {
            AxisGapLatch = axisGapLatch;
            ActivitiyStates = activitiyStates;
        }

        public Millimeter AxisGapLatch { get; }
        public List<bool> ActivitiyStates { get; }
    }
}
