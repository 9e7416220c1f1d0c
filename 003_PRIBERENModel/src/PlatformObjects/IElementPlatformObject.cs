/*
 * Platform group object for an element with id, version id, cut-plane and split tools, and
 * work-tool creation.
 */
using PRIBEREN.Model.Bar.WorkTools;
using System.Collections.Generic;

namespace PRIBEREN.Model.PlatformObjects
{
	public interface IElementPlatformObject : IPlatformGroupObject
	{
		ElementID Id { get; set; }
		ElementVersionID VersionId { get; set; }
		IEnumerable<ICutPlaneTool> GetCutPlaneTools();
		IEnumerable<ISplitTool> GetSplitTools();
		void InheritFileNames();
		IPlaneTool CreateBarWorkTool(object Entity, bool splitOrCut);
		/// <summary>
		/// Redeclares the inherited get-only DefinitionDisplayName with a setter, hiding it for
		/// callers holding this type.
		/// </summary>
		string DefinitionDisplayName { get; set; }
	}
}
