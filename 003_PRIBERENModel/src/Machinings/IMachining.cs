/*
 * Base contract for a machining on a part: owning part, axis position, partner object and
 * validity. It also offers cloning onto a new owner and reads both the applied and the current
 * parameters.
 */
using PRIBEREN.Model.Data;
using static PRIBEREN.Model.Machinings.Data.CutPlaneData;
using static PRIBEREN.Model.Machinings.Data.CutLineData;
namespace PRIBEREN.Model.Machinings
{
	public interface IMachining
	{
		IPart Owner { get; }
		bool IsGenerated { get; }
		AxisPointType Position { get; }
		bool GeometryValid { get; }
		ObjectID PartnerObjectId { get; }
		IMachining Clone(IPart newOwner);
		bool EqualsTo(IMachining machining);
		object NativeObject { get; }
		IBinaryDataObject AppliedParams { get; }
		IBinaryDataObject GetCurrentParams(bool setAsApplied);
	}
}
