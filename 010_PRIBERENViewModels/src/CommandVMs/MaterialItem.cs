/*
 * Pairs a Material with a display name and an active flag; only IsActive can change after
 * construction.
 */
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.ViewModels.CommandVMs
{
	public class MaterialItem
	{
		public Material Material { get; }
		public string DisplayName { get; }
		public bool IsActive { get; set; }

		public MaterialItem(Material material, string displayName)
		{
			Material = material;
			DisplayName = displayName;
		}
	}
}
