/*
 * A part reference that may use several part definitions, listed by GetUsedDefinitions; it can be
 * copied shallowly or deeply.
 */
using System.Collections.Generic;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Definitions
{
    public interface IBarPartDefinitionVariableReference : IBarPartDefinitionReference
    {
        ICollection<IBarPartDefinition> GetUsedDefinitions();
        IBarPartDefinitionVariableReference Copy(bool deep);
    }
}
