/*
 * Represents one material as an entry in the visibility filter. Two entries are equivalent when
 * their runtime types match exactly and they share the same material and visibility.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Persistence;
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    [DataContract]
    public class MaterialItem : VisbilityItem, IPersistentEquivalence
    {
        [DataMember]
        public Material Material { get; set; }

        public MaterialItem(Material material, string displayName, Action notifyMaterials) : base(displayName,
            notifyMaterials)
        {
            Material = material;
        }

        public bool IsEquivalentTo(object other)
        {
            if ((other == null) || !GetType().Equals(other.GetType()))
            {
                return false;
            }

            var o = (MaterialItem) other;
            // The display name and the notify callback are not part of the comparison.
            return Material.Equals(o.Material) && IsVisible.Equals(o.IsVisible);
        }
    }
}
