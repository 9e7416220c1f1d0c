/*
 * Platform group object for a panel, holding its definition, surface and panel ids, an offset and
 * its edge ids.
 */
using PRIBEREN.Model.Data.Units;
using System.Collections.Generic;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IPanelPlatformObject : IPlatformGroupObject
	{
		PanelDefinitionID DefinitionId { get; set; }
		SurfaceID SurfaceId { get; set; }
		PanelID PanelId { get; set; }
		Millimeter Offset { get; set; }
		List <PanelEdgeID> EdgeIDs { get; set; }

	}
}
