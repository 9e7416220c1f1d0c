/*
 * A variant of a bar definition: it turns variable part occurrences into constant references,
 * compares itself with other variants, copies onto another bar definition and saves to generated
 * data.
 */
using System.IO;
using System.Collections;

namespace PRIBEREN.Model.Definitions
{
    public interface IBarVariantDefinition
    {
        IBarDefinition BarDefinition { get; }
        IBarVariantDefinition Clone();
        IBarVariantDefinition Copy(IBarDefinition barDefinition);
        IBarPartDefinitionConstReference GetConstReference(IBarPartDefinitionVariableReference variableOccurence);
        bool IsEqualTo(IBarVariantDefinition other);
        void Save(IGenData gen);
    }
}
