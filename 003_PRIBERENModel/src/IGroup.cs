using System.Collections.Generic;
using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
    /// <summary>
    /// A group is itself an instance that owns child instance references.
    /// </summary>
    public interface IGroup: IInstance
    {
        void Add(IInstanceRef instance);
        void Remove(IInstanceRef instance);

        /// <summary>
        /// Gives an index for a new child part that is not yet taken in this group.
        /// </summary>
        int GetFreePartIndex();
        IReadOnlyCollection<IInstanceRef> GetInstances();

        /// <summary>
        /// Creates a new child instance.
        /// </summary>
        IInstanceRef CreateChildInstance(IPlatformObject platformObject);
        /// <summary>
        /// Call this method when you create a group with the
        /// CreateChildInstance-method and want to commit all children.
        /// </summary>
        void CompleteCreating();

        /// <summary>
        /// Removes all children etc of the document.
        /// </summary>
        void Clear();

    }
}
