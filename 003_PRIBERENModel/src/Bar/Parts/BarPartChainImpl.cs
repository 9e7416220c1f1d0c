/*
 * Keeps an ordered chain of bar part segments along one bar's route, together with a list of split
 * records sorted by position in millimetres from the bar start. Split, UpdateSplit and DeleteSplit
 * only edit that list. Where a split already lies on a border between two segments, they also set
 * or remove the part cuts on the segments that meet there. UpdateBodies reconciles segments with
 * splits: ValidateSplits turns splits on or off depending on crossing bars and cut planes, then
 * UpdateSegments splits or merges segments until they match the active positions. Segment routes
 * are cut from the bar route, and Compress uses each split's _WorkPart field as scratch state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;
using Point2D = PRIBEREN.NetMath.Point2D;

namespace PRIBEREN.Model.Bar.Parts
{
    /// <summary>
    /// Chain of consecutive segments of one bar; most members read the bar through the first
    /// segment, so a chain needs at least one segment.
    /// </summary>
    public class BarPartChainImpl : IBarPartChain
    {
        /// <summary>
        /// Kept in order of distance from the bar start; neighbour lookups pair index i-1 with
        /// index i, so this order must hold.
        /// </summary>
        private readonly List<IBarPartSegment> _Segments;
        /// <summary>
        /// Read-only view over the same list, so later inserts and removals show through it.
        /// </summary>
        private readonly ReadOnlyCollection<IBarPartSegment> _Segments_RO;
        /// <summary>
        /// Sorted by Position through InsertPartSplit. It may hold several splits at one position
        /// from different sources, and also inactive ones.
        /// </summary>
        private readonly List<BarPartSplit> _Splits;

        /// <summary>
        /// Shifts a cut plane along its normal by the offset, converted to centimetres. The sign is
        /// negated when the normal's direction relative to the axis agrees with the cut side: a
        /// normal along the axis with onEndOrStart true and a 5 mm offset moves the root by the
        /// normal times -0.5.
        /// </summary>
        private static Plane GetOffsetPlane(Plane cutPlane, Axis axis, Millimeter offset, bool onEndOrStart)
        {
            // True when the normal points toward the axis start, or toward the end when
            // onEndOrStart is false.
            bool cutPlanePointsToEnd = (axis.Direction.ScalarProduct(cutPlane.Normal.AsUnitVector()) > 0) != onEndOrStart;
            Millimeter offsetFromAxis = cutPlanePointsToEnd ? offset : -offset;
            Point3D offsetPoint = cutPlane.RootPoint.Moved(cutPlane.Normal * offsetFromAxis.ToCentimeter().Value);
            return new Plane(offsetPoint, cutPlane.Normal.AsUnitVector());
        }

        /// <summary>
        /// Single-segment chain with no splits; the segment's route is not set here.
        /// </summary>
        public BarPartChainImpl(IBarPartSegment part)
        {
            _Segments = new List<IBarPartSegment> {part};
            _Segments_RO = new ReadOnlyCollection<IBarPartSegment>(_Segments);
            _Splits = new List<BarPartSplit>();
        }

        /// <summary>
        /// Sorts the given segments by their transformation offset and the splits by position; a
        /// null split list becomes empty. Every segment must be a BarPartSegmentImpl on the same
        /// bar, because the routes are written through that cast.
        /// </summary>
        public BarPartChainImpl(ICollection<IBarPartSegment> alignedParts, List<BarPartSplit> chainSplits)
        {
            _Segments = alignedParts.OrderBy(GetPartOffset).ToList();
            _Segments_RO = new ReadOnlyCollection<IBarPartSegment>(_Segments);
            _Splits = chainSplits?.OrderBy(s => s.Position).ToList() ?? new List<BarPartSplit>();

            foreach(var segment in _Segments)
            {
                // Each route starts at the bar route start moved by the segment's offset and is
                // BaseLength long. It keeps the bar's normals and alignment, so segments at 0 and
                // 300 mm with BaseLength 300 get adjoining routes.
                var axis = Parent.Route;
                var localOffset = GetPartOffset(segment);
                var partStart = axis.Start.Moved(axis.Direction * localOffset.ToCentimeter().Value);
                var partEnd = partStart.Moved(axis.Direction * segment.BaseLength.ToCentimeter().Value);
                var partAxis = new LineSegment3D(partStart, partEnd);
                ((BarPartSegmentImpl)segment).Route = new Axis(partStart, partEnd, axis.Normal, axis.LeftNormal, axis.RightNormal, axis.Alignment);
            }
        }

        /// <summary>
        /// Taken from the first segment; First() throws on an empty chain before the
        /// null-conditional applies.
        /// </summary>
        public IBar Parent => _Segments.First()?.Bar;

        public IBarPartDefinitionVariableReference Definition => _Segments.First()?.DefinitionOccurence?.VariableOccurence;

        public ReadOnlyCollection<IBarPartSegment> Segments => _Segments_RO;

        /// <summary>
        /// The first segment's sector stands for the whole chain.
        /// </summary>
        public PanelSide Sector => _Segments.First().Sector;

        public int Size => _Segments.Count;

        /// <summary>
        /// Resolved through the bar definition using this chain's variable part reference.
        /// </summary>
        public GlassAlignment Alignment => Parent.Definition.GetAlignment(Definition);

        /// <summary>
        /// Null when the first segment's definition has no cut class; otherwise pairs that cut
        /// class with the chain sector.
        /// </summary>
        public CutClassData CutClass => (_Segments?.First()?.Definition?.CutClass != null)
            ? new CutClassData(Sector, _Segments?.First()?.Definition?.CutClass)
            : null;

        /// <summary>
        /// Returns the first two segments, in chain order, whose routes intersect the given route.
        /// Item2 is null when only one does, and the result is null when none does or the route is
        /// null. Scanning stops at the second hit.
        /// </summary>
        public Tuple<IBarPartSegment, IBarPartSegment> GetNeighbours(Axis route)
        {
            if (route == null)
                return null;
            Tuple<IBarPartSegment, IBarPartSegment> result = null;

            foreach(var part in _Segments)
            {
                if (!part.Route.IntersectWith(route).IsNull())
                {
                    if (result == null)
                        result = Tuple.Create(part, (IBarPartSegment) null);
                    else
                        return Tuple.Create(result.Item1, part);
                }
            }
            return result;
        }

        /// <summary>
        /// Start asks only the first segment and End only the last, because those hold the chain's
        /// ends; any other point type throws.
        /// </summary>
        public bool HasMachining(AxisPointType type) => 
            type switch
            {
                AxisPointType.Start => _Segments.First().GetMachiningsAt(AxisPointType.Start, true) != null,
                AxisPointType.End => _Segments.Last().GetMachiningsAt(AxisPointType.End, true) != null,
                _ => throw new Exception("Wrong HasMachining request for a part chain")
            };

        /// <summary>
        /// A segment whose machining list is null counts as having none, since null &gt; 0 is
        /// false.
        /// </summary>
        public bool HasMachining<T>() where T : IMachining
        {
            foreach (var part in _Segments)
            {
                if (part.GetMachinings<T>()?.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The negated Z of the segment's transformation origin, converted with ToMillimeter, is
        /// used as its position along the bar for sorting and for building routes.
        /// </summary>
        private static Millimeter GetPartOffset(IBarPartSegment p) => (-p.Transformation.Origin.Z).ToMillimeter();

        /// <summary>
        /// Returns the first segment whose end lies beyond the distance, so a border position
        /// belongs to the later segment: with segments 0–500 and 500–1000, a distance of 500
        /// returns the second. Distances past the chain end fall back to the last segment.
        /// </summary>
        private IBarPartSegment GetPartAt(Millimeter distanceFromStart)
        {
            foreach(var segment in _Segments)
            {
                if (GetDistanceFromBarStart(segment) + segment.Route.Length.ToMillimeter() > distanceFromStart)
                    return segment;
            }
            return _Segments.Last();
        }

        /// <summary>
        /// Records a split without cutting any segment; new segments appear on the next
        /// UpdateSegments. If a border already exists at that position and cut params are given,
        /// both neighbours get the cut at once, keyed by the source id. Always returns true.
        /// </summary>
        public bool Split(Millimeter distanceFromStart, Millimeter gap, BarSplitSourceID sourceId, PartCutParams cutParams)
        {
            var barPartSplit = new BarPartSplit(distanceFromStart, gap, sourceId, cutParams);

            if (cutParams != null)
            {
                var thePartBorder = FindCorrespondingParts(barPartSplit);
                if (thePartBorder != null)
                {
                    // The cut's partner id reuses the split source's Guid, which lets DeleteSplit
                    // find the cut again.
                    var borderId = new BarID(barPartSplit.SourceId.Value);

                    thePartBorder.Item1.SetCut(cutParams, borderId);
                    thePartBorder.Item2.SetCut(cutParams, borderId);
                }
            }
            InsertPartSplit(barPartSplit);
            return true;
        }

        /// <summary>
        /// Splits this chain where another bar meets it. The first call adds a split at the
        /// distance from the route start to the connection vertex, with no gap. Later calls update
        /// the cuts on an existing border and replace the record so it carries the new cut params.
        /// </summary>
        public bool Split(IBar tBar, PartCutParams cutParams)
        {
            var barPartSplit = FindBarPartSplit(tBar.Id.Value);
            if (barPartSplit == null)
            {
                var vertex = tBar.Route.GetConnectionVertex(Parent.Route);
                Split(Parent.Route.Start.DistanceTo(vertex).ToMillimeter(), Millimeter.Null, new BarSplitSourceID(tBar.Id.Value), cutParams);
            }
            else
            {
                var thePartBorder = FindCorrespondingParts(barPartSplit);
                if (thePartBorder != null)
                {
                    thePartBorder.Item1.SetCut(cutParams, tBar.Id);
                    thePartBorder.Item2.SetCut(cutParams, tBar.Id);
                }

                // The record is rebuilt with the same position, gap and source but the new cut
                // params, then re-inserted to keep the list sorted.
                var newSplit = new BarPartSplit(barPartSplit.Position, barPartSplit.Gap, barPartSplit.SourceId, cutParams);
                _Splits.Remove(barPartSplit);
                InsertPartSplit(newSplit);
            }
            return true;
        }

        /// <summary>
        /// Inserts before the first split at an equal or greater position. Example: with positions
        /// 100 and 300, a new split at 300 lands at index 1, ahead of the existing one.
        /// </summary>
        private void InsertPartSplit(BarPartSplit newSplit)
        {
            for(int i = 0; i < _Splits.Count; i++)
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
        /// Returns the first split from that source; callers treat the source id as identifying one
        /// split.
        /// </summary>
        private BarPartSplit FindBarPartSplit(Guid id) => _Splits.Find(s => s.SourceId.Value == id);

        /// <summary>
        /// Returns false if the source has no split or if neither position nor gap changed by more
        /// than 1e-6. A gap-only change just replaces the record. A position change either slides
        /// an existing border or deletes the split and lets the next UpdateBodies rebuild segments.
        /// </summary>
        public bool UpdateSplit(Millimeter newDistanceFromStart, Millimeter gap, BarSplitSourceID sourceId)
        {
            var splitToUpdate = FindBarPartSplit(sourceId.Value);
            if (splitToUpdate == null)
                return false;

            bool distanceChanged = splitToUpdate.Position.UnsignedDifference(newDistanceFromStart).Value > 1e-06;
            bool gapChanged = splitToUpdate.Gap.UnsignedDifference(gap).Value > 1e-06;

            if (!distanceChanged && !gapChanged)
                return false;
            // The position is unchanged, so segment borders stay put and only the record is
            // swapped; cut params and the active flag carry over.
            if (!distanceChanged)
            {
                _Splits.Remove(splitToUpdate);
                InsertPartSplit(new BarPartSplit(newDistanceFromStart, gap, sourceId, splitToUpdate.CutParams, splitToUpdate.IsActive));
                return true;
            }

            var distinctSplit = GetDistinctSplits();
            // splits is only assigned when TryGetValue succeeds; otherwise splitIsSpecialForCutter
            // is false and the condition below short-circuits before splits.Count is read.
            bool splitIsSpecialForCutter = distinctSplit.TryGetValue(splitToUpdate.Position, out var splits) && splits.Any(s => s.SourceId == sourceId);

            var intersectedParts = FindCorrespondingParts(splitToUpdate);

            // The border is moved in place only if this split is the sole active split at its old
            // position, a border exists there, and no active split already sits at the new
            // position.
            bool updateCutElements = !splitIsSpecialForCutter || intersectedParts == null || splits.Count != 1
                                     || distinctSplit.ContainsKey(newDistanceFromStart);
            if (!updateCutElements)
            {
                // Signed positions of the outer ends of the two segments that share the border.
                Millimeter leftBorder = GetDistanceFromBarStart(intersectedParts.Item1.Route.Start);
                Millimeter rightBorder = GetDistanceFromBarStart(intersectedParts.Item2.Route.End);

                // The new position must lie strictly inside the two segments, with a 1e-6
                // tolerance. Example: parts 0–400 and 400–1000 with the split moved to 650 are in
                // bounds.
                var newPositionIsInBounds = Millimeter.Compare(newDistanceFromStart, leftBorder, 1e-06) > 0 && Millimeter.Compare(newDistanceFromStart, rightBorder, 1e-06) < 0;
                if (newPositionIsInBounds)
                {
                    // The cuts stay on both segments with the same partner id; only their routes
                    // change.
                    _Splits.Remove(splitToUpdate);

                    var combinedAxis = BarPartSplit.MergeAxes(intersectedParts.Item1.Route, intersectedParts.Item2.Route);
                    // The cut distance is measured from the start of the merged axis. In the
                    // example above this is 650 - 0 = 650 mm, giving routes 0–650 and 650–1000.
                    var newSplitDistanceFromResultingAxis = newDistanceFromStart - leftBorder;
                    var resultAxes = BarPartSplit.SplitAxis(combinedAxis, newSplitDistanceFromResultingAxis);

                    ((BarPartSegmentImpl)intersectedParts.Item1).Route = resultAxes.Item1;
                    ((BarPartSegmentImpl)intersectedParts.Item2).Route = resultAxes.Item2;
                }
                else
                {
                    // Moving outside the two segments would cross other borders, so the border is
                    // dissolved and rebuilt later from the new record.
                    DeleteSplit(splitToUpdate);
                }
            }
            else
            {
                DeleteSplit(splitToUpdate);
            }

            // Each path that reaches here removed the old record, so exactly one record for this
            // source is inserted.
            InsertPartSplit(new BarPartSplit(newDistanceFromStart, gap, sourceId, splitToUpdate.CutParams, splitToUpdate.IsActive));
            return true;
        }

        /// <summary>
        /// Does nothing when the source has no split.
        /// </summary>
        public void DeleteSplit(BarSplitSourceID sourceId)
        {
            var split = FindBarPartSplit(sourceId.Value);
            if (split != null)
                DeleteSplit(split);
        }

        /// <summary>
        /// The neighbours are looked up before the record is removed, since the lookup uses its
        /// position. Cuts are removed only when the split carried cut params.
        /// </summary>
        private void DeleteSplit(BarPartSplit split)
        {
            var parts = FindCorrespondingParts(split);
            if (split.CutParams != null && parts != null)
            {
                var sourceId = new BarID(split.SourceId.Value);

                parts.Item1.RemoveMachinings<IPartCut>(sourceId);
                parts.Item2.RemoveMachinings<IPartCut>(sourceId);
            }

            _Splits.Remove(split);
            // The two segments merge only when no other active split still holds the border at
            // that position.
            if(parts != null && !HasSplitAt(split.Position))
            {
                // Merges the later segment with the earlier one, the same argument order used
                // elsewhere in the class.
                BarPartSplit.MergeParts(parts.Item2, parts.Item1);
                InstanceHelper.UpdateDisplayNames(_Segments);
            }
        }

        private bool IsSplitAtAxisStart(BarPartSplit split, IBarPartSegment part) => IsSplitAtAxisStart(split.Position, part);

        private bool IsSplitAtAxisStart(Millimeter splitPosition, IBarPartSegment part)
        {
            Millimeter partOffset = GetDistanceFromBarStart(part);
            return IsSplitAtAxisStart(splitPosition, partOffset);
        }

        /// <summary>
        /// A split sits at a segment start when its position is within 1e-6 of the segment's
        /// distance from the bar start.
        /// </summary>
        private bool IsSplitAtAxisStart(Millimeter splitPosition, Millimeter partOffset) => splitPosition.UnsignedDifference(partOffset).Value < 1e-06;

        private bool HasSplitAtPartStart(IBarPartSegment part)
        {
            Millimeter partOffset = GetDistanceFromBarStart(part);
            return HasSplitAt(partOffset);
        }

        /// <summary>
        /// Only active splits count, so an inactive split does not keep a border alive.
        /// </summary>
        private bool HasSplitAt(Millimeter position) => _Splits.Any(split => split.IsActive && split.Position.UnsignedDifference(position).Value <= 1e-06);

        /// <summary>
        /// Scans from index 1 because the first segment's start is the chain start, not a border.
        /// Returns the pair meeting at the split position, or null when no border exists there yet.
        /// Inactive splits are not filtered out.
        /// </summary>
        private Tuple<IBarPartSegment, IBarPartSegment> FindCorrespondingParts(BarPartSplit barPartSplit)
        {
            for(int i = 1; i < _Segments.Count; i++)
            {
                var currentPart = _Segments[i];
                if (IsSplitAtAxisStart(barPartSplit, currentPart))
                    return Tuple.Create(_Segments[i - 1], currentPart);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds segment routes only when a route is missing or the chain's ends or normal
        /// differ from the bar route by more than 1e-6.
        /// </summary>
        public void UpdateAxis()
        {
            if (_Segments.Any(p => p.Route == null) || !Parent.Route.Start.Equals(_Segments.First().Route.Start, 1e-06)
                                                     || !Parent.Route.End.Equals(_Segments.Last().Route.End, 1e-06)
                                                     || !Parent.Route.Normal.Equals(_Segments.First().Route.Normal, 1e-06))
            {
                UpdatePartAxes();
            }
        }

        /// <summary>
        /// Cuts the bar route piece by piece at each next segment's offset, measured from the
        /// previous offset. Example: bar 0–1000 with offsets 0, 300 and 700 first gives 0–300 and
        /// 300–1000, then cuts the remainder 400 further to give 300–700 and 700–1000.
        /// </summary>
        private void UpdatePartAxes()
        {
            var theAxis = Parent.Route;
            Millimeter prevPartOffset = new Millimeter(0);

            for(int i = 0; i < _Segments.Count - 1; i++)
            {
                var p = _Segments[i];
                var nextP = _Segments[i + 1];

                // Once the remaining axis is null, either from the bar or from a previous cut,
                // every later pair gets null routes.
                if (theAxis == null)
                {
                    ((BarPartSegmentImpl)p).Route = null;
                    ((BarPartSegmentImpl)nextP).Route = null;
                }
                else
                {
                    Millimeter offset = GetPartOffset(nextP);
                    Millimeter distance = offset - prevPartOffset;
                    var split = BarPartSplit.SplitAxis(theAxis, distance);
                    ((BarPartSegmentImpl)p).Route = split.Item1;
                    ((BarPartSegmentImpl)nextP).Route = split.Item2;

                    theAxis = split.Item2;
                    prevPartOffset = offset;
                }
            }

            // Trailing segments without a route are collected from the end and handed to the bar's
            // Remove. Their machinings move to the last segment that still has a route.
            if(_Segments.Last().Route == null)
            {
                var lastMachinings = new List<IMachining>();

                for(int i = _Segments.Count - 1; i >= 0; i--)
                {
                    var p = _Segments[i];
                    if (p.Route != null)
                    {
                        foreach(var machining in lastMachinings)
                        {
                            // Part cuts partnered with a split source belong to a border that no
                            // longer exists, so they are not carried over.
                            if (machining is IPartCut && _Splits.All(s => s.SourceId.Value != machining.PartnerObjectId.Value) == false)
                                continue;

                            p.SetMachining(machining);
                        }

                        break;
                    }
                    else
                    {
                        lastMachinings.AddRange(p.GetMachinings());
                        Parent.Remove(p);
                    }
                }
            }

            // The pair loop never runs for one segment, so that segment takes the whole bar route.
            if(_Segments.Count == 1)
            {
                var segment = _Segments.First();
                ((BarPartSegmentImpl)segment).Route = Parent.Route;    
            }
        }

        /// <summary>
        /// The order matters: ValidateSplits settles which splits are active, UpdateSegments then
        /// matches segment count to them, and only then are bodies rebuilt. Display names are
        /// refreshed only if a step changed the segment count.
        /// </summary>
        public void UpdateBodies()
        {
            int prevCount = _Segments.Count;
            ValidateSplits();
            bool changed = _Segments.Count != prevCount;

            prevCount = _Segments.Count;
            UpdateSegments();
            changed = changed || _Segments.Count != prevCount;

            foreach(var segment in _Segments)
            {
                segment.UpdateBody();
            }

            if(changed)
            {
                InstanceHelper.UpdateDisplayNames(_Segments);
            }
        }

        /// <summary>
        /// Decides for each split whether it stays active. A split is turned off when its point
        /// falls inside a crossing bar's envelope along the chain, is within the chain's profile
        /// reach of a cut plane, or lies on a plane's cut-away side. Afterwards, segments whose
        /// start no longer has an active split are merged back.
        /// </summary>
        private void ValidateSplits()
        {
            if (_Splits.Count <= 0)
                return;

            var intersectedBars = new HashSet<BarID>();
            var crossedPlanes = new HashSet<Tuple<CutPlaneID, Millimeter, bool>>();

            // Crossing bars matter only to splits without cut params, so bar ranges are gathered
            // only when such a split exists.
            bool processCutElements = _Splits.Any(s => s.CutParams == null);
            // Adds the segment's profile box to the bounds after its local 2D transformation; only
            // the Min and Max corners are transformed and added.
            void AddToBounds(BBox2D box, IBarPartSegment segment)
            {
                BBox2D untransformedProfileBBox = segment.Definition.Profiles.GetBBox();
                Matrix2D transform = segment.GetLocalTransformation();

                box.Add(untransformedProfileBBox.Min.Transformed(transform));
                box.Add(untransformedProfileBBox.Max.Transformed(transform));
            }

            // Distance from the point to the farthest of the box's four corners.
            Millimeter GetMaxDistance(Point2D point, BBox2D bounds) => 
                GetBoundingPoints(bounds).Select(p => p.DistanceTo(point).ToMillimeter()).Max();

            foreach(var p in Segments)
            {
                var cuts = p.GetMachinings().OfType<IPartCut>();
                var planeCuts = p.GetMachinings().OfType<IPartPlaneCut>();

                if (processCutElements)
                {
                    foreach(var machining in cuts)
                    {
                        intersectedBars.Add(machining.BorderBarId);
                    }
                }

                foreach(var machining in planeCuts)
                {
                    crossedPlanes.Add(Tuple.Create(machining.CutPlaneID, machining.Offset, machining.CutOnEndOrStart));
                }
            }

            if (processCutElements)
            {
                foreach(var split in _Splits)
                {
                    if(split.CutParams != null)
                    {
                        intersectedBars.Add(new BarID(split.SourceId.Value));
                    }
                }
            }

            var chainBounds = new BBox2D();
            foreach(var segment in _Segments)
                AddToBounds(chainBounds, segment);

            // Measured from the origin, this is the chain's cross-section reach and serves as its
            // radius in the tests below.
            Millimeter chainMaxPointDistance = GetMaxDistance(Point2D.Origin, chainBounds);

            var splitPositionsToFix = new List<Tuple<Millimeter, Millimeter>>();
            var planeLocations = new List<Tuple<Plane, Millimeter, bool>>();

            // For each crossing bar, finds the stretch of the chain axis covered by the bar's
            // profile envelope. The bar axis is offset by its own reach on both sides and
            // intersected with the chain axis shifted toward the bar, then the points are shifted
            // back. Example: a bar meeting at right angles at 500 mm with reach 30 mm gives the
            // range 470–530.
            foreach(var bid in intersectedBars)
            {
                var bar = Parent.Parent.GetBar(bid);
                if (bar == null)
                    continue;

                Point3D border = bar.Route.GetConnectionVertex(Parent.Route);
                if (border.IsNull())
                    continue;

                Axis chainAxis = Parent.Route;
                var barBounds = new BBox2D();

                foreach(var segment in PRIBEREN.Model.Helpers.BarHelper.Segments(bar))
                    AddToBounds(barBounds, segment);

                Millimeter barMaxPointDistance = GetMaxDistance(Point2D.Origin, barBounds);

                Axis barAxis = bar.Route;

                // normalPerp is normal to both axes; shiftPerp lies across the bar and projection
                // across the chain, scaled by the chain reach.
                var normalPerp = barAxis.Direction.VectorProduct(chainAxis.Direction);
                var shiftPerp = barAxis.Direction.VectorProduct(normalPerp);
                var projection = chainAxis.Direction.VectorProduct(normalPerp) * chainMaxPointDistance.ToCentimeter().Value;

                var halfPlaneAlignmentY = barAxis.AsLineSegment();
                halfPlaneAlignmentY.Move(shiftPerp * barMaxPointDistance.ToCentimeter().Value);
                var halfPlaneAlignmentNegativeY = barAxis.AsLineSegment();
                halfPlaneAlignmentNegativeY.Move(shiftPerp * -barMaxPointDistance.ToCentimeter().Value);

                // The bar end away from the border decides which side of the chain the bar lies
                // on, and so which way the chain copy is shifted.
                var origin = (border == barAxis.Start ? barAxis.End : barAxis.Start);
                int halfPlanesOffsetDir = projection.ScalarProduct(border.VectorTo(origin)) > 0 ? 1 : -1;
                var chainCopy = chainAxis.AsLineSegment();
                chainCopy.Move(projection * halfPlanesOffsetDir);

                var higherHalfPlaneStart = Geometry.Helper.LineLineIntersection(chainCopy.StartPoint, chainCopy.Direction, 
                                                                                halfPlaneAlignmentY.StartPoint, halfPlaneAlignmentY.Direction);
                var lowerHalfPlaneStart = Geometry.Helper.LineLineIntersection(chainCopy.StartPoint, chainCopy.Direction, 
                                                                               halfPlaneAlignmentNegativeY.StartPoint, 
                                                                               halfPlaneAlignmentNegativeY.Direction);
                higherHalfPlaneStart = higherHalfPlaneStart.Moved(projection * -halfPlanesOffsetDir);
                lowerHalfPlaneStart = lowerHalfPlaneStart.Moved(projection * -halfPlanesOffsetDir);

                var leftPointLocation = chainAxis.SignedDistanceToStart(higherHalfPlaneStart);
                var rightPointLocation = chainAxis.SignedDistanceToStart(lowerHalfPlaneStart);
                splitPositionsToFix.Add(Tuple.Create(leftPointLocation, rightPointLocation));
            }

            // For each plane cut, finds where the (possibly offset) plane crosses the bar axis.
            // The position is stored as signed, negative when the crossing lies before the route
            // start.
            foreach(var add in crossedPlanes)
            {
                var cutPlaneGeometry = Parent.Parent.GetCutTool(add.Item1).Geometry;
                var cutPlaneOffset = add.Item2;

                // The offset is applied only when it differs from Millimeter.Null.
                if (cutPlaneOffset != Millimeter.Null)
                {
                    cutPlaneGeometry = GetOffsetPlane(cutPlaneGeometry, Parent.Route, cutPlaneOffset, add.Item3);
                }

                if (cutPlaneGeometry != null)
                {
                    var axisLine = Parent.Route.AsLineSegment();
                    var planeVertex = Geometry.Helper.LinePlaneIntersection(axisLine.StartPoint, axisLine.Direction, cutPlaneGeometry);
                    if (planeVertex.IsNull()) 
                        continue;

                    var borderPosition = Parent.Route.Start.DistanceTo(planeVertex).ToMillimeter();
                    int clockwiseSymbol = Parent.Route.Start.VectorTo(planeVertex).ScalarProduct(Parent.Route.Direction.AsVector()) >= 0 ? 1 : -1;
                    planeLocations.Add(Tuple.Create(cutPlaneGeometry, borderPosition * clockwiseSymbol, add.Item3));
                }
            }

            // Iterates over a copy because DeleteSplit and InsertPartSplit change _Splits.
            foreach(var split in new List<BarPartSplit>(_Splits))
            {
                bool splitDirectlyIntersectsWithBar = false;
                foreach(var location in planeLocations)
                {
                    var plane = location.Item1;
                    var planeBorderPosition = location.Item2;
                    var cutsOnEndOrStart = location.Item3;

                    var currentAxis = Parent.Route;
                    Vector3D moveVector = currentAxis.Direction * split.Position.ToCentimeter().Value;
                    var axisPoint = currentAxis.Start.Moved(moveVector);

                    // The split hits a plane if its point on the axis is within the chain reach of
                    // the plane. It also hits when it lies past the plane position for an end cut,
                    // or before it for a start cut.
                    splitDirectlyIntersectsWithBar = plane.AbsoluteDistanceTo(axisPoint) <= chainMaxPointDistance.ToCentimeter().Value ||
                        (cutsOnEndOrStart ? split.Position > planeBorderPosition : split.Position < planeBorderPosition);

                    if (splitDirectlyIntersectsWithBar)
                        break;
                }

                bool processCuts = split.CutParams == null;

                bool pointIndirectlyIntersectsWithBar = false;
                // Bar envelopes are tested only for splits without cut params.
                if (!splitDirectlyIntersectsWithBar && processCuts)
                    pointIndirectlyIntersectsWithBar = splitPositionsToFix.Any(pos => IsPointInRange(split.Position, pos.Item1, pos.Item2));

                bool pointIntersectsWithBar = splitDirectlyIntersectsWithBar || pointIndirectlyIntersectsWithBar;

                // Toggling goes through DeleteSplit, so the split's cuts are removed and its
                // border may merge, and a copy with the flipped flag is re-inserted.
                if (split.IsActive && pointIntersectsWithBar)
                {
                    DeleteSplit(split);
                    InsertPartSplit(new BarPartSplit(split.Position, split.Gap, split.SourceId, split.CutParams, false));
                }
                else if(!split.IsActive && !pointIntersectsWithBar)
                {
                    DeleteSplit(split);
                    InsertPartSplit(new BarPartSplit(split.Position, split.Gap, split.SourceId, split.CutParams, true));
                }
            }

            // Walks from the end so each segment is compared with its predecessor. A segment whose
            // start matches no active distinct position is merged into the one before it.
            var distinctSplits = GetDistinctSplits();
            for(int i = _Segments.Count - 1; i > 0; i--)
            {
                var part = _Segments[i];
                var prevPart = _Segments[i - 1];

                var partPosition = GetDistanceFromBarStart(part);
                if (!distinctSplits.ContainsKey(partPosition))
                    BarPartSplit.MergeParts(part, prevPart);
            }
        }

        /// <summary>
        /// The four corners of the box, including the two mixed ones.
        /// </summary>
        internal static IEnumerable<Point2D> GetBoundingPoints(BBox2D bounds)
        {
            yield return bounds.Min;
            yield return bounds.Max;
            yield return new Point2D(bounds.Min.X, bounds.Max.Y);
            yield return new Point2D(bounds.Max.X, bounds.Min.Y);
        }

        /// <summary>
        /// Inclusive range test that accepts the thresholds in either order: 250 with thresholds
        /// 300 and 200 is in range.
        /// </summary>
        internal static bool IsPointInRange(Millimeter position, Millimeter threshold1, Millimeter threshold2)
        {
            bool firstThresholdIsMin = threshold1 < threshold2;
            Millimeter min = firstThresholdIsMin ? threshold1 : threshold2;
            Millimeter max = firstThresholdIsMin ? threshold2 : threshold1;

            return min <= position && position <= max;
        }

        public void UpdateMachinings()
        {
            foreach(var segment in _Segments)
            {
                segment.UpdateMachinings();
            }
        }

        /// <summary>
        /// With n segments there should be n-1 active distinct split positions. More positions make
        /// Compress add segments, and fewer than n-1 make ReconnectParts merge them. Then every
        /// border at a split position gets any missing cuts from splits that carry cut params.
        /// </summary>
        private void UpdateSegments()
        {
            if (_Segments.Count == 0)
                return;

            var distinctSplits = GetDistinctSplits();
            if (distinctSplits.Count >= _Segments.Count)
            {
                Compress(distinctSplits);
            }
            else if (distinctSplits.Count < _Segments.Count - 1)
            {
                ReconnectParts();
            }

            foreach(var splitsAtPosition in distinctSplits)
            {
                var partBorder = FindPartsAt(splitsAtPosition.Key);

                if (partBorder != null)
                {
                    foreach(var split in splitsAtPosition.Value)
                    {
                        if(split.CutParams != null)
                        {
                            var borderId = new BarID(split.SourceId.Value);
                            // HasCut is checked first so an existing cut for that source is not
                            // set again.
                            if (!partBorder.Item1.HasCut(borderId))
                            {
                                partBorder.Item1.SetCut(split.CutParams, borderId);
                            }
                            if (!partBorder.Item2.HasCut(borderId))
                            {
                                partBorder.Item2.SetCut(split.CutParams, borderId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as FindCorrespondingParts, but by bare position.
        /// </summary>
        private Tuple<IBarPartSegment, IBarPartSegment> FindPartsAt(Millimeter splitPosition)
        {
            for(int i = 1; i < _Segments.Count; i++)
            {
                var part = _Segments[i];
                if (IsSplitAtAxisStart(splitPosition, part))
                    return Tuple.Create(_Segments[i - 1], part);
            }
            return null;
        }

        public void RemoveMachinings()
        {
            foreach (var part in Segments)
                part.RemoveMachinings();
        }

        public void RemoveMachinings(ObjectID partnerId)
        {
            foreach (var part in Segments)
                part.RemoveMachinings(partnerId);
        }

        public void RemoveMachinings<T>(ObjectID partnerId) where T : IMachining
        {
            foreach (var part in Segments)
                part.RemoveMachinings<T>(partnerId);
        }

        /// <summary>
        /// L-joins and vertical T-joins cut only the chain end touching the border: the first
        /// segment at the start, the last at the end. Horizontal T-joins and cross joins cut the
        /// segments around the meeting point. Other join types are ignored.
        /// </summary>
        public void SetCut(PartCutParams cutParams, IBar border)
        {
            var connectionType = Axis.GetConnectionType(Parent.Route, border.Route);
            switch(connectionType)
            {
                case AxisJoinType.LJoin:
                case AxisJoinType.TJoinV:
                    switch (Parent.Route.GetConnectionVertexType(border.Route))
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
                case AxisJoinType.TJoinH:
                    var tJoinVertex = border.Route.GetConnectionVertex(Parent.Route);
                    // Splits within 100 mm of the vertex count as the border here, so both
                    // segments around it are cut.
                    foreach (var tPart in GetPartsAt(tJoinVertex, new Millimeter(100)))
                    {
                        tPart.SetCut(cutParams, border.Id);
                    }
                    break;
                case AxisJoinType.CrossJoin:
                    var intersection = Parent.Route.IntersectWith(border.Route);
                    if (intersection.IsNull())
                        throw new Exception("Axes don't intersect");
                    foreach(var part in GetPartsAt(intersection, new Millimeter(100)))
                    {
                        part.SetCut(cutParams, border.Id);
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Null parameters or null contours remove the latch bar's notches from every segment.
        /// Otherwise the notch goes on the segments around where the latch bar meets this chain.
        /// </summary>
        public void SetNotch(IBar latchBar, CutClassNotchParameters partLNParameters)
        {
            if(partLNParameters == null || 
               partLNParameters?.Contours == null)
            {
                foreach(var segment in _Segments)
                {
                    segment.RemoveMachinings<INotch>(latchBar.Id);
                }
            }
            else
            {
                var partsAtIntersection = GetPartsAt(latchBar.Route, new Millimeter(100));

                foreach (var segment in partsAtIntersection)
                    segment.SetNotch(latchBar, partLNParameters);
            }
        }

        /// <summary>
        /// The orientation origin is the point the notch is placed at.
        /// </summary>
        public void SetNotch(Matrix3D orientation, MaterialRegion geometry, Millimeter extrudeLength)
        {
            var partsAtIntersection = GetPartsAt(orientation.Origin, new Millimeter(100));

            foreach (var segment in partsAtIntersection)
                segment.SetNotch(orientation, geometry, extrudeLength);
        }

        /// <summary>
        /// Returns the first segment's notch for this latch bar, with its contours copied into a
        /// new list, or null when none exists.
        /// </summary>
        public CutClassNotchParameters GetNotchParameters(IBar latchBar)
        {
            foreach(var segment in _Segments)
            {
                var notch = segment.GetMachining<INotch>(latchBar.Id);
                if(notch != null)
                {
                    return new CutClassNotchParameters(segment.Chain.CutClass, new List<NotchContourParams>(notch.Contours));
                }
            }
            return null;
        }

        /// <summary>
        /// Like GetNotchParameters, but reads the latch and adds the segment's definition
        /// occurrence id.
        /// </summary>
        public CutClassLatchParameters GetLatchParameters(IBar notchBar)
        {
            foreach (var segment in _Segments)
            {
                var notch = segment.GetMachining<ILatch>(notchBar.Id);
                if (notch != null)
                {
                    return new CutClassLatchParameters(segment.Chain.CutClass, notch.Contours, segment.DefinitionOccurence.Id);
                }
            }
            return null;
        }

        private ICollection<IBarPartSegment> GetPartsAt(Axis neighbour, Millimeter tolerance) 
            => GetPartsAt(neighbour.GetConnectionVertex(Parent.Route), tolerance);

        /// <summary>
        /// Throws when there is no intersection point. Otherwise collects both neighbours of every
        /// realised border from splits within the tolerance of the unsigned distance to that point;
        /// the set drops duplicates when splits share a border. Falls back to the single segment
        /// holding that distance. Example: splits at 480 and 520 and a point at 500 with 100 mm
        /// tolerance yield the segments on both sides of both borders.
        /// </summary>
        private ICollection<IBarPartSegment> GetPartsAt(Point3D intersection, Millimeter tolerance)
        {
            if (intersection.IsNull())
                throw new Exception("Axes are not intersecting");

            Millimeter distanceToStart = Parent.Route.Start.DistanceTo(intersection).ToMillimeter();
            var splitsAtIntersection = _Splits.Where(s => s.Position.UnsignedDifference(distanceToStart) <= tolerance);
            var absoluteIntersections = new HashSet<IBarPartSegment>();

            foreach(var split in splitsAtIntersection)
            {
                var intersectionPart = FindCorrespondingParts(split);
                if (intersectionPart != null)
                {
                    absoluteIntersections.Add(intersectionPart.Item1);
                    absoluteIntersections.Add(intersectionPart.Item2);
                }
            }

            if (absoluteIntersections.Count <= 0)
                absoluteIntersections.Add(GetPartAt(distanceToStart));

            return absoluteIntersections;
        }

        /// <summary>
        /// Null parameters clear the latch from both chain ends. Otherwise the latch goes on
        /// whichever end segment touches the notch bar's route, trying the first before the last;
        /// if neither touches, it throws.
        /// </summary>
        public void SetLatch(IBar notchBar, CutClassLatchParameters latchParameters)
        {
            if (latchParameters == null)
            {
                _Segments.First().RemoveMachinings<ILatch>(notchBar.Id);
                if(_Segments.Count > 1)
                {
                    _Segments.Last().RemoveMachinings<ILatch>(notchBar.Id);
                }
            }
            else
            {
                if (_Segments.First().Route.GetConnectionVertexType(notchBar.Route) != AxisPointType.None)
                {
                    _Segments.First().SetLatch(latchParameters, notchBar);
                }
                else if (_Segments.Last().Route.GetConnectionVertexType(notchBar.Route) != AxisPointType.None)
                {
                    _Segments.Last().SetLatch(latchParameters, notchBar);
                }
                else
                    throw new Exception("Wrong notch axis");
            }
        }

        /// <summary>
        /// Adds one segment per call and recurses until segments outnumber distinct positions.
        /// Every segment but the last is paired with a split through _WorkPart. The first unpaired
        /// position in ascending order then has its segment cut there and given the cuts. Example:
        /// splits at 300 and 600 on one 0–1000 segment cut at 300 first, then at 600.
        /// </summary>
        private void Compress(SortedDictionary<Millimeter, List<BarPartSplit>> distinctSplits)
        {
            ClearWorkParts();
            foreach(var part in _Segments)
            {
                if(part != _Segments.Last())
                    ConnectToClosest(part, distinctSplits.Values.Select(s => s.First()).ToList());
            }

            foreach(var split in distinctSplits)
            {
                if(split.Value.First()._WorkPart == null)
                {
                    var currentSegment = GetPartAt(split.Key);
                    // The cut distance is local to the segment: the split position minus the
                    // segment's start distance.
                    var newSegment = BarPartSegmentImplHelper.Split(currentSegment, split.Key - GetDistanceFromBarStart(currentSegment));
                    _Segments.Insert(_Segments.IndexOf(currentSegment) + 1, newSegment);
                    foreach(var s in split.Value)
                    {
                        if(s.CutParams != null)
                        {
                            var borderId = new BarID(s.SourceId.Value);
                            currentSegment.SetCut(s.CutParams, borderId);
                            newSegment.SetCut(s.CutParams, borderId);
                        }
                    }
                    break;
                }
            }

            if(distinctSplits.Count >= _Segments.Count)
                Compress(distinctSplits);
        }
        
        /// <summary>
        /// Groups active splits by position within 1e-6, in ascending order. Positions at 0, at the
        /// bar length, or outside that range are skipped since they cannot form an inner border:
        /// with length 1000, splits at 0, 1000 and 1200 drop out, and two at 400 share one entry.
        /// </summary>
        private SortedDictionary<Millimeter, List<BarPartSplit>> GetDistinctSplits()
        {
            var splits = new SortedDictionary<Millimeter, List<BarPartSplit>>(new MillimeterComparer(1e-06));
            foreach(var s in _Splits)
            {
                if (s.IsActive == false || s.Position.UnsignedDifference(Millimeter.Null).Value <= 1e-06)
                    continue;
                var axisLength =  Parent.Route.Length.ToMillimeter();
                if (s.Position.UnsignedDifference(axisLength).Value <= 1e-06
                    || s.Position < Millimeter.Null || s.Position > axisLength)
                    continue;

                if(!splits.TryGetValue(s.Position, out var list))
                {
                    list = new List<BarPartSplit>();
                    splits.Add(s.Position, list);
                }
                list.Add(s);
            }

            return splits;
        }

        /// <summary>
        /// Resets the pairing used by Compress so each pass starts with no split paired.
        /// </summary>
        private void ClearWorkParts()
        {
            foreach(var split in _Splits)
            {
                split._WorkPart = null;
            }
        }

        /// <summary>
        /// Merges only the first segment whose start has no active split, then recurses while the
        /// total split count, inactive ones included, is below the segment count minus one.
        /// </summary>
        private void ReconnectParts()
        {
            for(int i = 1; i < _Segments.Count; i++)
            {
                var part = _Segments[i];
                if(!HasSplitAtPartStart(part))
                {
                    var prevPart = _Segments[i - 1];
                    BarPartSplit.MergeParts(part, prevPart);
                    break;
                }
            }

            if(_Splits.Count < _Segments.Count - 1)
            {
                ReconnectParts();
            }
        }

        /// <summary>
        /// Pairs a segment with the split nearest its end; ties keep the earlier split. If that
        /// split is taken, it looks backward for a free one and, finding none, pairs the split
        /// after the nearest. Otherwise, each split from the free one up to the one before the
        /// nearest takes its successor's segment, and the split after the nearest receives this
        /// segment.
        /// </summary>
        private static void ConnectToClosest(IBarPartSegment part, IList<BarPartSplit> segments)
        {
            var minPositionDifference = Millimeter.Max;
            var position = part.Bar.Route.Start.DistanceTo(part.Route.End).ToMillimeter();

            BarPartSplit closest = null;

            foreach (var currentSplit in segments)
            {
                var difference = currentSplit.Position.UnsignedDifference(position);
                if (difference < minPositionDifference)
                {
                    closest = currentSplit;
                    minPositionDifference = difference;
                }
            }

            if(closest._WorkPart == null)
            {
                closest._WorkPart = part;
            }
            else
            {
                var pevious = GetPrevious(segments, closest);
                while(pevious != null && pevious._WorkPart != null)
                {
                    pevious = GetPrevious(segments, pevious);
                }
                if (pevious == null)
                {
                    pevious = GetNext(segments, closest);
                    pevious._WorkPart = part;
                    return;
                }
                while(pevious != closest)
                {
                    var nextWorkPart = pevious;
                    pevious = GetNext(segments, pevious);
                    nextWorkPart._WorkPart = pevious._WorkPart;
                }
                closest = GetNext(segments, closest);
                if(closest == null)
                {
                    throw new Exception("Something was going wrong");
                }

                closest._WorkPart = part;
            }
        }

        /// <summary>
        /// Returns null when the item is first or not in the list.
        /// </summary>
        private static T GetPrevious<T>(IList<T> list, T item) where T : class
        {
            int index = list.IndexOf(item);
            if (index > 0)
                return list[index - 1];
            return null;
        }

        /// <summary>
        /// Returns null when the item is last.
        /// </summary>
        private static T GetNext<T>(IList<T> list, T item) where T : class
        {
            int index = list.IndexOf(item);
            if (index < list.Count - 1)
                return list[index + 1];
            return null;
        }

        /// <summary>
        /// Unsigned distance from the bar route start to the segment's route start.
        /// </summary>
        private static Millimeter GetDistanceFromBarStart(IBarPartSegment part) => part.Bar.Route.Start.DistanceTo(part.Route.Start).ToMillimeter();
        private static Millimeter GetDistanceFromBarStart(Axis barAxis, Point3D point) => barAxis.Start.DistanceTo(point).ToMillimeter();

        /// <summary>
        /// Signed: negative when the point lies behind the route start against the route direction.
        /// </summary>
        private Millimeter GetDistanceFromBarStart(Point3D point)
        {
            var barAxis = Parent.Route.Start;
            var distance = barAxis.DistanceTo(point).ToMillimeter();
            return barAxis.VectorTo(point).ScalarProduct(Parent.Route.Direction.AsVector()) >= 0 ? distance : -distance;
        }

        /// <summary>
        /// For segments next to the panel, works out the panel thickness the segment must carry:
        /// both sides, unless the alignment is LEFT or RIGHT. Every segment must implement
        /// IPanelDependantBarPartSegment or Cast throws. Returns true if any segment needed a
        /// change.
        /// </summary>
        public bool UpdatePanelDependantSegments(IPanel panel)
        {
            bool axisHasDependantMaterial = Alignment != GlassAlignment.LEFT && Alignment != GlassAlignment.RIGHT;
            bool hasChanged = false;

            List<IBarPartSegment> dependantPartsToReplace = new List<IBarPartSegment>();

            foreach(IPanelDependantBarPartSegment segment in Segments.Cast<IPanelDependantBarPartSegment>())
            {
                if (!BarPartSegmentImplHelper.IsNeighbour(segment, panel))
                    continue;

                Millimeter neededWidth = axisHasDependantMaterial ? Parent.Parent.GetMaxPanelThickness(segment.Route, GlassAlignment.BOTH) : Parent.Parent.GetMaxPanelThickness(segment.Route, Alignment);

                // Segments whose occurrence is not panel-dependent are skipped.
                BarPartDefinitionPanelDependantOccurence occurence = Parent.Definition.GetVariablePartRef(segment.DefinitionOccurence.Id) as BarPartDefinitionPanelDependantOccurence;
                if (occurence == null)
                    continue;

                IBarPartDefinitionConstReference constDef = Parent.Definition.GetConstPartReference(occurence, neededWidth);

                // Already matching both the thickness and the resolved definition means nothing to
                // do.
                if (segment.PanelThickness == neededWidth && object.Equals(constDef.PartDefinition.Id, segment.Definition.Id))
                    continue;

                hasChanged = true;

                // When the profile layout is the same kind, only the thickness changes; otherwise
                // a new segment is built.
                if (Matches(segment.Definition, constDef.PartDefinition))
                {
                    segment.PanelThickness = neededWidth;
                }
                else
                {
                    dependantPartsToReplace.Add(segment);
                }
            }

            // Replacement happens after the loop so Segments is not changed while it is
            // enumerated.
            foreach (var segmentToReplace in dependantPartsToReplace)
            {
                var desiredDef = Parent.Definition.GetVariablePartRef(segmentToReplace.DefinitionOccurence.Id) as BarPartDefinitionPanelDependantOccurence;
                Millimeter neededWidth = axisHasDependantMaterial ? Parent.Parent.GetMaxPanelThickness(segmentToReplace.Route, GlassAlignment.BOTH) : Parent.Parent.GetMaxPanelThickness(segmentToReplace.Route, Alignment);
                var newPart = ModelFactory.Create(Parent.Definition.GetConstPartReference(desiredDef, neededWidth), Parent, null) as IBarPartSegment;
                Replace(segmentToReplace, newPart);
            }

            return hasChanged;
        }

        /// <summary>
        /// Both definitions must have several profiles, or both exactly one; a definition with no
        /// profiles never matches.
        /// </summary>
        private bool Matches(IBarPartDefinition part1, IBarPartDefinition part2)
            => part1.Profiles.Count > 1 && part2.Profiles.Count > 1 || part1.Profiles.Count == 1 && part2.Profiles.Count == 1;

        /// <summary>
        /// Removes only the segment; splits and routes are left as they are.
        /// </summary>
        public void Remove(IBarPartSegment partSement)
        {
            _Segments.Remove(partSement);
        }

        /// <summary>
        /// The new segment gets the old one's machinings and route and is inserted at the old
        /// index. The old segment is then passed to the bar's Remove. Throws if the segment is not
        /// in this chain.
        /// </summary>
        public void Replace(IBarPartSegment partSegment, IBarPartSegment newPartSegment)
        {
            int index = _Segments.IndexOf(partSegment);
            if (index < 0)
                throw new ArgumentException("segment is not a part of this chain");

            foreach(var machining in partSegment.GetMachinings())
            {
                newPartSegment.SetMachining(machining);
            }

            ((BarPartSegmentImpl)newPartSegment).Route = partSegment.Route;

            _Segments.Insert(index, newPartSegment);
            Parent.Remove(partSegment);
        }

        /// <summary>
        /// A plane cut lives on the first segment for a start cut or on the last for an end cut.
        /// Changing sides on a multi-segment chain moves the machining to the other end. Otherwise
        /// the existing cut's side and offset are updated in place, since one segment holds both
        /// ends.
        /// </summary>
        public void SetCutPlane(CutPlaneID planeId, Millimeter offset, bool onEndOrStart)
        {
            IPartPlaneCut machining = GetCutPlane(planeId);
            if (machining != null)
            {
                if (!(machining.Owner is IBarPartSegment owner))
                    throw new Exception("Unknown owner type");
                if(machining.CutOnEndOrStart != onEndOrStart &&
                    _Segments.Count > 1)
                {
                    owner.RemoveMachining(machining);
                    ApplyCutPlane();
                }
                else
                {
                    machining.CutOnEndOrStart = onEndOrStart;
                    machining.Offset = offset;
                }
            }
            else
            {
                ApplyCutPlane();
            }

            void ApplyCutPlane()
            {
                if (onEndOrStart)
                    _Segments.Last().SetCutPlane(planeId, onEndOrStart, offset);
                else
                    _Segments.First().SetCutPlane(planeId, onEndOrStart, offset);
            }
        }

        /// <summary>
        /// Returns the first segment's plane cut with that id, or null.
        /// </summary>
        public IPartPlaneCut GetCutPlane(CutPlaneID planeId)
        {
            foreach(var segment in _Segments)
            {
                IPartPlaneCut cut = segment.GetMachining<IPartPlaneCut>(planeId);
                if (cut != null)
                    return cut;
            }
            return null;
        }

        public void SetSegmentLength(Millimeter newLength, bool startOrEnd)
        {
        }

        /// <summary>
        /// Returns the largest gap among active splits at the segment's start and at its end. Null
        /// is returned for a side without a split, for a single segment, or when no distinct splits
        /// exist. Example: splits at 400 with gaps 2 and 5 mm give a segment starting at 400 a
        /// start gap of 5.
        /// </summary>
        public Tuple<Millimeter, Millimeter> GetSegmentGaps(IBarPartSegment partSegment)
        {
            if (_Segments.Count == 1)
                return Tuple.Create(Millimeter.Null, Millimeter.Null);

            var splits = GetDistinctSplits();
            if (splits.Count == 0)
                return Tuple.Create(Millimeter.Null, Millimeter.Null);

            Millimeter startPosition = GetDistanceFromBarStart(partSegment.Route.Start);
            Millimeter endPosition = GetDistanceFromBarStart(partSegment.Route.End);

            // FirstOrDefault on the dictionary yields a pair with a null Value when nothing
            // matches, which the null checks below rely on.
            var startSplit = splits.FirstOrDefault(split => split.Key.UnsignedDifference(startPosition).Value < 1e-06);
            var endSplit = splits.FirstOrDefault(split => split.Key.UnsignedDifference(endPosition).Value < 1e-06);

            Millimeter startGap = startSplit.Value != null ? startSplit.Value.Max(split => split.Gap) : Millimeter.Null;
            Millimeter endGap = endSplit.Value != null ? endSplit.Value.Max(split => split.Gap) : Millimeter.Null;

            return Tuple.Create(startGap, endGap);
        }
    }
}
