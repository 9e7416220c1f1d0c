/*
 * Models a notch machining on a bar segment and builds it as Inventor features. A notch is defined
 * either by a fixed orientation matrix with one given region (no latch bar), or by a latch bar
 * whose chain segments supply the contour regions. Generate takes a CalculationParams snapshot of
 * orientation, extrude axes, owner-part matrix, contours and length, and builds one cut per active
 * contour. It then stores the snapshot in the feature's generated data. Create(owner, gen) reads
 * the snapshot back, and GeometryValid rebuilds it from the current model and compares the two.
 */
using Model.Impl.Inventor.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;
using BarHelper = PRIBEREN.Model.Helpers.BarHelper;
using GeometricHelper = PRIBEREN.Model.Geometry.Helper;

namespace Model.Impl.Inventor.Machinings
{
    // \~english
    // Defines notch
    // \~russian
    // Определяет вырез
    internal class NotchImpl : Machining, INotch
    {
        /// <summary>
        /// Parameters last applied by Generate or restored from generated data. While this is null,
        /// GeometryValid reports false.
        /// </summary>
        private CalculationParams _AppliedParams;
        /// <summary>
        /// Kept only for notches without a latch bar; the constructor clears it otherwise, so
        /// latch-bar notches always take their orientation from the current bars.
        /// </summary>
        private Matrix3D _Orientation;

        ///<inheritdoc/>
        public void SortContours(IBar latchBar, IReadOnlyCollection<NotchContourParams> contours)
        {
            // Replaces Contours with a new list whose indexes and region geometry are taken again
            // from the latch bar's chains.
            Contours = SortContours(Owner, latchBar, contours);
        }

        /// <summary>
        /// Walks the contours in the given order and keeps a running index that restarts at 0
        /// whenever LatchChainId changes. For example, chain ids A, A, B get indexes 0, 1, 0. Each
        /// contour gets the notch region at that running index from one end segment of its latch
        /// chain. An empty collection fails at First(), and an unknown chain fails wherever
        /// GetChain fails.
        /// </summary>
        private static List<NotchContourParams> SortContours(IBarPartSegment notchPart, IBar latchBar,
            IReadOnlyCollection<NotchContourParams> contours)
        {
            List<NotchContourParams> sortedParams = new List<NotchContourParams>();
            int index = 0;
            var prevChainId = contours.First().LatchChainId;
            foreach (var contourParam in contours)
            {
                if (contourParam.LatchChainId != prevChainId)
                {
                    index = 0;
                }

                prevChainId = contourParam.LatchChainId;
                var latchChain = latchBar.GetChain(prevChainId);
                // If the latch bar's route starts on the notched bar's route, the chain's first
                // segment is used; otherwise its last segment.
                var cutSegment = notchPart.Bar.Route.ContainsPoint(latchBar.Route.Start)
                    ? latchChain.Segments.First()
                    : latchChain.Segments.Last();
                var regions = cutSegment.GetNotchContours();
                // The bound check uses the contour's stored Index, while the region below is taken
                // at the running index.
                if (regions.Count <= contourParam.Index)
                {
                    throw new Exception("Wrong contour index");
                }

                // Keeps the active flag, edge offsets, axis gap and chain id, but replaces the
                // index and geometry with the running index and the fetched region.
                sortedParams.Add(new NotchContourParams(contourParam.IsActive, contourParam.EdgesOffsets, contourParam.AxisGapNotch, contourParam.LatchChainId,
                    index, regions[index]));
                index++;
            }

            return sortedParams;
        }

        /// <summary>
        /// Builds an orientation-only notch with one active contour carrying the given region, no
        /// offsets, a null gap and index 0. Since the latch bar id is null, pos must be non-null or
        /// the constructor throws.
        /// </summary>
        internal static INotch Create(SimpleBarPartSegmentImpl owner, Matrix3D pos, MaterialRegion geometry, Millimeter length)
        {
            List<NotchContourParams> contours = new List<NotchContourParams>
            {
                new NotchContourParams(true, null, Millimeter.Null,
                    null, 0, geometry)
            };
            return new NotchImpl(owner, null, pos, contours, length);
        }

        /// <summary>
        /// Builds a latch-bar notch. The region geometry comes from the latch bar's chains, no
        /// orientation is kept, and the length starts at DefaultLength.
        /// </summary>
        internal static INotch Create(SimpleBarPartSegmentImpl owner, BarID latchBarId, CutClassNotchParameters notchParameters)
        {
            var latchBar = owner.Bar.Parent.GetBar(latchBarId);
            var contours = SortContours(owner, latchBar, notchParameters.Contours);
            return new NotchImpl(owner, latchBarId, null, contours, CalculationParams.DefaultLength);
        }

        /// <summary>
        /// Restores a notch from the parameters that Generate stored under the AppliedParams key.
        /// Contours read this way have no geometry until Generate refills them.
        /// </summary>
        internal static INotch Create(SimpleBarPartSegmentImpl owner, IGenData gen)
        {
            var calculationParams = BinaryDataFactory.ReadObject<CalculationParams>(gen, AppliedParams);
            if (calculationParams == null)
            {
                // Nothing was stored, so there is no notch to restore.
                return null;
            }

            var latchBar = owner.Bar.Parent.GetBar(calculationParams.LatchBarID);
            if (calculationParams.NotchOrientation == null && latchBar == null)
            {
                // Neither a stored orientation nor a resolvable latch bar is left, and the
                // constructor would throw on this pair.
                return null;
            }

            // Setting _AppliedParams lets GeometryValid compare the restored snapshot with a fresh
            // one.
            return new NotchImpl(owner, calculationParams.LatchBarID, calculationParams.NotchOrientation,
                calculationParams.Contours, calculationParams.Length)
            { _AppliedParams = calculationParams };
        }

        /// <summary>
        /// The latch bar id goes to the base as the partner object and is read back through
        /// LatchBarID. At least one of orientation and latchBarID must be non-null.
        /// </summary>
        private NotchImpl(SimpleBarPartSegmentImpl owner, BarID latchBarID, Matrix3D orientation, IReadOnlyCollection<NotchContourParams> contours, Millimeter length)
            : base(owner, latchBarID, false)
        {
            if (orientation == null && latchBarID == null)
            {
                throw new Exception("Either Orientation or latchBarID must be set");
            }

            // When both are given, the latch bar wins and the orientation is dropped.
            _Orientation = latchBarID == null ? orientation : null;
            // ToList gives this notch its own list, so later changes to the caller's collection do
            // not change Contours.
            Contours = contours.ToList();
            Length = length;
        }

        /// <summary>
        /// The clone has no applied parameters, so its GeometryValid stays false until it is
        /// generated.
        /// </summary>
        public override IMachining Clone(IPart newOwner)
        {
            return new NotchImpl(newOwner as SimpleBarPartSegmentImpl, LatchBarID, _Orientation, Contours, Length);
        }

        /// <summary>
        /// Compares the latch bar id, the stored orientation and the contour settings through
        /// OffsetsEqual. Length and contour geometry take no part in the comparison.
        /// </summary>
        public override bool EqualsTo(IMachining machining)
        {
            if (!(machining is NotchImpl notch))
            {
                return false;
            }

            if (LatchBarID != notch.LatchBarID)
            {
                return false;
            }

            if (_Orientation != notch._Orientation)
            {
                return false;
            }

            if (!CalculationParams.OffsetsEqual(Contours, notch.Contours))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null for notches defined only by an orientation.
        /// </summary>
        public BarID LatchBarID => PartnerObjectId as BarID;

        public IReadOnlyList<NotchContourParams> Contours { get; set; }

        public IBarPartSegment Owner => base.Owner as IBarPartSegment;

        public override AxisPointType Position => AxisPointType.Notch;

        public Millimeter Length { get; set; }

        /// <summary>
        /// A fresh CalculationParams is built through the same constructor as the applied one. Any
        /// change in bar positions, orientation, contour settings or length therefore makes the two
        /// differ and marks the geometry invalid.
        /// </summary>
        public override bool GeometryValid
        {
            get
            {
                if (_AppliedParams == null)
                {
                    return false;
                }

                // An orientation-only notch whose single contour has no geometry, as after being
                // read back, counts as valid without recomputing.
                if (_Orientation != null)
                {
                    if (Contours.Count == 1 && Contours.First().Geometry == null)
                    {
                        return true;
                    }
                }

                // For latch-bar notches the orientation is recomputed from the current bars, so
                // moving either bar invalidates the geometry.
                var mtx = _Orientation ?? CalculationParams.GetNotchOrientation(Owner, Owner.Bar.Parent.GetBar(LatchBarID));
                var newParams = new CalculationParams(Owner, LatchBarID, mtx, Contours.ToList(), Length);
                if (newParams != _AppliedParams)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Order matters: the orientation is resolved, missing geometry is filled, the snapshot is
        /// built, the feature is created, and only then is the snapshot written into the feature's
        /// data. If the feature comes back null, the method returns false with _AppliedParams
        /// already replaced.
        /// </summary>
        public override bool Generate()
        {
            if (IsGenerated)
            {
                return true;
            }

            if (!Owner.IsBodyValid)
            {
                return false;
            }

            var latchBar = Owner.Bar.Parent.GetBar(LatchBarID);
            // For orientation-only notches the stored matrix is used, so GetNotchOrientation is
            // not reached with a null latch bar.
            var mtx = _Orientation ?? CalculationParams.GetNotchOrientation(Owner, latchBar);
            foreach (var notchContour in Contours)
            {
                // Needed for the old version compliance
                if (notchContour.Geometry == null)
                {
                    // A single call refills every contour, so the loop stops after the first
                    // contour that lacks geometry.
                    SortContours(latchBar, Contours);
                    break;
                }
            }

            _AppliedParams = new CalculationParams(Owner, LatchBarID, mtx, Contours.ToList(), Length);
            // Notches without a latch bar cut through a separate body plus a combine; latch-bar
            // notches use a direct extrude cut.
            ClientFeature = LatchBarID == null
                ? CreateCombineFeature(ComponentDefinition, _AppliedParams)
                : CreateExtrudeFeature(ComponentDefinition, _AppliedParams);
            if (ClientFeature == null)
            {
                return false;
            }

            // The snapshot is stored with the feature so that Create(owner, gen) can restore it
            // later.
            BinaryDataFactory.WriteObject(ClientFeature.GetGenData(true), AppliedParams, _AppliedParams);
            return true;
        }

        /// <summary>
        /// Puts one work plane at the notch base point, spanned by the notch X direction and the
        /// latch normal in the owner-part frame. For each active contour it adds a hidden sketch of
        /// the region on that plane, a second plane moved along the extrude direction by the
        /// contour's axis gap, and a cut extrude of Length measured from that plane. The
        /// sketch/feature pairs go to the NotchFeature factory, and inactive contours add nothing.
        /// </summary>
        private static global::Inventor.ClientFeature CreateExtrudeFeature(global::Inventor.PartComponentDefinition componentDefinition,
            CalculationParams calculationParams)
        {
            var ownerPartMtx = calculationParams.OwnerPartMtx;
            var notchPlane = ComponentHelper.CreatePlane(
                componentDefinition.WorkPlanes,
                calculationParams.NotchBasePoint,
                calculationParams.NotchXDirection,
                calculationParams.LatchNormal,
                ownerPartMtx,
                true);

            var planes = new List<Tuple<global::Inventor.PlanarSketch, global::Inventor.ExtrudeFeature>>();
            foreach (var contourParam in calculationParams.Contours)
            {
                if (!contourParam.IsActive)
                {
                    continue;
                }

                var planarSketch = componentDefinition.Sketches.Add(notchPlane);
                planarSketch.Visible = false;
                planarSketch.DeferUpdates = true;
                // The extrude direction is the cross product of the extrude axes; the check below
                // flips it to agree with NotchDir.
                var extrudeDirection = calculationParams.ExtrudeXdir.VectorProduct(calculationParams.ExtrudeYdir);
                var lines = planarSketch.SketchLines;
                var arcs = planarSketch.SketchArcs;
                var contour = contourParam.Geometry;
                SketchBlockHelper.ReadRegion(lines, arcs, contour, Color.Empty);

                if (extrudeDirection.ScalarProduct(calculationParams.NotchDir) < 0)
                {
                    extrudeDirection.Negate();
                }

                // Inventor API lengths are in centimeters, so a 5 mm gap moves the base point by
                // 0.5 along the extrude direction.
                var endPos = calculationParams.NotchBasePoint.Moved(extrudeDirection * contourParam.AxisGapNotch.ToCentimeter().Value);
                // This end plane is placed in BarDefGroupMtx composed with the owner-part matrix,
                // whereas the sketch plane uses only the owner-part matrix.
                var planeEnd =
                    ComponentHelper.CreatePlane(
                        componentDefinition.WorkPlanes,
                        endPos,
                        calculationParams.ExtrudeXdir,
                        calculationParams.ExtrudeYdir,
                        calculationParams.BarDefGroupMtx.Transformed(ownerPartMtx),
                        true);

                var profile = planarSketch.Profiles.AddForSolid();
                global::Inventor.PartFeatureExtentDirectionEnum direction;
                // The extrude direction is moved into the same frame as the sketch plane and
                // compared with that plane's normal. A positive dot product selects the positive
                // extent; anything else, zero included, selects the negative one.
                if (GeometryFactory.Create(notchPlane.Plane.Normal).ScalarProduct(extrudeDirection.Transformed(calculationParams.BarDefGroupMtx.Transformed(ownerPartMtx))) > 0)
                {
                    direction = global::Inventor.PartFeatureExtentDirectionEnum.kPositiveExtentDirection;
                }
                else
                {
                    direction = global::Inventor.PartFeatureExtentDirectionEnum.kNegativeExtentDirection;
                }

                var definition =
                    componentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(profile,
                        global::Inventor.PartFeatureOperationEnum.kCutOperation);
                // The distance is Length in centimeters; with DefaultLength that is 100000.
                definition.SetDistanceFromFaceExtent(planeEnd, true,
                    direction, calculationParams.Length.ToCentimeter().Value, true, 1e-05);
                var extrudeFeature = componentDefinition.Features.ExtrudeFeatures.Add(definition);
                planes.Add(Tuple.Create(planarSketch, extrudeFeature));
            }

            return NotchFeature.Factory.Create(planes);
        }

        /// <summary>
        /// Follows the same steps as CreateExtrudeFeature, except that each extrude creates a new
        /// body. A combine feature then cuts that body from the part's first surface body; Inventor
        /// collections start at index 1. Each contour yields an extrude/combine pair.
        /// </summary>
        private static global::Inventor.ClientFeature CreateCombineFeature(global::Inventor.PartComponentDefinition componentDefinition,
            CalculationParams calculationParams)
        {
            var ownerPartMtx = calculationParams.OwnerPartMtx;
            var notchPlane = ComponentHelper.CreatePlane(
                componentDefinition.WorkPlanes,
                calculationParams.NotchBasePoint,
                calculationParams.NotchXDirection,
                calculationParams.LatchNormal,
                ownerPartMtx,
                true);

            var planes = new List<Tuple<global::Inventor.ExtrudeFeature, global::Inventor.CombineFeature>>();
            foreach (var contourParam in calculationParams.Contours)
            {
                if (!contourParam.IsActive)
                {
                    continue;
                }

                var planarSketch = componentDefinition.Sketches.Add(notchPlane);
                planarSketch.Visible = false;
                planarSketch.DeferUpdates = true;
                var extrudeDirection = calculationParams.ExtrudeXdir.VectorProduct(calculationParams.ExtrudeYdir);
                var lines = planarSketch.SketchLines;
                var arcs = planarSketch.SketchArcs;
                var contour = contourParam.Geometry;
                SketchBlockHelper.ReadRegion(lines, arcs, contour, Color.Empty);
                if (extrudeDirection.ScalarProduct(calculationParams.NotchDir) < 0)
                {
                    extrudeDirection.Negate();
                }

                var endPos = calculationParams.NotchBasePoint.Moved(extrudeDirection * contourParam.AxisGapNotch.ToCentimeter().Value);
                var planeEnd =
                    ComponentHelper.CreatePlane(
                        componentDefinition.WorkPlanes,
                        endPos,
                        calculationParams.ExtrudeXdir,
                        calculationParams.ExtrudeYdir,
                        calculationParams.BarDefGroupMtx.Transformed(ownerPartMtx),
                        true);

                var profile = planarSketch.Profiles.AddForSolid();
                global::Inventor.PartFeatureExtentDirectionEnum direction;

                if (GeometryFactory.Create(notchPlane.Plane.Normal).ScalarProduct(extrudeDirection.Transformed(calculationParams.BarDefGroupMtx.Transformed(ownerPartMtx))) > 0)
                {
                    direction = global::Inventor.PartFeatureExtentDirectionEnum.kPositiveExtentDirection;
                }
                else
                {
                    direction = global::Inventor.PartFeatureExtentDirectionEnum.kNegativeExtentDirection;
                }

                var definition =
                    componentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(profile,
                        global::Inventor.PartFeatureOperationEnum.kNewBodyOperation);
                definition.SetDistanceFromFaceExtent(planeEnd, true,
                    direction, calculationParams.Length.ToCentimeter().Value, true, 1e-05);
                var extrudeFeature = componentDefinition.Features.ExtrudeFeatures.Add(definition);
                // CombineFeatures.Add takes its tool bodies as an ObjectCollection, which is
                // created through the application's TransientObjects.
                var combineBodies =
                    (componentDefinition.Application as global::Inventor.Application).TransientObjects.CreateObjectCollection();
                combineBodies.Add(extrudeFeature.SurfaceBody);
                var combineFeature = componentDefinition.Features.CombineFeatures.Add(componentDefinition.SurfaceBodies[1], combineBodies, global::Inventor.PartFeatureOperationEnum.kCutOperation, false);
                planes.Add(Tuple.Create(extrudeFeature, combineFeature));
            }

            return NotchFeature.Factory.Create(planes);
        }

        // \~english
        // Represents calculation parameters for notches.
        //
        // \~russian
        // Представляет параметры расчета для вырезов.
        private class CalculationParams : IBinaryDataObject
        {
            /// <summary>
            /// Origin is the notch base point, X the notch X direction, Y the latch normal, Z the
            /// notch direction. In the orientation-only case the constructor may move the origin
            /// off nearby profile edges.
            /// </summary>
            private Matrix3D _NotchOrientation;

            /// <inheritdoc/>
            public string TypeId => "PNOP";

            /// <summary>
            /// Stays identity for orientation-only notches. For latch-bar notches it is the bar's
            /// group transformation conjugated by the route coordinate system, i.e. CS × group ×
            /// CS⁻¹.
            /// </summary>
            public Matrix3D BarDefGroupMtx { get; private set; } = Matrix3D.Identity;

            public List<NotchContourParams> Contours { get; } = new List<NotchContourParams>();

            /// <summary>
            /// Leaves the fields at their defaults for InitFrom to fill.
            /// </summary>
            public CalculationParams()
            { }

            /// <summary>
            /// Derives the extrude axes from the orientation when there is no latch bar, and from
            /// the notched bar's route direction and normal otherwise. It then stores orientation,
            /// owner-part matrix, contours and length. The orientation argument must be non-null
            /// because both branches read it.
            /// </summary>
            internal CalculationParams(
                IBarPartSegment notchPart,
                BarID latchBarID,
                Matrix3D orientation,
                List<NotchContourParams> contoursData,
                Millimeter length)
            {
                LatchBarID = latchBarID;
                var axis = notchPart.Bar.Route;
                if (LatchBarID == null)
                {
                    ExtrudeXdir = orientation.XAxis.AsUnitVector();
                    ExtrudeYdir = orientation.YAxis.AsUnitVector();
                    BarDefGroupMtx = Matrix3D.Identity;
                }
                else
                {
                    ExtrudeXdir = axis.Direction;
                    ExtrudeYdir = axis.Normal;
                    BarDefGroupMtx = axis.GetCoordinateSystem() * BarHelper.GetGroupTransformation(notchPart.Bar) *
                                     axis.GetCoordinateSystem().Inverted();
                }

                _NotchOrientation = orientation.Copy();
                OwnerPartMtx = BarHelper.ElementCsToSegmentCs(notchPart);
                Contours = contoursData;
                Length = length;
                // Only orientation-only notches are nudged away from profile edges lying in the
                // notch plane, and may have their length changed.
                if (LatchBarID == null)
                {
                    // NotchBasePoint and NotchDir are read from the _NotchOrientation assigned
                    // just above.
                    var (posChanged, lenChanged) = CheckForNearSegments(
                        notchPart,
                        NotchBasePoint,
                        ExtrudeXdir,
                        ExtrudeYdir,
                        NotchDir,
                        Length,
                        OwnerPartMtx);
                    if (!posChanged.IsNull())
                    {
                        // Only the origin is replaced; the three axes stay as they were.
                        _NotchOrientation = new Matrix3D(posChanged, _NotchOrientation.XAxis, _NotchOrientation.YAxis, _NotchOrientation.ZAxis);
                    }

                    if (lenChanged != null)
                    {
                        Length = lenChanged;
                    }
                }
            }

            /// <summary>
            /// Origin is the vertex where the latch route meets the notched route. X is the latch
            /// direction crossed with the latch normal, Y is the latch normal, and Z points along
            /// the latch route away from the notched bar.
            /// </summary>
            internal static Matrix3D GetNotchOrientation(IBarPartSegment notchPart, IBar latchBar)
            {
                var origin = latchBar.Route.GetConnectionVertex(notchPart.Bar.Route);
                var xDir = latchBar.Route.Direction.VectorProduct(latchBar.Route.Normal).AsVector();
                var yDir = latchBar.Route.Normal.AsVector();
                var zDir = GetNotchDir(notchPart.Bar.Route, latchBar.Route).AsVector();
                return new Matrix3D(origin, xDir, yDir, zDir);
            }

            /// <summary>
            /// Works in the owner-part frame on the segment's profile. It returns (Point3D.Null,
            /// null) when the segment is not a SimpleBarPartSegmentImpl or when the extrude normal
            /// is not orthogonal to Z. Otherwise it collects the profile edges parallel to the
            /// plane's trace, shifts the plane off them, and measures the length from the shifted
            /// position. A position within 1e-06 of the start returns the original base point; any
            /// other position is mapped back with the inverted matrix.
            /// </summary>
            private static (Point3D pos, Millimeter) CheckForNearSegments(
                IBarPartSegment notchPart,
                Point3D notchBasePoint,
                UnitVector3D extrudeDirX,
                UnitVector3D extrudeDirY,
                UnitVector3D notchDir,
                Millimeter notchLength,
                Matrix3D ownerPartMtx)
            {
                if (!(notchPart is SimpleBarPartSegmentImpl seg))
                {
                    return (Point3D.Null, null);
                }

                var extrudeDirection = extrudeDirX.VectorProduct(extrudeDirY);
                if (extrudeDirection.ScalarProduct(notchDir) < 0)
                {
                    extrudeDirection.Negate();
                }

                var plane = notchBasePoint.Transformed(ownerPartMtx);
                var normal = extrudeDirection.Transformed(ownerPartMtx);
                if (!GeometricHelper.AreOrthogonal(normal, new UnitVector3D(0, 0, 1)))
                {
                    return (Point3D.Null, null);
                }

                // The normal projected onto the profile plane, and that normal rotated by -90°,
                // which gives the direction of the plane's trace line.
                var normal2D = new Vector2D(normal.X, normal.Y);
                var planeDir2D = new Vector2D(normal2D.Y, -normal2D.X);

                var collinearSegments = GetCollinearSegments((seg.Definition.Profiles)[seg.ProfileIndex], normal2D);

                // A bias of -1e-05 mm is added before the search and removed afterwards. With no
                // nearby edge the offset comes back as -1e-05, and removing the bias gives 0, so
                // the plane stays where it was.
                var adjustingOffet = -new Millimeter(1e-05);
                var resultOffset = GetAdjustedOffset(collinearSegments, plane, normal, normal2D, planeDir2D, adjustingOffet);
                resultOffset = resultOffset - adjustingOffet;
                var resultPos = CalculatePlanePosition(plane, normal, resultOffset);
                // With no nearby edge this returns notchLength unchanged, so lenChanged is null
                // only on the two early returns.
                var newLen = GetAdjustedOffset(collinearSegments, resultPos, normal, normal2D, planeDir2D, notchLength);
                return (resultPos.Equals(plane, 1e-06) ? notchBasePoint : resultPos.Transformed(ownerPartMtx.Inverted()), newLen);
            }

            /// <summary>
            /// Shifts the plane at most 10 times while its trace line passes within 0.0001 of a
            /// collected edge's endpoint. Each step adds the needed distance in the direction given
            /// by the sign of that edge's normal against the plane normal. The accumulated offset
            /// is returned; with no nearby edge that is initialOffset.
            /// </summary>
            private static Millimeter GetAdjustedOffset(
                List<(LineSegment2D seg, Vector3D tiltedNormal)> collinearSegments, Point3D startPos,
                UnitVector3D planeNormalEcs, Vector2D planeNormal2D, Vector2D planeDir2D,
                Millimeter initialOffset)
            {
                const int maxAdjustmentCount = 10;
                var adjustmentCount = 0;
                var resultPos = startPos;
                var len = initialOffset;
                var prevSignL = 0;

                while (adjustmentCount < maxAdjustmentCount && IsNearSegment(
                           collinearSegments,
                           new Point2D(resultPos.X, resultPos.Y),
                           planeNormal2D, planeDir2D, out var intersected, out Millimeter adjustment))
                {
                    // Get tilted normal and project it onto the plane normal.
                    // If the sign is changed then the plane has been crossed: the calculation should be stopped.
                    var notchDir = intersected.tiltedNormal;
                    var signL = planeNormalEcs.AsVector().ScalarProduct(notchDir) > 0.0 ? 1 : -1;
                    // The first iteration only records the sign, because prevSignL starts at 0.
                    if (prevSignL != 0 && prevSignL != signL)
                    {
                        break;
                    }

                    prevSignL = signL;
                    len += adjustment * signL;
                    // The position is always rebuilt from startPos with the total offset, never
                    // stepped from the previous position.
                    resultPos = CalculatePlanePosition(startPos, planeNormalEcs, len);
                    adjustmentCount += 1;
                }

                return len;
            }

            private static Point3D CalculatePlanePosition(Point3D planePosition, UnitVector3D planeNormal, Millimeter len)
            {
                return planePosition.Moved(planeNormal * len.ToCentimeter().Value);
            }

            /// <summary>
            /// Takes the first segment, in list order, that has its start or end within 0.0001 of
            /// the trace line through planePos. Each endpoint distance is signed by its side of the
            /// plane normal; a dot product of exactly 0 counts as the negative side. The adjustment
            /// is 0.0001 minus the smaller signed distance, with distances read as centimeters and
            /// converted to millimeters. For example, -0.00005 and +0.00003 give 0.00015 cm, which
            /// is 0.0015 mm.
            /// </summary>
            private static bool IsNearSegment(List<(LineSegment2D seg, Vector3D tiltedNormal)> tiltedSegments,
                Point2D planePos, Vector2D planeNormal2D, Vector2D planeDir2D,
                out (LineSegment2D seg, Vector3D tiltedNormal) intersected, out Millimeter adjustment)
            {
                var crossingLine = new Line2D(planePos, planeDir2D);

                foreach (var data in tiltedSegments)
                {
                    var seg = data.seg;
                    // Get distance between plane line and the start and end of a segment.
                    var sDist = crossingLine.DistanceTo(seg.StartPoint);
                    var eDist = crossingLine.DistanceTo(seg.EndPoint);
                    if (sDist < 0.0001 ||
                        eDist < 0.0001)
                    {
                        // Find distances with signs, so the plane position could be recalculated later,
                        // if one of them is negative.
                        var sSign = (planePos.VectorTo(seg.StartPoint).ScalarProduct(planeNormal2D) > 0.0) ? 1 : -1;
                        var eSign = (planePos.VectorTo(seg.EndPoint).ScalarProduct(planeNormal2D) > 0.0) ? 1 : -1;

                        // The correction depends on the signed distance.
                        // If the distance < 0 then plane line crosses intersected segment.
                        var minDist = Math.Min(sSign * sDist, eSign * eDist);
                        intersected = data;
                        adjustment = Centimeter.ToMillimeter(0.0001 - minDist);
                        return true;
                    }
                }

                intersected = default;
                adjustment = null;
                return false;
            }

            /// <summary>
            /// Only straight segments are used, and arcs are skipped. A segment is kept when its
            /// direction is within 0.001 of perpendicular to the plane normal, so it runs along the
            /// plane's trace. The first region is treated as the outer boundary and every other
            /// region as inner.
            /// </summary>
            private static List<(LineSegment2D seg, Vector3D tiltedNormal)> GetCollinearSegments(MaterialProfile profile, Vector2D planeNormal)
            {
                var res = new List<(LineSegment2D seg, Vector3D tiltedNormal)>();

                void CeckRegion(MaterialRegion region, bool isOuter)
                {
                    // Get orientation to determine the direction of normal.
                    var orientation = GeometricHelper.GetOrientation(region);
                    foreach (var seg in region.OfType<LineSegment2D>())
                    {
                        // Collect segments that are nearly orthogonal to the plane normal.
                        if (Math.Abs(seg.Direction.ScalarProduct(planeNormal)) < 0.001)
                        {
                            var tiltedDir = (Vector3D)seg.Direction;
                            // For a counter-clockwise region, Z × d is the left-hand perpendicular
                            // of the edge, which faces the enclosed area. The clockwise branch
                            // picks the matching side the other way round.
                            var tn = orientation == Orientation.CCW
                                ? Vector3D.ZAxis.VectorProduct(tiltedDir)
                                : tiltedDir.VectorProduct(Vector3D.ZAxis);
                            if (!isOuter)
                            {
                                // Inner regions are inverted, so the normal is inverted too.
                                tn.Negate();
                            }

                            res.Add((seg, tn));
                        }
                    }
                }

                // Regions.First() throws on a profile with no regions.
                CeckRegion(profile.Regions.First(), true);
                foreach (var region in profile.Regions.Skip(1))
                {
                    CeckRegion(region, false);
                }

                return res;
            }

            internal Matrix3D NotchOrientation => _NotchOrientation;

            public BarID LatchBarID { get; private set; }

            public Point3D NotchBasePoint => _NotchOrientation.Origin;
            public UnitVector3D NotchXDirection => _NotchOrientation.XAxis.AsUnitVector();
            public UnitVector3D LatchNormal => _NotchOrientation.YAxis.AsUnitVector();
            public UnitVector3D NotchDir => _NotchOrientation.ZAxis.AsUnitVector();
            /// <summary>
            /// From the orientation's X and Y axes when there is no latch bar, otherwise from the
            /// notched route's direction and normal.
            /// </summary>
            public UnitVector3D ExtrudeXdir { get; private set; }
            public UnitVector3D ExtrudeYdir { get; private set; }

            /// <summary>
            /// Maps from the element coordinate system to the segment coordinate system; both
            /// feature builders place their planes through it.
            /// </summary>
            public Matrix3D OwnerPartMtx { get; private set; }
            public Millimeter Length { get; private set; }

            /// <summary>
            /// Starts at whichever end of the latch route lies on the notch route, checking Start
            /// first, and points to the other end. When neither end lies on it,
            /// UnitVector3D.Invalid is returned.
            /// </summary>
            private static UnitVector3D GetNotchDir(Axis notchAxis, Axis latchAxis)
            {
                Point3D start;
                if (notchAxis.ContainsPoint(latchAxis.Start))
                {
                    start = latchAxis.Start;
                }
                else if (notchAxis.ContainsPoint(latchAxis.End))
                {
                    start = latchAxis.End;
                }
                else
                {
                    return UnitVector3D.Invalid;
                }

                var end = start == latchAxis.Start ? latchAxis.End : latchAxis.Start;
                return start.VectorTo(end).AsUnitVector();
            }

            /// <summary>
            /// Writes, in this order: type id, version, nullable latch id, nullable orientation,
            /// both extrude axes, owner-part matrix, contour count, and each contour's edge offsets
            /// (an empty list when none). Then for each contour: chain id, active flag, index, an
            /// empty PartDefinitionID and the axis gap. Last come BarDefGroupMtx and Length.
            /// Contour geometry is not written, and InitFrom must read in exactly this order.
            /// </summary>
            public byte[] ToBytes()
            {
                var o = new System.IO.MemoryStream();
                var w = new System.IO.BinaryWriter(o);
                w.Write(TypeId);
                w.Write(_Version);

                BinaryDataFactory.WriteNullable(w, LatchBarID);

                // Orientation
                BinaryDataFactory.WriteNullable(w, _NotchOrientation);
                BinaryDataFactory.Write(w, ExtrudeXdir);
                BinaryDataFactory.Write(w, ExtrudeYdir);
                BinaryDataFactory.Write(w, OwnerPartMtx);

                // Edge offsets
                w.Write(Contours.Count);
                foreach (var contour in Contours)
                {
                    BinaryDataFactory.Write(w, contour.EdgesOffsets?.Select(e => e.Value).ToList() ?? new List<double>());
                }

                foreach (var contour in Contours)
                {
                    // Latch chain and contour indexes
                    BinaryDataFactory.WriteNullable(w, contour.LatchChainId);
                    w.Write(contour.IsActive);
                    w.Write(contour.Index);
                    BinaryDataFactory.Write(w, PartDefinitionID.Empty);
                    w.Write(contour.AxisGapNotch.Value);
                }

                BinaryDataFactory.Write(w, BarDefGroupMtx);

                // Length
                w.Write(Length.Value);
                return o.ToArray();
            }

            /// <summary>
            /// Accepts any stored format number up to _Version and branches per format. Every
            /// contour is rebuilt with null geometry, which Generate later refills.
            /// </summary>
            public void InitFrom(byte[] bytes)
            {
                if (bytes == null || bytes.Length == 0)
                {
                    throw new Exception("bytes == null || bytes.Length == 0");
                }

                var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes));
                if (reader == null)
                {
                    throw new Exception("reader is null");
                }

                if (reader.ReadString() != TypeId)
                {
                    throw new Exception("Wrong type");
                }

                var version = reader.ReadInt32();
                if (version > _Version)
                {
                    throw new Exception("Wrong version");
                }

                // Formats before 7 store the latch bar id without a null marker.
                if (version < 7)
                {
                    LatchBarID = BinaryDataFactory.ReadBarID(reader);
                }
                else
                {
                    LatchBarID = BinaryDataFactory.ReadBarIDNullable(reader);
                }

                // Formats before 5 store one latch chain id shared by all contours.
                var oldLatchId = BarPartDefinitionOccurenceID.Empty;
                if (version < 5)
                {
                    oldLatchId = BinaryDataFactory.ReadBarPartDefinitionOccurenceID(reader);
                }

                // Formats before 6 store one gap length shared by all contours.
                var oldLength = Millimeter.Null;
                if (version < 6)
                {
                    oldLength = new Millimeter(reader.ReadDouble());
                }

                // The old layout stores an origin, the notch direction and two pairs of unit
                // vectors. The first pair becomes the extrude axes. The orientation's X axis is
                // the cross product of the second pair and its Y axis is that pair's Y.
                if (version < 7)
                {
                    // Notch orientation
                    var origin = BinaryDataFactory.ReadPoint3D(reader);
                    var notchDir = BinaryDataFactory.ReadUnitVector3D(reader);
                    ExtrudeXdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    ExtrudeYdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    var extrudeXdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    var extrudeYdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    _NotchOrientation =
                            new Matrix3D(origin, extrudeXdir.VectorProduct(extrudeYdir).AsVector(), extrudeYdir.AsVector(), notchDir.AsVector());
                    OwnerPartMtx = BinaryDataFactory.ReadMatrix3D(reader);
                }
                else
                {
                    // Notch orientation
                    _NotchOrientation = BinaryDataFactory.ReadMatrix3DNullable(reader);
                    ExtrudeXdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    ExtrudeYdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    OwnerPartMtx = BinaryDataFactory.ReadMatrix3D(reader);
                }

                var oldEdgesOffsets = new List<List<Millimeter>>();
                // This count decides how many contours are rebuilt in every format.
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    var edgeOffsets = BinaryDataFactory.ReadDoubles<List<double>>(reader).Select(d => new Millimeter(d)).ToList();
                    oldEdgesOffsets.Add(edgeOffsets);
                }

                Contours.Clear();
                if (version >= 5)
                {
                    foreach (var edgesOffsets in oldEdgesOffsets)
                    {
                        BarPartDefinitionOccurenceID latchChainId;
                        if (version >= 7)
                        {
                            latchChainId = BinaryDataFactory.ReadBarPartDefinitionOccurenceIdNullable(reader);
                        }
                        else
                        {
                            latchChainId = BinaryDataFactory.ReadBarPartDefinitionOccurenceID(reader);
                        }

                        var isActive = reader.ReadBoolean();
                        var index = reader.ReadInt32();
                        BinaryDataFactory.ReadPartDefinitionID(reader);
                        // The per-contour gap exists from format 6; earlier formats reuse the
                        // shared length read above.
                        var len = version >= 6 ? new Millimeter(reader.ReadDouble()) : oldLength;
                        Contours.Add(new NotchContourParams(isActive, edgesOffsets, len, latchChainId, index, null));
                    }
                }
                else if (version == 4)
                {
                    foreach (var edgesOffsets in oldEdgesOffsets)
                    {
                        var isActive = reader.ReadBoolean();
                        Contours.Add(new NotchContourParams(isActive, edgesOffsets, oldLength, oldLatchId, 0, null));
                    }
                }
                else
                {
                    // Active
                    foreach (var edgesOffsets in oldEdgesOffsets)
                    {
                        Contours.Add(new NotchContourParams(true, edgesOffsets, oldLength, oldLatchId, 0, null));
                    }
                }

                // Formats 2 to 4 end the contour data with a part definition id that is read and
                // discarded.
                if (version >= 2 && version < 5)
                {
                    BinaryDataFactory.ReadPartDefinitionID(reader);
                }

                if (version >= 3)
                {
                    // Earlier formats leave BarDefGroupMtx at identity.
                    BarDefGroupMtx = BinaryDataFactory.ReadMatrix3D(reader);
                }

                // Only formats above 7 store Length; older data gets DefaultLength.
                Length = version > 7 ? new Millimeter(reader.ReadDouble()) : DefaultLength;
            }

            /// <summary>
            /// Compares latch id, orientation, both extrude axes, both matrices, length and contour
            /// settings. Contour geometry does not take part, so a snapshot read back without
            /// geometry can still equal a fresh one.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is CalculationParams p2))
                {
                    return false;
                }

                if (ReferenceEquals(p2, this))
                {
                    return true;
                }

                if (LatchBarID != p2.LatchBarID)
                {
                    return false;
                }

                if (_NotchOrientation != p2._NotchOrientation)
                {
                    return false;
                }

                if (ExtrudeXdir != p2.ExtrudeXdir)
                {
                    return false;
                }

                if (ExtrudeYdir != p2.ExtrudeYdir)
                {
                    return false;
                }

                if (OwnerPartMtx != p2.OwnerPartMtx)
                {
                    return false;
                }

                if (BarDefGroupMtx != p2.BarDefGroupMtx)
                {
                    return false;
                }

                if (Length != p2.Length)
                {
                    return false;
                }

                if (!OffsetsEqual(Contours, p2.Contours))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Two null sequences are equal, and a null against a non-null is not. Otherwise the
            /// contours are compared position by position on active flag, axis gap, chain id, index
            /// and every edge offset. A contour with null offsets differs from one with an empty
            /// list, because the null-conditional counts give null against 0.
            /// </summary>
            internal static bool OffsetsEqual(IEnumerable<NotchContourParams> o1, IEnumerable<NotchContourParams> o2)
            {
                if (o1 == null && o2 == null)
                {
                    return true;
                }

                if (o1 == null && o2 != null || o1 != null && o2 == null)
                {
                    return false;
                }

                if (o1.Count() != o2.Count())
                {
                    return false;
                }

                var count = o1.Count();
                for (var i = 0; i < count; i++)
                {
                    var c1 = o1.ElementAt(i);
                    var c2 = o2.ElementAt(i);
                    if (c1.IsActive != c2.IsActive)
                    {
                        return false;
                    }

                    if (c1.AxisGapNotch != c2.AxisGapNotch)
                    {
                        return false;
                    }

                    if (c1.LatchChainId != c2.LatchChainId)
                    {
                        return false;
                    }

                    if (c1.Index != c2.Index)
                    {
                        return false;
                    }

                    if (c1.LatchChainId != c2.LatchChainId)
                    {
                        return false;
                    }

                    if (c1.EdgesOffsets?.Count == c2.EdgesOffsets?.Count)
                    {
                        if (c1.EdgesOffsets != null && c2.EdgesOffsets != null)
                        {
                            for (var j = 0; j < c1.EdgesOffsets.Count; j++)
                            {
                                if (c1.EdgesOffsets[j] != c2.EdgesOffsets[j])
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }

            public static bool operator ==(CalculationParams p1, CalculationParams p2)
            {
                // Two nulls are equal; a null on the left equals only null.
                return p1 is null ? p2 is null : p1.Equals(p2);
            }

            public static bool operator !=(CalculationParams p1, CalculationParams p2)
            {
                return !(p1 == p2);
            }

            public override int GetHashCode() => Contours.GetHashCode();

            /// <summary>
            /// Format number written by ToBytes; InitFrom rejects stored data with a larger number.
            /// </summary>
            private static readonly int _Version = 8;

            /// <summary>
            /// 100000 cm, i.e. 1,000,000 mm. Used for latch-bar notches and for stored data without
            /// a length.
            /// </summary>
            internal static Millimeter DefaultLength { get; } = Centimeter.ToMillimeter(100000.0);
        }
    }
}
