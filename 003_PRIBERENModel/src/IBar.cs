using System.Collections.Generic;
using System.Collections.ObjectModel;

using PRIBEREN.NetMath;

using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.PlatformObjects;

using DateTime = System.DateTime;

namespace PRIBEREN.Model
{
	/// <summary>
	/// Represents a bar.<br/>
	/// A <see cref="IBar"/> is composed of one or multiple <see cref="IBarPartSegment">bar parts</see>.<br/>
	/// which are grouped inside <see cref="IBarPartChain">bar part cahins</see> on the bar.
	/// </summary>
	/// <remarks>
	/// A bar is not created by using the <see cref="PRIBEREN.Model.Element.Bar.Create()"/>-method, 
	/// instead you use <see cref="Element.AddBar(PRIBEREN.Model.Axis, PRIBEREN.Model.Definitions.BarDefinition)"/> or 
	/// <see cref="Element.AddBar(PRIBEREN.Model.Axis, Model.Interfaces.Model.Definitions.BarDefinition, System.DateTime)"/>
	///</remarks>
	public interface IBar: IGroup, IGroupRef
	{
   		/// <summary>
   		/// Get a list of the <see cref="BarPartChain">part chains</see> of this bar.
   		/// </summary>
   		ReadOnlyCollection<IBarPartChain>  PartChains { get; }

        /// <summary>
        /// Gets the <see cref="IBarPartChain"> part chain of this bar</see>, which contains the given <see cref="BarPartSegment"/>
        /// </summary>
        IBarPartChain GetChainOf(IBarPartSegment part);

   		/// <summary>
   		/// Gets the chain, with the specified end sector, from this bar.
   		/// </summary>
        IBarPartChain GetChain(BarPartDefinitionOccurenceID id);

   		
   		/// <summary>
   		/// The definition of the profile. 
   		/// </summary>
   		IBarDefinition Definition { get; }


   		/// <summary>
   		/// AxisId links the bar to an axis of the element framework. It is a separate identifier
   		/// from Id, which names the bar itself.
   		/// </summary>
   		AxisID AxisId { get; }
   		BarID Id { get; }

   		/// <summary>
   		/// The definition of the bar(Should be set when an instance of the bar is created).
   		/// </summary>
   		IBarVariantDefinition Variant { get; }

        /// <summary>
        /// Gets the segment with the given id.
        /// </summary>
        IBarPartSegment GetSegment( BarSegmentID segmentId);

   		/// <summary>
   		/// A 3D axis, defining the bar's route in space.
   		/// </summary>
   		Axis Route { get; }

		/// <summary>
		/// Status of the bar within its element (Managed, Dynamic, or Disconnected)
		/// </summary>
		BarStatus Status { get; }
	

   		/// <summary>
   		/// Updates the bar: invert surfaces, fixes <see cref="IInstance.Transformation">transformation</see>, updates the <see cref="Route">bar's route</see>.
   		/// </summary>
   		void UpdateRoute(bool invert);

   		/// <summary>
   		/// Calling this method is equivalent to calling: <br/>
   		/// <c>
   		/// <see cref="UpdateRoute()"/> bar1, bar2, ... barN <br/>
   		/// </c> 
   		/// However this function omits unecessary operations and thereefore updates at most 50% faster.
   		/// </summary>
   		void UpdateRoute(Axis newRoute);
   		
   		/// <summary>
   		/// Increases or decreases the length from the current altered end
   		/// Should be called after properties are set accordingly.
   		/// </summary>
   		void SetLength(Millimeter newLen);

   		/// <summary>
   		/// Updates the panel dependant bar chains that are on the specified panel: Invert sourface sides, update axis's.
   		/// </summary>
   		void UpdatePanelDependantChains(in IPanel panel);

		/// <summary>
		/// Panel thickness
		/// </summary>
		Millimeter PanelThickness { get; }


        
        /// <summary>
        /// If there is a crossbar, transforms machinings into bidirectional type and calculates colision offsets if needed. Does nothing if there is no crossbar.
        /// </summary>
        /// <param name="border">Cutting bar</param>
        /// <param name="cutParams">Cut parameters</param>
        void SetCut(IBar border, BarCutParams cutParams);
		/// <summary>
		/// Generates bar notch on this bar.
		/// </summary>
		/// <param name="latchBar">Bar containing corresponsing latch on this bar</param>
		/// <param name="barNotchParameters">Properties of the bar notch</param>
        void SetNotch(IBar latchBar, BarNotchParameters barNotchParameters);

		/// <summary>
		/// Generates bar notch on this bar.
		/// </summary>
		/// <param name="barNotchParameters">Properties of the bar notch</param>
        void SetNotch(BarNotchSimpleParameters barNotchParameters);

		/// <summary>
		/// Generates bar latch on this bar.
		/// </summary>
		/// <param name="notchBar">Corresponding bar containing notch on this bar</param>
		/// <param name="barNotchParameters">Properties of the bar latch</param>
        void SetLatch(IBar notchBar, BarLatchParameters barNotchParameters);
        

		/// <summary>
		/// Gets properties of the bar notch on this bar.
		/// </summary>
		/// <param name="latchBar">Bar containing corresponsing latch on this bar</param>
		/// <returns>Properties of the bar notch</returns>
        BarNotchParameters GetNotch(IBar latchBar);

		/// <summary>
		/// Gets properties of the bar latch on this bar.
		/// </summary>
		/// <param name="notchBar">Corresponding bar containing notch on this bar</param>
		/// <returns>Properties of the bar latch</returns>
        BarLatchParameters GetLatch(IBar notchBar);


		/// <summary>
		/// Removes bar notches and latches.
		/// </summary>
        void RemoveMachinings();

		/// <summary>
		/// Removes bar notches and latches that are relative to given <see cref="IBar"/>
		/// </summary>
		/// <param name="partnerBar">Notch's or latch's partner bar</param>
        void RemoveMachinings(IBar partnerBar);

        
        /// <summary>
        /// Invalidates cut object from specified IBar regardless whether the reference is valid.
        /// </summary>
        /// <param name="border">Bar containing corresponding cut</param>
        /// <param name="cutClasses">Cut classess</param>
        void InvalidateCut(IBar border, CutClassList cutClasses = null);

		/// <summary>
		/// Parent element
		/// </summary>
		IElement Parent { get; }

        /// <summary>
        /// Splits the bar
        /// </summary>
        void Split(BarPlaneSplit split, Plane plane);

        /// <summary>
        /// Checks if the bar is splited or not
        /// </summary>
        /// <param name="id">Split ID</param>
        /// <returns>True if the bat is splited</returns>
        bool HasSplit(BarSplitSourceID id);

        /// <summary>
        /// Updates the split
        /// </summary>
        /// <param name="split">Split to update</param>
        void UpdateSplit(BarPlaneSplit split);

        /// <summary>
        /// Updates the split with the speciefied Id
        /// </summary>
        void UpdateSplit(BarSplitSourceID id, Millimeter newOffsetFromStart, bool invertOffsets);

        /// <summary>
        /// Deletes split with specified id
        /// </summary>
        void DeleteSplit(BarSplitSourceID id);

        /// <summary>
        /// Deletes all splits that originated from plane
        /// </summary>
        void DeletePlaneSplits();

        /// <summary>
        /// Keyed by the same BarSplitSourceID that HasSplit, UpdateSplit and DeleteSplit take.
        /// HasSplit answers whether such a split exists.
        /// </summary>
        BarSplitData GetSplit(BarSplitSourceID id);

        /// Gets the collection of splits that are aplied to bar.
        ICollection<BarSplitData> GetSplits();


        /// <summary>
        /// Sets the cut inside the bar
        /// </summary>
        void SetCutPlane(ICutPlaneTool tool, List<BarCutPlaneData> cutPlaneData);

        /// <summary>
        /// Clears the cut from the bar
        /// </summary>
        void ClearCutPlane(CutPlaneID id);

        /// <summary>
        /// Gets the plane cut based on its id
        /// </summary>
        List<BarCutPlaneData> GetCutPlane(CutPlaneID planeId);
 
        /// <summary>
        /// partnerBar is optional. With null the parameters are not tied to one partner bar. The
        /// result is the type that ApplyMachinings takes as input.
        /// </summary>
        BarMachiningParameters GetMachiningParameters(IBar partnerBar = null);


		/// <summary>
		/// Checks if bar has an open sealing gap
		/// </summary>
		/// <returns>True if the bar has open sealing gap</returns>
        bool HasOpenSealingGap();


		/// <summary>
		/// Set the bar transformation parameters
		/// </summary>
		/// <param name="orientation">Tranformation orientation</param>
		/// <param name="planarOffset">Planar offset of the transformation</param>
		/// <param name="alignmentNormalOffset">Offset perpendicular to transformation orientation</param>
		/// <param name="rotation">Segment rotation</param>
        void SetTransformation(AxisTransformOrientation orientation, Millimeter planarOffset, Millimeter alignmentNormalOffset, Radian rotation, BarRotationAlignment rotationAlignment = BarRotationAlignment.Middle);


        /// <summary>
        /// Get the transformation parameters from the bar.
        /// </summary>
        /// <returns>Transformation parameters of the bar</returns>
        BarTransformationParameters GetTransformation();

        /// <summary>
        /// Get the route transformation matrix
        /// </summary>
        Matrix2D RouteTransformation  { get; }

        /// <summary>
        /// Get the segment transformation matrix
        /// </summary>
        Matrix2D GetSegmentTransformation(IBarPartSegment child);

        /// <summary>
        /// Get the profile transformation matrix
        /// </summary>
        Matrix2D ProfileTransformation { get; }

        /// <summary>
        /// Gets the partner bars of this bar.
        /// </summary>
        /// <returns>Set of bar object</returns>
        ISet<IBar> GetPartnerBars();


        /// <summary>
        /// previousCutClasses gives the cut classes that were in force before this call.
        /// invertPlaneCuts flips plane cuts while applying. removeNotchesOfLatches also removes the
        /// notches that belong to latches.
        /// </summary>
        void ApplyMachinings(BarMachiningParameters machiningParams, CutClassList previousCutClasses, bool invertPlaneCuts, bool removeNotchesOfLatches);

		/// <summary>
		/// Library name from which the element was inserted
		/// </summary>
		string SourceLibName { get; set; }
		/// <summary>
		/// Library date
		/// </summary>
		DateTime SourceLibDate { get; set; }
	}
}
