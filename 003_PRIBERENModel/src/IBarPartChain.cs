using System.Collections.ObjectModel;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Bar;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Describes collection of <see cref="IBarPartSegment"> segments</see> on an <see cref="IBar">partners</see> and forms usable machining calculations.
    /// </summary>
    public interface IBarPartChain
    {
        /// <summary>
        /// Parent IBar
        /// </summary>
        IBar Parent { get; }

        /// <summary>
        /// Gets the count of Segments in the chain.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Sets the length of the chain by moving its startoor end to given length
        /// </summary>
        void SetSegmentLength(Millimeter newLength, bool startOrEnd);

        /// <summary>
        /// Definition of the chain
        /// </summary>
        IBarPartDefinitionVariableReference Definition { get; }

        /// <summary>
        /// <see cref="GlassAlignment">Alignment of the segment</see>.
        /// </summary>
        GlassAlignment Alignment { get; }

        /// <summary>
        /// Gets the collection of segments that are inside the chain
        /// </summary>
        ReadOnlyCollection<IBarPartSegment> Segments { get; }

        /// <summary>
        /// Removes the <see cref="IBarPartSegment">bar part</see>.
        /// </summary>
        void Remove(IBarPartSegment partSement);

        /// <summary>
        /// Replaces segment with new one
        /// </summary>
        /// <param name="partSement">The segment to replace</param>
        /// <param name="newPartSement">New segment</param>
        void Replace(IBarPartSegment partSement, IBarPartSegment newPartSement);

        /// <summary>
        /// Checks if the chain has machining on it.
        /// </summary>
        /// <param name="type">Machining type</param>
        /// <returns>True if the chain has machining</returns>
        bool HasMachining(AxisPointType type);

        /// <summary>
        /// Checks if the chain has machining on it.
        /// </summary>
        /// <typeparam name="T">Machining type</typeparam>
        /// <returns>True if the chain has machining</returns>
        bool HasMachining<T>() where T: IMachining;

        /// <summary>
        /// Splits the chain into two chains, one at the start and second at the end of the chain with given gap.
        /// </summary>
        /// <param name="distanseFromStart">Distance from start where to split.</param>
        /// <param name="gap">Gap between the two new chains.</param>
        /// <param name="sourceId">Split id</param>
        /// <param name="cutParams">Cut parameters</param>
        bool Split(Millimeter distanseFromStart, Millimeter gap, BarSplitSourceID sourceId, PartCutParams cutParams = null);


        /// <summary>
        /// Updates the chain split.
        /// </summary>
        /// <param name="newDistanseFromStart">New split offset</param>
        /// <param name="gap">New gap</param>
        /// <param name="sourceId">Split source id</param>
        /// <returns>True if the split has been moved eccesfully</returns>
        bool UpdateSplit(Millimeter newDistanseFromStart, Millimeter gap, BarSplitSourceID sourceId);

        /// <summary>
        /// Splits the chain into two chains, one at the start and second at the end of the chain with given gap.
        /// </summary>
        /// <param name="splitBar">Bar that splits the chain.</param>
        /// <param name="cutParams">Cut parameters</param>
        bool Split(IBar splitBar, PartCutParams cutParams = null);

        /// <summary>
        /// Takes the same BarSplitSourceID that was passed to Split or UpdateSplit on this chain.
        /// </summary>
        void DeleteSplit(BarSplitSourceID sourceId);


        /// <summary>
        /// Gets the <see cref="PanelSide">sector</see> on which this segment is going to be placed.
        /// </summary>
        PanelSide Sector { get; }

        /// <summary>
        /// Gets the data about cut class for this chain.
        /// </summary>
        /// <returns>The data about the cut class</returns>
        CutClassData CutClass { get; }
        
        /// <summary>
        /// Gets the neighbouring chains of this chain.
        /// </summary>
        /// <param name="route">Route to use to look for neighbouring chains.</param>
        /// <returns>The neighbouring chains.</returns>
        System.Tuple<IBarPartSegment, IBarPartSegment> GetNeighbours(Axis route);

        /// <summary>
        /// Updates all machinings.
        /// </summary>
        void UpdateMachinings();

        /// <summary>
        /// Updates all segment bodies.
        /// </summary>
        void UpdateBodies();

        /// <summary>
        /// Updates all segment axes.
        /// </summary>
        void UpdateAxis();

        /// <summary>
        /// Removes all machinings
        /// </summary>
        void RemoveMachinings();

        /// <summary>
        /// Removes the machining, relative to the given bar, from the chain.
        /// </summary>
        void RemoveMachinings(ObjectID partnerId);

        /// <summary>
        /// Removes the machining, relative to the given bar, from the chain.
        /// </summary>
        /// <typeparam name="T">Machining type</typeparam>
        void RemoveMachinings<T>(ObjectID partnerId) where T : IMachining;

        /// <summary>
        /// Cutting class of the end the current chain.
        /// </summary>
        void SetCut(PartCutParams cutParams, IBar borderBar);

        /// <summary>
        /// Set <see cref="NotchedExtrusionBodySegment">cut</see>.
        /// </summary>
        /// <param name="latchBar">Bar on which object is latched to.</param>
        /// <param name="barPartNotchParameters">The notch parameters.</param>
        void SetNotch(IBar latchBar, CutClassNotchParameters barPartNotchParameters);
        
        /// <summary>
        /// Sets bar part notch on the chain.
        /// </summary>
        /// <param name="orientation">Orientation of the notch.</param>
        /// <param name="geometry">Geometry used for notch body.</param>
        /// <param name="extrudeLength">Length of the generated notch body.</param>
        void SetNotch(Matrix3D orientation, MaterialRegion geometry, Millimeter extrudeLength);

        /// <summary>
        /// Gets the parameters for the bar part notch of this chain relative to the specified bar.
        /// </summary>
        /// <param name="latchBar">The bar with the bar latch.</param>
        /// <returns>The parameters.</returns>
        CutClassNotchParameters GetNotchParameters(IBar latchBar);

        /// <summary>
        /// Gets the parameters for the bar part latch of this chain.
        /// </summary>
        /// <returns>The parameters.</returns>
        CutClassLatchParameters GetLatchParameters(IBar notchBar);

        /// <summary>
        /// Sets bar part latch on the chain.
        /// </summary>
        /// <param name="notchBar">Bar on which latch is going to be.</param>
        /// <param name="latchParameters">The latch parameters.</param>
        void SetLatch(IBar notchBar, CutClassLatchParameters latchParameters);

        /// <summary>
        /// Update all panel dependant segments to the specified panel configuration.
        /// </summary>
        /// <param name="panel">Panel</param>
        bool UpdatePanelDependantSegments(IPanel panel);



        /// <summary>
        /// Sets the cut plane in the chain
        /// </summary>
        /// <param name="planeId">Plane id for the cut plane.</param>
        /// <param name="offset">Offset from the <see cref="IBarPartChain"/> end.</param>
        /// <param name="onEndOrStart">True if sets the end palne cut or false if start plane cut.</param>
        void SetCutPlane(CutPlaneID planeId, Millimeter offset, bool onEndOrStart);

        /// <summary>
        /// Gets the plane cut form this chain
        /// </summary>
        IPartPlaneCut GetCutPlane(CutPlaneID planeId);

        /// <summary>
        /// Returns a pair of gap lengths for the given segment of this chain.
        /// </summary>
        System.Tuple<Millimeter, Millimeter> GetSegmentGaps(IBarPartSegment partSegment);
    }
}
