/*
 * Represents one item number as an entry in the visibility filter and holds geometry previews of
 * its parts. Equivalence for persistence depends only on the item number and the visibility.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    [DataContract]
    public class ItemNumberItem : VisbilityItem, IPersistentEquivalence
    {
        [DataMember]
        public ItemNumber ItemNumber { get; set; }

        /// <summary>
        /// The list starts empty and is not used by IsEquivalentTo.
        /// </summary>
        public ICollection<GeometryPreviewItem> PartPreviews { get; } = new List<GeometryPreviewItem>();

        public ItemNumberItem(ItemNumber itemNumber, string displayName, Action notifyItemNumbers) : base(
            displayName, notifyItemNumbers)
        {
            ItemNumber = itemNumber;
        }

        public bool IsEquivalentTo(object other)
        {
            // Returns false for null or for any other runtime type, including a subclass.
            if ((other == null) || !GetType().Equals(other.GetType()))
            {
                return false;
            }

            var o = (ItemNumberItem) other;
            return ItemNumber.Equals(o.ItemNumber) && IsVisible.Equals(o.IsVisible);
        }
    }
}
