/*
 * Builds a one-line text description of a panel definition from its infill type, total thickness
 * and the thickness and material of each part. For glass panels, a private count of glazing layers
 * is first derived from the order of the parts, and Description puts that count in front of the
 * glazing type text.
 */
namespace PRIBEREN.Model.Helpers
{
    using System;
    using System.Linq;

    /// <summary>
    /// A helper class for checking panels for different conditions.
    /// </summary>
    public static class PanelDefinitionHelper
    {
        /// <summary>Gets the number of glazing layers, not counting the spacers.</summary>
        /// <param name="panel">The panel.</param>
        /// <returns>
        /// The number of glazing layers.
        /// </returns>
        private static int GetGlazingCount(IPanelDefinition panel)
        {
            // Non-glass panels and badly ordered layer stacks both yield -1, which Description
            // treats like zero, so it prints no count.
            if (panel.InfillType != InfillType.Glass)
            {
                return -1;
            }

            if (panel.Parts.Count == 0)
            {
                return 0;
            }

            // The stack must start and end with glazing, so a spacer on either outer side makes
            // the panel uncountable.
            if (panel.Parts.First().LayerType != PanelLayerType.Glazing)
            {
                return -1;
            }

            if (panel.Parts.Last().LayerType != PanelLayerType.Glazing)
            {
                return -1;
            }

            var lastLayerType = panel.Parts.First().LayerType;
            var glazingCount = 1;
            // Each layer must differ from the one before it, and every spacer separates one more
            // pane. Example: Glazing/Spacer/Glazing/Spacer/Glazing gives 1 + 2 = 3, while
            // Glazing/Glazing returns -1.
            foreach (var layer in panel.Parts.Skip(1))
            {
                if (layer.LayerType == lastLayerType)
                {
                    return -1;
                }

                if (layer.LayerType == PanelLayerType.Spacer)
                {
                    glazingCount++;
                }

                lastLayerType = layer.LayerType;
            }

            return glazingCount;
        }

        /// <summary>
        /// Constructs description for a panel.
        /// </summary>
        /// <param name="panel">The panel for which to construct description.</param>
        /// <param name="maxMaterialListSize">The maximum number of materials to display in detail.</param>
        /// <returns>The description.</returns>
        public static string Description(
            this IPanelDefinition panel,
            int maxMaterialListSize)
        {
            var glazingCount = GetGlazingCount(panel);
            string description;
            switch (panel.InfillType)
            {
                case InfillType.Glass:
                    // A count of 0 or -1 leaves the type text empty, but the thickness list below
                    // is still appended.
                    description = glazingCount > 0 ? $"{glazingCount}{Texts.GlazingType}" : string.Empty;
                    break;
                case InfillType.Sheet:
                    description = Texts.SheetType;
                    break;
                default:
                    return string.Empty;
            }

            // All part thicknesses are joined with slashes inside parentheses after the total
            // thickness. Material names follow only when the part count is at most
            // maxMaterialListSize, so a larger stack shows thicknesses alone.
            if (panel.Parts.Count > 0)
            {
                description += $" {panel.Thickness} ({panel.Parts.First().Thickness.ValueS}";
                foreach (var part in panel.Parts.Skip(1))
                {
                    description += $"/{part.Thickness.ValueS}";
                }

                if (panel.Parts.Count <= maxMaterialListSize)
                {
                    description += $" {panel.Parts.First().Material.DisplayName}";
                    foreach (var part in panel.Parts.Skip(1))
                    {
                        description += $"/{part.Material.DisplayName}";
                    }
                }

                description += ")";
            }

            return description;
        }
    }
}
