/*
 * A latch machining exposing its notch bar id and contour parameters, updated from latch
 * parameters.
 */
using System.Collections.Generic;


using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Data;

namespace PRIBEREN.Model.Machinings
{
    public interface ILatch : IMachining
    {
        BarID NotchBarId { get; }
        IReadOnlyList<LatchContourParams> Contours { get; }

        void Update(CutClassLatchParameters latchParameters);
    }
}
