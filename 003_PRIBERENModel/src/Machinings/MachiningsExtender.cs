/*
 * Ranks machinings by type: latches 2, notches 4, plane cuts 6, anything else 5, and part cuts 1
 * when a latch with the same partner object exists, otherwise 3.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Machinings;

namespace PRIBEREN.Model.Machinings
{
    public static class MachiningsExtender
    {
        public static int GetPriority(this IMachining machining, IReadOnlyCollection<IMachining> allMachinings)
        {
            // Cases are tested in order, so an object implementing several of these interfaces
            // gets the first matching priority.
            switch (machining)
            {
                case IPartCut partCut:
                    return !allMachinings.Any(m => m is ILatch l && m.PartnerObjectId == machining.PartnerObjectId) ? 3 : 1;
                case INotch notch:
                    return 4;
                case ILatch latch:
                    return 2;
                case IPartPlaneCut partPlaneCut:
                    return 6;

                default:
                    return 5;
            }
        }
    }
}
