using PRIBEREN.Model.Enums;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using System.Collections;
using PRIBEREN.Model.PlatformObjects;
using Bravatec;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Represents an %framework of a <see cref="IElement">aluminium element</see>, which determines its size and shape , specific surfaces and profiles on it<br/>
    /// An %framework consists of a collection of <see cref="Axis">axis</see> segments, which collectively form a closed loop, and a collection of <see cref="IPlanarSurface">planar surfaces</see>
    /// covering the axis loop with partial or full coarege of its assigned <see cref="PanelSide">side</see>.<br/>
    /// <see cref="Axis"/> loop consists from at least four segents, from which at least two are opossite to each other and/or parallel,
    /// that is , if the loop was extruded on their normal direction, the eventual body of the eleme0t aleady on both opossite sides.
    /// </summary>
    public interface IElementFramework
    {
        /// <summary>
        /// Clears all axes and surfaces from the framework
        /// </summary>
        void Clear();
        /// <summary>
        /// Gets the side, which has been defined to laying on the %framework, for a generation  of suffaces on it.
        /// </summary>
        PanelSide PanelSide { get; }

        /// <summary>
        /// <c>true</c>, if at maximum one surface might be add. Otherwise a call to <see cref="AddSurface(IPlanarSurface)"/> might result in an exception.
        /// </summary>
        bool IsRestricted { get; }

        /// <summary>
        /// <c>true</c> if <see cref="Axis"/> collection is empty; otherwise <c>false</c>
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Adds the specified axis.
        /// </summary>
        /// <param name="ax">The <see cref="Axis"/> to add.</param>
        void AddAxis(Axis ax);

        /// <summary>
        /// Creates a new typed axis, which consists of the specified collection of already existing axis
        /// </summary>
        /// <param name="axes">Collection of axis. If the collecion belongs to the framework, the axis are removed from it. If not the axis are copied.</param>
        /// <returns>Produced Axis</returns>
        Axis CreateAxis(List<Axis> axes);

        /// <summary>
        /// Removes the axis by id.
        /// </summary>
        void RemoveAxis(AxisID id);

        /// <summary>
        /// Takes an axis id that already exists in this framework.
        /// </summary>
        void InvertAxis(AxisID id);
        /// <summary>
        /// Adds a <see cref="IPlanarSurface"/> to the framework.
        /// </summary>
        /// <param name="surface">Surface to add</param>
        void AddSurface(IPlanarSurface surface);

        /// <summary>
        /// Adds a <see cref="IPlanarSurface"/> to the framework and assign it to the specified surface id
        /// </summary>
        void AddSurface(IPlanarSurface surface, SurfaceID id);

        /// <summary>
        /// Creates a new typed surface, which is union of the axis, which surfaces have id's matching to the given id's.
        /// </summary>
        /// <param name="surfaceIds">Collection of surface that are going to make new surface</param>
        /// <returns>Produced IPlanarSurface</returns>
        IPlanarSurface CreateSurface( ICollection<SurfaceID> surfaceIds);

        /// <summary>
        /// Removes the surface specified by ID.
        /// </summary>
        void RemoveSurface(SurfaceID id);

        /// <summary>
        /// Adds an Axis, which corresponds another <see cref="Axis">Axis</see> outside the framework to the frame.
        /// </summary>
        /// <param name="referenceGeometry">external <see cref="Axis"/>. Used to identify closest matching <see cref="Axis"/>. If in the range of a tolerance axis is found, its ID is added to the external route.
        /// Otherwise, an  exeption will be thrown.
        /// </param>
        /// <param name="tolerance"><see cref="Millimeter">minimum distance</see> between two <see cref="Axis">Axis</see> to identify the specified <see cref="Axis"/> by a parameter.
        /// </param>
        /// <returns>Returns the Axis from the framewor or null</returns>
        Axis AddCorrespondingAxis(Axis referenceGeometry, double tolerance);

        /// <summary>
        /// Gets the <see cref="Axis"/> by corresponding <see cref="AxisID"/>.
        /// </summary>
        /// <returns><see cref="Axis"/> gotten from Route with specified <see cref="AxisID"/> or <c>null</c> if not found.</returns>
        Axis GetAxis(AxisID id);

        /// <summary>
        /// Restores the axis from the backup
        /// </summary>
        /// <returns>Resotred axis of null if 'id' not found in the backup.</returns>
        Axis RestoreAxis(AxisID id);
        
        /// <summary>
        /// Gets the <see cref="IPlanarSurface"/> matching the specified route which corresponds external surface outside the framework to the frame.
        /// </summary>
        /// <param name="referenceGeometry">External <see cref="IPlanarSurface"/>. Used to identify surface from the framework by thes id.</param>
        /// <returns><see cref="Axis"/> determined by <see cref="SurfaceID" /> or <c>null</c> if not found.</returns>
        IPlanarSurface FindSurface(IPlanarSurface referenceGeometry);

        /// <summary>
        /// Gets the <see cref="IPlanarSurface"/> with the specified id.
        /// </summary>
        /// <param name="id">Key to get the surface by</param>
        /// <returns>A surface with the specified SurfaceId.</returns>
        IPlanarSurface GetSurface(SurfaceID id);

        /// <summary>
        /// geometryInverted tells the caller that the update reversed the geometry, so
        /// direction-dependent data may need to be updated.
        /// </summary>
        void Update(out bool geometryInverted);

        /// <summary>
        /// Refreshes cached framework data without the out result that Update gives.
        /// </summary>
        void UpdateCache();

        /// <summary>
        /// Checks if the passed axis is a neghbouring <see cref="Axis">axis</see> of the specified surface
        /// </summary>
        /// <param name="surface">Surface to get the neibour axis of it</param>
        /// <param name="ax">Axis to compare to the surface</param>
        /// <returns>true if the axis is a neighbour axis of the surface, false if it is not</returns>
        bool AreNeighbours(Axis ax, IPlanarSurface surface, GlassAlignment side);

        /// <summary>
        /// Set the created element surface where the element should be updated on
        /// </summary>
        /// <param name="surfaces">Surfaces that define the geometry position</param>
        void SetRestriction(IEnumerable<IPlanarSurface> surfaces, bool persistant);

        /// <summary>
        /// Gets the occupied surface of the element
        /// </summary>
        ElementSurface GetOccupiedSurface();

        /// <summary>
        /// Clears the the element surface restriction
        /// </summary>
        /// <remarks>Method should be used in cases when the element should not be updated on the specified surface</remarks>
        void ClearRestriction(bool temporaryOnly);

        /// <summary>
        /// Maps each bar id to its starting dynamic axis. InitDynamicAxis fills this map.
        /// </summary>
        IDictionary<BarID, Axis> InitialDynamicAxis { get; }

        /// <summary>
        /// Call this before reading InitialDynamicAxis.
        /// </summary>
        void InitDynamicAxis();

        /// <summary>
        /// Gets the so called edge proxies (Fastener or generic), which represents the referenced axis in the context of the framework of the parent instance
        ///(<see cref="IFastener"/> or <see cref="IGroup"/>)
        /// </summary>
        /// <returns>All edges proxies referring to axis </returns>
        ICollection<object> GetEdgeProxiesInParentContext(AxisID id);

		/// <summary>
		/// Gets normals to the element axes in global coordinates.
		/// </summary>
		/// <param name="surface">Target element surface</param>
		/// <returns>Computed axis normals</returns>
		IReadOnlyList<UnitVector3D> GetSegmentNormals(IPlanarSurface surface);

        /// <summary>
        /// Gets the native object
        /// </summary>
        object NativeObject { get; }
    }
}
