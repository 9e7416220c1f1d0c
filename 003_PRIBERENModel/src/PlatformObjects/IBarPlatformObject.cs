/*
 * Platform group object for a whole bar, holding its base length and the bar, axis, definition and
 * version ids.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IBarPlatformObject : IPlatformGroupObject
	{
		Millimeter BaseLength { get; set; }
		BarID BarId { get; set; }
		AxisID AxisId { get; set; }
		BarDefinitionID DefinitionId { get; set; }
		BarDefinitionVersionID DefinitionVersionId { get; set; }
		/// <summary>
		/// Adds a value argument to the name-only InitPropStr inherited from IPlatformObject.
		/// </summary>
		IPlatformObjectStringProperty InitPropStr(string name, string value);
		void AddBorder();
	}
}
