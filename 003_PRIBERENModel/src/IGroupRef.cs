using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Generic reference to a group part within a certain document(<see cref="IGroup"/>).
    /// </summary>
    public interface IGroupRef: IInstanceRef
    {
        /// <summary>
        /// The group this reference points to, resolved within the parent context.
        /// </summary>
        IGroup Source { get; }
        IPlatformGroupObject PlatformObject { get; }
    }
}
