using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PRIBEREN.Model
{
	/// <summary>
	/// Represents a single bar part - rip, stock, etc.; A bar part is placed at the end of a <see cref="IBar"/>.<br/>
	/// The exact position on the bar of this bar part is determined by the <see cref="Route"/> property of the parent bar.<br/>
	/// If the bar part is a stock it means that it is resizable, and  hence the <see cref="BoundDistance"/> is used to determine the <see cref="IPart.Size"/><br/>
	/// <br/>
	/// 
	/// A bar part can have one or multiple machinings on it, which can be accessed by the <see cref="this[AxisPointType]"/> property.
	/// </summary>
	public interface IBarPartSegment : IPart, ITagable
	{
		/// <summary>
		/// Identifier of this segment.
		/// </summary>
		BarSegmentID Id { get; }

		/// <summary>
		/// Route used in calculations for machinings.
		/// </summary>
		Axis Route { get; }

   		/// <summary>
   		/// Gets the definition, that was used to create this instance.
   		/// </summary>
		IBarPartDefinition Definition {get;}

		/// <summary>
		/// BaseLength and CutLength are exposed separately, so the length before cutting can differ
		/// from the final cut length.
		/// </summary>
		Millimeter BaseLength { get;}
		/// <summary>
		/// Both values are in millimetres, like every length in these contracts.
		/// </summary>
		Millimeter CutLength { get;}

		/// <summary>
		/// Gives the <see cref="PanelSide">sector</see> on which this segment is going to be placed.
		/// </summary>
		[Obsolete("Use this.Chain.Sector")]
		PanelSide Sector{  get; } 


		/// <summary>
		/// Gets or sets the start additional length.
		/// </summary>
		Millimeter StartAdditionalLen  { get;  set; }


		/// <summary>
		/// Gets or sets the end additional length.
		/// </summary>
		Millimeter EndAdditionalLen  { get;  set; }

		/// <summary>
		/// <see cref="GlassAlignment">Alignment of the segment</see>.
		/// </summary>
   		GlassAlignment Alignment {get;}
   		
   		/// <summary>
   		/// Parent bar.
   		/// </summary>
		IBar Bar{  get; }

		/// <summary>
		/// Prefer this property over the obsolete Sector. The chain carries the sector for all of
		/// its segments.
		/// </summary>
		IBarPartChain Chain { get; }

		/// <summary>
		/// Re-initializes the ItemNumber by the newly set BarPartDefinition.
		/// </summary>
   		void RefreshItemNumber();

   		/// <summary>
   		/// Definition occurence.
   		/// </summary>
		IBarPartDefinitionConstReference DefinitionOccurence  { get; }


		/// <summary>
		/// Sets the cut parameters of this segment
		/// </summary>
		void SetCut(PartCutParams CutParams, BarID borderBarId);


		/// <summary>
		/// Set <see cref="NotchedExtrusionBodySegment">cut</see>.
		/// </summary>
		/// <param name="latchBar">Bar on which object is latched to.</param>
		/// <param name="nothParameters">The notch parameters.</param>
		void SetNotch(IBar latchBar, CutClassNotchParameters nothParameters);

		
		/// <summary>
		/// Sets bar part notch on the chain.
		/// </summary>
		/// <param name="pos">Orientation of the notch.</param>
		/// <param name="geometry">Geometry used for notch body.</param>
		/// <param name="extrudeLength">Length of the generated notch body.</param>
		void SetNotch(Matrix3D pos, MaterialRegion geometry, Millimeter extrudeLength);

		/// <summary>
		/// Sets bar part latch on this segment.
		/// </summary>
		/// <param name="latchParameters">Latch parameters</param>
		/// <param name="notchBar">Notch bar.</param>
		void SetLatch(CutClassLatchParameters latchParameters, IBar notchBar);

		/// <summary>
		/// Sets the cut plane by offset from end
		/// </summary>
		/// <param name="cutPlaneID">Plane id for the cut plane.</param>
		/// <param name="onEndOrStart">True if sets the end palne cut or false if start plane cut.</param>
		/// <param name="offset">Offset from the <see cref="IBarPartChain"/> end.</param>
		void SetCutPlane(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset);

		/// <summary>
		/// Gets the <see cref="IMachining"/> of the specified type from this instance.
		/// </summary>
		/// <typeparam name="T">Type of the machining.</typeparam>
		/// <returns>The <see cref="IMachining"/> of the specified type from this instance if found; otherwise <c>null</c>.</returns>
		T GetMachining<T>(ObjectID partnerID) where T : class, IMachining;

		/// <summary>
		/// Sets the <see cref="IMachining"/>-instance, removing any previously set machining of the same type.
		/// </summary>
		/// <param name="machining">The <see cref="IMachining"/> to set.</param>
		void SetMachining(IMachining machining);

		/// <summary>
		/// Removes the <see cref="IMachining"/> matching the given parameters.
		/// </summary>
		void RemoveMachining(IMachining machining);

		/// <summary>
		/// Gets the cut parameters defined by the relations of this segment to another bar.
		/// </summary>
		/// <returns><c>null</c> if nothing found</returns>
		PartCutParams GetCutParams(BarID bid);

		/// <summary>
		/// Gets all machinings of the bar, overridable by derived classes.
		/// </summary>
		/// <seealso cref="IMachining"/>
		/// <returns>A machining collection</returns>
		ICollection<IMachining> GetMachinings();

		/// <summary>
		/// Gets machinings of the specified type.
		/// </summary>
		ICollection<T> GetMachinings<T>() where T : IMachining;

		/// <summary>
		/// Gets machinings depenant on the specified point
		/// </summary>
		/// <param name="vertex">Point of the bar.</param>
		/// <param name="firstOnly">True for indicating, that only the first machinings has to be returned.</param>
		/// <returns>Collection of all machinings, that has vertex on the specified point if firstOnly is false, otherwise returns only first machining that has vertex on the specified point.</returns>
		ICollection<IMachining> GetMachiningsAt(AxisPointType vertex, bool firstOnly = false);

		/// <summary>
		/// Removes all machinings regardless of type and neighbour.
		/// </summary>
		void RemoveMachinings();

		/// <summary>
		/// Removes the machiing, relative to the given bar.
		/// </summary>
		/// <param name="partnerId">Relative bar's ID.</param>
		void RemoveMachinings(ObjectID partnerId);

		/// <summary>
		/// Removes the machiing of specified type, relative to the given bar.
		/// </summary>
		/// <typeparam name="T">Machining type</typeparam>
		/// <param name="partnerId">Relative bar's ID.</param>
		void RemoveMachinings<T>(ObjectID partnerId) where T : IMachining;
		
		/// <summary>
        /// Invalidates the <see cref="CutMachining"/> between this segment and specified  <see cref="IBar"/> if needed.
        /// </summary>
        /// <param name="bid"><see cref="IBar"/> with which this segments cut might be.</param>
		void InvalidateCut(BarID bid);
		/// <summary>
        /// Determines whether there is a cut between this part and specified <see cref="IBar"/>.
        /// </summary>
        /// <param name="bid"><see cref="IBar"/> that might be partnered to this segment with cut.</param>
        /// <returns><c>true</c> if a <see cref="CutMachining"/> found; otherwise, <c>false</c>.</returns>
		bool HasCut(BarID bid);

		/// <summary>
        /// Apply the variant to the referenced part.
        /// </summary>
        /// <param name="newVariant">Definition.</param>
        void UpdateDefinition(IBarPartDefinitionConstReference newVariant);

		/// <summary>
        /// Get bar part segment local transformation in parent chain context.
        /// </summary>
        /// <returns>Transformation matrix</returns>
        Matrix2D GetLocalTransformation();

		/// <summary>
		/// Gets collection of all bar notch contours of the bar part in local part coordinates
		/// </summary>
		MaterialRegions GetNotchContours();

		/// <summary>
		/// Gets bar notch contour at specified index.
		/// </summary>
		MaterialRegion GetNotchContour(int indx);
	}
}
