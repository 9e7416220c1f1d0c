/*
 * Extension helpers on IBarDefinition: one tells whether a bar is a left or right element facade,
 * one decides whether another definition is a changed state of the same bar, and one checks
 * whether a panel thickness range is set. IsModificationOf works downward from the bar Ids through
 * the version and the part references to the part definitions each reference uses, and stops at
 * the first difference.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.NetMath;
using System;
using System.Linq;

namespace PRIBEREN.Model.Definitions
{
    public static class BarDefinitionHelper
    {
        internal static bool IsElementFacade(this IBarDefinition definition)
        {
            return definition.Type == BarDefinitionType.ElementFassadeLeft || definition.Type == BarDefinitionType.ElementFassadeRight;
        }

        /// <summary>
        /// Returns false for null input or for different Ids, so only two states of the same bar
        /// can count as a modification. Example: same Id and VersionId, and one part reference each
        /// with the same Id whose used definitions match in Id and VersionID in the same order,
        /// gives false. A changed VersionID on any of those used definitions gives true.
        /// </summary>
        internal static bool IsModificationOf(this IBarDefinition baseBar, IBarDefinition otherBar)
        {
            if (baseBar == null || otherBar == null)
            {
                return false;
            }

            if( baseBar.Id != otherBar.Id)
            {
                return false;
            }

            if (baseBar.VersionId == otherBar.VersionId)
            {
                var baseBarPartReferences = baseBar.PartReferences.ToList();
                var barPartReferences = otherBar.PartReferences.ToList();
                if (baseBarPartReferences.Count != barPartReferences.Count)
                {
                    return true;
                }
                // References and their used definitions are paired by position, so the same items
                // in another order count as a modification.
                for (int i = 0; i < baseBarPartReferences.Count; i++)
                {
                    IBarPartDefinitionVariableReference partRefBase = baseBarPartReferences[i];
                    IBarPartDefinitionVariableReference partRefOther = barPartReferences[i];
                    if (partRefBase.Id == partRefOther.Id)
                    {
                        var baseUsedDefinitions = partRefBase.GetUsedDefinitions().ToList();
                        var baseOtherDefinitions = partRefOther.GetUsedDefinitions().ToList();
                        if (baseUsedDefinitions.Count != baseOtherDefinitions.Count)
                        {
                            return true;
                        }
                        for (int j = 0; j < baseUsedDefinitions.Count; j++)
                        {
                            IBarPartDefinition baseDefinition = baseUsedDefinitions[j];
                            IBarPartDefinition otherDefinition = baseOtherDefinitions[j];
                            if (baseDefinition.Id != otherDefinition.Id || baseDefinition.VersionID != otherDefinition.VersionID)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        public static bool HasPanelThicknessRestriction(this IBarDefinition bar)
        {
            // Both bounds must be set; a bar with only a minimum or only a maximum has no
            // restriction.
            return bar.PanelThicknessMax != Data.Units.Millimeter.Invalid && bar.PanelThicknessMin != Data.Units.Millimeter.Invalid;
        }

    }
}
