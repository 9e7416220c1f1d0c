/*
 * A part reference resolved for one panel thickness or variant, linked back to its variable
 * occurrence.
 */
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Definitions
{
    public interface IBarPartDefinitionConstReference : IBarPartDefinitionReference, IBaseInstanceDefinition
    {
        IBarPartDefinitionVariableReference VariableOccurence { get; }
    }
}
