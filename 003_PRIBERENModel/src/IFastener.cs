using PRIBEREN.Model;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
    /// <summary>
    /// A part added to an <see cref="IElement">element</see> that does not interfere with other parts, nor it is required to be manufactured or ordered.<br/>
    /// A <see cref="IFastener">fastener</see> may be used into LogiKal's like fastening items.
    /// </summary>
    public interface IFastener : IInstance, IInstanceRef, ITagable
    {
        /// <summary>
        /// The setter replaces the definition. Call RefreshItemNumber afterwards so that the item
        /// number follows the definition.
        /// </summary>
        FastenerDefinition Definition { get; set; }
        /// <summary>
        /// Takes the item number again from the current Definition.
        /// </summary>
        void RefreshItemNumber();
    }
}
