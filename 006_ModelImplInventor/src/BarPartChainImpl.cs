/*
 * Keeps the bar part segments that lie one after another along a single bar axis, in axis order,
 * together with a list of split positions measured in millimetres from the bar axis start and kept
 * sorted. Split, UpdateSplit and DeleteSplit change that list and set or remove cut machinings on
 * the two segments that meet at a split. UpdateAxis recomputes segment routes from the parent bar
 * route. UpdateBodies first activates or deactivates splits against crossing bars and cut planes,
 * then adds or merges segments until there is one more segment than there are distinct active
 * split positions, and finally rebuilds each body. Most lookups match a split to a segment
 * boundary by comparing the split position with the distance from the bar start to a segment's
 * route start, within 1e-6.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Model.Impl.Inventor.Machinings;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;
using AxisPointType = PRIBEREN.Model.AxisPointType;
using LineSegment3D = PRIBEREN.NetMath.LineSegment3D;
using Matrix2D = PRIBEREN.NetMath.Matrix2D;
using Point2D = PRIBEREN.NetMath.Point2D;
using Point3D = PRIBEREN.NetMath.Point3D;
using UnitVector3D = PRIBEREN.NetMath.UnitVector3D;
using Vector3D = PRIBEREN.NetMath.Vector3D;

namespace Model.Impl.Inventor
{
    /// <summary>
    /// Constructed from parts, that follow sequentially and lie on the same main axis
    /// </summary>
    public class BarPartChainImpl : IBarPartChain
    {
        /// <summary>
        /// Segments in axis order, with index 0 at the bar start. Parent, Definition and Sector are
        /// read from the first element, and SetCut, SetLatch and HasMachining use the first and
        /// last elements as the chain ends.
        /// </summary>
        private readonly List<IBarPartSegment> _Segments;
        /// <summary>
        /// Read-only wrapper over the same list, so callers see later inserts and merges but cannot
        /// reorder the segments.
        /// </summary>
        private readonly ReadOnlyCollection<IBarPartSegment> _Segments_RO;
        /// <summary>
        /// Kept ascending by Position through InsertPartSplit. It can hold inactive splits and
        /// several splits at one position, for example from different source bars.
        /// </summary>
        private readonly List<BarPartSplit> _Splits;

        /// <summary>
        /// Chain of one segment with no splits. The segment keeps whatever route it already has.
        /// </summary>
        public BarPartChainImpl(IBarPartSegment part)
        {
            _Segments = new List<IBarPartSegment>{part};
            _Segments_RO = new ReadOnlyCollection<IBarPartSegment>(_Segments);
            _Splits = new List<BarPartSplit>();
        }

        /// <summary>
        /// Orders the parts by the offset read from their Inventor occurrence and the splits by
        /// position. A null split list becomes an empty one. Each part then gets a route cut out of
        /// the parent bar route.
        /// </summary>
        public BarPartChainImpl(ICollection<IBarPartSegment> alignedParts, List<BarPartSplit> chainSplits)
        {
            _Segments = alignedParts.OrderBy(GetPartOffset).ToList();
            _Segments_RO = new ReadOnlyCollection<IBarPartSegment>(_Segments);
            _Splits = chainSplits?.OrderBy(s => s.Position).ToList() ?? new List<BarPartSplit>();
            foreach (var part in _Segments)
            {
                // Parent comes from the first sorted segment, so every part's route is cut from
                // that one bar axis. For example, offset 500 mm and base length 300 mm give a
                // route from 50 to 80 centimetre units along the axis direction, because
                // millimetres are converted to centimetre values before scaling the direction.
                var axis = Parent.Route;
                Millimeter offsetToAxisStart = GetPartOffset(part);
                Point3D ptStart = axis.Start.Moved(axis.Direction * offsetToAxisStart.ToCentimeter().Value);
                Point3D ptEnd = ptStart.Moved(axis.Direction * part.BaseLength.ToCentimeter().Value);
                LineSegment3D lineSegment = new LineSegment3D(ptStart, ptEnd);
                ((BarPartSegmentImpl) part).Route = new Axis(ptStart, ptEnd, axis.Normal, axis.LeftSurfaces.FindNeighbours(lineSegment), axis.RightSurfaces.FindNeighbours(lineSegment));
            }
        }

        /// <summary>
        /// First() throws on an empty chain, so the ?. only covers a first segment whose Bar is
        /// null.
        /// </summary>
        public IBar Parent => _Segments.First()?.Bar;

        public IBarPartDefinitionVariableReference Definition => _Segments.First()?.DefinitionOccurence?.VariableOccurence;

        public ReadOnlyCollection<IBarPartSegment> Segments => _Segments_RO;

        public PanelSide Sector => _Segments.First().Sector;

        public int Size => _Segments.Count;

        /// <summary>
        /// Derived from the parent bar definition and this chain's variable part reference.
        /// UpdatePanelDependantSegments uses it to pick the panel thickness lookup.
        /// </summary>
        public GlassAlignment Alignment => BarImpl.GetAlignment(Parent.Definition, Definition);

        /// <summary>
        /// Null when the first segment's definition has no cut class. Otherwise the cut class is
        /// paired with the chain's sector.
        /// </summary>
        public CutClassData CutClass => _Segments?.First()?.Definition?.CutClass != null
            ? new CutClassData(Sector, _Segments?.First()?.Definition?.CutClass)
            : null;

        /// <summary>
        /// Resolves this chain's variable part reference in the bar definition by id, then asks for
        /// its 2D placement for the frame face side, panel thickness and surface angle of the
        /// parent bar.
        /// </summary>
        public Matrix2D GetLocalTransformation()
        {
            IBarPartDefinitionVariableReference varDefRef = Parent.Definition.GetVariablePartRef(Definition.Id);
            return Parent.Definition.GetOccurenceTransformation(varDefRef, Parent.Parent.FrameFaceSide, Parent.PanelThickness, Parent.Route.SurfaceAngle);
        }

        /// <summary>
        /// Returns the segments, in chain order, whose route meets the given route at a start or
        /// end vertex. The loop stops at the second match. Item2 is null when only one segment
        /// connects, and the result is null when none connect or the route is null.
        /// </summary>
        public Tuple<IBarPartSegment, IBarPartSegment> GetNeighbours(Axis route)
        {
            if (route == null)
                return null;

            Tuple<IBarPartSegment,IBarPartSegment> result = null;
            foreach (var p in _Segments)
            {
                if (p.Route.GetConnectionVertexType(route) != AxisPointType.NULL)
                {
                    if (result == null)
                        result = Tuple.Create(p, (IBarPartSegment) null);
                    else
                    {
                        result = Tuple.Create(result.Item1, p);
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Start asks only the first segment and End asks only the last. Any other point type
        /// throws, because a chain has only these two outer ends.
        /// </summary>
        public bool HasMachining(AxisPointType type)
        {
            switch (type)
            {
                case AxisPointType.Start: return _Segments.First().GetMachiningsAt(type, true) != null;
                case AxisPointType.End: return _Segments.Last().GetMachiningsAt(type, true) != null;
                default:
                    throw new Exception("Wrong HasMachining request for a part chain");
            }
        }

        /// <summary>
        /// True as soon as any segment reports a non-empty list of T. A null list counts as none.
        /// </summary>
        public bool HasMachining<T>() where T : IMachining
        {
            foreach (IBarPartSegment part in _Segments)
            {
                if (part.GetMachinings<T>()?.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The offset along the axis is the negated Z translation of the segment's Inventor
        /// occurrence, converted to millimetres. A translation of -a along Z therefore sorts as +a.
        /// Only BarPartSegmentImpl instances carry an occurrence.
        /// </summary>
        private static Millimeter GetPartOffset(IBarPartSegment p)
        {
            var part = p as BarPartSegmentImpl;
            return -part.InvOccurence.NativeObj.Transformation.Translation.Z.ToMillimeter();
        }

        /// <summary>
        /// Returns the first segment whose end, meaning its start distance plus its route length,
        /// lies strictly beyond the position. With segments at [0,400) and [400,1000), position 400
        /// gives the second segment because 0+400 &gt; 400 is false. Positions past every segment
        /// fall back to the last one.
        /// </summary>
        private IBarPartSegment GetPartAt(Millimeter distanceFromStart)
        {
            foreach (var part in _Segments)
            {
                if (GetDistanceFromBarStart(part) + part.Route.Length.ToMillimeter() > distanceFromStart)
                    return part;
            }
            return _Segments.Last();
        }

        /// <summary>
        /// Adds a split and returns true on every path. When cut parameters are given and a segment
        /// boundary already lies at that position, both neighbouring segments get the cut, keyed by
        /// the source id used as a bar id. No segment is created here: new boundaries appear when
        /// UpdateBodies runs UpdateSegments.
        /// </summary>
        public bool Split(Millimeter distanceFromStart, Millimeter gap, BarSplitSourceID sourceId, PartCutParams cutParams)
        {
            var newSplit = new BarPartSplit(distanceFromStart, gap, sourceId, cutParams);
            if (cutParams != null)
            {
                var correspondingParts = FindCorrespondingParts(newSplit);
                if (correspondingParts != null)
                {
                    BarID barId = new BarID(newSplit.SourceId.Value);
                    correspondingParts.Item1.SetCut(cutParams, barId);
                    correspondingParts.Item2.SetCut(cutParams, barId);
                }
            }
            InsertPartSplit(newSplit);
            return true;
        }

        /// <summary>
        /// When the T-bar already has a split, its cuts are reapplied and the split is rebuilt with
        /// the new cut parameters. Otherwise the T-bar's connection vertex becomes a new split
        /// without a gap, placed at the unsigned distance from the parent route start.
        /// </summary>
        public bool Split(IBar tBar, PartCutParams cutParams)
        {
            var barPartSplit = FindBarPartSplit(tBar.Id.Value);
            if (barPartSplit == null)
            {
                Point3D connectionVertex = tBar.Route.GetConnectionVertex(Parent.Route);
                Split(Parent.Route.Start.DistanceTo(connectionVertex).ToMillimeter(), Millimeter.Null, new BarSplitSourceID(tBar.Id.Value), cutParams);
            }
            else
            {
                var correspondingParts = FindCorrespondingParts(barPartSplit);
                if (correspondingParts != null)
                {
                    correspondingParts.Item1.SetCut(cutParams, tBar.Id);
                    correspondingParts.Item2.SetCut(cutParams, tBar.Id);
                }

                // The split is rebuilt rather than edited and then removed and reinserted, so the
                // list stays sorted and the position and gap are kept.
                var newSplit = new BarPartSplit(barPartSplit.Position, barPartSplit.Gap, barPartSplit.SourceId, cutParams);
                _Splits.Remove(barPartSplit);
                InsertPartSplit(newSplit);
            }
            return true;
        }

        /// <summary>
        /// Inserts before the first split whose position is equal or greater. With positions [100,
        /// 300], a new split at 300 goes ahead of the existing 300, giving [100, 300 (new), 300].
        /// </summary>
        private void InsertPartSplit(BarPartSplit newSplit)
        {
            for (int i = 0; i < _Splits.Count; i++)
            {
                if (_Splits[i].Position >= newSplit.Position)
                {
                    _Splits.Insert(i, newSplit);
                    return;
                }
            }
            _Splits.Add(newSplit);
        }

        /// <summary>
        /// Matches on the source Guid. Returns the first match or null.
        /// </summary>
        private BarPartSplit FindBarPartSplit(Guid id)
        {
            return _Splits.Find(s => s.SourceId.Value == id);
        }

        /// <summary>
        /// Returns false when no split comes from this source, or when both position and gap change
        /// by 1e-6 or less. A change of gap only replaces the split in place. A move is handled as
        /// described below. Every accepted change keeps the old cut parameters and active flag.
        /// </summary>
        public bool UpdateSplit(Millimeter newDistanceFromStart, Millimeter gap, BarSplitSourceID sourceId)
        {
            var oldSplit = FindBarPartSplit(sourceId.Value);

            if (oldSplit == null)
                return false;

            // Both comparisons use an absolute tolerance of 1e-6 on millimetre values.
            var isDifferentPos = oldSplit.Position.UnsignedDifference(newDistanceFromStart).Value > 1e-6;
            var isDifferentGap = oldSplit.Gap.UnsignedDifference(gap).Value > 1e-6;

            if (!isDifferentPos && !isDifferentGap)
                return false;

            if (!isDifferentPos)
            {
                _Splits.Remove(oldSplit);
                InsertPartSplit(new BarPartSplit(newDistanceFromStart, gap, sourceId, oldSplit.CutParams, oldSplit.IsActive));
                return true;
            }

            // Only active splits strictly inside the axis are grouped here, so a split at either
            // end or an inactive one never counts as exclusive.
            var distinctSplits = GetDistinctSplits();
            var isSplitExclusive = distinctSplits.TryGetValue(oldSplit.Position, out List<BarPartSplit> list) && list.Any(s => s.SourceId == sourceId);
            var correspondingParts = FindCorrespondingParts(oldSplit);
            // The boundary is moved in place only when this split is alone at its old position,
            // that position is a segment boundary, and no active split already occupies the new
            // position. Otherwise the split is deleted, which may merge segments, and reinserted
            // for UpdateSegments to rebuild.
            if (isSplitExclusive && correspondingParts != null && list.Count == 1 && !distinctSplits.ContainsKey(newDistanceFromStart))
            {
                // Signed distances from the bar start to the outer ends of the two segments. The
                // new position must lie strictly between them, within 1e-6.
                var leftThreshold = this.GetDistanceFromBarStart(correspondingParts.Item1.Route.Start);
                var rightThreshold = this.GetDistanceFromBarStart(correspondingParts.Item2.Route.End);
                if (Millimeter.Compare(newDistanceFromStart, leftThreshold, 1e-6) > 0 && Millimeter.Compare(newDistanceFromStart, rightThreshold, 1e-6) < 0)
                {
                    _Splits.Remove(oldSplit);
                    var mergedAxis = BarPartSegmentImpl.MergeAxes(correspondingParts.Item1.Route, correspondingParts.Item2.Route);
                    // The offset is measured from the left segment's start. With the left segment
                    // starting at 200 and the new position 600, the merged route is cut 400 mm
                    // along, and both segments keep their machinings.
                    var offset = newDistanceFromStart - leftThreshold;
                    var axis = BarPartSegmentImpl.SplitAxis(mergedAxis, offset);
                    ((BarPartSegmentImpl) correspondingParts.Item1).Route = axis.Item1;
                    ((BarPartSegmentImpl) correspondingParts.Item2).Route = axis.Item2;
                }
                else
                {
                    // A target outside the two segments cannot be reached by moving one boundary,
                    // so the split goes through the full delete path.
                    DeleteSplit(oldSplit);
                }
            }
            else
            {
                DeleteSplit(oldSplit);
            }

            InsertPartSplit(new BarPartSplit(newDistanceFromStart, gap, sourceId, oldSplit.CutParams, oldSplit.IsActive));
            return true;
        }

        /// <summary>
        /// Does nothing when no split comes from this source.
        /// </summary>
        public void DeleteSplit(BarSplitSourceID sourceId)
        {
            var barPartSplit = FindBarPartSplit(sourceId.Value);
            if (barPartSplit != null)
                DeleteSplit(barPartSplit);
        }

        /// <summary>
        /// Removes the part cuts partnered with the split's source from both segments at the split,
        /// but only when the split carries cut parameters. It then drops the split and merges the
        /// two segments if no other active split remains at that position.
        /// </summary>
        private void DeleteSplit(BarPartSplit split)
        {
            var correspondingParts = FindCorrespondingParts(split);
            if (split.CutParams != null && correspondingParts != null)
            {
                BarID partnerObjectId = new BarID(split.SourceId.Value);
                correspondingParts.Item1.RemoveMachinings<IPartCut>(partnerObjectId);
                correspondingParts.Item2.RemoveMachinings<IPartCut>(partnerObjectId);
            }

            _Splits.Remove(split);
            // HasSplitAt is checked after the removal so that the split being deleted does not
            // keep its own boundary alive.
            if (correspondingParts != null && !HasSplitAt(split.Position))
            {
                // The right segment is passed first and the left second, the same order that
                // ReconnectParts uses.
                BarPartSegmentImpl.MergeParts(correspondingParts.Item2, correspondingParts.Item1);
                InstanceImpl.UpdateDisplayNames(_Segments);
            }
        }

        private bool IsSplitAtAxisStart(BarPartSplit split, IBarPartSegment part)
        {
            return IsSplitAtAxisStart(split.Position, part);
        }

        /// <summary>
        /// The part offset is the unsigned distance from the bar start to the part's route start.
        /// </summary>
        private bool IsSplitAtAxisStart(Millimeter splitPosition, IBarPartSegment part)
        {
            var partOffset = GetDistanceFromBarStart(part);
            return IsSplitAtAxisStart(splitPosition, partOffset);
        }

        private bool IsSplitAtAxisStart(Millimeter splitPosition, Millimeter partOffset)
        {
            // Strictly less than 1e-6, while HasSplitAt accepts a difference equal to 1e-6.
            return splitPosition.UnsignedDifference(partOffset).Value < 1e-6;
        }

        private bool HasSplitAtPartStart(IBarPartSegment part)
        {
            var partOffset = GetDistanceFromBarStart(part);
            return HasSplitAt(partOffset);
        }

        /// <summary>
        /// Only active splits count, so a deactivated split never holds a segment boundary open.
        /// </summary>
        private bool HasSplitAt(Millimeter position)
        {
            return _Splits.Any(split => split.IsActive && split.Position.UnsignedDifference(position).Value <= 1e-6);
        }

        /// <summary>
        /// The scan starts at index 1 because the first segment begins at the bar start, where no
        /// split can separate two segments. The result pairs the boundary's left and right
        /// segments, or is null when the position is not at an interior boundary.
        /// </summary>
        private Tuple<IBarPartSegment, IBarPartSegment> FindCorrespondingParts(BarPartSplit barPartSplit)
        {
            for (int i = 1; i < _Segments.Count; i++)
            {
                IBarPartSegment part = _Segments[i];
                if (IsSplitAtAxisStart(barPartSplit, part))
                {
                    var correspondingParts = Tuple.Create(_Segments[i - 1], part);
                    return correspondingParts;
                }

            }
            return null;
        }

        /// <summary>
        /// The routes are rebuilt when any segment lacks one, or when the chain's outer ends no
        /// longer match the bar route ends within 1e-6.
        /// </summary>
        public void UpdateAxis()
        {
            /* look if current chains contain part with !Route   scenario 1
             * look if start and end differ more than tolerance then update all parts  scenario 2
             */
            if (_Segments.Any(p => p.Route == null)
             || !Parent.Route.Start.Equals(_Segments.First().Route.Start, 1e-6)
             || !Parent.Route.End.Equals(_Segments.Last().Route.End, 1e-6))
                UpdatePartAxes();
        }

        /// <summary>
        /// Walks adjacent pairs and cuts the remaining axis at the next part's offset, relative to
        /// the previous cut. With offsets 0, 400 and 900 on a 1200 mm route, the first step gives
        /// [0,400] and [400,1200], then the remainder is cut 500 mm in, giving [400,900] and
        /// [900,1200]. A null bar route clears every route.
        /// </summary>
        private void UpdatePartAxes()
        {
            var axis = Parent.Route;
            var prevOffset = new Millimeter(0);
            for (int i = 0; i < _Segments.Count - 1; i++)
            {
                var part = _Segments[i];
                var nextPart = _Segments[i+1];
                if (axis == null)
                {
                    ((BarPartSegmentImpl)part).Route = null;
                    ((BarPartSegmentImpl)nextPart).Route = null;
                }
                else
                {
                    var nextPartOffset = GetPartOffset(nextPart);
                    var offset = nextPartOffset - prevOffset;
                    var newAxis = BarPartSegmentImpl.SplitAxis(axis, offset);
                    ((BarPartSegmentImpl)part).Route = newAxis.Item1;
                    ((BarPartSegmentImpl)nextPart).Route = newAxis.Item2;
                    // Later cuts work on the right-hand remainder, so each offset has to be made
                    // relative to prevOffset.
                    axis = newAxis.Item2;
                    prevOffset = nextPartOffset;
                }
            }
            // When the last segment ends without a route, trailing segments without routes are
            // handed to Parent.Remove from the end backwards. Their machinings are collected and
            // moved onto the nearest earlier segment that still has a route.
            if (_Segments.Last().Route == null)
            {
                var lastMachinings = new List<IMachining>();
                for (int i = _Segments.Count - 1; i >= 0; i--)
                {
                    var p = _Segments[i];
                    if (p.Route != null)
                    {
                        foreach (var machining in lastMachinings)
                        {
                            if (machining is IPartCut)
                            {
                                // A part cut partnered with a split source belonged to an interior
                                // boundary, so it is not moved to the new chain end.
                                if (_Splits.All(s => s.SourceId.Value != machining.PartnerObjectId.Value))
                                    p.SetMachining(machining);
                            }
                            else
                            {
                                p.SetMachining(machining);
                            }
                        }
                        break;
                    }

                    lastMachinings.AddRange(p.GetMachinings());
                    Parent.Remove(p);
                }
            }

            // A chain of one segment simply takes the whole bar route.
            if (_Segments.Count == 1)
                ((BarPartSegmentImpl)_Segments.First()).Route = Parent.Route;
        }

        /// <summary>
        /// ValidateSplits can merge segments through DeleteSplit, and UpdateSegments can add or
        /// merge segments. Display names are refreshed if either step changed the count, and only
        /// then is each body rebuilt, from the final set of segments.
        /// </summary>
        public void UpdateBodies()
        {
            var count = _Segments.Count;

            ValidateSplits();
            var forceUpdateDisplayNames = _Segments.Count != count;
            count = _Segments.Count;
            UpdateSegments();

            if (forceUpdateDisplayNames || _Segments.Count != count)
                InstanceImpl.UpdateDisplayNames(_Segments);

            foreach (var segment in _Segments)
            {
                segment.UpdateBody();
            }
        }

        /// <summary>
        /// Deactivates splits that fall inside the zone of a crossing bar or near or past a cut
        /// plane, and reactivates splits that are no longer affected. Bar zones are only worked out
        /// when the chain has at least one split without cut parameters, since only those can be
        /// switched off by a bar. Cut planes affect every split.
        /// </summary>
        private void ValidateSplits()
        {
            if (_Splits.Count <= 0)
                return;
            // The bars the chain is cut against, taken from part cut machinings and from splits
            // that carry cut parameters.
            var cutBarIds = new HashSet<BarID>();
            // Each entry holds the plane id, the offset and the end-or-start flag, so the same
            // plane with different offsets is handled separately.
            var cutPlaneIds = new HashSet<Tuple<CutPlaneID, Millimeter, bool>>();
            bool hasPartSplits = _Splits.Any(s => s.CutParams == null);
            // Adds the segment's profile bounding box corners, placed into the bar's local 2D
            // frame, to the box.
            void AddToBounds(BBox2D box, IBarPartSegment segment)
            {
                var bounded = segment.Definition.Profiles.GetBBox();
                var transform = segment.GetLocalTransformation();
                box.Add(bounded.Min.Transformed(transform));
                box.Add(bounded.Max.Transformed(transform));
            }
            // The largest distance from the point to any corner of the box. Measured from the
            // origin, it gives a radius that covers the whole profile.
            Millimeter GetMaxDistance(Point2D point, BBox2D bounds)
            {
                return GetRectPoints(bounds).Select(p => p.DistanceTo(point).ToMillimeter()).Max();
            }

            foreach (var part in Segments)
            {
                var machinings = part.GetMachinings();
                var cuts = machinings.OfType<IPartCut>();
                var planeCuts = machinings.OfType<IPartPlaneCut>();
                if (hasPartSplits)
                {
                    foreach (var cut in cuts)
                    {
                        cutBarIds.Add(cut.BorderBarId);
                    }
                }

                foreach (var planeCut in planeCuts)
                {
                    cutPlaneIds.Add(Tuple.Create(planeCut.CutPlaneID, planeCut.Offset, planeCut.CutOnEndOrStart));
                }
            }

            if (hasPartSplits)
            {
                foreach (var split in _Splits)
                {
                    if (split.CutParams != null)
                        cutBarIds.Add(new BarID(split.SourceId.Value));
                }
            }

            var chainBounds = new BBox2D();
            foreach (var seg in _Segments)
            {
                AddToBounds(chainBounds, seg);
            }
            // The chain profile radius. It sets how far a cut plane reaches and how far the probe
            // line below is moved off the axis.
            var chainDiagonalSize = GetMaxDistance(Point2D.Origin, chainBounds);

            var splittingPoints = new List<Tuple<Millimeter, Millimeter>>();
            var splittingPlanes = new List<Tuple<Plane, Millimeter, bool>>();

            foreach (var barId in cutBarIds)
            {
                var bar = Parent.Parent.GetBar(barId);
                if (bar == null)
                    continue;
                var connectionVertex = bar.Route.GetConnectionVertex(Parent.Route);
                if (connectionVertex.IsNull())
                    continue;

                var axis = Parent.Route;
                var barBounds = new BBox2D();
                foreach (IBarPartSegment part in bar.Instances)
                {
                    AddToBounds(barBounds, part);
                }
                var barDiagonalSize = GetMaxDistance(Point2D.Origin, barBounds);

                var anotherAxis = bar.Route;
                // The normal is perpendicular to both axes, and radialDirection lies in their
                // common plane, perpendicular to the other bar. Moving the other bar's line both
                // ways by its profile radius gives two lines that bound its body.
                UnitVector3D normal = anotherAxis.Direction.VectorProduct(axis.Direction);
                var radialDirection = anotherAxis.Direction.VectorProduct(normal);
                var offsetVector = axis.Direction.VectorProduct(normal) * chainDiagonalSize.ToCentimeter().Value;
                var barLines = anotherAxis.AsLineSegment();
                var otherBarLines = anotherAxis.AsLineSegment();
                barLines.Move(radialDirection * barDiagonalSize.ToCentimeter().Value);
                otherBarLines.Move(radialDirection * -barDiagonalSize.ToCentimeter().Value);

                // The other bar's far end, away from the connection, shows on which side of this
                // axis its body lies.
                var intPoint1FromEnd = connectionVertex == anotherAxis.Start ? anotherAxis.End : anotherAxis.Start;

                // This axis is moved by the chain radius toward that side and intersected with
                // both boundary lines. The hits are moved back onto the axis and turned into
                // signed positions, which give the stretch of this axis covered by the other bar.
                var direction = offsetVector.ScalarProduct(connectionVertex.VectorTo(intPoint1FromEnd)) > 0 ? 1 : -1;
                var moveCutLine = axis.AsLineSegment();
                moveCutLine.Move(offsetVector * direction);
                var cut1 = Helper.LineLineIntersection(moveCutLine.StartPoint, moveCutLine.Direction, barLines.StartPoint, barLines.Direction);
                var cut2 = Helper.LineLineIntersection(moveCutLine.StartPoint, moveCutLine.Direction, otherBarLines.StartPoint, otherBarLines.Direction);
                cut1.Move(offsetVector * -direction);
                cut2.Move(offsetVector * -direction);
                var pos1 = axis.SignedDistanceToStart(cut1);
                var pos2 = axis.SignedDistanceToStart(cut2);

                splittingPoints.Add(Tuple.Create(pos1, pos2));
            }

            // Each plane is optionally offset, then intersected with the bar axis line. Planes
            // that cannot be resolved, or that do not cross the axis, are skipped.
            foreach (var planeInfo in cutPlaneIds)
            {
                Plane plane = Parent.Parent.GetCutPlane(planeInfo.Item1);
                Millimeter offset = planeInfo.Item2;
                if (offset != Millimeter.Null)
                {
                    plane = PartCutPlaneImpl.GetOffsetPlane(plane, Parent.Route, offset, planeInfo.Item3);
                }
                if (plane == null)
                    continue;
                var axisLine = Parent.Route.AsLineSegment();
                var intPoint = Helper.LinePlaneIntersection(axisLine.StartPoint, axisLine.Direction, plane);
                if (intPoint.IsNull())
                    continue;
                var pos = Parent.Route.Start.DistanceTo(intPoint).ToMillimeter();
                // The sign is negative when the hit lies behind the route start, so positions
                // before the bar start compare correctly with split positions.
                var direction = Parent.Route.Start.VectorTo(intPoint).ScalarProduct(Parent.Route.Direction.AsVector()) >= 0 ? 1 : -1;
                splittingPlanes.Add(Tuple.Create(plane, pos * direction, planeInfo.Item3));
            }

            // The loop runs over a copy because DeleteSplit and InsertPartSplit change _Splits
            // while it is being iterated.
            foreach (var split in new List<BarPartSplit>(_Splits))
            {
                bool distanceToPlaneFound = false;
                foreach (var plane in splittingPlanes)
                {
                    Plane valPlane = plane.Item1;
                    Millimeter valPos = plane.Item2;
                    bool valCutEndOrStart = plane.Item3;
                    var axis = Parent.Route;
                    var vec = axis.Direction * split.Position.ToCentimeter().Value;
                    var splitPoint = axis.Start.Moved(vec);
                    // A split is hit when its point lies within the chain radius of the plane, or
                    // on the side the plane cuts away. With the flag true, that is every position
                    // greater than the plane's; with false, every position smaller. For example, a
                    // plane at 900 with the flag true hits a split at 950.
                    distanceToPlaneFound = valPlane.AbsoluteDistanceTo(splitPoint) <= chainDiagonalSize.ToCentimeter().Value || (valCutEndOrStart ? split.Position > valPos : split.Position < valPos);
                    if (distanceToPlaneFound)
                        break;
                }

                var canSplit = split.CutParams == null;

                var needToBeRemoved = false;
                // Splits that carry cut parameters, or that a plane has already hit, are not
                // checked against the bar zones.
                if (!distanceToPlaneFound & canSplit)
                {
                    needToBeRemoved = splittingPoints.Any(pos => IsInside(split.Position, pos.Item1, pos.Item2));
                }

                var hasToBeRemoved = distanceToPlaneFound || needToBeRemoved;
                // The active flag is flipped by deleting and reinserting. DeleteSplit removes cuts
                // and may merge the segments of a split being switched off. A reactivated split
                // gets its boundary later, in UpdateSegments.
                if (split.IsActive && hasToBeRemoved)
                {
                    DeleteSplit(split);
                    InsertPartSplit(new BarPartSplit(split.Position, split.Gap, split.SourceId, split.CutParams, false));
                }
                else if (!split.IsActive && !hasToBeRemoved)
                {
                    DeleteSplit(split);
                    InsertPartSplit(new BarPartSplit(split.Position, split.Gap, split.SourceId, split.CutParams, true));
                }
            }
        }

        public void UpdateMachinings()
        {
            foreach (var part in _Segments)
            {
                part.UpdateMachinings();
            }
        }

        /// <summary>
        /// N distinct active positions call for N+1 segments. Compress adds segments when the
        /// positions are too many for the segments, and ReconnectParts merges segments when there
        /// are too few positions. For example, 3 segments with 3 positions add one segment, and 3
        /// segments with 1 position merge once.
        /// </summary>
        private void UpdateSegments()
        {
            if (_Segments.Count == 0)
            {
                return;
            }
            var distinctSplits = GetDistinctSplits();

            // if number of splits is excessive   scenario 1
            // if number of parts is excessive    scenario 2
            if (distinctSplits.Count >= _Segments.Count)
            {
                Compress(distinctSplits);
            }
            else if (distinctSplits.Count < _Segments.Count - 1)
            {
                ReconnectParts();
            }

            /*
             * Add cuts at axis ends where there are splits
             *
             */

            foreach (var distinctSplit in distinctSplits)
            {
                // Positions that still have no segment boundary are skipped.
                var partsTuple = FindPartsAt(distinctSplit.Key);
                if (partsTuple == null)
                    continue;
                foreach (var currentSplit in distinctSplit.Value)
                {
                    if (currentSplit.CutParams == null)
                        continue;
                    BarID barId = new BarID(currentSplit.SourceId.Value);
                    // HasCut keeps a cut from being applied twice when the boundary already has
                    // it.
                    if (!partsTuple.Item1.HasCut(barId))
                        partsTuple.Item1.SetCut(currentSplit.CutParams, barId);
                    if (!partsTuple.Item2.HasCut(barId))
                        partsTuple.Item2.SetCut(currentSplit.CutParams, barId);
                }
            }
        }

        /// <summary>
        /// Same search as FindCorrespondingParts, but it takes a bare position, as used for the
        /// grouped keys.
        /// </summary>
        private Tuple<IBarPartSegment, IBarPartSegment> FindPartsAt(Millimeter splitPosition)
        {
            for (int i = 1; i < _Segments.Count; i++)
            {
                IBarPartSegment part = _Segments[i];
                if (IsSplitAtAxisStart(splitPosition, part))
                {
                    var correspondingParts = Tuple.Create(_Segments[i - 1], part);
                    return correspondingParts;
                }
            }
            return null;
        }

        public void RemoveMachinings(ObjectID partnerId)
        {
            foreach (var part in Segments)
            {
                part.RemoveMachinings(partnerId);
            }
        }

        public void RemoveMachinings<T>(ObjectID partnerId) where T : IMachining
        {
            foreach (var part in Segments)
            {
                part.RemoveMachinings<T>(partnerId);
            }
        }

        /// <summary>
        /// For L and T joins, only the chain end that meets the border bar gets the cut. A cross
        /// join throws, and Line or any other join type leaves the chain unchanged.
        /// </summary>
        public void SetCut(PartCutParams cutParams, IBar border)
        {
            var axisConnectionType = Axis.GetConnectionType(Parent.Route, border.Route);
            switch (axisConnectionType)
            {
                case AxisJoinType.LJoin:
                case AxisJoinType.TJoin:
                {
                    var connectionVertex = Parent.Route.GetConnectionVertexType(border.Route);
                    switch (connectionVertex)
                    {
                        case AxisPointType.Start:
                            _Segments.First().SetCut(cutParams, border.Id);
                            break;
                        case AxisPointType.End:
                            _Segments.Last().SetCut(cutParams, border.Id);
                            break;
                        default:
                            throw new Exception("Unknown connection vertex for l-join");
                    }
                    break;
                }
                case AxisJoinType.Cross:
                    throw new NotImplementedException("Cross join");
                case AxisJoinType.Line:
                default:
                    break;
            }
        }

        /// <summary>
        /// If any of the three notch inputs is null, notches partnered with the latch bar are
        /// removed from every segment. Otherwise the notch goes to the segments next to any split
        /// within 100 mm of the latch bar's connection point, or to the segment that holds that
        /// point.
        /// </summary>
        public void SetNotch(IBar latchBar, CutClassNotchParameters barPartNotchParameters)
        {
            bool hasNotch = barPartNotchParameters != null && barPartNotchParameters.AxisGapNotch != null && barPartNotchParameters.AxisGapLatch != null && barPartNotchParameters.NotchContours != null;

            if (!hasNotch)
            {
                foreach (var part in _Segments)
                {
                    part.RemoveMachinings<INotch>(latchBar.Id);
                }
                return;
            }

            var startPt = this.GetPartsAt(latchBar.Route, new Millimeter(100));

            foreach (var segment in startPt)
            {
                segment.SetNotch(barPartNotchParameters.AxisGapNotch, latchBar, barPartNotchParameters.NotchContours);
            }
        }

        /// <summary>
        /// Reads back the first notch partnered with the latch bar and pairs it with its
        /// corresponding latch. It throws when no latch is found and returns null when no segment
        /// has such a notch.
        /// </summary>
        public CutClassNotchParameters GetNotch(IBar latchBar)
        {
            foreach (var segment in _Segments)
            {
                var notch = segment.GetMachining<INotch>(latchBar.Id);
                if (notch != null)
                {
                    var latch = BarImpl.GetCorrespondingLatches(Parent, notch)?.FirstOrDefault();
                    if (latch == null)
                        throw new Exception("Corresponding latch is not found");

                    return new CutClassNotchParameters(segment.Chain.CutClass, notch.OffsetToAxis, latch.OffsetToAxis, notch.Contours);
                }
            }

            return null;
        }

        /// <summary>
        /// Throws when the axes do not meet. Splits are matched whether active or not, and the set
        /// removes duplicates. With the connection at 500 and splits at 450 and 580 within a
        /// tolerance of 100 mm, the segments around both boundaries are returned.
        /// </summary>
        private ICollection<IBarPartSegment> GetPartsAt(Axis neighbour, Millimeter tolerance)
        {
            var connectionVertex = neighbour.GetConnectionVertex(Parent.Route);
            if (connectionVertex.IsNull())
                throw new Exception("Axes are not intersecting");
            var distanceToStart = Parent.Route.Start.DistanceTo(connectionVertex).ToMillimeter();
            var splits = _Splits.Where(s => s.Position.UnsignedDifference(distanceToStart) <= tolerance);
            var set = new HashSet<IBarPartSegment>();
            foreach (var split in splits)
            {
                var parts = FindCorrespondingParts(split);
                if (parts != null)
                {
                    set.Add(parts.Item1);
                    set.Add(parts.Item2);
                }
            }

            if (set.Count <= 0)
                set.Add(GetPartAt(distanceToStart));
            return set;
        }

        /// <summary>
        /// A null parameter set removes the latch from both ends, touching the last segment only
        /// when it differs from the first. Otherwise the latch goes to the first end whose route
        /// touches the notch bar, trying the start first, and the method throws when neither end
        /// does.
        /// </summary>
        public void SetLatch(IBar notchBar, ChainLatchParameters latchParameters)
        {
            if (latchParameters == null)
            {
                _Segments.First().RemoveMachinings<ILatch>(notchBar.Id);
                if (_Segments.Count > 1)
                {
                    _Segments.Last().RemoveMachinings<ILatch>(notchBar.Id);
                }
            }
            else
            {
                if (_Segments.First().Route.GetConnectionVertexType(notchBar.Route) != AxisPointType.NULL)
                {
                    _Segments.First().SetLatch(latchParameters, notchBar);
                }
                else
                {
                    if (_Segments.Last().Route.GetConnectionVertexType(notchBar.Route) != AxisPointType.NULL)
                    {
                        _Segments.Last().SetLatch(latchParameters, notchBar);
                    }
                    else
                    {
                        throw new Exception("Wrong notch axis");
                    }
                }
            }
        }

        /// <summary>
        /// Assigns every segment except the last to its nearest split group, then splits the
        /// segment that holds the first group left without a segment, and cuts both pieces. It
        /// repeats until there are more segments than groups. For splits at 300 and 700 on one
        /// segment, the first pass adds a boundary at 300, and the next assigns that segment to 300
        /// and splits the rest at 700.
        /// </summary>
        private void Compress(SortedDictionary<Millimeter, List<BarPartSplit>> distinctSplits)
        {
            ClearWorkParts();

            foreach (var part in _Segments)
            {
                if (part != _Segments.Last())
                {
                    ConnectToClosest(part, distinctSplits.Values.Select(s => s.First()).ToList());
                }
            }

            foreach (var position in distinctSplits)
            {
                if (position.Value.First()._WorkPart == null)
                {
                    var prev = GetPartAt(position.Key);
                    // SplitPart takes the offset from the start of the segment being split, so 700
                    // on a segment starting at 300 becomes 400.
                    var next = BarPartSegmentImpl.SplitPart(prev, position.Key - GetDistanceFromBarStart(prev));
                    _Segments.Insert(_Segments.IndexOf(prev) + 1, next);
                    foreach (var currentPosition in position.Value)
                    {
                        if (currentPosition.CutParams == null)
                            continue;
                        BarID barId = new BarID(currentPosition.SourceId.Value);
                        prev.SetCut(currentPosition.CutParams, barId);
                        next.SetCut(currentPosition.CutParams, barId);
                    }
                    // Only one segment is added per pass, so the next pass reassigns work parts
                    // using the new segment list.
                    break;
                }
            }

            if (distinctSplits.Count >= _Segments.Count)
            {
                Compress(distinctSplits);
            }
        }

        /// <summary>
        /// Groups active splits by position with a 1e-6 comparer, skipping those at the route
        /// start, at the route end or outside [start, route length]. Keys come out in ascending
        /// order. For example, splits at 300 and 300.0000001 share the key 300.
        /// </summary>
        private SortedDictionary<Millimeter, List<BarPartSplit>> GetDistinctSplits()
        {
            var distinctSplits = new SortedDictionary<Millimeter, List<BarPartSplit>>(new MillimeterComparer(1e-6));
            foreach (var split in _Splits)
            {
                if (!split.IsActive)
                    continue;

                Millimeter position = split.Position;

                bool sameAsStart = position.UnsignedDifference(Millimeter.Null).Value <= 1e-6;
                if (sameAsStart)
                    continue;

                Millimeter axisLength = Parent.Route.Length.ToMillimeter();
                bool sameAsEnd = position.UnsignedDifference(axisLength).Value <= 1e-6;
                if (sameAsEnd)
                    continue;

                bool isInBounds = position >= Millimeter.Null && position <= axisLength;
                if (!isInBounds)
                    continue;

                if (!distinctSplits.TryGetValue(position, out List<BarPartSplit> list))
                {
                    list = new List<BarPartSplit>();
                    distinctSplits.Add(position, list);
                }
                list.Add(split);
            }

            return distinctSplits;
        }

        /// <summary>
        /// _WorkPart is scratch state for Compress and has to be cleared before every pass.
        /// </summary>
        private void ClearWorkParts()
        {
            foreach (var split in _Splits)
            {
                split._WorkPart = null;
            }
        }

        /// <summary>
        /// Merges the first segment, from index 1 on, that has no active split at its start into
        /// its predecessor. One merge is done per pass and the method repeats while segments
        /// outnumber positions plus one.
        /// </summary>
        private void ReconnectParts()
        {
            for (int i = 1; i < _Segments.Count; i++)
            {
                var part = _Segments[i];
                if (!HasSplitAtPartStart(part))
                {
                    var prevPart = _Segments[i - 1];
                    BarPartSegmentImpl.MergeParts(part, prevPart);
                    break;
                }
            }

            // This check counts distinct active positions, as the caller does.
            if (GetDistinctSplits().Count < _Segments.Count - 1)
            {
                ReconnectParts();
            }
        }

        /// <summary>
        /// Picks the split nearest to the part's end, using the unsigned distance from the bar
        /// start to its route end. If that split is free, the part takes it. Otherwise it searches
        /// backwards for a free split, shifts each assignment from there up to the nearest one step
        /// back, and gives the part the split after the nearest one. When there is no free split
        /// behind, the part takes the next split directly.
        /// </summary>
        private static void ConnectToClosest(IBarPartSegment part, IList<BarPartSplit> segments)
        {
            Millimeter minGap = Millimeter.Max;
            var tPoint = part.Bar.Route.Start;
            Millimeter distFromBarStart = tPoint.DistanceTo(part.Route.End).ToMillimeter();
            BarPartSplit closest = null;
            foreach (var split in segments)
            {
                var gap = split.Position.UnsignedDifference(distFromBarStart);
                if (gap < minGap)
                {
                    closest = split;
                    minGap = gap;
                }
            }

            if (closest._WorkPart == null)
            {
                closest._WorkPart = part;
                return;
            }

            var prev = GetPrevious(segments, closest);
            while (prev != null && prev._WorkPart != null)
            {
                prev = GetPrevious(segments, prev);
            }

            if (prev == null)
            {
                prev = GetNext(segments, closest);
                prev._WorkPart = part;
                return;
            }

            while (prev != closest)
            {
                prev._WorkPart = GetNext(segments, prev)._WorkPart;
                prev = GetNext(segments, prev);
            }

            closest = GetNext(segments, closest);
            if (closest == null)
            {
                throw new Exception("Something was going wrong");
            }

            closest._WorkPart = part;
        }

        /// <summary>
        /// Uses IndexOf and returns null for the first item.
        /// </summary>
        private static T GetPrevious<T>(IList<T> list, T item) where T:class
        {
            var index = list.IndexOf(item);
            if (index > 0)
                return list[index - 1];
            else
                return null;
        }

        /// <summary>
        /// Returns null for the last item.
        /// </summary>
        private static T GetNext<T>(IList<T> list, T item) where T : class
        {
            var index = list.IndexOf(item);
            if (index < list.Count - 1)
                return list[index + 1];
            else
                return null;
        }

        /// <summary>
        /// Unsigned distance, so a route start lying before the bar start still reads as positive.
        /// </summary>
        private static Millimeter GetDistanceFromBarStart(IBarPartSegment part)
        {
            return part.Bar.Route.Start.DistanceTo(part.Route.Start).ToMillimeter();
        }

        private static Millimeter GetDistanceFromBarStart(Axis barAxis, Point3D point)
        {
            return barAxis.Start.DistanceTo(point).ToMillimeter();
        }

        /// <summary>
        /// Signed version: negative when the point lies behind the route start along the route
        /// direction. A point 50 mm before the start gives -50.
        /// </summary>
        private Millimeter GetDistanceFromBarStart(Point3D point)
        {
            var start = Parent.Route.Start;
            var tVec = start.VectorTo(point);
            var isNegative = tVec.ScalarProduct(Parent.Route.Direction.AsVector()) < 0;
            var dist = start.DistanceTo(point).ToMillimeter();
            return isNegative ? -dist : dist;
        }

        /// <summary>
        /// For each segment that neighbours the panel, works out the expected panel thickness
        /// (vertical for every alignment except top and bottom) and the constant part for that
        /// thickness. A mismatch in thickness or part id makes the result true. The thickness is
        /// then updated in place when the profile-count classes match, and the segment is replaced
        /// otherwise. Every segment must be castable to IPanelDependantBarPartSegment.
        /// </summary>
        public bool UpdatePanelDependantSegments(IPanel panel)
        {
            bool useVerticalAlignment = Alignment != GlassAlignment.Top && Alignment != GlassAlignment.Bottom;
            var result = false;
            List<IBarPartSegment> mustReplace = new List<IBarPartSegment>();
            foreach (var tPart in Segments.Cast<IPanelDependantBarPartSegment>())
            {
                if (!tPart.IsNeighbour(panel))
                {
                    continue;
                }
                Millimeter expectedPanelThickness = useVerticalAlignment
                    ? Parent.Parent.GetMaxPanelThickness(tPart.Route, GlassAlignment.Vertical)
                    : Parent.Parent.GetMaxPanelThickness(tPart.Route, Alignment);
                var variableOccurence = Parent.Definition.GetVariablePartRef(tPart.DefinitionOccurenceId) as BarPartDefinitionPanelDependantOccurence;
                if (variableOccurence == null)
                    continue;
                var constOccurence = Parent.Definition.GetConstPartReference(variableOccurence, expectedPanelThickness);
                if (tPart.PanelThickness != expectedPanelThickness || !Equals(constOccurence.PartDefinition.Id, tPart.Definition.Id))
                {
                    result = true;
                    if (Matches(tPart.Definition, constOccurence.PartDefinition))
                        tPart.PanelThickness = expectedPanelThickness;
                    else
                        mustReplace.Add(tPart);
                }
            }

            // Replacements are made after the loop, so Segments is not changed while it is being
            // enumerated above.
            foreach (var oldPart in mustReplace)
            {
                var variableOccurence = Parent.Definition.GetVariablePartRef(oldPart.DefinitionOccurenceId) as BarPartDefinitionPanelDependantOccurence;
                // Replacement parts are built from the same expected thickness used for the check
                // above.
                Millimeter expectedPanelThickness = useVerticalAlignment
                    ? Parent.Parent.GetMaxPanelThickness(oldPart.Route, GlassAlignment.Vertical)
                    : Parent.Parent.GetMaxPanelThickness(oldPart.Route, Alignment);
                var constOccurence = Parent.Definition.GetConstPartReference(variableOccurence, expectedPanelThickness);
                var newPart = ModelObjectFactory.CreatePart(constOccurence, Parent as BarImpl);
                this.Replace(oldPart, newPart);
            }

            return result;
        }

        /// <summary>
        /// Both definitions have to be multi-profile, or both single-profile. Counts of 1 and 2 do
        /// not match, and a count of zero on either side never matches.
        /// </summary>
        private bool Matches(IBarPartDefinition part1, IBarPartDefinition part2)
        {
            return (part1.Profiles.Count > 1 && part2.Profiles.Count > 1)
                   || (part1.Profiles.Count == 1 && part2.Profiles.Count == 1);
        }

        /// <summary>
        /// Removes the segment from this list only; it does not touch the splits or routes.
        /// </summary>
        public void Remove(IBarPartSegment partSement)
        {
            _Segments.Remove(partSement);
        }

        /// <summary>
        /// Throws when the segment is not in the chain. The new segment receives every machining
        /// and the route of the old one, is inserted at the old index, and the old segment is
        /// handed to Parent.Remove.
        /// </summary>
        public void Replace(IBarPartSegment partSegment, IBarPartSegment newPartSegment)
        {
            int index = _Segments.IndexOf(partSegment);
            if (index < 0)
                throw new ArgumentException("segment is not a part of this chain");

            foreach (var machining in partSegment.GetMachinings())
            {
                newPartSegment.SetMachining(machining);
            }

            ((BarPartSegmentImpl) newPartSegment).Route = partSegment.Route;
            _Segments.Insert(index, newPartSegment);
            Parent.Remove(partSegment);
        }

        /// <summary>
        /// An existing plane on any segment is moved to the other chain end when its end-or-start
        /// flag changes and there is more than one segment. Otherwise it is updated in place. A new
        /// plane goes to the last segment when onEndOrStart is true and to the first otherwise.
        /// </summary>
        public void SetCutPlane(CutPlaneID planeId, Millimeter offset, bool onEndOrStart)
        {
            var plane = GetCutPlane(planeId);
            if (plane != null)
            {
                var owner = plane.Owner as IBarPartSegment;
                if (owner == null)
                    throw new Exception("Unknown owner type");
                if (plane.CutOnEndOrStart != onEndOrStart && _Segments.Count > 1)
                {
                    owner.RemoveMachining(plane);
                    ApplyCutPlane();
                }
                else
                {
                    plane.CutOnEndOrStart = onEndOrStart;
                    plane.Offset = offset;
                }
                return;
            }
            ApplyCutPlane();

            void ApplyCutPlane()
            {
                var part = onEndOrStart ? Segments.Last() : Segments.First();
                part.SetCutPlane(planeId, onEndOrStart, offset);
            }
        }

        /// <summary>
        /// Returns the first segment's plane cut with this id, searching in chain order, or null.
        /// </summary>
        public IPartPlaneCut GetCutPlane(CutPlaneID planeId)
        {
            foreach (var part in _Segments)
            {
                var machining = part.GetMachining<IPartPlaneCut>(planeId);
                if (machining != null)
                {
                    return machining;
                }
            }
            return null;
        }

        public void SetSegmentLength(Millimeter newLength, bool startOrEnd)
        {
        }

        /// <summary>
        /// Returns the gap at the segment's start and the gap at its end. Each is the largest gap
        /// among the active splits at that boundary, within 1e-6, and Millimeter.Null when there is
        /// one segment, no distinct split, or no split at that boundary.
        /// </summary>
        public Tuple<Millimeter, Millimeter> GetSegmentGaps(IBarPartSegment partSegment)
        {
            if (Segments.Count == 1)
            {
                return Tuple.Create(Millimeter.Null, Millimeter.Null);
            }

            var distinctSplits = GetDistinctSplits();
            if (distinctSplits.Count == 0)
            {
                return Tuple.Create(Millimeter.Null, Millimeter.Null);
            }

            var startPosition = this.GetDistanceFromBarStart(partSegment.Route.Start);
            var endPosition = this.GetDistanceFromBarStart(partSegment.Route.End);

            var backSplit = distinctSplits.FirstOrDefault(split => split.Key.UnsignedDifference(startPosition).Value < 1e-6);
            var frontSplit = distinctSplits.FirstOrDefault(split => split.Key.UnsignedDifference(endPosition).Value < 1e-6);

            // FirstOrDefault on the dictionary yields a default pair whose Value is null when
            // nothing matched, which is what these checks test.
            var backGap = backSplit.Value == null ? Millimeter.Null : backSplit.Value.Select(split => split.Gap).Max();
            var frontGap = frontSplit.Value == null ? Millimeter.Null : frontSplit.Value.Select(split => split.Gap).Max();
            return Tuple.Create(backGap, frontGap);
        }

        /// <summary>
        /// Yields the four corners of the box, for the distance maximum above.
        /// </summary>
        internal static IEnumerable<Point2D> GetRectPoints(BBox2D bounds)
        {
            yield return bounds.Min;
            yield return bounds.Max;
            yield return new Point2D(bounds.Min.X, bounds.Max.Y);
            yield return new Point2D(bounds.Max.X, bounds.Min.Y);
        }

        /// <summary>
        /// Closed interval whose bounds can come in either order. Position 500 with bounds 600 and
        /// 400 is inside.
        /// </summary>
        internal static bool IsInside(Millimeter position, Millimeter threshold1, Millimeter threshold2)
        {
            bool isAscending = threshold1 < threshold2;
            Millimeter lower = isAscending ? threshold1 : threshold2;
            Millimeter upper = isAscending ? threshold2 : threshold1;
            return lower <= position && position <= upper;
        }
    }
}
