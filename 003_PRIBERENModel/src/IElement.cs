using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Bar;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.DB;

namespace PRIBEREN.Model
{
	/// <summary>
	/// Aluminium sections
	/// A <see cref="IElement">element</see> is composed by one or more <see cref="IBar">aluminium sections</see> and optionally by <see cref="IPanel">panels</see>.
	/// </summary>
	public interface IElement : IGroup
	{
		/// <summary>
		/// The framework holds the axes and surfaces that bars and panels are placed on.
		/// </summary>
		IElementFramework Framework { get; }

		/// <summary>
		/// The split source id is used to look up the axis that belongs to it.
		/// </summary>
		Axis FindAxis(BarSplitSourceID sid);

		/// <summary>
		/// Aluminium sections non-modifiable access to the collection.
		/// </summary>
   		ReadOnlyCollection<IBar> Bars{ get; }

   		/// <summary>
   		/// Aluminium sections non-modifiable definitons access to the collection.
   		/// </summary>
   		ReadOnlyCollection<IBarDefinition> BarDefinitions { get; }


   		/// <summary>
   		/// Panels non-modifiable access to the collection
   		/// </summary>
   		ReadOnlyCollection<IPanel> Panels{ get; }

   		/// <summary>
   		/// Fasteners non-modifiable access to the collection.
   		/// </summary>
   		ReadOnlyCollection<IFastener> Fasteners{ get; }

		/// <summary>
		/// Frame face side
		/// </summary>
		PanelSide FrameFaceSide { get; }

   		/// <summary>
   		/// Add one continuous section;
   		/// </summary>
   		IBar AddBar(Axis Axis, PRIBEREN.Model.Definitions.IBarVariantDefinition variantDefinition );


   		/// <summary>
   		/// Changes the axis of a bar section. 
   		/// </summary>
   		void ChangeAxis(IBar bar, Axis newAxis);

   		/// <summary>
   		/// Changes the surface of a panel. 
   		/// </summary>
   		void ChangeSurface(IPanel panel, IPlanarSurface newSurface);

   		
		/// <summary>
		/// Connect an enumeration of bars to each other - inner corners will be cut and inner chains will be adjusted based on the inner surface.
		/// <br>Chain length might be adjusted</br>
		/// <seealso cref="BarCutParams"/>
		/// <param name="bars">The bars the connect</param>
		/// </summary>
		void ConnectBars(ICollection<IBar> bars);

		/// <summary>
		/// Connect an enumeration of panels with each other
		/// </summary>
		/// <param name="panels">The panels to connect</param>
		void ConnectPanels(ICollection<IPanel> panels);

		/// <summary>
		/// Suspends layout logic - calls to <code>UpdateXXX</code> methods will suspend layout because this requires to suspend and resume layout logic.<br/>
		/// When called, you might call <c>UpdateXXX</c> methods like <see cref="UpdateBar(BarID,IBarVariantDefinition, bool)"/>.<br/>
		/// <br/>
		/// When finished you must call <see cref="EndUpdate(ElementVersionID)"/> to commit all made changes an perform recalculations if needed.<br/>
		/// If new versionsFlag is provided configuration is saved as new undo point, otherwise it is saved only on TEMP version of the element.
		/// </summary>
		/// <see cref="EndUpdate(ElementVersionID)"/>
		void BeginUpdate();

		/// <summary>
		/// Updates a bar's parameters, allowing to change definition of the bar , adjust the axis point, adjust invert the definition's AxisId direction.<br/>
		/// </summary>
		/// <param name="id">The <see cref="BarID">id</see> of the <see cref="IBar">bar</see> to update.</param>
		/// <param name="variantDefinition">The variant-definition to apply.</param>
		/// <param name="invertAxis">Invert axis if <code>true</code>.</param>
		/// <see cref="Axis"/>
		void UpdateBar(BarID id, IBarVariantDefinition variantDefinition, bool invertAxis);


		/// <summary>
		/// Commits changes occured after <see cref="BeginUpdate()"/>, performing recalculations if needed.<br/>
		/// If new versionsFlag is provided configuration is saved as new undo point, otherwise it is saved only on TEMP version of the element.
		/// <see cref="BeginUpdate"/>
		/// </summary>
		void EndUpdate(ElementVersionID newVersionGuid = null);

		
		/// <summary>
		/// Sets <code>bar</code> end to be cut by <code>border</code>
		/// </summary>
		/// <param name="bar">bar to cut</param>
		/// <param name="border">bar witch gonna cut</param>
		void SetCut(IBar bar, IBar border, BarCutParams cparams);


		/// <summary>
		/// Finds bar of the element based on its <see cref="BarID"/> in element's context
		/// </summary>
		/// <returns>The <see cref="IBar"/> on this <see cref="IElement"/> or <code>null</code> if not found.</returns>
		IBar GetBar(BarID id);


		/// <summary>
		/// Finds panel of the element based on its <see cref="PanelID"/> in element's context.
		/// </summary>
		/// <returns>The <see cref="IPanel"/> on this <see cref="IElement"/> or <code>null</code> if not found.</returns>
		IPanel GetPanel(PanelID panelId);

		/// <summary>
		/// Add a new panel to this element on the specified <code>surface</code>.<br/>
		/// </summary>
		/// <param name="surface">Surface on which to add the new panel.</param>
		/// <param name="Deinition">The panel definition to use for the new panel.</param>
		IPanel AddPanel(IPlanarSurface surface, IPanelDefinition Deinition);


		/// <summary>
		/// Returns the maximum thickness for a <see cref="IPanel">panel</see> that may be placed on the interior side of a specified route.
		/// </summary>
		/// <param name="route">The route to use.</param>
		/// <param name="alignment">The side of the panel to use in the calculations.</param>
		/// <returns>The maximum thickness for a <see cref="IPanel">panel</see> that may be placed on the interior side of a specified route.
		/// </returns>
		Millimeter GetMaxPanelThickness(Axis route, GlassAlignment alignment);

		/// <summary>
		/// Add a fastener to this element by using the given definition
		/// </summary>
		/// <param name="definition">Stock definition to use.</param>
		/// <param name="mtx">Insertion point for the fastener.</param>
		/// <returns>The <see cref="IFastener"/> within this container.</returns>
		IFastener AddFastener(FastenerDefinition definition,Matrix3D mtx = null);
		

		/// <summary>
		/// With ignoreItemNumber set to true, the item number is left out when definitions are
		/// matched. The documentation of this member does not say whether null comes back when
		/// nothing matches.
		/// </summary>
		IFastener GetItemByDefinition(FastenerDefinition definition, bool ignoreItemNumber = false);
		
		/// <summary>
		/// Creates a cut object to cut the plane in the element
		/// </summary>
		/// <param name="planarEntity">plane to cut</param>
		/// <returns>ICutTool for cuting</returns>
		ICutPlaneTool CreateCutPlaneTool(object planarEntity);

		/// <summary>
		/// Creates a split object to split the part in the element into new parts
		/// </summary>
		/// <returns>ISplitTool for splitting</returns>
		ISplitTool CreateSplitTool(object planarEntity);

		/// <summary>
		/// Creates a cut object to cut the plane in the element
		/// </summary>
		/// <param name="plane">plane to cut</param>
		/// <returns>ICutPlaneTool for cuting</returns>
		ICutPlaneTool CreateCutPlaneTool(Plane plane);

		/// <summary>
		/// Creates a split object to split the part in the element into new parts
		/// </summary>
		/// <returns>ISplitTool for splitting</returns>
		ISplitTool CreateSplitTool(Plane plane);

		/// <summary>
		/// Gets all alive split tools
		/// </summary>
		IReadOnlyCollection<ISplitTool> SplitTools { get; }

		/// <summary>
		/// Gets all alive cut plane
		/// </summary>
		IReadOnlyCollection<ICutPlaneTool> CutPlaneTools { get; }

		/// <summary>
		/// Finds the cut tool by cut plane id
		/// </summary>
		ICutPlaneTool GetCutTool(CutPlaneID cpid);

		/// <summary>
		/// Finds the split tool by source id
		/// </summary>
		/// <param name="sid">split tool source id</param>
		/// <returns>Tool if found, if not NULL</returns>
		ISplitTool GetSplitTool(BarSplitSourceID sid);

		/// <summary>
		/// Updates a <see cref="IPanel"/> ensuring that everything is updated correctly.
		/// </summary>
		/// <param name="panel">The <see cref="IPanel"/> to update</param>
		/// <param name="newDeinition">The new <see cref="PanelDefinition"/></param>
		void UpdatePanel(IPanel panel, IPanelDefinition newDeinition);



		/// <summary>
		/// Gets <see cref="IPanel"/> collection of neighbour <see cref="IPanel"/> panels.
		/// </summary>
		/// <param name="ax">The axis to use to look for neighbours.</param>
		/// <param name="side">The side on which to look for neighbours.</param>
		/// <returns>The collection of neighbour <see cref="IPanel"/>s to the given axis.</returns>
		IEnumerable<IPanel> GetNeighbourPanels(Axis ax, GlassAlignment side);

		/// <summary>
		/// Gets the data about planar split on the specified bar.
		/// </summary>
		ICollection<BarPlaneSplit> GetPlaneSplits(IBar bar);

		/// <summary>
		/// Gets all bars that are split with the same split, having the same offsets and source. 
		/// </summary>
		IDictionary<IBar, BarPlaneSplit> GetPlaneSplits(BarSplitSourceID id);

        /// <summary>
        /// Splits the bar
        /// </summary>
        void SplitBar(IBar bar, Plane plane, BarPlaneSplit barSplit);
		/// <summary>
		/// Takes the same BarPlaneSplit that was passed to SplitBar for this bar.
		/// </summary>
		void UpdateSplit(IBar bar, BarPlaneSplit barSplit);

        /// <summary>
        /// Deletes the splits with the specified id.
        /// </summary>
		void DeleteSplits(BarSplitSourceID id);

        /// <summary>
        /// Deletes the plan splits from the bar.
        /// </summary>
		void DeletePlaneSplits(IBar bar);

        /// <summary>
        /// Deletes the split from the bar.
        /// </summary>
        /// <param name="bar">Split bar</param>
        /// <param name="id">Split id</param>
		void DeleteSplit(IBar bar, BarSplitSourceID id);

		/// <summary>
		/// Updates the specified <paramref name="fasteners"/> changing their definition to the specified <paramref name="newDefinition"/> definition.
		/// </summary>
		/// <param name="fasteners">Fastener to update</param>
		/// <param name="newDefinition">Definition of the fasteners</param>
		ICollection<IFastener> UpdateFasteners(ICollection<IFastener> fasteners, FastenerDefinition newDefinition);

        /// <summary>
        /// Sets the bar notch on the bar body 
        /// </summary>
        /// <param name="latchBar">Corespinding bar on the corner</param>
        /// <param name="notchBar">Notch bar</param>
        /// <param name="barNotchParameters">Notch parameters</param>
        void SetNotch(IBar latchBar, IBar notchBar, BarLNWorkParameters barNotchParameters);

        /// <summary>
        /// Gets the paraneters of the notch on the bar
        /// </summary>
        /// <param name="latchBar">Corespinding bar on the corner</param>
        /// <param name="notchBar">Notch bar</param>
        BarLNWorkParameters GetLNWorkParams(IBar latchBar, IBar notchBar);

		///<summary>
		///Gets the <see cref="CutClassLib"/> of this element, which describes the <see cref="MachiningSideRules">machining side rule</see> for each <see cref="CutClassData">cut class</see>.
		///</summary>
		CutClassLib CutClassLib { get; }


		///<summary>
		///Gets the ItemNumbersDB of this document for profiles
		///</summary>
		IProfileItemNumbersDBReader ProfileItemNumbers { get; }


		///<summary>
		///Gets the ItemNumbersDB of this document for fasteners
		///</summary>
		IPieceItemNumbersDBReader<FastenerDefinition> FastenerItemNumbers { get; }

        /// <summary>
        /// Get the definition od the <see cref="IBar"/> by the underlaying platform object,
        /// </summary>
        /// <param name="bar">Bar's platform object</param>
        /// <returns>Found definition</returns>
        BarDefinition GetDefinition(IBarPlatformObject bar);

        /// <summary>
        /// Get the definition od the <see cref="IPanel"/> by the underlaying platform object,
        /// </summary>
        /// <param name="panel">Panel's platform object</param>
        /// <returns>Found definition</returns>
        PanelDefinition GetDefinition(IPanelPlatformObject panel);

        /// <summary>
        /// Deletes the specified platform entity from the element.
        /// </summary>
        /// <param name="platformEntity">RuledSurface or Body</param>
        /// <returns>True if the entity has been deleted, false if the object could not be deleted.</returns>
        bool DeleteEntity(IPlatformEntity platformEntity);

		/// <summary>
		/// Gets all the axis ID's fro the element
		/// </summary>
		ICollection<AxisID> GetUsedAxisIds(bool barAxesOnly);

        #region Implementation in definitions
        /// <summary>
        /// Other elements can share this id; see IFacade.CreateElement. VersionId is the field that
        /// tells versions apart.
        /// </summary>
        ElementID Id { get; }

        /// <summary>
        /// GUID of the element used for version tracking between different device persistence
        /// </summary>
        ElementVersionID VersionId { get; }

        /// <summary>
        /// Data external to the defintion which might be of interest to the logic layer.
        /// </summary>
        IExternalDefinitionData ExternalData { get; set;  }

        /// <summary>
        /// Update and Refresh are separate calls; neither is documented here as including the
        /// other.
        /// </summary>
        void Update();

        /// <summary>
        /// Refresh is declared without parameters or a return value.
        /// </summary>
        void Refresh();
        #endregion

	}

}
