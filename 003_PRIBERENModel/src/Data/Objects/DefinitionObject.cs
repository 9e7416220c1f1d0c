/*
 * Abstract base for definitions; each subclass returns its own new instance through Copy.
 */
namespace PRIBEREN.Model.Data.Objects
{
    public abstract class DefinitionObject
    {
        protected DefinitionObject()
        { }

        public abstract DefinitionObject Copy();
    }
}
