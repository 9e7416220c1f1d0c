/*
 * Builds machinings: a general one from gen data, a latch, a notch from a placed extrusion or from
 * notch parameters, a part cut against a border bar, and a plane cut at either end with an offset.
 */
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Geometry;

namespace PRIBEREN.Model.Machinings
{
    public interface IFactory
    {
        IMachining Create(IGenData gen);
        ILatch     Create(CutClassLatchParameters latchParameters, IBar notchBar);
        INotch     Create(PRIBEREN.NetMath.Matrix3D pos, MaterialRegion geometry, Millimeter extrudeLength);
        INotch     Create(BarID latchBarId, CutClassNotchParameters latchParameters);

        IPartCut      Create(PartCutParams Params, BarID borderBarId);
        IPartPlaneCut Create(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset);
    }
}
