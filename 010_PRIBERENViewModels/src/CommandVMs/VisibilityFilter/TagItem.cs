/*
 * Represents one tag as an entry in the visibility filter, with geometry previews. Unlike the
 * material and item number entries, it has no data contract and no equivalence check.
 */
using PRIBEREN.Model;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;

namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    public class TagItem : VisbilityItem
    {
        public Tag Tag { get; }
        public ICollection<GeometryPreviewItem> PartPreviews { get; } = new List<GeometryPreviewItem>();

        public TagItem(Tag tag, string displayName, Action notifyTags) : base(displayName, notifyTags) => Tag = tag;
    }
}
