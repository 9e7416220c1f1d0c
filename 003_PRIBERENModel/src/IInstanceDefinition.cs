using System;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Defines a part 
    /// </summary>
    public interface IInstanceDefinition: IBaseInstanceDefinition
    {
        /// <summary>
        /// ChangedTime only advances through UpdateChangedTime. CreatedTime is read-only.
        /// </summary>
        DefinitionID Id { get; }
        DateTime CreatedTime { get; }
        DateTime ChangedTime { get; }
        void UpdateChangedTime();

        /// <summary>
        /// Retrieves the part's definition name.
        /// </summary>
        /// <returns>Returns the definition name.<br/>
        /// </returns>
        string Name { get; }
    }
}
