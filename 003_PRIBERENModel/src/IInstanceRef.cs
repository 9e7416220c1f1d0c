using PRIBEREN.NetMath;
using PRIBEREN.Model.PlatformObjects;
using Bravatec;

namespace PRIBEREN.Model
{
	/// <summary>
	/// Transient reference to a <see cref="IInstance"/> within a certain <see cref="IGroup"/> context.
	/// </summary>
    public interface IInstanceRef
    {
        /// <summary>
        /// Gets the reference id for the <see cref="IInstance"/> in the parent context.
        /// </summary>
		/// <param name="createIfNotExists">Set <c>true</c> to automatically create a new identifier when needed.</param>
        RefId GetRefId(bool createIfNotExists = false);
        /// <summary>
        /// The same instance can be referenced from several groups. Source is shared between them,
        /// while the transformation belongs to each reference.
        /// </summary>
        IInstance Source { get; }
        
        IGroup Parent { get; }

        /// <summary>
        /// Instance's position by number in various situations
        /// </summary>
        PositionNumber PositionNumber { get; }
    
        /// <summary>
        /// Removes this reference from its Parent group.
        /// </summary>
        void Remove();

        Matrix3D Transformation{ get; set; }

        void RefreshTransformation();

        IPlatformObject PlatformObject { get; }
        

        /// <summary>
        /// Returns false when the insertion did not happen.
        /// </summary>
        bool Insert();

        /// <summary>
        /// Used to mass copy the object items
        /// </summary>
        /// <param name="existingPlatformObject"></param>
        void InitializeFrom(IPlatformObject existingPlatformObject);

        /// <summary>
        /// Gets the current DisplayName
        /// </summary>
        /// <remarks>Do not use the one from Source! This one takes in consideration the index property of the ItemInstance</remarks>
        string DisplayName { get; }

        /// <summary>
        /// Unlike DisplayName, this is the full form of the name.
        /// </summary>
        string FullDisplayName { get; }

        void UpdateDisplayName();

        string CreateDisplayName();

        void SetRepresentation(RepresentationKind kind);


        /// <summary>
        /// Data stored per occurrence, separate from the definition data in
        /// IInstance.DefinitionGenData.
        /// </summary>
        IGenData OccurrenceGenData { get; }
    }
}
