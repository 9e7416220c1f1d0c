/*
 * A single fastener part whose definition can be set or taken from another fastener.
 */
using PRIBEREN.Model.Data;

namespace PRIBEREN.Model
{
    public interface ISingleFastener : IFastener, IPart
    {
        new Definitions.SingleFastenerDefinition Definition { get; set; }
        void UseDefinitionOf(ISingleFastener other);
    }
}
