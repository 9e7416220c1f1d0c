/*
 * Builds and maintains the extruded solid body of a panel part inside an Inventor part component,
 * using the parent panel's surface region. UpdateBody is the driver: it drops the body when the
 * surface hash, body version or expected body count changes, and otherwise either moves the
 * existing sketch lines to newly trimmed positions or rebuilds plane, sketch and extrusions from
 * scratch. Trims are per-segment offsets made from each edge's inset plus any neighbour's trim
 * gap. They form one flat list, outer loop first and then inner loops, and that same order is used
 * to slice trims per loop, lay out sketch lines and pair lines with panel edge IDs. Applied trims
 * and the geometry key are persisted in the definition's generated data, so a reloaded occurrence
 * can tell whether its sketch is current.
 */
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Impl.Inventor.Helpers;
using static PRIBEREN.Model.Helpers.ElementHelper;
using PartFeatureOperationEnum = Inventor.PartFeatureOperationEnum;
using Profile = Inventor.Profile;
using WorkPlane = Inventor.WorkPlane;
using WorkPoint = Inventor.WorkPoint;
using Material = PRIBEREN.Model.Definitions.Properties.Material;
using Region3D = PRIBEREN.Model.Geometry.Region3D;
using Units = PRIBEREN.Model.Data.Units;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model.Data;
using static System.TupleExtensions;

namespace Model.Impl.Inventor
{
    internal class SimplePanelPart : PanelPartImpl
    {
        /// <summary>
        /// Trims last written into the sketch; compared with freshly computed trims to skip
        /// redundant point moves.
        /// </summary>
        private List<double> _AppliedTrims;
        
        internal SimplePanelPart(IPanelPartDefinition definition, IPanel parent) : base(definition, parent)
        {
            _AppliedTrims = new List<double>();
        }

        internal SimplePanelPart(IPanelPartDefinition definition, ComponentOccurrence occurrence, IPanel parent) :
            base(definition, occurrence, parent)
        {
            // An existing occurrence reads back the trims applied in an earlier session; a missing
            // entry gives an empty list, which never equals a non-empty trim list and so forces a
            // sketch update.
            _AppliedTrims = DefinitionGenData.Get<List<double>>("AppliedTrims") ?? new List<double>();
        }

        string GeometryKey
        {
            // Surface hash the current body was built for; an empty string until first set.
            get => DefinitionGenData.Get("GeometryKey", "");
            set => DefinitionGenData.Set("GeometryKey", value);
        }


        private List<double> AppliedTrims
        {
            get => _AppliedTrims;
            set
            {
                // Setting also persists the list, keeping the in-memory and stored copies
                // identical.
                _AppliedTrims = value;
                DefinitionGenData.Set("AppliedTrims", value);
            }
        }

        /// <summary>
        /// Calculates the parametric trim values (trims) based on the surface outer and inner loops
        /// </summary>
        List<double> GetCurrentTrims()
        {
            var TrimmsOnOuterLoop = new List<double>();
            // Outer-loop trims are negated and inner-loop trims keep their sign; concatenating
            // them in loop order makes each position match the segment that ApplyTrims and
            // AddToSketch visit at that index.
            TrimmsOnOuterLoop.AddRange(GetTrims(Parent.Surface.Geometry.OuterLoop, true));

            var TrimsOnInnerLoops = new List<double>();
            foreach (var iLoop in Parent.Surface.Geometry.InnerLoops)
            {
                TrimsOnInnerLoops.AddRange(GetTrims(iLoop, false));
            }

            var AllTrims = new List<double>();
            AllTrims.AddRange(TrimmsOnOuterLoop);
            AllTrims.AddRange(TrimsOnInnerLoops);

            return AllTrims;
        }
        
        /// <summary>
        /// Calculates the distance (trim) from the boundary to the corresponding line in the panel layer
        /// </summary>
        /// <remarks>
        /// The trim gap to a neighbour is only added if a neighbour exists.
        /// Otherwise only the inset is used.
        /// </remarks>
        public override IEnumerable<double> GetTrims(Loop3D loop, bool invertTrim)
        {
            foreach (var segment in loop)
            {
                var ID = Parent.GetEdgeId(segment);
                // All lengths are converted to centimetres before reaching the sketch or
                // extrusion.
                var inset = GetInset(ID).ToCentimeter().Value;
                
                var neighbour = Parent.Parent.GetNeighbour(segment);
                if (neighbour == null)
                {
                    // Without a neighbour the trim is the inset alone.
                    yield return invertTrim ? -inset : inset;
                    continue;
                }

                var trimGap = neighbour.GetTrimGap(Parent).ToCentimeter().Value;
                // With a neighbour the gap it requests towards this panel is added, e.g. inset 1.0
                // and gap 0.5 give 1.5, or -1.5 when inverted.
                var trim = inset + trimGap;
                yield return invertTrim ? -trim : trim;
            }
        }
        
        /// <summary>
        /// Converts a 3d segment into a 2d line in the sketch space.
        /// </summary>
        /// <param name="sketch">The sketch that defines the 2d space</param>
        /// <param name="segment3d">The segment to convert</param>
        private static ISegment2D Segment3DTo2D(PlanarSketch sketch, ISegment3D segment3d)
        {
            // Only the two end points are mapped from model space into sketch space, so the result
            // is always a straight 2D line between them.
            return new LineSegment2D(
                GeometryFactory.Create(sketch
                    .ModelToSketchSpace(GeometryFactory.Create(segment3d.StartPoint))),
                GeometryFactory.Create(sketch.ModelToSketchSpace(GeometryFactory.Create(segment3d.EndPoint))));
        }

        /// <summary>
        /// Result selector for the Zip in UpdateSketch.
        /// </summary>
        private static Tuple<SketchLine, ISegment2D> PairLines(SketchLine sketchLine, ISegment2D segment2d)
        {
            return Tuple.Create(sketchLine, segment2d);
        }
        
        private static void UpdateSketch(PlanarSketch sketch, Region3D geometry, List<double> trims, int startSketchLineIndex)
        {
            // Target positions are computed first; the existing sketch lines from
            // startSketchLineIndex onward are then moved onto them in order.
            var lines2d = ApplyTrims(sketch, geometry, trims);

            // Recomputation is deferred while points move so the sketch is not re-solved after
            // every MoveTo.
            sketch.DeferUpdates = true;
            // Zip stops at the shorter sequence, so a call starting at 0 moves only as many lines
            // as there are segments, leaving the shifted copy that follows for the second call
            // starting at trims.Count.
            foreach (var (sketchLine, segment2D) in sketch.SketchLines.Cast<SketchLine>().Skip(startSketchLineIndex)
                .Zip(lines2d, PairLines))
            {
                sketchLine.StartSketchPoint.MoveTo(GeometryFactory.Create(segment2D.StartPoint));
                sketchLine.EndSketchPoint.MoveTo(GeometryFactory.Create(segment2D.EndPoint));
            }
            sketch.DeferUpdates = false;
        }
        
        /// <summary>
        /// Performs offsets on the lines in the collection of lines
        /// </summary>
        private static List<ISegment2D> ApplyTrims(PlanarSketch sketch, Region3D geometry, List<double> trims)
        {
            var lines = new List<ISegment2D>();

            // trimIndex walks the flat trim list so each loop gets its own slice, e.g. an outer
            // loop of 4 segments and an inner loop of 3 take trims 0–3 and 4–6.
            var trimIndex = 0;
            foreach (var loop in GetLoops(geometry))
            {
                var lines2 = loop
                    .Select(segment3D => Segment3DTo2D(sketch, segment3D))
                    .ToList();

                // Uses the same offset call as AddToSketch, so moved lines land where newly
                // created lines would.
                lines2 = OffsetCalculator.CalculateOffset(lines2, trims.Skip(trimIndex).Take(loop.Count).ToList(), true);

                trimIndex += loop.Count;
                lines.AddRange(lines2);
            }

            return lines;
        }

        private static IEnumerable<Loop3D> GetLoops(Region3D geometry)
        {
            // Outer loop first, then inner loops: the order trims, sketch lines and IDs all depend
            // on.
            yield return geometry.OuterLoop;
            foreach (var innerLoop in geometry.InnerLoops)
            {
                yield return innerLoop;
            }
        }


        private static int GetBodiesCount(IPanelPartDefinition definition)
        {
            // UpdateBody compares this with the body list to notice a changed layer type.
            if (definition.LayerType == PanelLayerType.DoubleLayer) return 2;
            return 1;
        }
        
        /// <summary>
        /// Applies the ID of each envelope segment on the corresponding body side face
        /// </summary>
        private static void ApplyFaceIds(in ExtrudeFeature body, in IEnumerable<SketchLine> sketchLines, in IEnumerable<PanelEdgeID> IDs)
        {
            // Matches each side face of the extrusion to the first remaining sketch line whose two
            // 3D end points both lie on edges of that face, then stores that line's edge ID on the
            // face.
            var bodyFaces = body.SideFaces.OfType<Face>();
            
            var faceIDPairs = new List<Tuple<Face, PanelEdgeID>>();

            var remainingSketchLineIDPairs = 
                (sketchLines.Zip(IDs, (line, id) => Tuple.Create(line, id))).ToList();

            foreach (var face in bodyFaces)
            {
                foreach (var tuple in remainingSketchLineIDPairs)
                {
                    var (sketchLine, panelEdgeID) = tuple;

                    var p_Start = GeometryFactory.Create(sketchLine.Geometry3d.StartPoint);
                    var p_End   = GeometryFactory.Create(sketchLine.Geometry3d.EndPoint);

                    bool contains_p_Start = false;
                    bool contains_p_End = false;
                    foreach (var edgeLoop in face.EdgeLoops)
                    {
                        foreach (var itemEdge in ((EdgeLoop)edgeLoop).Edges)
                        {
                            // Each face edge is treated as a straight 3D segment for the
                            // containment test.
                            var edge = GeometryFactory.CreateLineSegment3D((Edge)itemEdge);

                            if(edge.Contains(p_Start)) 
                                contains_p_Start = true;
                            if(edge.Contains(p_End)) 
                                contains_p_End = true;
                            
                            if(contains_p_Start && contains_p_End) 
                                break;
                        }
                        if(contains_p_Start && contains_p_End) 
                            break;
                    }

                    if (contains_p_Start && contains_p_End)
                    {
                        faceIDPairs.Add(Tuple.Create(face, panelEdgeID));
                        // Tuple equality compares components, so a newly created tuple removes the
                        // matched pair; the break that follows stops enumeration of the changed
                        // list.
                        remainingSketchLineIDPairs.Remove(Tuple.Create(sketchLine, panelEdgeID));
                        break;
                    }
                }
            }

            // Unless every sketch line found a face, the exception is thrown before any ID is
            // saved, so IDs are written only after a complete match.
            if (faceIDPairs.Count != sketchLines.Count())
            {
                throw new Exception("Ungleiche Anzahl an IDs und Seitenflächen des Extrusionskörpers");
            }

            foreach ((var face, var panelEdgeID) in faceIDPairs)
            {
                panelEdgeID.Save(face.GetGenData(true));
            }
        }

        public override void UpdateBody()
        {
            // Without a surface there is nothing to build and any existing body is left as it is.
            if (Parent.Surface == null)
                return;

            // Geometry changed?
            string hash = Parent.Surface.HashKey;
            // A changed surface hash drops the body; the new hash is stored at once so the rebuild
            // below is tied to it.
            if (GeometryKey != hash)
            {
                DeleteBody();
                GeometryKey = hash;
            }

            // Code properties of an existing part is changed?
            if (BodyVersion < 1)
            {
                // Bodies older than version 1 are always rebuilt.
                DeleteBody();
            }

            // Check if a new Layer param is set
            if (_Bodies.Count != GetBodiesCount(Definition))
            {
                // A count mismatch, e.g. one body while DoubleLayer now asks for two, forces a
                // rebuild.
                DeleteBody();
            }
            
            List<double> trims = GetCurrentTrims();
            
            if (IsBodyValid)
            {
                // MainStructure and DoubleLayer sketches hold a second, shifted copy of every
                // loop, so they have twice as many lines as trims; e.g. 8 trims means 16 sketch
                // lines.
                var Trimcount = this.Definition.LayerType == PanelLayerType.MainStructure ||
                                this.Definition.LayerType == PanelLayerType.DoubleLayer
                    ? 2 * trims.Count
                    : trims.Count;

                //wenn die Anzahl unterschiedlich ist soll wird zum Abrbeiten gehen
                if (_Sketch?.SketchLines != null && Trimcount != _Sketch.SketchLines.Count)
                {
                    // A different segment count cannot be handled by moving points, so the body is
                    // dropped and rebuilt below.
                    DeleteBody();
                }
                else
                {
                    // Points move only when trims differ element by element; in both branches
                    // older bodies get their edge IDs backfilled.
                    if (!AppliedTrims.SequenceEqual(trims))
                    {
                        UpdateSketch(_Sketch, Parent.Surface.Geometry, trims, startSketchLineIndex: 0);

                        if (Definition.LayerType == PanelLayerType.MainStructure || Definition.LayerType == PanelLayerType.DoubleLayer)
                        {
                            // The shifted copy's trims are the first ones minus 10 mm converted to
                            // centimetres (1.0), e.g. 2.0 becomes 1.0 and -2.0 becomes -3.0.
                            List<double> t_trims = (from t in trims select (t - Units.Millimeter.ToCentimeter(10.0).Value)).ToList();

                            UpdateSketch(_Sketch, Parent.Surface.Geometry, t_trims, startSketchLineIndex: trims.Count);
                        }
                        AppliedTrims = trims;

                        // Update Panel Edge IDS
                        UpdatePanelEdgeIDs(_Sketch, Parent.Surface.Geometry);
                    }
                    else
                    {
                        // Update Panel Edge IDS
                        UpdatePanelEdgeIDs(_Sketch, Parent.Surface.Geometry);
                    }
                    // An existing body was updated in place, so the rebuild below is skipped.
                    return;
                }
            }

            //Projects all points of an outer loop onto a random plane and calculates an ideal plane based on these 2D points
            List<Point3D> listPoints = new List<Point3D>();
            // Both end points of each outer segment are collected, so each corner appears twice in
            // the list.
            foreach (var line in Parent.Surface.Geometry.OuterLoop)
            {
                listPoints.Add(line.StartPoint);
                listPoints.Add(line.EndPoint);
            }

            ICollection<Point3D> points = listPoints;
            double maxDist = 0;
            double tol = 1e-10;
            // The helper returns indices into listPoints for three points that span the best-fit
            // plane.
            var indexLst = PRIBEREN.Model.Algorithms.Common.Functions.GetPointsForBestPlane(points, out maxDist, tol);

            // With any other count the part stays without a body and BodyVersion is not touched.
            if(indexLst.Count != 3)
            {
                // The calculation failed --> Problem data
                return;
            }

            // Create a work plane with 3 work points
            var compDef = InvOccurrenceHelper.NativeDefinition(PlatformObject);
            // Fixed work points on the three chosen points define the sketch plane.
            var wp1 = compDef.WorkPoints.AddFixed(GeometryFactory.Create(listPoints[indexLst[0]]), true);
            var wp2 = compDef.WorkPoints.AddFixed(GeometryFactory.Create(listPoints[indexLst[1]]), true);
            var wp3 = compDef.WorkPoints.AddFixed(GeometryFactory.Create(listPoints[indexLst[2]]), true);
            var wPlane1 = compDef.WorkPlanes.AddByThreePoints(wp1, wp2, wp3, true);

            //Checks if the work plane has the same orientation as the surface
            var surfaceNorm = Parent.Surface.Normal;
            // A negative dot product means the plane normal points against the surface normal, so
            // it is flipped to keep the sketch oriented like the surface.
            double cosAlpha = surfaceNorm.ScalarProduct(GeometryFactory.Create(wPlane1.Plane.Normal));
            if (cosAlpha < 0)
                wPlane1.FlipNormal();


            PlanarSketch sketch = compDef.Sketches.Add(wPlane1);
            sketch.DeferUpdates = true;

            // The first pass returns its lines with matching edge IDs; the shifted pass adds its
            // lines after these, so they start at index trims.Count, the index UpdateSketch later
            // uses for them.
            var (sketchLines, IDs) = AddToSketch(sketch, Parent.Surface.Geometry, trims);
            List<SketchLine> sketchLinesShifted = null;
            if (this.Definition.LayerType == PanelLayerType.MainStructure || this.Definition.LayerType == PanelLayerType.DoubleLayer)
            {
                List<double> t_trims = (from t in trims select (t - Units.Millimeter.ToCentimeter(10.0).Value)).ToList();

                (sketchLinesShifted, _) = AddToSketch(sketch, Parent.Surface.Geometry, t_trims);

            }

            // The first profile is taken from the whole sketch.
            Profile prof1 = sketch.Profiles.AddForSolid();
            //Extrude the profile
            var direction = PartFeatureExtentDirectionEnum.kSymmetricExtentDirection;
            // A symmetric extent extrudes half the thickness to each side of the sketch plane,
            // centring the body on the surface.
            var extr = compDef.Features.ExtrudeFeatures.AddByDistanceExtent(prof1,
                Definition.Thickness.ToCentimeter().Value,
                direction,
                PartFeatureOperationEnum.kNewBodyOperation, null);

            // Only the unshifted lines take part in face-ID matching.
            ApplyFaceIds(extr, sketchLines, IDs);
                
            _Bodies.Add(extr);

            // The model parameter GetModelParam returns for -2 gets an expression naming the
            // thickness parameter, tying the extrusion distance to it.
            ComponentHelper.GetModelParam(compDef, -2).Expression = "=" + _Thickness.Name;

            PlatformObject.SetComponentId(_Bodies.First(), _Body1_ID);

            _Sketch = sketch;
            PlatformObject.SetComponentId(_Sketch, _SketchID);
            // Recording the trims lets the next UpdateBody skip moving points when nothing
            // changed.
            AppliedTrims = trims;

            if (this.Definition.LayerType == PanelLayerType.DoubleLayer)
            {
                // For DoubleLayer, a second profile is built from the shifted lines alone and
                // extruded as its own body with the same thickness.
                var oc1 = (compDef.Application as Application).TransientObjects.CreateObjectCollection() ;
                foreach (var sl in sketchLinesShifted)
                {
                    oc1.Add(sl);
                }

                 Profile prof2 = sketch.Profiles.AddForSolid(false, oc1);
                
                var extr2 = compDef.Features.ExtrudeFeatures.AddByDistanceExtent(prof2,
                Definition.Thickness.ToCentimeter().Value,
                direction,
                PartFeatureOperationEnum.kNewBodyOperation, null);

                PlatformObject.SetComponentId(extr2, _Body2_ID);
                _Bodies.Add(extr2);
            }


            UpdateMaterial();

            // New bodies already carry face IDs, so marking them version 2 keeps
            // UpdatePanelEdgeIDs from processing them again.
            BodyVersion = 2;
        }

        /// <summary>
        /// Collects the IDs of all envelope segments that are part of a given boundary.
        /// Correct ordering is basically guaranteed.
        /// Segments are ordered in a way that the corresponding body sides remain in ascending numerical order.
        /// </summary>
        /// <param name="loop">The boundary of type <see cref="Loop3D"/></param>
        /// <param name="normal">The <see cref="UnitVector3D"/> of the surface the panel lies upon</param>
        private IEnumerable<PanelEdgeID> CollectLoopIDs(Loop3D loop, UnitVector3D normal)
        {
            // Yields one edge ID per segment in loop order, reversed when the loop's 2D polygon
            // has valid orientation, following the same rule AddToSketch applies.
            var result = loop
                .OfType<ISegment3D>()
                .Select(segment => (Parent as PanelImpl).GetEdgeId(segment));

            // Assert correct order
            if (!loop.ToPolygon2D(normal).HasValidOrientation())
            {
                return result;
            }

            return result.Reverse();
        }

        /// <summary>
        /// Attempts to backfill information about the ID assigned to a side face of bodies that were created before version 2.
        /// </summary>
        /// <remarks>
        /// This method is a compatability patch intended to rectify bodies created using a release before version released with commit 0469b0270c700f56ca4967c7309e83f97a7431ed.
        /// Should be removed in a later release.
        /// This method implements its functionality blind-sided deliberately without tying itself to auxiliary functionality of PanelPartImpl or others.
        /// </remarks>
        private void UpdatePanelEdgeIDs(PlanarSketch sketch, Region3D geometry)
        {
            // Only valid bodies requiring version updates are regarded
            if (IsBodyValid && BodyVersion < 2)
            {
                // Ensure that any structural changes are represented in the corresponding entity map.
                var doc = InvOccurrenceHelper.Definition(PlatformObject).Document;
                // Pending document changes are applied first so the side faces reflect the current
                // sketch before they are matched.
                if (doc.RequiresUpdate)
                {
                    doc.Update2(true);
                }

                // Collect IDs in order. Assumption: The order of sketch lines and side faces is aligned.
                var IDs = GetLoops(geometry)
                    .SelectMany(loop => CollectLoopIDs(loop, geometry.Normal));

                // Ignore detail from intermediate operations. Only regard the last resulting geometry.
                var sketchSegmentCount = geometry.SegmentCount;

                // Only the first body receives IDs.
                ExtrudeFeature body = _Bodies.First();
                // The first SegmentCount sketch lines are the unshifted loops; any shifted copy
                // after them is excluded.
                var sketchLines = sketch.SketchLines.OfType<SketchLine>().Take(sketchSegmentCount);

                // Carry out the actual update
                ApplyFaceIds(body, sketchLines, IDs);

                // Mark as version 2 
                BodyVersion = 2;
            }
        }

        protected override void UpdateMaterial()
        {
            // DoubleLayer parts put the insulation material on the component and show the
            // definition's material as a render style override on the first body only.
            var material = Definition.LayerType == PanelLayerType.DoubleLayer
                ? Material.PanelInsulation
                : Definition.Material;
            PlatformObject.SetMaterial(material);

            if (Definition.LayerType == PanelLayerType.DoubleLayer && _Bodies.Count > 0)
            {
                var definition = InvOccurrenceHelper.NativeDefinition(PlatformObject);
                var renderStyle = ComponentHelper.GetRenderStyle(Definition.Material, definition);
                _Bodies.First().SurfaceBody.SetRenderStyle(StyleSourceTypeEnum.kOverrideRenderStyle, renderStyle, false);
            }
        }

        
        /// <summary>
        /// Slices the flat trim list per loop as ApplyTrims does, adds each loop to the sketch and
        /// concatenates lines and IDs in loop order.
        /// </summary>
        private Tuple<List<SketchLine>, List<PanelEdgeID>> AddToSketch(PlanarSketch sketch, Region3D geometry, List<double> trims)
        {
            var trimIndex = 0;

            List<SketchLine> sketchLines = new List<SketchLine>();
            List<PanelEdgeID> IDs = new List<PanelEdgeID>();

            foreach (var loop in GetLoops(geometry))
            {
                var (lines, loopIDs) = AddToSketch(sketch, loop, geometry.Normal, trims.Skip(trimIndex).Take(loop.Count));

                sketchLines.AddRange(lines);
                IDs.AddRange(loopIDs);

                trimIndex += loop.Count;
            }

            return Tuple.Create(sketchLines, IDs);
        }
        
        /// <summary>
        /// Adds one loop as connected sketch lines offset by its trims and returns the lines
        /// together with the loop's edge IDs.
        /// </summary>
        private Tuple<List<SketchLine>, List<PanelEdgeID>> AddToSketch(
            PlanarSketch sketch,
            Loop3D loop,
            UnitVector3D normal,
            IEnumerable<double> currentTrims)
        {
            var lines = new List<ISegment2D>();
            var IDs = new List<PanelEdgeID>();

            SketchLine firstItem = null;
            SketchLine lastItem = null;

            foreach (ISegment3D segment3d in loop)
            {
                lines.Add(Segment3DTo2D(sketch, segment3d));

                IDs.Add((Parent as PanelImpl).GetEdgeId(segment3d));
            }

            // Offsets the 2D lines with one trim per segment, in segment order.
            lines = OffsetCalculator.CalculateOffset(lines, currentTrims.ToList(), true);
            
            // On valid orientation the IDs are reversed while the lines keep segment order;
            // ApplyFaceIds pairs them by position.
            if (loop.ToPolygon2D(normal).HasValidOrientation())
            {
                IDs.Reverse();
            }

            var sketchLinesList = new List<SketchLine>();
            foreach (ISegment2D l in lines)
            {
                SketchLine s = sketch.SketchLines.AddByTwoPoints(
                    GeometryFactory.Create(l.StartPoint), GeometryFactory.Create(l.EndPoint));
                sketchLinesList.Add(s);

                // Each new line's start is merged into the previous line's end, and after the loop
                // the last end into the first start, closing the loop for the solid profile.
                if(firstItem == null)
                    firstItem = s;

                if (lastItem != null)
                {
                    lastItem.EndSketchPoint.Merge(s.StartSketchPoint);
                }

                lastItem = s;
            }
            // The loop must contain at least one segment, since firstItem and lastItem are used
            // here without a null check.
            lastItem.EndSketchPoint.Merge(firstItem.StartSketchPoint);
            return Tuple.Create(sketchLinesList, IDs);
        }
    }
}
