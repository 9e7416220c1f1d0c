using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Combines a fastener with a group of child instances.
    /// </summary>
    public interface IMultiFastener: IFastener, IGroup, IGroupRef
    {
        /// <summary>
        /// Narrows the inherited Definition to MultipleFastenerDefinition.
        /// </summary>
        new MultipleFastenerDefinition Definition { get; set; }
        /// <summary>
        /// Gets the parent element.
        /// </summary>
        IElement Parent { get; }

        /// <summary>
        /// Updates current multiple item to use definition and 
        /// </summary>
        /// <param name="other"></param>
        void UseDefinitionOf(IMultiFastener other);
    }
}
