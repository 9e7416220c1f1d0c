/*
 * Platform part object for a panel part. Thickness, definition id and geometry key are read-write,
 * while trims, 3D region geometry and edge ids are set-only, so this interface offers no way to
 * read them back.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using System.Collections.Generic;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IPanelPartPlatformObject : IPlatformPartObject
	{
		Millimeter Thickness { get; set; }
		PanelPartDefinitionID DefinitionId { get; set; }
		string GeometryKey { get; set; }
		List<double> Trims { set; }
		Region3D Geometry { set; }
		List<PanelEdgeID> PanelEdgeIDs { set; }
		void SetFirstBodyRenderStyle(Material material);
	}
}
