/*
 * A platform object with a panel side, a read-only geometry id and a parameter state id.
 */
using PRIBEREN.Model.Enums;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IFrameworkPlatformPartObject : IPlatformObject
	{
		PanelSide PanelSide { get; set; }
		string GeometryId { get; }
		ParamsStateID ParametersStateId { get; set; }
	}
}
