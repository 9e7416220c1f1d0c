/*
 * Turns the machining parameters of a bar part segment (cut plane, notch, latch, miter cut, joint
 * cut) into host sketches, work geometry and extrude or combine features. Each result is wrapped
 * in a client feature by the matching feature factory. Every generate method starts from Part,
 * which resolves the segment's native part definition, and returns null when there is none. The
 * public UpdatePosition overloads pass the length recorded at generation into one private routine.
 * That routine gathers the extrusions inside the client features and moves the work points and
 * axes that drive their sketches. Clear and ReadFeatures work on the same client features, and the
 * part document holds all state between calls.
 */
namespace Model.Impl.Inventor.Machinings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Inventor;
    using Model.Impl.Inventor.Helpers;
    using Model.Impl.Inventor.PlatformObjects;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Algorithms;
    using PRIBEREN.Model.Enums;
    using PRIBEREN.Model.Geometry;
    using PRIBEREN.Model.Machinings;
    using PRIBEREN.Model.Machinings.Data;
    using PRIBEREN.Model.PlatformObjects;
    using PRIBEREN.NetMath;
    using BarHelper = PRIBEREN.Model.Helpers.BarHelper;
    using Color = System.Drawing.Color;
    using LatchImpl = PRIBEREN.Model.Machinings.LatchImpl;
    using NotchImpl = PRIBEREN.Model.Machinings.NotchImpl;
    using PartCutPlaneImpl = PRIBEREN.Model.Machinings.PartCutPlaneImpl;

    /// <summary>
    /// Builds the machinings of a bar part segment as client features of the segment's part
    /// document, and reads them back. Positions come in the element's frame and are taken into the
    /// segment's frame with BarHelper.ElementCsToSegmentCs.
    /// </summary>
    internal class InvMachiningGenerator : IMachiningGenerator
    {
        /// <summary>
        /// One shared instance is enough, since the class keeps no instance fields and everything
        /// it changes lives in the part document.
        /// </summary>
        internal static readonly InvMachiningGenerator Instance = new InvMachiningGenerator();

        /// <summary>
        /// Used by UpdatePosition as the smallest length change that still counts as a change.
        /// </summary>
        private const double _DirectionTolerance = 1e-6;

        /// <summary>
        /// Null when the owner, its platform object or its native definition is missing, or when
        /// that definition is not a part component definition.
        /// </summary>
        private static PartComponentDefinition Part(IBarPartSegment owner)
            => owner?.PlatformObject?.NativeDefinition() as PartComponentDefinition;

        #region Generate

        /// <summary>
        /// Cuts away everything beyond the cut plane with a large rectangle extruded from it;
        /// null when the part is missing or the cut cannot be built.
        /// </summary>
        public object GenerateCutPlane(IBarPartSegment owner, PartCutPlaneImpl.CalculationParams calculationParams)
        {
            // Both a part and a cut plane are required; otherwise no host object is touched.
            var componentDefinition = Part(owner);
            if (componentDefinition == null || calculationParams?.CutPlane == null)
                return null;

            // Any exception from the host calls below ends in null, the same as a missing part.
            try
            {
                // Builds an orthogonal frame on the cut plane. For example, normal z=(0,0,1) and a
                // first x=(1,0,0) give y = x × z = (0,-1,0), and then x = z × y = (1,0,0) again.
                // Recomputing x keeps the frame square even when the first x is not exactly
                // perpendicular to z.
                var z = calculationParams.CutPlane.Normal.AsUnitVector();
                var x = calculationParams.CutPlane.RootPoint.VectorTo(calculationParams.CutPlane.PointOnPlane()).AsUnitVector();
                var y = x.VectorProduct(z);
                x = z.VectorProduct(y);
                // The sketch plane sits at BasePoint with y and x as its in-plane directions, so
                // its normal follows the cut plane's normal.
                var localPlane = ComponentHelper.CreatePlane(componentDefinition.WorkPlanes, calculationParams.BasePoint, y, x, null, true);
                var app = componentDefinition.Application as global::Inventor.Application;
                var sk = componentDefinition.Sketches.Add(localPlane);
                // The sketch stays hidden and defers updates while the rectangle and profile are
                // added.
                sk.Visible = false;
                sk.DeferUpdates = true;
                // k serves both as the rectangle's half size (a 20000 by 20000 square) and as the
                // extrusion distance, so the cut covers any realistic bar.
                var k = 10000;
                sk.SketchLines.AddAsTwoPointRectangle(app.TransientGeometry.CreatePoint2d(-k, -k), app.TransientGeometry.CreatePoint2d(k, k));
                var prof = sk.Profiles.AddForSolid();
                // The cut extends only in the positive direction of the sketch plane, so material
                // on one side of the cut plane is removed.
                var feat = componentDefinition.Features.ExtrudeFeatures.AddByDistanceExtent(prof, k, PartFeatureExtentDirectionEnum.kPositiveExtentDirection, PartFeatureOperationEnum.kCutOperation);
                // The factory lets the extrusion take part and names the wrapping client feature
                // for the cut plane.
                return CutPlaneFeature.Factory.Create(feat);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Without a latch bar the notch is cut through a separate new body and a combine feature;
        /// with a latch bar an extrude cut is used directly.
        /// </summary>
        public object GenerateNotch(IBarPartSegment owner, NotchImpl.CalculationParams calcParams)
        {
            var componentDefinition = Part(owner);
            if (componentDefinition == null || calcParams == null)
                return null;

            // Only the notch plane uses the owner part matrix alone; the end plane below combines
            // it with the bar definition group matrix.
            var ownerPartMtx = calcParams.OwnerPartMtx;
            var notchPlane = ComponentHelper.CreatePlane(
                componentDefinition.WorkPlanes,
                calcParams.NotchBasePoint,
                calcParams.NotchXDirection,
                calcParams.LatchNormal,
                ownerPartMtx,
                true);

            // Whether a latch bar is present decides the mode for every contour: a direct cut, or
            // a new body followed by a combine cut.
            var withLatchBar = calcParams.LatchBarID != null;
            // Only one of these two lists is filled in a call, and it goes to the matching
            // overload of NotchFeature.Factory.Create.
            var extrudeCuts = new List<Tuple<PlanarSketch, ExtrudeFeature>>();
            var combines = new List<Tuple<ExtrudeFeature, CombineFeature>>();
            foreach (var contourParam in calcParams.Contours)
            {
                // Inactive contours get no sketch and no feature.
                if (!contourParam.IsActive)
                    continue;

                // Each active contour gets its own hidden sketch on the shared notch plane.
                var planarSketch = componentDefinition.Sketches.Add(notchPlane);
                planarSketch.Visible = false;
                planarSketch.DeferUpdates = true;
                // The extrude axis is perpendicular to both extrude directions.
                var extrudeDirection = calcParams.ExtrudeXdir.VectorProduct(calcParams.ExtrudeYdir);
                SketchBlockHelper.ReadRegion(planarSketch.SketchLines, planarSketch.SketchArcs, contourParam.Geometry, Color.Empty);

                // The extrude axis from X x Y is flipped to point along the notch direction, so
                // the axis gap is measured toward the notch.
                if (extrudeDirection.ScalarProduct(calcParams.NotchDir) < 0)
                    extrudeDirection.Negate();

                // The end plane's origin is the notch base point moved along the extrude axis by
                // the contour's axis gap in centimetres. For example, a 5 mm gap moves it 0.5.
                var endPos = calcParams.NotchBasePoint.Moved(extrudeDirection * contourParam.AxisGapNotch.ToCentimeter().Value);
                // The end plane is oriented by the extrude directions in the bar definition
                // group's frame, which is itself taken through the owner part matrix.
                var planeEnd = ComponentHelper.CreatePlane(
                    componentDefinition.WorkPlanes,
                    endPos,
                    calcParams.ExtrudeXdir,
                    calcParams.ExtrudeYdir,
                    calcParams.BarDefGroupMtx.Transformed(ownerPartMtx),
                    true);

                var profile = planarSketch.Profiles.AddForSolid();
                // The extent direction is positive when the notch plane normal and the extrude
                // axis, both in the part's frame, point the same way; otherwise it is negative.
                var direction = GeometryFactory.Create(notchPlane.Plane.Normal).ScalarProduct(extrudeDirection.Transformed(calcParams.BarDefGroupMtx.Transformed(ownerPartMtx))) > 0
                    ? PartFeatureExtentDirectionEnum.kPositiveExtentDirection
                    : PartFeatureExtentDirectionEnum.kNegativeExtentDirection;

                var definition = componentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(profile,
                    withLatchBar ? PartFeatureOperationEnum.kCutOperation : PartFeatureOperationEnum.kNewBodyOperation);
                // The profile extrudes for the notch length, measured from the end plane.
                definition.SetDistanceFromFaceExtent(planeEnd, true, direction, calcParams.Length.ToCentimeter().Value, true, 1e-05);
                var extrudeFeature = componentDefinition.Features.ExtrudeFeatures.Add(definition);
                if (withLatchBar)
                {
                    extrudeCuts.Add(Tuple.Create(planarSketch, extrudeFeature));
                }
                else
                {
                    // The new body becomes the tool of a cut on the part's first surface body;
                    // host collections start at index 1.
                    var combineBodies = (componentDefinition.Application as global::Inventor.Application).TransientObjects.CreateObjectCollection();
                    combineBodies.Add(extrudeFeature.SurfaceBody);
                    var combineFeature = componentDefinition.Features.CombineFeatures.Add(componentDefinition.SurfaceBodies[1], combineBodies, PartFeatureOperationEnum.kCutOperation, false);
                    combines.Add(Tuple.Create(extrudeFeature, combineFeature));
                }
            }

            // When no contour is active, the list handed to the factory is empty.
            return withLatchBar ? NotchFeature.Factory.Create(extrudeCuts) : NotchFeature.Factory.Create(combines);
        }

        /// <summary>
        /// Joins one extrusion per active contour: the bar profile cut by the notch contour,
        /// extruded from the latch length to the contour's axis gap on the notch bar.
        /// </summary>
        public object GenerateLatch(IBarPartSegment owner, LatchImpl.CalculationParams calcParams)
        {
            var compDef = Part(owner);
            if (compDef == null || calcParams == null)
                return null;

            // The bar profile in the segment frame is what gets clipped by each notch contour
            // below.
            var barProfile = GetMaterialProfile(owner);
            var contours = calcParams.Contours.ToList();
            Matrix3D ownerPartMtx = calcParams.OwnerPartMtx;
            var latchAxNorm = calcParams.LatchAxNorm;

            // All contour sketches share this plane. It lies 1000 back from the latch base along
            // the latch direction, so it is behind both extrusion limits and only supplies the
            // profile.
            WorkPlane workPlaneLatch = compDef.WorkPlanes.CreatePlane(calcParams.LatchBasePoint.Moved(calcParams.LatchDir * -1000), calcParams.LatchAxDir.VectorProduct(latchAxNorm), latchAxNorm, ownerPartMtx, true);
            // The notch-side direction is flipped to point along the latch direction, so
            // AxisGapLatch is measured toward the latch side.
            var notchStartForLatchSide = calcParams.NotchAxDir.VectorProduct(calcParams.NotchAxNorm);
            if (notchStartForLatchSide.ScalarProduct(calcParams.LatchDir) < 0)
                notchStartForLatchSide.Negate();

            var resList = new List<ExtrudeFeature>();
            for (int idx = 0; idx < contours.Count; idx++)
            {
                var of = contours[idx];
                if (!of.IsActive)
                    continue;

                // Contours and notch contours share the same index. An empty intersection means
                // this contour does not touch the bar profile and is skipped.
                var vertices = NotchCalculator.Intersection(barProfile, owner.GetNotchContour(idx));
                if (vertices == null || vertices.Count == 0)
                    continue;

                // The start limit of this contour's extrusion is the latch base moved LatchLen
                // along the latch direction.
                var plane2global = compDef.WorkPlanes.CreatePlane(calcParams.LatchBasePoint.Moved(calcParams.LatchDir * calcParams.LatchLen), calcParams.LatchAxDir.VectorProduct(latchAxNorm), latchAxNorm, ownerPartMtx, true);
                var sketch = compDef.Sketches.Add(workPlaneLatch, false);
                sketch.Visible = false;
                sketch.DeferUpdates = true;
                SketchBlockHelper.ImportProfiles(sketch.SketchLines, sketch.SketchArcs, vertices, null);

                Profile profile = sketch.Profiles.AddForSolid(true);
                // The end limit is the latch base moved AxisGapLatch, in centimetres, along the
                // notch-side direction, and it is oriented by the notch axes in the group frame.
                WorkPlane workPlaneNotch = compDef.WorkPlanes.CreatePlane(calcParams.LatchBasePoint.Moved(notchStartForLatchSide * of.AxisGapLatch.ToCentimeter().Value),
                    calcParams.NotchAxDir, calcParams.NotchAxNorm, calcParams.BarDefGroupMtx.Transformed(ownerPartMtx), true);

                // The joined body spans from the start plane to the notch plane, whatever the
                // distance to the sketch plane.
                var extrDef = compDef.Features.ExtrudeFeatures.CreateExtrudeDefinition(profile, PartFeatureOperationEnum.kJoinOperation);
                extrDef.SetFromToExtent(plane2global, true, workPlaneNotch, true);
                resList.Add(compDef.Features.ExtrudeFeatures.Add(extrDef));
            }

            // The list holds one extrusion per active contour that met the bar profile, and it may
            // be empty.
            return LatchFeature.Factory.Create(resList);
        }

        /// <summary>
        /// The segment's profile placed in the segment's local frame.
        /// </summary>
        private static MaterialProfile GetMaterialProfile(IBarPartSegment owner)
        {
            // Falls back to the first profile when the platform object is not a bar part segment
            // platform object.
            var profileIndex = (owner.PlatformObject as IBarPartSegmentPlatformObject)?.ProfileIndex ?? 0;
            // Only an index past the end is checked here.
            if (profileIndex >= owner.Definition.Profiles.Count)
                throw new Exception("Wrong definition or ProfileIndex");
            var result = owner.Definition.Profiles[profileIndex].Copy();
            result.Transform(owner.GetLocalTransformation());
            return result;
        }

        /// <summary>
        /// One cut per plane: the plane through its three points, turned toward the cut end, cuts
        /// the part with a large rectangle extruded against its normal.
        /// </summary>
        public object GenerateMiterCut(IBarPartSegment owner, MiterCutImpl.CalculationParams calculationParams, CutPlaneData geometryData, AxisPointType position)
        {
            var componentDefinition = Part(owner);
            // The border bar is looked up among the bars of the owner's parent by its ID; a break
            // anywhere in the chain gives null.
            var borderBar = owner?.Bar?.Parent?.GetBar(calculationParams.BorderBarId);
            if (componentDefinition == null || borderBar == null || geometryData?.Planes == null || geometryData.Planes.Count == 0)
                return null;

            // At most two planes are supported.
            if (geometryData.Planes.Count > 2)
                throw new Exception("invalid number of cut planes");

            // All three points of each plane are taken from the element frame into the segment
            // frame before work points are built.
            var elementToSegment = BarHelper.ElementCsToSegmentCs(owner);
            ExtrudeFeature ef0 = null;
            ExtrudeFeature ef1 = null;
            // Each plane is given by three points. The first plane's extrusion goes to ef0 and the
            // second's to ef1, which is why the count is capped at two.
            foreach (var (p0, p1, p2) in geometryData.Planes)
            {
                var wp0 = CreatePoint(componentDefinition, p0.Transformed(elementToSegment));
                var wp = CreatePlane(componentDefinition, wp0, p1.Transformed(elementToSegment), p2.Transformed(elementToSegment));
                // The plane normal is turned toward the bar end being cut: +Z at the end, -Z at
                // the start; the extrusion then cuts along the negative side.
                var posR = new UnitVector3D(0, 0, 1);
                if (position == AxisPointType.Start)
                    posR = posR.Negated();
                // For example, at the start posR is (0,0,-1). A plane normal of (0,0,1) gives a
                // product of -1, so the plane is flipped to face -Z.
                if (posR.ScalarProduct(GeometryFactory.Create(wp.Plane.Normal)) < 0)
                    wp.FlipNormal();

                PlanarSketch sk = componentDefinition.Sketches.Add(wp);
                sk.Visible = false;
                sk.DeferUpdates = true;
                TransientGeometry gm = (sk.Application as global::Inventor.Application).TransientGeometry;
                // A 2000 by 2000 rectangle covers the whole plane section of the bar.
                sk.SketchLines.AddAsTwoPointRectangle(gm.CreatePoint2d(-1000, -1000), gm.CreatePoint2d(1000, 1000));
                Profile pr = sk.Profiles.AddForSolid();
                ExtrudeDefinition exDef = componentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(pr, PartFeatureOperationEnum.kCutOperation);
                // Four times the border bar's route length, extruded against the turned normal,
                // makes the cut reach through the bar.
                exDef.SetDistanceExtent(borderBar.Route.Length * 4, PartFeatureExtentDirectionEnum.kNegativeExtentDirection);
                var ef = componentDefinition.Features.ExtrudeFeatures.Add(exDef);
                if (ef0 == null)
                    ef0 = ef;
                else
                    ef1 = ef;
            }

            // With one plane, ef1 stays null. The tag lets ReadFeatures return the feature as a
            // miter cut.
            return MarkType(CutFeature.Factory.Create(ef0, ef1), MachiningFactory.FeatureType.MiterCut);
        }

        /// <summary>
        /// The cut region is sketched on the plane through the routes' crossing point, its sketch
        /// Y axis along the cut bar's normal, and extruded symmetrically.
        /// </summary>
        public object GenerateJointCut(IBarPartSegment owner, JointCutImpl.CalculationParams calculationParams, CutLineData geometryData, AxisPointType position)
        {
            var componentDefinition = Part(owner);
            var cutBar = owner?.Bar?.Parent?.GetBar(calculationParams.BorderBarId);
            if (componentDefinition == null || cutBar == null || geometryData?.CutLine == null || geometryData.CutLine.Count == 0)
                return null;

            // This value is used both to close the cut line into a region and as the symmetric
            // extrusion distance.
            var size = cutBar.Route.Length * 4;
            // A vertical weld keeps its closed outline; every other kind stores the open cut line,
            // which is closed here.
            var kind = calculationParams.CutParams.Kind;
            MaterialRegion cutRegion;
            if (kind == BarCutKind.WELD_VERTICAL || kind == BarCutKind.MY_CUT_OTHER)
            {
                var outlines = new MaterialProfile(geometryData.CutLine.ToList());
                // A closed outline is used only when it forms exactly one valid region; anything
                // else yields no cut.
                cutRegion = outlines.Regions.Count == 1 && outlines.Regions.First().Valid ? outlines.Regions.First() : null;
            }
            else
            {
                // The open cut line is closed using both routes and the size.
                cutRegion = geometryData.GetRegion(owner.Route, cutBar.Route, size);
            }

            if (cutRegion == null)
                return null;

            var elementToSegment = BarHelper.ElementCsToSegmentCs(owner);
            // The crossing point, plane normal and sketch axis direction are returned already in
            // the segment frame.
            var (cutPoint, planeNormal, axisDirection) = geometryData.GetCutPlane(owner, cutBar, elementToSegment);

            var wp0 = CreatePoint(componentDefinition, cutPoint);
            // The two-point plane overload turns the normal toward cutPoint + planeNormal.
            var wp = CreatePlane(componentDefinition, wp0, cutPoint.Moved(planeNormal.AsVector()));

            PlanarSketch sk = componentDefinition.Sketches.Add(wp);
            sk.Visible = false;
            sk.DeferUpdates = true;
            // The sketch axis is tied to the cut bar's normal so the cut region is placed in the
            // same orientation as it was calculated.
            WorkAxis axis = componentDefinition.WorkAxes.AddFixed(GeometryFactory.Create(cutPoint), GeometryFactory.Create(axisDirection), true);
            // With AxisIsX false, the fixed axis becomes the sketch's Y axis in its natural
            // direction.
            sk.AxisEntity = axis;
            sk.AxisIsX = false;
            sk.NaturalAxisDirection = true;
            SketchBlockHelper.ReadRegion(sk.SketchLines, sk.SketchArcs, cutRegion, Color.Empty);

            Profile pr = sk.Profiles.AddForSolid();
            ExtrudeDefinition exDef = componentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(pr, PartFeatureOperationEnum.kCutOperation);
            // The cut extends to both sides of the sketch plane.
            exDef.SetDistanceExtent(size, PartFeatureExtentDirectionEnum.kSymmetricExtentDirection);
            var ef0 = componentDefinition.Features.ExtrudeFeatures.Add(exDef);

            return MarkType(CutFeature.Factory.Create(ef0, null), MachiningFactory.FeatureType.JointCut);
        }

        /// <summary>
        /// Cut features are tagged with the machining type the model reads them back as.
        /// </summary>
        private static ClientFeature MarkType(ClientFeature feature, MachiningFactory.FeatureType type)
        {
            // ReadFeatures reads with false and skips features that have no data, so this tag is
            // what makes a cut feature appear there. Null passes through untouched.
            feature?.GetGenData(true).Set("Type", type);
            return feature;
        }

        private static WorkPoint CreatePoint(PartComponentDefinition componentDefinition, Point3D p0)
            => componentDefinition.WorkPoints.AddFixed(GeometryFactory.Create(p0), true);

        /// <summary>
        /// The plane through the point normal to the direction toward the second point.
        /// </summary>
        private static WorkPlane CreatePlane(PartComponentDefinition componentDefinition, WorkPoint wp0, Point3D p1)
        {
            // The plane is built normal to the axis from wp0 to p1, passing through wp0.
            WorkPoint wp1 = componentDefinition.WorkPoints.AddFixed(GeometryFactory.Create(p1), true);
            WorkAxis wa = componentDefinition.WorkAxes.AddByTwoPoints(wp0, wp1, true);
            WorkPlane wPlane = componentDefinition.WorkPlanes.AddByNormalToCurve(wa, wp0, true);
            // The host picks the plane's normal sense, so it is checked against wp0 → p1 and
            // flipped when opposite. For example, p1 directly above wp0 forces a +Z normal.
            if (GeometryFactory.Create(wp0.Point).VectorTo(p1).AsUnitVector().ScalarProduct(GeometryFactory.Create(wPlane.Plane.Normal)) < 0)
                wPlane.FlipNormal();

            return wPlane;
        }

        /// <summary>
        /// The host fixes the normal's sense from the three points; GenerateMiterCut turns it
        /// afterwards.
        /// </summary>
        private static WorkPlane CreatePlane(PartComponentDefinition componentDefinition, WorkPoint wp0, Point3D p1, Point3D p2)
        {
            WorkPoint wp1 = componentDefinition.WorkPoints.AddFixed(GeometryFactory.Create(p1), true);
            WorkPoint wp2 = componentDefinition.WorkPoints.AddFixed(GeometryFactory.Create(p2), true);
            return componentDefinition.WorkPlanes.AddByThreePoints(wp0, wp1, wp2, true);
        }

        #endregion

        #region Update position

        /// <summary>
        /// Without previous parameters the applied length is 0, so the whole route length counts as
        /// the shift.
        /// </summary>
        public UpdateStatus UpdatePosition(IBarPartSegment owner, object nativeObject, MiterCutImpl.CalculationParams previousParams, AxisPointType position)
            => UpdatePosition(owner, nativeObject, previousParams?.OwnerLength ?? 0.0, previousParams?.BorderBarId, position);

        public UpdateStatus UpdatePosition(IBarPartSegment owner, object nativeObject, JointCutImpl.CalculationParams previousParams, AxisPointType position)
            => UpdatePosition(owner, nativeObject, previousParams?.OwnerLength ?? 0.0, previousParams?.BorderBarId, position);

        /// <summary>
        /// Only a cut at the end moves, and only when the owner's length changed since the cut was
        /// made: its extrusions shift along local -Z by the change. Extrusions of another extent
        /// type cannot be shifted.
        /// </summary>
        private static UpdateStatus UpdatePosition(IBarPartSegment owner, object nativeObject, double appliedLength, BarID borderBarId, AxisPointType position)
        {
            // Start cuts never move, since a length change only moves the end.
            if (position != AxisPointType.End)
                return UpdateStatus.NotRequired;

            // For example, a cut made at length 1200 on a route now 1250 gives a shift of 50, and
            // the drive vector becomes (0,0,-50).
            double shiftLength = owner.Route.Length - appliedLength;
            if (Math.Abs(shiftLength) < _DirectionTolerance)
                return UpdateStatus.NotRequired;

            // When the border bar is gone, the cut is left where it is.
            if (owner.Bar.Parent.GetBar(borderBarId) == null)
                return UpdateStatus.NotRequired;

            Vector drive = GeometryFactory.Create(new UnitVector3D(0, 0, -1) * shiftLength);

            // Collects every extrusion inside the client features, whether the native object is
            // one feature or a list of them.
            var extrudes = Features(nativeObject)
                .SelectMany(feature => feature.Definition.ClientFeatureElements.OfType<ClientFeatureElement>())
                .Select(element => element.Element)
                .OfType<ExtrudeFeature>()
                .ToList();

            // The extent type of all extrusions is checked before any is moved, so a failure
            // leaves every cut in place.
            if (extrudes.Any(f => f.Definition.ExtentType != PartFeatureExtentEnum.kDistanceExtent))
                return UpdateStatus.Failed;

            foreach (ExtrudeFeature extrude in extrudes)
                Move(extrude, drive);

            return UpdateStatus.Success;
        }

        private static void Move(ExtrudeFeature extrude, Vector offset)
        {
            // Moves the sketch's plane and its sketch axis; profiles not on a planar sketch are
            // left as they are.
            if (extrude.Definition.Profile.Parent is PlanarSketch sketch)
            {
                if (sketch.PlanarEntity is WorkPlane wp)
                    Move(wp, offset);
                if (sketch.AxisEntity is WorkAxis wa)
                    Move(wa, offset);
            }
        }

        private static void Move(WorkPlane workPlane, Vector offset)
        {
            // When an axis drives the plane, its points are moved only through the axis. In the
            // two-point plane, wp0 drives both the plane and the axis, so this keeps it from being
            // moved twice. The three-point plane has no axis, so each of its points moves once.
            bool moveChild = workPlane.DrivenBy.OfType<WorkAxis>().Any();
            foreach (object item in workPlane.DrivenBy)
            {
                if (item is WorkPoint point)
                {
                    if (!moveChild)
                        Move(point, offset);
                }
                else if (item is WorkAxis axis)
                {
                    Move(axis, offset);
                }
                else
                {
                    // Only work points and work axes drive these planes.
                    throw new NotSupportedException();
                }
            }
        }

        private static void Move(WorkAxis axis, Vector offset)
        {
            // An axis built from entities is moved through its driving work points, and any other
            // kind of entity is ignored.
            if (axis.DrivenBy.Count > 0)
            {
                foreach (object item in axis.DrivenBy)
                {
                    if (item is WorkPoint point)
                        Move(point, offset);
                }
            }
            else
            {
                // A fixed axis, such as the joint cut's sketch axis, keeps its direction and gets
                // its root point translated.
                global::Inventor.Line line = axis.Line;
                global::Inventor.Point point = line.RootPoint.Copy();
                point.TranslateBy(offset);
                axis.SetFixed(point, line.Direction);
            }
        }

        private static void Move(WorkPoint point, Vector offset)
        {
            // The point is translated and then fixed at its new position, which updates every
            // plane and axis it drives.
            global::Inventor.Point pnt = point.Point.Copy();
            pnt.TranslateBy(offset);
            point.SetFixed(pnt);
        }

        #endregion

        #region Data

        /// <summary>
        /// A native object is one client feature or a list of them.
        /// </summary>
        private static IEnumerable<ClientFeature> Features(object obj)
        {
            // A list may hold other objects, which are dropped; any other type gives nothing.
            if (obj is ClientFeature feature)
                return new[] { feature };
            if (obj is IEnumerable<object> objects)
                return objects.OfType<ClientFeature>();
            return Enumerable.Empty<ClientFeature>();
        }

        /// <summary>
        /// Only a single client feature yields data here; a list of them gives null.
        /// </summary>
        public IGenData GetGenData(IBarPartSegment owner, object obj)
            => (obj as ClientFeature)?.GetGenData(true);

        /// <summary>
        /// Delete errors are ignored, so a feature that cannot be removed does not stop the rest.
        /// </summary>
        public void Clear(object obj)
        {
            // The features are listed before deleting, so removals do not change the sequence
            // being walked.
            foreach (var feature in Features(obj).ToList())
            {
                try
                {
                    feature.Delete(false, false, false);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The part's client features come in one list in browser order, so no older layout is
        /// read.
        /// </summary>
        public List<List<Tuple<IGenData, object>>> ReadFeatures_old(IBarPartSegment segment) => null;

        /// <summary>
        /// Every client feature of the part that carries machining data, in browser order; null
        /// without a part.
        /// </summary>
        public List<Tuple<IGenData, object>> ReadFeatures(IBarPartSegment segment)
        {
            // Without a part there is nothing to read.
            var part = Part(segment);
            if (part == null)
                return null;

            var result = new List<Tuple<IGenData, object>>();
            // Client features are visited in the order of the part's collection.
            foreach (ClientFeature feature in part.Features.ClientFeatures)
            {
                // With false, features without machining data give null and are left out.
                var genData = feature.GetGenData(false);
                if (genData != null)
                    result.Add(Tuple.Create(genData, (object)feature));
            }
            return result;
        }

        #endregion
    }
}
