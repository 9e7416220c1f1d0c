/*
 * Holds one panel layer's type, material and thickness, plus an optional trim that defaults to
 * null. All values are fixed at construction.
 */
#region

using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;

#endregion

namespace PRIBEREN.Model.Definitions
{
	public class PanelLayer
	{
		public PanelLayer(PanelLayerType layerType, Material material, Millimeter thickness, Millimeter trim = null)
		{
			LayerType = layerType;
			Material = material;
			Thickness = thickness;
			Trim = trim;
		}

		public PanelLayerType LayerType { get; private set; }
		public Material Material { get; private set; }
		public Millimeter Thickness { get; private set; }
		public Millimeter Trim { get; private set; }
	}
}
