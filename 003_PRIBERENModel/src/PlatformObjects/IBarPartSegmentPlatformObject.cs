/*
 * Platform-side view of one bar part segment. It holds gaps and additional lengths at both ends, a
 * base length, a panel thickness and a profile index. It also covers body generation from an
 * instance definition, machining order and generator, and the plane at an axis position.
 */
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IBarPartSegmentPlatformObject : IPlatformObject
	{
		BarPartDefinitionOccurenceID BarPartDefinitionOccurenceID { get; set; }
		Millimeter StartGap { get; set; }
		Millimeter EndGap { get; set; }
		Millimeter StartAdditionalLen { get; set; }
		Millimeter EndAdditionalLen { get; set; }
		Millimeter CutLength { get; }
		/// <summary>
		/// CutLength has no setter here; this method is the declared way to refresh it after the
		/// lengths it may depend on change.
		/// </summary>
		void UpdateCutLength();
		Millimeter BaseLength { get; set; }
		Millimeter PanelThickness { get; set; }
		int ProfileIndex { get; set; }
		void ReorderMachinings(IReadOnlyList<IMachining> orderedMachinings);
		void GenerateBody(IInstanceDefinition definition);
		void DeleteBody();
		IMachiningGenerator MachiningGenerator { get; }
		Plane GetPlaneAt(AxisPointType position);
	}
}
