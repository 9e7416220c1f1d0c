/*
 * Definition helpers that recognise element facade bars and decide whether two definitions with
 * the same Id differ.
 */
using System.Linq;

namespace PRIBEREN.Model.Definitions
{
    internal static class BarDefinitionExtentions
    {
        internal static bool IsElementFacade(this IBarDefinition definition)
        {
            // Only the left and right element facade types count.
            return definition.Type == BarDefinitionType.ElementFassadeLeft || definition.Type == BarDefinitionType.ElementFassadeRight;
        }

        internal static bool IsModificationOf(this IBarDefinition baseBar, IBarDefinition otherBar)
        {
            // Returns false for null or for different Ids, and true when the same Id differs in
            // version, in part references or in the definitions they use.
            if (baseBar == null || otherBar == null)
                return false;

            if (baseBar.Id != otherBar.Id)
                return false;

            if (baseBar.VersionId != otherBar.VersionId)
                return true;

            var baseDefs = baseBar.PartReferences.ToList();
            var otherDefs = otherBar.PartReferences.ToList();

            if (baseDefs.Count != otherDefs.Count)
                return true;

            // The comparison is positional, so the same part references in another order count as
            // a modification.
            for (var i = 0; i < baseDefs.Count; i++)
            {
                var baseDef = baseDefs[i];
                var otherDef = otherDefs[i];

                if (baseDef.Id != otherDef.Id)
                    return true;

                var baseDef2 = baseDef.GetUsedDefinitions().ToList();
                var otherDef2 = otherDef.GetUsedDefinitions().ToList();

                if (baseDef2.Count != otherDef2.Count)
                    return true;

                for (var j = 0; j < baseDef2.Count; j++)
                {
                    var baseDef3 = baseDef2[j];
                    var otherDef3 = otherDef2[j];

                    // Any nested definition that differs in Id or VersionID counts as a change.
                    if (baseDef3.Id != otherDef3.Id || baseDef3.VersionID != otherDef3.VersionID)
                        return true;
                }
            }
            return false;
        }
    }
}
