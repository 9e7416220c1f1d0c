using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Definitions.Properties;
using System.Collections.ObjectModel;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using System.Collections.Generic;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Describes allone base cassette element, which sits on the backing frame.
    /// </summary>
    public interface IElementRef: IGroupRef
    {
        /// <summary>
        /// returns reference element.
        /// </summary>
        IElement Source { get; }

		/// <summary>
		/// Every call here must be matched by a call to EndUpdate.
		/// </summary>
		void BeginUpdate();
		/// <summary>
		/// The versionGuid follows the same rules as IElement.EndUpdate. Without it, no new undo
		/// point is created.
		/// </summary>
		void EndUpdate(ElementVersionID newVersionGuid = null);

        /// <summary>
        /// Gets the <see cref="IBar"/> collection of this document.
        /// </summary>
        ReadOnlyCollection<IBar> Bars { get; }

        /// <summary>
        /// Gets the <see cref="IPanel"/> collection of this document.
        /// </summary>
        ReadOnlyCollection<IPanel> Panels { get; }

        /// <summary>
        /// Gets the <see cref="IFastener"/> collection of this document.
        /// </summary>
        ReadOnlyCollection<IFastener> Fasteners { get; }

        /// <summary>
        /// Gets the <see cref="CutClassLib"/> of this element, which describes the <see cref="MachiningSideRules">machining side rule</see> for each <see cref="CutClassData">cut class</see>.
        /// </summary>
        CutClassLib CutClassLib { get; }

        /// <summary>
        /// Gets the <see cref="IElementFramework"/> of this element.
        /// </summary>
        IElementFramework Framework { get; }

        /// <summary>
        /// Gets the side on which the element is placed.
        /// </summary>
        PanelSide FrameFaceSide { get; }

        /// <summary>
        /// Tells you if the element is valid
        /// </summary>
        /// 
        /// <returns>True if the frame is valid, otherwise returns false.</returns>
        bool IsFrameValid();

        /// <summary>
        /// Initializes the Element with a physical surface, combines frameAxis with given frameAxis.
        /// </summary>
        void AttachSurface(IElementFramework framework, ElementSurface surface, IBar bar, bool barStartOrEnd, Axis frameAxis, bool frameAxisStartOrEnd);

        /// <summary>
        /// Removes the physical surface reference.
        /// </summary>
        void DetachSurface();

        /// <summary>
        /// Updates transformation matrix for relocation of frame axis after Route update.
        /// </summary>
        void UpdateTransformation();

        /// <summary>
        /// Unlike IElement.GetUsedAxisIds, this method takes no barAxesOnly filter.
        /// </summary>
        ICollection<AxisID> GetUsedAxisIds();


        /// <summary>
        /// Gets the base bar and its path-curve position
        /// </summary>
        (IBar, AxisPointType) GetBaseBar();

        /// <summary>
        /// Gets the surface definie by the element ossiration and defenition
        /// </summary>
        ElementSurface GetFrameSurface();
    }

	/// <summary>
	/// Clustering element comprising multiple <see cref="IElementRef"/>.
	/// </summary>
	public interface IFacade : IElement { 
		/// <summary>
		/// Elements in this facade.
		/// </summary>
		System.Collections.Generic.IEnumerable<IElementRef> Elements{ get; }


        /// <summary>
        /// Creates a facade element from the given surfacs union based on previously defined bar and panel definitions, cut paramets and identification
        /// </summary>
        /// <param name="displayName">Element display name</param>
        /// <param name="surfaces">Surface union</param>
        /// <param name="barVariant">BarVariant definition for bars within the element</param>
        /// <param name="panelDefinition">Panel definition for panel in the element</param>
        /// <param name="cutParams">Cut prameters between elements</param>
		IElement CreateElement(string displayName, System.Collections.Generic.IEnumerable<IPlanarSurface> surfaces, IBarVariantDefinition barVariant, IPanelDefinition panelDefinition, BarCutParams cutParams);

        /// <summary>
        /// Creates a facade element from the given surfacs union based on previously defined bar and panel definitions, cut paramets and identification
        /// </summary>
        /// <param name="displayName">Element display name</param>
        /// <param name="surfaces">Surface union</param>
        /// <param name="id">Element id identification, other elements shares this id</param>
		IElement CreateElement(string displayName, System.Collections.Generic.IEnumerable<IPlanarSurface> surfaces, ElementID id, IExternalDefinitionData externalData = null);

		/// <summary>
		/// Add an element to this facade.
		/// </summary>
		IElementRef AddElement(IElement element, Matrix3D transformation);

	}
	/// <summary>
	/// Reference to a <see cref="IFacade"/>.
	/// </summary>
	public interface IFacadeRef : IElementRef
	{
		/// <summary>
		/// Hides IElementRef.Source with the narrower IFacade type.
		/// </summary>
		new IFacade Source { get; }
	}
}
