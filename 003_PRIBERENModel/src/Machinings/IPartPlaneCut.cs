/*
 * A machining tied to a cut plane id, with settable offset and end-or-start flag and a plane
 * geometry.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Machinings
{
    public interface IPartPlaneCut : IMachining
    {
        CutPlaneID CutPlaneID { get; }
        Millimeter Offset { get; set; }
        bool CutOnEndOrStart { get; set; }
        Plane Geometry { get; }
    }
}
