/*
 * Adds Get to reference collections: a linear scan that returns the first reference whose Id
 * equals the given id, or null if none does.
 */
using System.Collections.Generic;

namespace PRIBEREN.Model.Definitions
{
    public static class BarPartDefinitionInvariantOccurenceExtention
    {
        public static IBarPartDefinitionConstReference Get(this IReadOnlyCollection<IBarPartDefinitionConstReference> data, BarPartDefinitionOccurenceID id)
        {
            foreach(var def in data)
            {
                if(def.Id == id) return def;
            }

            return null;
        }
    }
}
