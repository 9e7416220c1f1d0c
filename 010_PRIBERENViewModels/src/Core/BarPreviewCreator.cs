/*
 * Builds preview geometry for a bar. For each part chain it takes the transformation of the
 * chain's first segment and applies it to every profile of that chain's part definition, wrapping
 * each result as a preview item. A null bar yields null, not an empty list.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;

using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.ViewModels.Core
{
    internal static class BarPreviewCreator
    {
        internal static ICollection<GeometryPreviewItem> GetBarPreviewItems(IBar bar)
        {
            if (bar == null)
                return null;
            var list = new List<GeometryPreviewItem>();
            foreach (var chain in bar.PartChains)
            {
                var transformation = bar.GetSegmentTransformation(chain.Segments.First());
                var partDefinition = chain.Definition.PartDefinition;
                foreach (var profile in partDefinition.Profiles.GetTransformed(transformation))
                {
                    list.Add(new GeometryPreviewItem(profile));
                }
            }
            return list;
        }
    }
}
