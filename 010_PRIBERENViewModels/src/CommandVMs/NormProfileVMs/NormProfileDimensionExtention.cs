/*
 * Builds a display label for a norm profile's radius range, formatted in millimetres, or returns
 * null when there is no range to show.
 */
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Model.Libraries;

namespace PRIBEREN.ViewModels.CommandVMs.NormProfileVMs
{
    internal static class NormProfileDimensionExtention
    {
        internal static string RadiusLabel(this NormProfileDimension normProfile)
        {
            // A null profile and a single radius, where min equals max, both yield null, so
            // callers must handle a missing label.
            if (normProfile == null || normProfile.RadiusMin == normProfile.RadiusMax)
            {
                return null;
            }

            string radii          = normProfile.RadiusMin.ValueWithPrecision(1) + " mm - " +
                                    normProfile.RadiusMax.ValueWithPrecision(1) +
                                    " mm";
            return string.Format(Text.DB["PLT_NormProfileTree_001", "Radius [{0}]"],radii);
                
        }
    }
}
