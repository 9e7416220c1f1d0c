/*
 * Works out where structural breaks should shorten the drawing view of one bar segment, and places
 * them on that view. CalculateRawBreakPositions first asks SegmentIsTooSmallForBreaks whether the
 * scaled segment fits without breaks. If it does not, CalculateBreakOperationPositions gathers
 * feature ranges along the segment line from feature boxes and edges and from the edges of a
 * copied body, and hands them to BreakCalculator. The gathering passes share startPoint and
 * endPoint by ref and may move them, so they settle before BreakCalculator.CalculateBreak reads
 * them. TransformBreakPositionsIntoBaseViewCoordinateSystem then maps the resulting world ranges
 * to X positions on the view, and SetBreakOperationsOnBaseView turns each point pair into a break
 * operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Algorithms.ManufacturingDrawing;
using PRIBEREN.Model;
using Inventor;
using PRIBEREN.NetMath;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.Tagging;

namespace Model.Impl.Inventor
{
    public static partial class ManufacturingDrawingBreaks
    {
        /// <summary>
        /// Reads the length unit from the drawing document, not from a part. Returns true only when
        /// both the unit string and the application's display version equal the two literals below;
        /// any other combination returns false.
        /// </summary>
        public static bool SuppressBreaks(in Application inventorApp, in DrawingDocument _Doc)
        {
            var unitsOfMeasure = _Doc.UnitsOfMeasure;
            UnitsTypeEnum currentLenth = unitsOfMeasure.LengthUnits;
            string currentLengthUnit = unitsOfMeasure.GetStringFromType(currentLenth);
            string inventorVersion = inventorApp.SoftwareVersion.DisplayVersion;
            if(currentLengthUnit == "zoll" && inventorVersion == "2023")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The null checks run in a fixed order: both null means unchanged, and exactly one null
        /// means changed. After them both lists are non-null, so the Count access is safe. Ranges
        /// are compared by index with exact double inequality, so order matters. The same ranges in
        /// a different order count as a change, and so does a difference in the last bit, e.g. 5.0
        /// against 5.0000001.
        /// </summary>
        public static bool FeaturesChanged(
            in List<PossibleBreakRange> appliedPossibleBreaks,
            in List<PossibleBreakRange> recalculatedPossibleBreaks)
        {
            if (appliedPossibleBreaks == null && recalculatedPossibleBreaks == null)
            {
                return false;
            }
            if (appliedPossibleBreaks == null && recalculatedPossibleBreaks != null
                || appliedPossibleBreaks != null && recalculatedPossibleBreaks == null)
            {
                return true;
            }

            if (appliedPossibleBreaks.Count != recalculatedPossibleBreaks.Count)
            {
                return true;
            }

            // Only the two distances are compared, so ranges that differ in other members but
            // share both distances count as unchanged.
            for (int i = 0; i < appliedPossibleBreaks.Count; i++)
            {

                if (appliedPossibleBreaks[i].DistanceStartPointToMin != recalculatedPossibleBreaks[i].DistanceStartPointToMin
                    || appliedPossibleBreaks[i].DistanceStartPointToMax != recalculatedPossibleBreaks[i].DistanceStartPointToMax)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True means the bar is drawn at full length. The scaling comes from the helper with zero
        /// buffers and a floor argument of 0.7. The scaled cut length is then tested against 35% of
        /// the sheet width. Example: cut length 100 cm and scaling 0.2 give 20; a sheet width of 60
        /// allows 21, so no breaks are made.
        /// </summary>
        public static bool SegmentIsTooSmallForBreaks(in double cutLengthInCM, in double sheetWidth, in double sheetHeight, in double barBBWidth, in double barBBHeight, in double textBlockHeight)
        {
            // Zero buffers mean only the sheet, the bar's bounding box and the text block height
            // feed into the scaling.
            double BufferHeight = 0.0;
            double BufferWidth = 0.0;
            const double MinimumScaling = 0.7;
            double effectiveBaseScaling = ManufacturingDrawingHelpers.CalculateBaseScaling(
                                                                                        in cutLengthInCM,
                                                                                        in BufferWidth,
                                                                                        in BufferHeight,
                                                                                        in sheetWidth, 
                                                                                        in sheetHeight,
                                                                                        in barBBWidth,
                                                                                        in barBBHeight,
                                                                                        in textBlockHeight,
                                                                                        MinimumScaling);
            if (effectiveBaseScaling * cutLengthInCM <= 0.35 * sheetWidth)
            {
                //Just print the whole length without breaking as otherwise we risk rendering graphics outside the sheet
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns the total world length removed by the breaks, the drawing space their gaps need,
        /// and any scaling override from filtering. startPoint and endPoint may be moved by the
        /// feature search and by filtering, and the caller sees the new values. possibleBreaks is
        /// null when the segment is too small.
        /// </summary>
        public static BreakCreationParameters CalculateRawBreakPositions(in IBarPartSegment segment, in UnitVector3D direction, in double cutLengthInCM, in double RelativeBufferSliceAroundFeature, in double minimumRelativeGapLength, in double sheetWidth, in double sheetHeight, in double barBBWidth, in double barBBHeight, in double textBlockHeight, in double gapInCm, ref Point3D startPoint, ref Point3D endPoint, out List<PossibleBreakRange> possibleBreaks)
        {
            if(SegmentIsTooSmallForBreaks(in cutLengthInCM, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight))
            {
                possibleBreaks = null; //No breaks at all!
                // All-zero parameters with UseBreakScaling false tell the caller that nothing is
                // to be broken.
                return new BreakCreationParameters(0.0, 0.0, false, 0.0);
            }
            CalculateBreakOperationPositions(in segment, in direction, in cutLengthInCM, in RelativeBufferSliceAroundFeature, ref startPoint, ref endPoint, out possibleBreaks);

            // The default of no override with scaling 0 is what gets returned when no range was
            // found to filter.
            BreakCalculator.ScalingOverride scalingOverride = new BreakCalculator.ScalingOverride(false, 0.0);
            if (possibleBreaks != null && possibleBreaks.Count >= 1)
            {
                scalingOverride = BreakCalculator.FilterBreakOperationPositions(ref startPoint, ref endPoint, in cutLengthInCM, in sheetWidth, in sheetHeight, in barBBWidth, in barBBHeight, in textBlockHeight, in minimumRelativeGapLength, in gapInCm, ref possibleBreaks);
            }

            // These small non-zero defaults are returned whenever the list is null or was emptied
            // by filtering.
            double breakLengthInCm = 0.000001;
            double requiredSpace = 0.01;
            if (possibleBreaks != null && possibleBreaks.Count >= 1)
            {
                //Compute the occurring length in world space
                breakLengthInCm = possibleBreaks.Sum(breakRange => breakRange.BreakLenght);
                // BreakLenght is summed in world centimetres, while the gap space does not depend
                // on scaling. Example: three breaks with a 0.5 cm gap need 1.5 cm on the sheet.
                requiredSpace = possibleBreaks.Count * gapInCm; //Space on Drawing (regardless of scaling) needed by the breaks
            }

            return new BreakCreationParameters(breakLengthInCm, requiredSpace, scalingOverride.UseBreakScaling, scalingOverride.BreakScaling);
        }

        /// <summary>
        /// Adds one horizontal break in structural style per point pair, in list order, with break
        /// height 5, the given gap and the two fixed trailing arguments. An empty list adds
        /// nothing. The pairs are expected in view coordinates, e.g. the iterativeBreakpoints from
        /// TransformBreakPositionsIntoBaseViewCoordinateSystem.
        /// </summary>
        public static void SetBreakOperationsOnBaseView(DrawingView baseView, in double GapInCm, in List<MinMaxPoints> iterativeBreakpoints)
        {
            foreach (var breakpoint in iterativeBreakpoints)
            {
                Point2d pointOne = GeometryFactory.Create(breakpoint.Min.ToPoint2D());
                Point2d pointTwo = GeometryFactory.Create(breakpoint.Max.ToPoint2D());
                int breakHeight = 5;
                double breakGap = GapInCm;
                baseView.BreakOperations.Add(BreakOrientationEnum.kHorizontalBreakOrientation, 
                                            pointOne,
                                            pointTwo, 
                                            BreakStyleEnum.kStructuralBreakStyle, 
                                            breakHeight, 
                                            breakGap, 
                                            1, 
                                            false);
            }
        }

        /// <summary>
        /// Both outputs start empty and get one entry per range, in range order.
        /// iterativeBreakpoints hold each range on the unbroken view, shifted right by half of the
        /// running offset. resultBreakPointsOnView hold each final gap after shortening, and every
        /// later break moves the earlier entries left. All points sit at the view centre's Y with Z
        /// 0.
        /// </summary>
        public static void TransformBreakPositionsIntoBaseViewCoordinateSystem(in Camera baseViewCAM,
            in Point2d baseViewCenter,
            in double baseViewWidth,
            in double GapInCm,
            in List<PossibleBreakRange> possibleBreakRanges,
            in UnitVector3D segmentDirection,
            in double segmentLength,
            out List<MinMaxPoints> resultBreakPointsOnView,
            out List<MinMaxPoints> iterativeBreakpoints)
        {
            resultBreakPointsOnView = new List<MinMaxPoints>(); //We will return the breakpoints in 3d, in the coordinate system of the base view
            iterativeBreakpoints = new List<MinMaxPoints>(); //For abbreviating the non-changed end in segments that have breaks.

            //Test, if the pattern is reflected toward the camera or not, so that we can correctly transform it into the base view's coordinate system
            bool directionOfProjectedSegmentReflected = false;
            // Camera target minus eye gives the viewing direction. Its cross product with the up
            // vector gives the view's horizontal axis in world space. A negative dot product with
            // the segment direction means the segment runs right to left on the view.
            Vector3D target = new Vector3D(baseViewCAM.Target.X, baseViewCAM.Target.Y, baseViewCAM.Target.Z);
            Vector3D eye = new Vector3D(baseViewCAM.Eye.X, baseViewCAM.Eye.Y, baseViewCAM.Eye.Z);
            Vector3D cameraDirection = (target - eye).Normalized(); //of course, this corresponds as well to the direction of the base View in world space
            Vector3D baseViewBitangent = new Vector3D(baseViewCAM.UpVector.X, baseViewCAM.UpVector.Y, baseViewCAM.UpVector.Z);
            Vector3D baseViewTangent = cameraDirection.VectorProduct(baseViewBitangent);
            if (baseViewTangent.ScalarProduct(segmentDirection.AsVector()) < 0)
            {
                directionOfProjectedSegmentReflected = true;
            }

            double WindowOffset = 0.00001;

            foreach (var possibleBreakRange in possibleBreakRanges)
            {
                //First, determine the position of the break on the view
                double distanceWorld_StartToMinRelative = possibleBreakRange.DistanceStartPointToMin / segmentLength;
                double distanceWorld_StartToMaxRelative = possibleBreakRange.DistanceStartPointToMax / segmentLength;
                // When reflected, relative positions are mirrored and min and max swap. Example:
                // 30..50 on a length of 100 becomes 0.5..0.7 instead of 0.3..0.5.
                if (directionOfProjectedSegmentReflected) //The Min-Value in Inventor-Screen Space corresponds to the Maximum in world space
                {
                    distanceWorld_StartToMinRelative = 1 - (possibleBreakRange.DistanceStartPointToMax / segmentLength);
                    distanceWorld_StartToMaxRelative = 1 - (possibleBreakRange.DistanceStartPointToMin / segmentLength);
                }

                // The left edge of the view is the centre X minus half the width. Example: centre
                // 20 and width 10 put relative 0.3 and 0.5 at 18 and 20.
                double distanceScreenspace_ToMin = (baseViewCenter.X - (baseViewWidth / 2.0)) + distanceWorld_StartToMinRelative * baseViewWidth;
                double distanceScreenspace_ToMax = (baseViewCenter.X - (baseViewWidth / 2.0)) + distanceWorld_StartToMaxRelative * baseViewWidth;

                //Convert the world space distances to screen space positions of the breaks
                distanceScreenspace_ToMin += WindowOffset / 2.0;
                // WindowOffset starts at 0.00001 and grows by each break's shortened length, so
                // later iterative points move right by half of all earlier shortening.
                distanceScreenspace_ToMax += WindowOffset / 2.0;
                //Distance from border of drawing : Left corner - position
                Point3D minBreakPointIterative = new Point3D(distanceScreenspace_ToMin, baseViewCenter.Y, 0.0);
                Point3D maxBreakPointIterative = new Point3D(distanceScreenspace_ToMax, baseViewCenter.Y, 0.0);

                iterativeBreakpoints.Add(new MinMaxPoints(minBreakPointIterative, maxBreakPointIterative));

                //Then, use the used scaling at the point of creating the break operations to determine the length that the breakoperations will occupy within the view coordinate system
                double GapInScreenspace = GapInCm;
                // The removed world length is scaled to view units by width over segment length,
                // and the drawn gap is subtracted. Example: BreakLenght 20, width 10, length 100
                // and gap 0.5 give 2 - 0.5 = 1.5.
                double breakLengthInScreenspace = possibleBreakRange.BreakLenght * (baseViewWidth / segmentLength) - GapInScreenspace;

                // The final gap starts half the shortened length past the min and spans exactly
                // the gap. Continuing the example, a min of 18 gives a gap from 18.75 to 19.25,
                // before the offset.
                double distanceScreenspace_ToMinFinal = distanceScreenspace_ToMin + (breakLengthInScreenspace / 2.0);
                double distanceScreenspace_ToMaxFinal = distanceScreenspace_ToMinFinal + GapInScreenspace;

                // Each new break shortens the view, and half of that goes to each side. So every
                // earlier result moves left by half of this break's shortened length, which makes
                // the first entries move the most.
                foreach (var resultbreaks in resultBreakPointsOnView)
                {
                    //Move all points left, so all prior breaks are within the base view
                    resultbreaks.Min.X -= breakLengthInScreenspace / 2.0;
                    resultbreaks.Max.X -= breakLengthInScreenspace / 2.0;
                }
                //Store raw points for later operations
                resultBreakPointsOnView.Add(new MinMaxPoints(new Point3D(distanceScreenspace_ToMinFinal, baseViewCenter.Y, 0.0), new Point3D(distanceScreenspace_ToMaxFinal, baseViewCenter.Y, 0.0)));
                WindowOffset += breakLengthInScreenspace;
            }
        }


        /// <summary>
        /// Gathers feature ranges on the segment line in two passes, then lets
        /// BreakCalculator.CalculateBreak turn them into possible breaks. The first pass reads part
        /// features and the second reads edges of copied bodies. The two lists built here are
        /// paired by index, so they must list the sub parts in the same order and with the same
        /// count.
        /// </summary>
        public static void CalculateBreakOperationPositions(in IBarPartSegment segment,
            in UnitVector3D direction, in double cutLengthInCM, in double RelativeBufferSliceAroundFeature,
            ref Point3D startPoint, ref Point3D endPoint, out List<PossibleBreakRange> possibleBreaks)
        {
            //Find the translation matrix of the whole part (or the assembly, in which the part is embedded).
            Application inventorApp = ComponentHelper.GetApplication(segment.Bar.Parent);
            // worldMatrix comes from the bar and worldTransformation from the segment. They are
            // passed on positionally, so the segment matrix is applied first and the bar matrix
            // second.
            Matrix worldMatrix = GeometryFactory.Create(segment.Bar.Transformation);
            Matrix worldTransformation = GeometryFactory.Create(segment.Transformation);

            //Calculate the ranges for the features in the profile
            var segmentPartDefinition = ComponentHelper.GetComponentOccurrence(segment);
            SurfaceBodies bodies = segmentPartDefinition.SurfaceBodies;
            List<ComponentOccurrence> allPartNames = new List<ComponentOccurrence>();
            // A single body means the occurrence itself is searched. Otherwise each sub occurrence
            // is searched, in SubOccurrences order.
            if (bodies.Count == 1)
            {
                allPartNames.Add(segmentPartDefinition);
            }
            else
            {
                //This is for segments which consist of multiple parts.
                foreach (ComponentOccurrence subPart in segmentPartDefinition.SubOccurrences)
                {
                    allPartNames.Add(subPart);
                }
            }

            List<MinMaxPoints> featureLinesLocalCoordinateSystem = new List<MinMaxPoints>();
            foreach (var partOccurrence in allPartNames)
            {
                FindSegmentFeatures(partOccurrence, worldTransformation, worldMatrix, in direction, in cutLengthInCM, ref startPoint, ref endPoint, featureLinesLocalCoordinateSystem);
            }

            //Now the remaining body
            var localOccurrence = ComponentHelper.GetNativeObjectOrProxy(segment);
            SurfaceBodies surfaceBodiesLocal = localOccurrence.SurfaceBodies;
            List<SurfaceBody> remainingSurfaceBodies = new List<SurfaceBody>();
            if (surfaceBodiesLocal.Count == 1)
            {
                // Inventor collections are 1-based, so index 1 is the first body. The bodies are
                // copied through TransientBRep, and the copies are what FindRemainingFeatures
                // reads edges from.
                remainingSurfaceBodies.Add(inventorApp.TransientBRep.Copy(surfaceBodiesLocal[1]));
            }
            else
            {
                foreach (ComponentOccurrence subPart in localOccurrence.SubOccurrences)
                {
                    remainingSurfaceBodies.Add(inventorApp.TransientBRep.Copy(subPart.SurfaceBodies[1]));
                }
            }

            // Runs after every FindSegmentFeatures call, so it sees the start and end points as
            // those calls left them.
            for (int index = 0; index < allPartNames.Count; index++)
            {
                FindRemainingFeatures(allPartNames[index], remainingSurfaceBodies[index], segment,
                    worldTransformation, worldMatrix, in direction, in cutLengthInCM,
                    ref startPoint, ref endPoint, featureLinesLocalCoordinateSystem);
            }

            //featureLinesLocalCoordinateSystem now contains min - max values of edges that denote features of the profile within their range.
            //Now create break operations using these ranges

            possibleBreaks = BreakCalculator.CalculateBreak(in featureLinesLocalCoordinateSystem, in startPoint, in endPoint, in direction, in cutLengthInCM, in RelativeBufferSliceAroundFeature);
        }

        /// <summary>
        /// First projects the first body's range box, transformed by the bar matrix only, onto the
        /// line and lets it correct startPoint and endPoint. Then for each feature with a range box
        /// it projects the box corners through both matrices. Features that pass the filter add
        /// ranges built from their face edges.
        /// </summary>
        private static void FindSegmentFeatures(ComponentOccurrence occurence,
            in Matrix localTransformation,
            in Matrix worldTransFormation,
            in UnitVector3D direction,
            in double cutLengthInCM,
            ref Point3D startPoint,
            ref Point3D endPoint,
            List<MinMaxPoints> ranges)
        {
            ComponentDefinition definition = occurence.Definition;
            var segmentBoundingBox = occurence.SurfaceBodies[1].RangeBox;

            // dynamic lets the same Features access below work whether the definition is a part or
            // an assembly. It stays null if it is neither.
            dynamic componentDefinition = definition as PartComponentDefinition;

            if (componentDefinition == null)
            {
                componentDefinition = definition as AssemblyComponentDefinition;
            }

            Point segMinPoint = segmentBoundingBox.MinPoint;
            Point segMaxPoint = segmentBoundingBox.MaxPoint;
            segMinPoint.TransformBy(worldTransFormation);
            segMaxPoint.TransformBy(worldTransFormation);

            Point3D minProjSegment = BreakCalculator.ProjectPointOnLine(in startPoint, in direction,
                                    new Point3D(segMinPoint.X, segMinPoint.Y, segMinPoint.Z));
            Point3D maxProjSegment = BreakCalculator.ProjectPointOnLine(in startPoint, in direction,
                                    new Point3D(segMaxPoint.X, segMaxPoint.Y, segMaxPoint.Z));

            CheckAndUpdateStartAndEndPoint(in direction, in cutLengthInCM, ref startPoint, ref endPoint, in minProjSegment, in maxProjSegment);

            dynamic features = componentDefinition.Features as PartFeatures;

            if (features == null)
            {
                features = componentDefinition.Features as Features;
            }

            // Features without a range box are skipped entirely.
            foreach (PartFeature feat in features)
            {
                Box boundingBox = feat.RangeBox;
                if (boundingBox != null)
                {
                    Point byRangeMin = boundingBox.MinPoint;
                    byRangeMin.TransformBy(localTransformation);
                    byRangeMin.TransformBy(worldTransFormation);
                    Point byRangeMax = boundingBox.MaxPoint;
                    byRangeMax.TransformBy(localTransformation);
                    byRangeMax.TransformBy(worldTransFormation);

                    ObjectTypeEnum type = feat.Type;

                    Point3D minProj = BreakCalculator.ProjectPointOnLine(in startPoint, in direction, new Point3D(byRangeMin.X, byRangeMin.Y, byRangeMin.Z));
                    Point3D maxProj = BreakCalculator.ProjectPointOnLine(in startPoint, in direction, new Point3D(byRangeMax.X, byRangeMax.Y, byRangeMax.Z));
                    // && binds tighter than ||, so any feature that is not an extrusion is always
                    // taken. An extrusion is skipped only when its projected box coincides, within
                    // 0.001, with the segment's projected extents in the same or reversed order.
                    // That is the case for an extrusion spanning the whole segment.
                    if ((!minProj.Equals(minProjSegment, 0.001) || !maxProj.Equals(maxProjSegment, 0.001)) &&
                        (!maxProj.Equals(minProjSegment, 0.001) || !minProj.Equals(maxProjSegment, 0.001)) || type != ObjectTypeEnum.kExtrudeFeatureObject)
                    {
                        //Find all edges of this box
                        List<MinMaxPoints> sequencesOfFeatureBoundingBoxContours = new List<MinMaxPoints>();
                        // Every edge of every face is collected, so edges shared by two faces
                        // appear twice; merging later folds overlaps together.
                        foreach (Face face in feat.Faces)
                        {
                            foreach (Edge edge in face.Edges)
                            {
                                Point edgeStart = edge.StartVertex.Point;
                                edgeStart.TransformBy(localTransformation);
                                edgeStart.TransformBy(worldTransFormation);
                                Point edgeStop = edge.StopVertex.Point;
                                edgeStop.TransformBy(localTransformation);
                                edgeStop.TransformBy(worldTransFormation);

                                sequencesOfFeatureBoundingBoxContours.Add(new MinMaxPoints(new Point3D(edgeStart.X, edgeStart.Y, edgeStart.Z),
                                    new Point3D(edgeStop.X, edgeStop.Y, edgeStop.Z)));
                            }
                        }

                        //And project each edge onto our segment line
                        List<MinMaxPoints> projectedFeatureRanges = BreakCalculator.ProjectOnLine(in startPoint, in direction, in sequencesOfFeatureBoundingBoxContours);

                        // The ranges are oriented along the direction, clipped to the segment
                        // between start and end, sorted by their distance from the start, and then
                        // overlapping ones are merged.
                        BreakCalculator.CheckMinMaxRelativeToStartPoint(in direction, projectedFeatureRanges);
                        BreakCalculator.RestrictToSegmentRange(in startPoint, in endPoint, in direction, ref projectedFeatureRanges);
                        List<MinMaxPoints> sortedRanges = BreakCalculator.SortByMinDistanceToStartPoint(in startPoint, in projectedFeatureRanges);
                        List<MinMaxPoints> mergedRanges = BreakCalculator.MergeRanges(in startPoint, in sortedRanges);

                        // Two or more separate ranges, such as a row of holes, are kept one by
                        // one. With one range or none, the feature's whole projected box is added
                        // instead, even if clipping removed everything.
                        if (mergedRanges.Count > 1)
                        {
                            ranges.AddRange(mergedRanges); //we have multiple elements (like holes)
                        }
                        else
                        {
                            ranges.Add(new MinMaxPoints(new Point3D(minProj.X, minProj.Y, minProj.Z), new Point3D(maxProj.X, maxProj.Y, maxProj.Z)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Profile edges run along the segment, so every edge of the remaining body that crosses
        /// the direction marks a feature the part's feature list does not hold (a body brought in
        /// with its cut-outs, say). Edges lying at the segment's two ends belong to the end faces
        /// and are skipped; the others are projected onto the segment line and merged into ranges,
        /// as FindSegmentFeatures does for the feature boxes.
        /// </summary>
        private static void FindRemainingFeatures(ComponentOccurrence occurence,
            SurfaceBody remainingBody,
            IBarPartSegment segment,
            in Matrix localTransformation,
            in Matrix worldTransFormation,
            in UnitVector3D direction,
            in double cutLengthInCM,
            ref Point3D startPoint,
            ref Point3D endPoint,
            List<MinMaxPoints> ranges)
        {
            // The single tolerance serves three uses: the minimum edge length for the direction
            // test, the alignment threshold, and the distance for matching points.
            const double tolerance = 0.001;
            var edges = new List<MinMaxPoints>();
            foreach (Edge edge in remainingBody.Edges)
            {
                Point edgeStart = edge.StartVertex.Point;
                edgeStart.TransformBy(localTransformation);
                edgeStart.TransformBy(worldTransFormation);
                Point edgeStop = edge.StopVertex.Point;
                edgeStop.TransformBy(localTransformation);
                edgeStop.TransformBy(worldTransFormation);

                var start = new Point3D(edgeStart.X, edgeStart.Y, edgeStart.Z);
                var stop = new Point3D(edgeStop.X, edgeStop.Y, edgeStop.Z);
                // An edge is dropped when it is parallel to the direction within |cos| > 0.999,
                // about 2.56 degrees. Edges no longer than the tolerance skip this test and go on
                // to the end-face check.
                var edgeVector = start.VectorTo(stop);
                // Edges along the direction are the profile's own.
                if (edgeVector.Length > tolerance && Math.Abs(edgeVector.AsUnitVector().ScalarProduct(direction)) > 1 - tolerance)
                {
                    continue;
                }

                Point3D startProj = BreakCalculator.ProjectPointOnLine(in startPoint, in direction, start);
                Point3D stopProj = BreakCalculator.ProjectPointOnLine(in startPoint, in direction, stop);
                // An edge is at an end only when both of its endpoints project onto that end
                // point. An edge crossing the whole section at an interior position is kept.
                bool atStart = startProj.Equals(startPoint, tolerance) && stopProj.Equals(startPoint, tolerance);
                bool atEnd = startProj.Equals(endPoint, tolerance) && stopProj.Equals(endPoint, tolerance);
                if (atStart || atEnd)
                {
                    continue;
                }

                edges.Add(new MinMaxPoints(start, stop));
            }

            // With no edges left, ranges stay untouched and nothing is projected.
            if (edges.Count == 0)
            {
                return;
            }

            List<MinMaxPoints> projectedFeatureRanges = BreakCalculator.ProjectOnLine(in startPoint, in direction, in edges);
            BreakCalculator.CheckMinMaxRelativeToStartPoint(in direction, projectedFeatureRanges);
            BreakCalculator.RestrictToSegmentRange(in startPoint, in endPoint, in direction, ref projectedFeatureRanges);
            List<MinMaxPoints> sortedRanges = BreakCalculator.SortByMinDistanceToStartPoint(in startPoint, in projectedFeatureRanges);
            List<MinMaxPoints> mergedRanges = BreakCalculator.MergeRanges(in startPoint, in sortedRanges);
            // Unlike FindSegmentFeatures, every merged range is added here, even a single one.
            ranges.AddRange(mergedRanges);
        }

        /// <summary>
        /// If the current start-to-end distance differs from the cut length beyond 1e-05, absolute
        /// or relative, both points are replaced by the projected segment extremes. The start
        /// becomes the extreme nearer to the old start. Otherwise the extremes are ordered along
        /// the direction, and each point is replaced only when it lies more than 0.01 away, so
        /// small drift keeps the earlier values.
        /// </summary>
        private static void CheckAndUpdateStartAndEndPoint(in UnitVector3D direction, in double cutLengthInCM, ref Point3D startPoint, ref Point3D endPoint, in Point3D minProjSegment, in Point3D maxProjSegment)
        {
            if (!PartComparer.ApproximatelyEqualAbsRel(startPoint.DistanceTo(endPoint), cutLengthInCM, 1e-05, 1e-05))
            {
                //Just return the min and max points of the segment instead
                if (startPoint.DistanceTo(minProjSegment) > startPoint.DistanceTo(maxProjSegment))
                {
                    startPoint = maxProjSegment;
                    endPoint = minProjSegment;
                }
                else
                {
                    startPoint = minProjSegment;
                    endPoint = maxProjSegment;
                }
            }
            else
            {
                Vector3D segmentDirection = maxProjSegment.AsVector() - minProjSegment.AsVector();
                Point3D localStartPoint = minProjSegment;
                Point3D localEndPoint = maxProjSegment;

                // A negative dot product means the box's max projects behind its min along the
                // direction, so the two swap roles.
                if (segmentDirection.ScalarProduct(direction.AsVector()) < 0)
                {
                    localStartPoint = maxProjSegment;
                    localEndPoint = minProjSegment;
                }

                if (localStartPoint.DistanceTo(startPoint) > 0.01)
                {
                    startPoint = localStartPoint;
                }

                if (localEndPoint.DistanceTo(endPoint) > 0.01)
                {
                    endPoint = localEndPoint;
                }
            }

        }
    }
}
