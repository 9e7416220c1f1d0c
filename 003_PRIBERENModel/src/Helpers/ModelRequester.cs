/*
 * Collects the bars, panels and fasteners of an element, together with those of its sub-elements
 * when the element is a facade, and finds bar segments, platform objects and instances inside that
 * structure. It turns machinings and 2D contours into CNC export records (rectangular pockets and
 * slotted holes). It also derives bar geometry: panel thickness steps, frame-distance offsets,
 * glass alignment, profile transformations and cut angles. Almost all helpers are static and keep
 * no shared state. The instance methods chain CreateExportData through GetMachinings, and GetCuts
 * through the abstract GetCutPlane, so a concrete subclass must supply GetCutPlane, GetWeight and
 * IsVisible, and override GetBBox3D if it is needed.
 */
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Helpers
{
    using Region3D = PRIBEREN.Model.Geometry.Region3D;
    /// <summary>
    /// Base requester whose subclasses supply the platform-specific geometry (cut planes, weight,
    /// visibility, bounding boxes) while the static helpers below work on the model alone.
    /// </summary>
    public abstract class ModelRequester
    {
        /// <summary>
        /// Returns a plane in bar coordianes.
        /// The plane is the cut plane translated to the bar end or top
        /// </summary>
        /// <param name="machining"></param>
        /// <returns></returns>
        protected abstract Plane GetCutPlane(IMachining machining);

        /// <summary>
        /// Supplied by the concrete subclass; this class never computes a weight itself.
        /// </summary>
        public abstract Kilogramm GetWeight(IInstance instance);
        /// <summary>
        /// Supplied by the concrete subclass; the element reference is passed so visibility can
        /// depend on the context the segment is shown in.
        /// </summary>
        public abstract bool IsVisible(IBarPartSegment segment, IElementRef context);

        #region Bars

        /// <summary>
        /// Pairs each bar with the element reference it was found through: first the elevation's
        /// own bars with the elevation itself, then, for a facade, each sub-element reference's
        /// bars with that reference. Sub-element references are not deduplicated, so a source
        /// reached through two references yields its bars twice, each time with a different
        /// context. The result is built eagerly into a list.
        /// </summary>
        public static IReadOnlyCollection<ContextDependentInstance<IBar>> GetBars(IElementRef elevation)
        {
            List<ContextDependentInstance<IBar>> result = new List<ContextDependentInstance<IBar>>();
            foreach (IBar bar in elevation.Bars)
            {
                // The tuple is turned into a ContextDependentInstance by an implicit conversion,
                // which the list's element type requires for this line to compile.
                result.Add((bar, elevation));
            }

            // Only a facade source contributes sub-elements; for any other source just the
            // elevation's own bars are returned.
            if (elevation.Source is IFacade facade)
            {
                foreach (IElementRef element in facade.Elements)
                {
                    foreach (IBar bar in element.Bars)
                    {
                        result.Add((bar, element));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lazy counterpart without context: it yields the element's own bars, then the bars of
        /// each distinct sub-element source of a facade. Distinct on Source means an element placed
        /// several times in the facade contributes its bars only once. The sequence is rebuilt on
        /// every enumeration.
        /// </summary>
        public static IEnumerable<IBar> GetBars(IElement elevation)
        {
            foreach (IBar bar in elevation.Bars)
            {
                yield return bar;
            }

            if (elevation is IFacade facade)
            {
                foreach (IElement element in facade.Elements.Select(e => e.Source).Distinct())
                {
                    foreach (IBar bar in element.Bars)
                    {
                        yield return bar;
                    }
                }
            }
        }
        #endregion //Bars

        #region Panels

        /// <summary>
        /// Same gathering scheme as the context-aware GetBars, applied to panels: own panels first,
        /// then the panels of every facade sub-element reference, each paired with the reference it
        /// came from.
        /// </summary>
        public static IReadOnlyCollection<ContextDependentInstance<IPanel>> GetPanels(IElementRef elevation)
        {
            List<ContextDependentInstance<IPanel>> result = new List<ContextDependentInstance<IPanel>>();
            foreach (IPanel panel in elevation.Panels)
            {
                result.Add((panel, elevation));
            }

            if (elevation.Source is IFacade facade)
            {
                foreach (IElementRef element in facade.Elements)
                {
                    foreach (IPanel barPanel in element.Panels)
                    {
                        result.Add((barPanel, element));
                    }
                }
            }

            return result;
        }
        #endregion //Panels

        #region Fastener

        /// <summary>
        /// Same gathering scheme as GetPanels, applied to fasteners, with the same order and
        /// without removing sources that are repeated.
        /// </summary>
        public static IReadOnlyCollection<ContextDependentInstance<IFastener>> GetFasteners(IElementRef elevation)
        {
            List<ContextDependentInstance<IFastener>> result = new List<ContextDependentInstance<IFastener>>();
            foreach (IFastener fastener in elevation.Fasteners)
            {
                result.Add((fastener, elevation));
            }

            if (elevation.Source is IFacade facade)
            {
                foreach (IElementRef element in facade.Elements)
                {
                    foreach (IFastener barFastener in element.Fasteners)
                    {
                        result.Add((barFastener, element));
                    }
                }
            }

            return result;
        }
        #endregion //Fastener

        /// <summary>
        /// Returns the first segment any bar resolves for the id, searching the element's own bars
        /// before the bars of facade sub-elements. It returns null when no bar knows the id.
        /// </summary>
        public static IBarPartSegment GetBarPartSegment(IElement elevation, BarSegmentID id)
        {
            foreach (IBar bar in elevation.Bars)
            {
                IBarPartSegment segment = bar.GetSegment(id);
                if (segment != null)
                {
                    return segment;
                }
            }

            if (elevation is IFacade facade)
            {
                // SelectMany walks every sub-element reference, so a shared source is searched
                // once per reference; the first hit still ends the search.
                foreach (IBar bar in facade.Elements.SelectMany(x => x.Bars))
                {
                    IBarPartSegment segment = bar.GetSegment(id);
                    if (segment != null)
                    {
                        return segment;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for a platform object of the segment's profile in the element behind
        /// ModelHelper.__CurrentObject_DoNotUseIt first, and only then in the element that owns the
        /// segment's bar.
        /// </summary>
        public static IBarPartSegmentPlatformObject FindPlatformObjectWithProfile(IBarPartSegment segment)
        {
            var partD = segment.DefinitionOccurence.PartDefinition;
            var profileKey = partD.ProfileDefinitionKey;
            var currentEle = ModelHelper.__CurrentObject_DoNotUseIt.Source;
            var res = FindPlatformObjectWithProfile(currentEle, partD, profileKey);
            if (res != null)
                return res;
            // The owning element is searched only when it differs from the one already searched,
            // which avoids a second identical scan.
            if (currentEle != segment.Bar.Parent)
                return FindPlatformObjectWithProfile(segment.Bar.Parent, partD, profileKey);

            return null;
        }

        /// <summary>
        /// Scans the segment occurrences of every bar reachable through GetBars(IElement), so
        /// facade sub-elements are included, and considers only occurrences that already have a
        /// platform object. With a profile key, an occurrence matches on the key alone. Without
        /// one, it matches only when both the part definition Id and VersionID equal those of the
        /// given profile.
        /// </summary>
        private static IBarPartSegmentPlatformObject FindPlatformObjectWithProfile(IElement elevation, IBarPartDefinition profile, ProfileDefinitionKey profileKey)
        {
            foreach (IBar bar in GetBars(elevation))
            {
                // Cast throws if an instance of the bar is not an IBarPartSegment, rather than
                // skipping it.
                foreach (IBarPartSegment segOccurrence in bar.GetInstances().Cast<IBarPartSegment>())
                {
                    if (segOccurrence.PlatformObject != null)
                    {
                        if (profileKey != null)
                        {
                            if (profileKey != segOccurrence.DefinitionOccurence.PartDefinition.ProfileDefinitionKey)
                                continue;
                            // The first occurrence with the key ends the search; the as-cast gives
                            // null when its platform object is of another type, and that null is
                            // returned as it is.
                            return segOccurrence.PlatformObject as IBarPartSegmentPlatformObject;
                        }
                        if (profile.Id == segOccurrence.DefinitionOccurence.PartDefinition.Id && profile.VersionID == segOccurrence.DefinitionOccurence.PartDefinition.VersionID)
                        {
                            return segOccurrence.PlatformObject as IBarPartSegmentPlatformObject;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null at once unless the group's own platform object reports platformObj as a
        /// child. The instance is then matched by NativeObject. A component type of None on
        /// platformObj disables the type filter; any other value compares only instances of the
        /// same component type.
        /// </summary>
        public static IInstanceRef FindChild(IGroup group, PlatformObjects.IPlatformObject platformObj)
        {
            if (!ModelHelper.PlatformObject(group).IsChild(platformObj))
            {
                return null;
            }

            var componentType = platformObj.ComponentType;
            foreach (var instance in group.GetInstances())
            {
                if (componentType == Enums.ElementComponentType.None || componentType == instance.PlatformObject.ComponentType)
                {
                    if (instance.PlatformObject.NativeObject == platformObj.NativeObject)
                    {
                        return instance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The instance of the platform object among the element's instances and, below them, the
        /// children of their groups; sub-elements are contexts of their own and are not searched.
        /// </summary>
        public static IInstanceRef FindDescendant(IElementRef context, PlatformObjects.IPlatformObject platformObj)
            => FindDescendant(context?.Source, platformObj);

        /// <summary>
        /// Depth-first search: the direct children of a group are tried before any nested group,
        /// and the first match wins. Instances that are element references are skipped, as are
        /// instances whose source is not a group. A null group, as produced for a null context,
        /// yields null.
        /// </summary>
        private static IInstanceRef FindDescendant(IGroup group, PlatformObjects.IPlatformObject platformObj)
        {
            if (group == null)
                return null;
            var found = FindChild(group, platformObj);
            if (found != null)
                return found;
            foreach (var instance in group.GetInstances())
            {
                if (instance is IElementRef || !(instance.Source is IGroup subGroup))
                    continue;
                found = FindDescendant(subGroup, platformObj);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// For each external corner of the element, the two edges meeting there are matched to two
        /// bars whose route begins or ends at the shared point. The first bar overlapping the first
        /// edge becomes bar1; a later bar overlapping the second edge becomes bar2. The pair is
        /// yielded as soon as both are set, and corners without a common point or without both bars
        /// are skipped.
        /// </summary>
        public static IEnumerable<(IBar, IBar)> GetExternalLNeighbourBars(IElement elem)
        {
            var externalCorners = FindExternalCorners(elem);
            // FindExternalCorners reports "no surfaces" with null instead of an empty sequence, so
            // that case ends the iteration here.
            if (externalCorners == null)
                yield break;
            foreach (var (ls1, ls2) in externalCorners)
            {
                var commonPoint = Geometry.Helper.GetCommonPoint(ls1, ls2);
                if (!commonPoint.IsNull())
                {
                    IBar bar1 = null;
                    IBar bar2 = null;
                    var bars = FindBarsAt(elem, commonPoint);
                    foreach (var bar in bars)
                    {
                        // Because of the else-if, a bar taken as bar1 is not also tested against
                        // the second edge in the same pass, so one bar cannot fill both slots.
                        if (bar1 == null && Geometry.Helper.AreOverlapping(ls1, bar.Route.AsLineSegment()))
                        {
                            bar1 = bar;
                        }
                        else if (bar2 == null && Geometry.Helper.AreOverlapping(ls2, bar.Route.AsLineSegment()))
                        {
                            bar2 = bar;
                        }


                        if (bar1 != null && bar2 != null)
                        {
                            yield return (bar1, bar2);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the planar surfaces of the framework's occupied surface and falls back to the
        /// element's regions when the framework, its surface or its planar surfaces are missing or
        /// empty. Returns null, not an empty sequence, when neither source gives any surface.
        /// </summary>
        private static IEnumerable<(LineSegment3D, LineSegment3D)> FindExternalCorners(IElement elem)
        {
            var planarSurfaceInfos = elem.Framework?.GetOccupiedSurface()?.PlanarSurfaces;

            List<Region3D> surfaces;
            if (planarSurfaceInfos != null && planarSurfaceInfos.Any())
            {
                surfaces = planarSurfaceInfos
                     .Select(s => s.surface.Geometry)
                     .ToList();
            }
            else
            {
                surfaces = ElementHelper.GetRegions(elem)
                     .Select(r => r.region)
                     .ToList();
            }

            if (!surfaces.Any())
                return null;

            return Geometry.Helper.FindExternalCorners(surfaces);
        }

        /// <summary>
        /// Yields the element's own bars (facade sub-elements are not included) whose route start
        /// or end lies within 1e-6 of the point, so a bar passing through the point without ending
        /// there is not returned.
        /// </summary>
        private static IEnumerable<IBar> FindBarsAt(IElement element, Point3D point)
        {
            foreach (IBar bar in element.Bars)
            {
                if (!bar.Route.Start.Equals(point, tolerance: 1e-6) && !bar.Route.End.Equals(point, tolerance: 1e-6))
                {
                    continue;
                }
                yield return bar;
            }
        }

        /// <summary>
        /// Parametric and norm bars are compared by their part layout; all other bars by definition
        /// identity and variant. For the first group, both bars must be of that kind and have the
        /// same number of part references. Only the first reference of each is then compared, by
        /// profile key, position and local transformation.
        /// </summary>
        public static bool AreBarVariantsEqual(IBar bar1, IBar bar2)
        {
            if (BarDefinition.IsParametricProfile(bar1.Definition) || BarDefinition.IsNormBar(bar1.Definition))
            {
                if (!BarDefinition.IsParametricProfile(bar2.Definition) && !BarDefinition.IsNormBar(bar2.Definition))
                {
                    return false;
                }

                var parts1 = bar1.Definition.PartReferences;
                var parts2 = bar2.Definition.PartReferences;
                if (parts1.Count != parts2.Count)
                {
                    return false;
                }

                // First throws when both definitions have zero part references, because the equal
                // counts let that case through.
                var part1 = parts1.First();
                var part2 = parts2.First();
                if (part1.PartDefinition.ProfileDefinitionKey != part2.PartDefinition.ProfileDefinitionKey)
                {
                    return false;
                }
                if (!part1.Position.IsEqualTo(part2.Position))
                {
                    return false;
                }
                if (!part1.LocalTransformation.IsEqualTo(part2.LocalTransformation))
                {
                    return false;
                }
            }
            else
            {
                // Outside the parametric and norm case, equality needs the same definition Id, the
                // same VersionId and an equal Variant.
                if (bar1.Definition.Id != bar2.Definition.Id)
                {
                    return false;
                }

                if (bar1.Definition.VersionId != bar2.Definition.VersionId)
                {
                    return false;
                }

                if (!bar1.Variant.IsEqualTo(bar2.Variant))
                {
                    return false;
                }

            }

            return true;
        }


        #region Machining 

        /// <summary>
        /// Returns null when the cut or its geometry is missing, and also for geometry kinds other
        /// than cut lines and cut planes; GetMachinings drops those nulls.
        /// </summary>
        private List<MachiningExportData> CreateExportData(IPartCut cut)
        {
            // Used as the depth by which each cut-line pocket extends to either side of the line
            // along the cut normal.
            int length = 500;

            if (cut?.Geometry == null)
            {
                return null;
            }

            List<MachiningExportData> result = new List<MachiningExportData>();

            switch (cut.Geometry)
            {
                case CutLineData cld:

                    IBarPartSegment barPart = cut.Owner;
                    // The transverse bar is looked up in the same parent element by the cut's
                    // BorderBarId; its coordinate system supplies the axes of the frame that the
                    // 2D cut line is placed into.
                    IBar transverseBar = barPart.Bar.Parent.GetBar(cut.BorderBarId);

                    Matrix3D mtxCut = transverseBar.Route.GetCoordinateSystem();
                    // The frame's origin is the connection vertex between this segment's route and
                    // the transverse bar's route, so the cut line is positioned where the two bars
                    // meet.
                    Matrix3D matrix = new Matrix3D(barPart.Route.GetConnectionVertex(transverseBar.Route), mtxCut.XAxis, mtxCut.YAxis, mtxCut.ZAxis);
                    // The frame is combined with a scaling of 10 before use, so the points and the
                    // normal transformed with it are scaled as well.
                    matrix.Transform(Matrix3D.CreateScaling(10));

                    UnitVector3D upOriginal = cld.Normal;
                    UnitVector3D up = upOriginal.Transformed(matrix);

                    // Each 2D segment of the cut line becomes one rectangular pocket, so the
                    // result has as many entries as the cut line has segments.
                    foreach (var seg in cld.CutLine)
                    {
                        int widthAndHeight;
                        int depth;
                        widthAndHeight = 5;

                        depth = length;

                        // The 2D points are lifted to z = 0 before being placed into the
                        // connection frame.
                        Point3D start = new Point3D(seg.StartPoint.X, seg.StartPoint.Y, 0);
                        Point3D end = new Point3D(seg.EndPoint.X, seg.EndPoint.Y, 0);
                        start = start.Transformed(matrix);
                        end = end.Transformed(matrix);
                        var vDirection = (end.AsVector() - start.AsVector());
                        vDirection = vDirection.Normalized();

                        // mid holds the sum of start and end, so halving each coordinate on the
                        // next line gives the segment midpoint.
                        var mid = (start.AsVector() + end.AsVector()).AsPoint();
                        var middle = new Point3D((mid.X / 2), (mid.Y / 2), (mid.Z / 2));
                        // The reference point lies one unit from the midpoint along the segment
                        // direction and fixes the pocket's length direction.
                        var rPoint = new Point3D(middle.X + vDirection.X, middle.Y + vDirection.Y, middle.Z + vDirection.Z);
                        var height1 = (end.AsVector() - start.AsVector()).Length;

                        // Worked example: with a transformed start (0,0,0), end (4,0,0) and up
                        // (0,0,1), the midpoint is (2,0,0) and rPoint is (3,0,0). The normal point
                        // becomes (2,0,500) and the root moves to (2,0,-500). The pocket is then 4
                        // long, 5 wide and has depth 0.
                        var rNormalPoint = new Point3D(middle.X + (up.X * depth), middle.Y + (up.Y * depth), middle.Z + (up.Z * depth));
                        // The root point is moved against the normal by the same depth, so the
                        // pocket runs from one side of the cut line to the other.
                        middle = new Point3D(middle.X - (up.X * depth), middle.Y - (up.Y * depth), middle.Z - (up.Z * depth));

                        var pocket = new RectangularPocketExportData(middle, rNormalPoint, rPoint, new Millimeter(height1), new Millimeter(widthAndHeight), new Millimeter(0d));

                        result.Add(pocket);
                    }

                    return result;

                // Each plane triple becomes one 500 by 500 pocket whose root is the triple's first
                // point.
                case CutPlaneData cpd:

                    var planes = cpd.Planes;
                    foreach (var plane in planes)
                    {
                        var cutPlane = Plane.FromPoints(plane.Item1, plane.Item2, plane.Item3);
                        int heightPlane = 500; // If you change, must change below
                        int widthPlanoAndHeight = 500;
                        double depthPlane = 0.5;

                        var axis = cut.Owner.Bar.Route.AsLineSegment();
                        // For a cut at the bar end the axis is reversed, so the direction test
                        // below measures against the direction pointing from the end back along
                        // the bar. Start, Middle and None keep the route direction; any other
                        // position throws.
                        switch (cut.Position)
                        {
                            case AxisPointType.End:
                                axis = new LineSegment3D(axis.EndPoint, axis.StartPoint);
                                break;
                            case AxisPointType.Start:
                            case AxisPointType.Middle:
                            case AxisPointType.None:
                                break;
                            default:
                                throw new Exception("Unknown cut position");
                        }
                        // The plane normal is scaled to 0.5 and turned so that its scalar product
                        // with the axis direction is not negative. The height point is therefore
                        // always on the same side of the plane relative to that axis.
                        var planeNormal = cutPlane.Normal.AsUnitVector() * depthPlane;
                        if (planeNormal.ScalarProduct(axis.Direction.AsVector()) < 0)
                        {
                            planeNormal = planeNormal.Negated();
                        }
                        var planeMiddle = plane.Item1;
                        var planeHeightPoint = planeMiddle.Moved(planeNormal);
                        var planeWidthPoint = plane.Item2;

                        // Only the three points are scaled by 10; the pocket sizes passed below
                        // are given directly.
                        Matrix3D scaleMtx = Matrix3D.CreateScaling(10);
                        planeMiddle = planeMiddle.Transformed(scaleMtx);
                        planeHeightPoint = planeHeightPoint.Transformed(scaleMtx);
                        planeWidthPoint = planeWidthPoint.Transformed(scaleMtx);

                        var pocketPlane = new RectangularPocketExportData(planeMiddle, planeHeightPoint, planeWidthPoint, new Millimeter(widthPlanoAndHeight), new Millimeter(heightPlane), new Millimeter(0d));

                        result.Add(pocketPlane);
                    }

                    return result;
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list, never null, when the owner is not a bar part segment; otherwise
        /// the list holds exactly one pocket. The plane's root point and height vector are mapped
        /// through the segment route's coordinate system after scaling, and the pocket reaches 500
        /// units against the transformed plane normal.
        /// </summary>
        private List<MachiningExportData> CreateExportData(IPartPlaneCut cut)
        {
            var result = new List<MachiningExportData>();

            if (!(cut.Owner is IBarPartSegment barPart))
            {
                return result;
            }

            var height = 5;
            var depth = 500;

            var s2dcsmtx = barPart.Route.GetCoordinateSystem();
            var plane = cut.Geometry;
            var planeRootPoint = plane.RootPoint;
            // The normal is transformed before the scaling is added to the matrix on the next
            // lines, so it keeps its length while the points and the height vector are scaled.
            var planeNormal = plane.Normal.Transformed(s2dcsmtx);

            var mtxCut = Matrix3D.CreateScaling(10);
            s2dcsmtx.Transform(mtxCut);

            // The height vector runs from PointOnPlane to the root point and, once transformed,
            // fixes the pocket's third reference point.
            var planeHeight = plane.RootPoint.AsVector() - plane.PointOnPlane().AsVector();
            planeHeight = planeHeight.Transformed(s2dcsmtx);
            planeRootPoint = planeRootPoint.Transformed(s2dcsmtx);

            var planeNormalPoint = new Point3D(planeRootPoint.X - (planeNormal.X * depth),
                                               planeRootPoint.Y - (planeNormal.Y * depth),
                                               planeRootPoint.Z - (planeNormal.Z * depth));

            var planeHeightPoint = new Point3D(planeRootPoint.X + planeHeight.X, planeRootPoint.Y + planeHeight.Y, planeRootPoint.Z + planeHeight.Z);

            var rectpocketTop = new RectangularPocketExportData(planeRootPoint, planeNormalPoint, planeHeightPoint, new Millimeter(depth), new Millimeter(height), new Millimeter(0d));

            result.Add(rectpocketTop);

            return result;
        }

        /// <summary>
        /// IPartCut is tested before IPartPlaneCut, so an object implementing both is handled as a
        /// part cut. Any other machining yields null.
        /// </summary>
        private List<MachiningExportData> CreateExportData(IMachining machining)
        {
            switch (machining)
            {
                case IPartCut cut:
                    return CreateExportData(cut);

                case IPartPlaneCut planeCut:
                    return CreateExportData(planeCut);
            }

            return null;
        }

        /// <summary>
        ///  Calculate CNC Export Data for a single Segment2D
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        public static List<MachiningExportData> CreateExportData(List<ISegment2D> segments)
        {
            // Never returns null; every rejected contour gives an empty list. The contour must
            // form exactly one valid material region before its shape is classified.
            if (segments == null || segments.Count == 0)
                return new List<MachiningExportData>();


            var region2d = new MaterialRegions(segments);

            if (region2d.Count != 1)
            {
                //Holes in Longhole or pocket were found ... 
                return new List<MachiningExportData>();
            }

            if (!region2d[0].Valid)
            {
                return new List<MachiningExportData>();
            }

            // A contour made of lines alone can only become a plain rectangular pocket.
            var lines = segments.All(segment => segment is LineSegment2D);

            if (lines)
            {
                // linesegments only
                var lSegments = segments.Where(segment => segment is LineSegment2D).Select(segment => segment as LineSegment2D).ToList();
                if (RectangularPocket(lSegments, out RectangularPocketExportData rectPocket))
                {
                    return new List<MachiningExportData>() { rectPocket };
                }
                else
                {
                    return new List<MachiningExportData>();
                }
            }

            // A mix of segment kinds is accepted only as two lines with two arcs (slotted hole) or
            // four lines with four arcs (pocket with rounded corners); every other mix gives an
            // empty list.
            var lineCount = segments.Where(segment => segment is LineSegment2D).Count();
            var arcCount = segments.Where(segment => segment is Arc2D).Count();
            if (lineCount == 2 && arcCount == 2)
            {
                //lines and arc
                if (DetectLonghole(segments, out SlottedHoleExportData resultSlottedHole))
                {
                    return new List<MachiningExportData>() { resultSlottedHole };
                }
                else
                {
                    return new List<MachiningExportData>();
                }
            }

            if (lineCount == 4 && arcCount == 4)
            {
                //Rectangular with 4 arcs
                if (RectangularPocketRoundedCorners(segments, out RectangularPocketExportData resultRectangularPocketRounded))
                {
                    return new List<MachiningExportData>() { resultRectangularPocketRounded };
                }
                else
                {
                    return new List<MachiningExportData>();
                }
            }
            return new List<MachiningExportData>();
        }

        /// <summary>
        /// Accepts only line contours whose consecutive segments are perpendicular. It reports the
        /// rectangle's corner-to-corner lengths as length and height, and its centre as the root
        /// point. Example: corners (0,0), (4,0), (4,2), (0,2) give root (2,1), a direction point at
        /// the right edge's midpoint (4,1), and sizes 40 and 20 after multiplying by ten. The
        /// points themselves are not scaled.
        /// </summary>
        private static bool RectangularPocket(in List<LineSegment2D> lineSegmentList, out RectangularPocketExportData resultrectPocket)
        {
            resultrectPocket = null;

            #region Make ordering/create history of LineSegments
            //make ordering of the linesegments:
            //Second element of lineSegmentList is updated if it is not connected with First

            for (var i = 0; i < lineSegmentList.Count - 1; i++)
            {
                // Each segment is compared only with the one before it; when its start is not
                // within 1e-4 of that segment's end it is reversed, so a closed rectangle ends up
                // as a chain running in one direction.
                if (!lineSegmentList[i].EndPoint.Equals(lineSegmentList[i + 1].StartPoint, 0.0001))
                {//second element of lineSegment is not connected with first one
                    lineSegmentList[i + 1].SwapDirection();
                }
            }
            #endregion

            var angle = 0.0;

            // Only consecutive pairs are tested (|scalar product| at most 1e-4); the last-to-first
            // pair is not, and a single failing pair rejects the contour.
            for (var i = 0; i < lineSegmentList.Count - 1; i++)
            {
                if (System.Math.Abs(lineSegmentList[i].Direction.ScalarProduct(lineSegmentList[i + 1].Direction)) > 0.0001)
                {
                    angle = 1;    //means: angle is not 0.0 or 180°
                }
            }

            if (angle != 0.0)
            {
                return false;
            }

            var topLeft = new Point2D();
            var topRight = new Point2D();
            var bottomLeft = new Point2D(); //0,0
            var bottomRight = new Point2D();

            if (!DetectCorners(lineSegmentList, ref topLeft, ref topRight, ref bottomLeft, ref bottomRight))
            {
                return false;
            }

            var length = topLeft.DistanceTo(topRight); //x
            var height = topLeft.DistanceTo(bottomLeft); //y
            var depth = 0.0;

            // The root point is the midpoint of the bottom-left and top-right corners, which is
            // the rectangle's centre.
            var rootPoint = bottomLeft + topRight.AsVector();
            var rootPointXY = new Point2D(rootPoint.X / 2, rootPoint.Y / 2);

            var rootPointFinal = new Point3D(rootPointXY.X, rootPointXY.Y, 0);
            var planePointFinal = new Point3D(rootPointXY.X, rootPointXY.Y, 0);   //negative length

            // The third point is the midpoint of the right edge, between bottom-right and
            // top-right.
            var planePointX = bottomRight + topRight.AsVector();
            var vecPlanePoint = new Point3D(planePointX.X / 2, planePointX.Y / 2, 0);

            resultrectPocket = new RectangularPocketExportData(rootPointFinal, planePointFinal, vecPlanePoint, new Millimeter(length * 10.0), new Millimeter(height * 10.0), new Millimeter(depth * 10.0));

            return true;
        }

        /// <summary>
        /// Collects the distinct endpoints by exact coordinate equality and fails unless there are
        /// exactly four. The ref arguments are left unchanged on failure. The vertices are sorted
        /// by X: the two smallest form the left pair and the two largest the right pair, and within
        /// each pair the lower Y is the bottom. Example: (0,1), (1,0), (2,1), (1,2) give bottomLeft
        /// (1,0), topLeft (0,1), bottomRight (2,1), topRight (1,2).
        /// </summary>
        public static bool DetectCorners(List<LineSegment2D> segments, ref Point2D topLeft, ref Point2D topRight, ref Point2D bottomLeft, ref Point2D bottomRight)
        {
            var vertexList = new List<Point2D>();

            foreach (var segment in segments)
            {
                if (!vertexList.Any(corner => corner.X == segment.StartPoint.X && corner.Y == segment.StartPoint.Y))
                {
                    vertexList.Add(segment.StartPoint);
                }
                if (!vertexList.Any(corner => corner.X == segment.EndPoint.X && corner.Y == segment.EndPoint.Y))
                {
                    vertexList.Add(segment.EndPoint);
                }
            }

            if (vertexList.Count != 4)
            {
                return false;
            }

            vertexList.Sort((x, y) => x.X.CompareTo(y.X));

            // When the second and third vertices share an X, they are ordered by Y so that the
            // lower one joins the left pair.
            if (vertexList[1].X == vertexList[2].X)
            {
                if (vertexList[1].Y > vertexList[2].Y)
                {
                    var r = new PRIBEREN.NetMath.Point2D(vertexList[1].X, vertexList[1].Y);
                    vertexList[1] = vertexList[2];
                    vertexList[2] = r;
                }
            }

            if (vertexList[0].Y < vertexList[1].Y)
            {
                bottomLeft = vertexList[0];
                topLeft = vertexList[1];
            }
            else
            {
                bottomLeft = vertexList[1];
                topLeft = vertexList[0];
            }

            if (vertexList[2].Y < vertexList[3].Y)
            {
                bottomRight = vertexList[2];
                topRight = vertexList[3];
            }
            else
            {
                bottomRight = vertexList[3];
                topRight = vertexList[2];
            }

            return true;
        }

        /// <summary>
        /// The contour must alternate arc and line all the way round, with the last segment
        /// wrapping to the first. Arcs are replaced by their chords and lines are oriented to run
        /// into the next arc. Every consecutive chord/line pair must then be perpendicular and must
        /// not turn clockwise, and the two bulges must agree within 1e-6.
        /// </summary>
        private static bool DetectLonghole(List<ISegment2D> segments, out SlottedHoleExportData resultSlottedHole)
        {
            resultSlottedHole = null;
            var bulges = new List<double>();
            var arcs = new List<Arc2D>();
            var linesegments = new List<LineSegment2D>();

            for (var i = 0; i < segments.Count; i++)
            {
                var seg = segments[i];
                ISegment2D nextSeg = null;
                if (i == segments.Count - 1)
                {
                    nextSeg = segments[0];
                }
                else
                {
                    nextSeg = segments[i + 1];
                }
                if (seg is Arc2D)
                {
                    if (!(nextSeg is LineSegment2D))
                    {
                        return false;
                    }
                    arcs.Add(seg as Arc2D);
                    // The arc's chord, from its start point to its end point, stands in for the
                    // arc in the later perpendicularity and turn checks.
                    linesegments.Add(new LineSegment2D(seg.StartPoint, seg.EndPoint));
                    bulges.Add((seg as Arc2D).Bulge);
                }
                if (seg is LineSegment2D)
                {
                    if (!(nextSeg is Arc2D))
                    {
                        return false;
                    }
                    // A line that starts where the next arc starts is reversed, so that it ends at
                    // that arc.
                    if (seg.StartPoint.Equals(nextSeg.StartPoint))
                    {
                        linesegments.Add(new LineSegment2D(seg.EndPoint, seg.StartPoint));
                    }
                    else
                    {
                        linesegments.Add(seg as LineSegment2D);
                    }
                }
            }

            for (var i = 0; i < linesegments.Count; i++)
            {
                var seg = linesegments[i];
                LineSegment2D nextSeg = null;
                if (i == segments.Count - 1)
                {
                    nextSeg = linesegments[0];
                }
                else
                {
                    nextSeg = linesegments[i + 1];
                }

                if (System.Math.Abs(seg.Direction.ScalarProduct(nextSeg.Direction)) > 0.0001)
                {
                    return false;
                }

                var segCross = new Vector3D(seg.Direction.X, seg.Direction.Y, 0);
                var nextCross = new Vector3D(nextSeg.Direction.X, nextSeg.Direction.Y, 0);
                var segCrossNew = segCross.VectorProduct(nextCross);
                var turn = new Vector3D(0, 0, 1);

                // A negative z component of the cross product means a clockwise turn, which
                // rejects the contour; collinear pairs (zero) pass this test.
                if (segCrossNew.ScalarProduct(turn) < 0.0)
                {
                    return false;
                }
            }

            if (bulges.Count != 2 || System.Math.Abs(bulges[0] - bulges[1]) > 0.000001)
            {
                return false;
            }

            // Length is the distance between the two arcs' MiddlePoint values; height is the chord
            // length of the first arc. Both are multiplied by ten when the export record is built.
            var length = arcs[0].MiddlePoint.DistanceTo(arcs[1].MiddlePoint);
            var height = arcs[0].StartPoint.DistanceTo(arcs[0].EndPoint);

            // The root point is the midpoint of the two arcs' start points; for example, starts
            // (0,1) and (6,-1) give (3,0).
            var rootPoint = arcs[0].StartPoint + arcs[1].StartPoint.AsVector();
            var rootPointXY = new Point2D(rootPoint.X / 2, rootPoint.Y / 2);

            var rootPointFinal = new Point3D(rootPointXY.X, rootPointXY.Y, 0);
            var planePointFinal = new Point3D(rootPointXY.X, rootPointXY.Y, 0);
            var p1 = arcs[0].Center;
            var p2 = arcs[1].Center;
            var x = 0.0;
            var y = 0.0;
            var vecPlanePoint = default(Point3D);

            // When the arc centres share an X within 0.001, the direction point is the lower
            // centre; otherwise it is the centre with the larger X.
            if (System.Math.Abs(p1.X - p2.X) < 0.001)
            {
                x = p1.X;
                y = p1.Y > p2.Y ? p2.Y : p1.Y;
                vecPlanePoint = new Point3D(x, y, 0);
            }
            else
            {
                vecPlanePoint = p1.X > p2.X ? new Point3D(p1.X, p1.Y, 0) : new Point3D(p2.X, p2.Y, 0);
            }

            resultSlottedHole = new SlottedHoleExportData(rootPointFinal, planePointFinal, vecPlanePoint, new Millimeter(length * 10.0), new Millimeter(height * 10.0));

            return true;
        }

        /// <summary>
        /// The contour must alternate line and arc cyclically, turn only counterclockwise or
        /// straight, and have straight edges that are pairwise perpendicular. It must also have
        /// four bulges equal within 1e-4. The arc centres then decide which corner each arc belongs
        /// to, and the edges leading into the arcs give the sizes. The corner radius is that of the
        /// last arc visited.
        /// </summary>
        private static bool RectangularPocketRoundedCorners(List<ISegment2D> segments, out RectangularPocketExportData resultRectangularPocketRounded)
        {
            resultRectangularPocketRounded = null;
            var bulges = new List<double>();
            var linesegments1 = new List<LineSegment2D>();
            var linesegments2 = new List<LineSegment2D>();
            var linesegments3 = new List<LineSegment2D>();
            var linesegments4 = new List<LineSegment2D>();
            double arcRadius = 0.0;

            for (var i = 0; i < segments.Count; i++)
            {
                var seg = segments[i];
                ISegment2D nextSeg = null;
                if (i == segments.Count - 1)
                {
                    nextSeg = segments[0];
                }
                else
                {
                    nextSeg = segments[i + 1];
                }
                if (seg is Arc2D)
                {
                    if (!(nextSeg is LineSegment2D))
                    {
                        return false;
                    }
                    linesegments1.Add(new LineSegment2D(seg.StartPoint, seg.EndPoint));
                    linesegments3.Add(new LineSegment2D(seg.StartPoint, seg.EndPoint));
                    bulges.Add((seg as Arc2D).Bulge);
                    // A zero-length segment at each arc centre lets DetectCorners treat the four
                    // centres as the corners of a rectangle.
                    linesegments4.Add(new LineSegment2D((seg as Arc2D).Center, (seg as Arc2D).Center));
                    arcRadius = (seg as Arc2D).Radius;
                }
                if (seg is LineSegment2D)
                {
                    if (!(nextSeg is Arc2D))
                    {
                        return false;
                    }
                    if (seg.StartPoint.Equals(nextSeg.StartPoint))
                    {
                        linesegments3.Add(new LineSegment2D(seg.EndPoint, seg.StartPoint));
                        linesegments2.Add(new LineSegment2D(seg.EndPoint, seg.StartPoint));
                    }
                    else
                    {
                        linesegments3.Add(seg as LineSegment2D);
                        linesegments2.Add(seg as LineSegment2D);
                    }
                }
            }

            // The turn check runs over chords and edges together, so a clockwise turn at any joint
            // rejects the contour.
            for (var i = 0; i < linesegments3.Count; i++)
            {
                var seg = linesegments3[i];
                LineSegment2D nextSeg = null;
                if (i == segments.Count - 1)
                {
                    nextSeg = linesegments3[0];
                }
                else
                {
                    nextSeg = linesegments3[i + 1];
                }

                var segCross = new Vector3D(seg.Direction.X, seg.Direction.Y, 0);
                var nextCross = new Vector3D(nextSeg.Direction.X, nextSeg.Direction.Y, 0);
                var segCrossNew = segCross.VectorProduct(nextCross);
                var turn = new Vector3D(0, 0, 1);

                if (segCrossNew.ScalarProduct(turn) < 0.0)
                {
                    return false;
                }
            }

            // Only the straight edges are tested here, including the last-to-first pair, so
            // opposite edges are parallel and neighbouring edges perpendicular.
            for (var i = 0; i < linesegments2.Count; i++)
            {
                var seg = linesegments2[i];
                LineSegment2D nextSeg = null;
                if (i == linesegments2.Count - 1)
                {
                    nextSeg = linesegments2[0];
                }
                else
                {
                    nextSeg = linesegments2[i + 1];
                }

                if (System.Math.Abs(seg.Direction.ScalarProduct(nextSeg.Direction)) > 0.0001)
                {
                    return false;
                }
            }

            //check all bulges
            if (bulges.Count != 4)
            {
                return false;
            }

            var firstBulge = bulges[0];
            if (!bulges.TrueForAll(x => System.Math.Abs(x - firstBulge) < 0.0001))
            {
                return false;
            }

            var topLeft = new Point2D();
            var topRight = new Point2D();
            var bottomLeft = new Point2D();
            var bottomRight = new Point2D();

            // The result of DetectCorners is discarded; if the centres do not give four distinct
            // points, the corner variables keep their default values and no arc centre is expected
            // to match them below.
            _ = DetectCorners(linesegments4, ref topLeft, ref topRight, ref bottomLeft, ref bottomRight);

            var pSeg1 = new Point2D();
            var pSeg2 = new Point2D();
            var pSeg3 = new Point2D();
            var pSeg4 = new Point2D();
            var p1x = new Point2D();
            var p2x = new Point2D();

            // For every segment followed by an arc, the arc's centre tells which corner comes
            // next, and the segment's own start or end point is recorded for that corner.
            for (var i = 0; i < segments.Count; i++)
            {
                var seg = segments[i];
                ISegment2D nextSeg = null;
                if (i == segments.Count - 1)
                {
                    nextSeg = segments[0];
                }
                else
                {
                    nextSeg = segments[i + 1];
                }
                if (nextSeg is Arc2D)
                {
                    var arc = nextSeg as Arc2D;
                    if (arc.Center.Equals(topRight))
                    {
                        pSeg2 = seg.StartPoint;
                    }
                    if (arc.Center.Equals(topLeft))
                    {
                        pSeg3 = seg.StartPoint;
                        pSeg1 = seg.EndPoint;
                    }
                    if (arc.Center.Equals(bottomLeft))
                    {
                        pSeg4 = seg.EndPoint;
                    }
                    if (arc.Center.Equals(bottomRight))
                    {
                        p1x = seg.EndPoint;
                        p2x = seg.EndPoint;
                    }
                }
            }

            //Rectangle

            var rootPoint = pSeg3.AsVector() + p2x.AsVector();
            var rootpointFinal = new Point3D(rootPoint.X / 2, rootPoint.Y / 2, 0);

            var mPoint = pSeg1.AsVector() + p1x.AsVector();
            var middlePoint = new Point2D(mPoint.X / 2, mPoint.Y / 2);
            var middlePointFinal = new Point3D(middlePoint.X, middlePoint.Y, 0);
            var planePointFinal = new Point3D(middlePoint.X, middlePoint.Y, 0); //for z, negative length

            var length = pSeg4.DistanceTo(pSeg2);
            var height = p2x.DistanceTo(pSeg3);

            resultRectangularPocketRounded = new RectangularPocketExportData(middlePointFinal, planePointFinal, rootpointFinal, new Millimeter(length * 10), new Millimeter(height * 10), new Millimeter(arcRadius * 10));

            return true;
        }

        /// <summary>
        /// Concatenates the export data of every machining on the segment. Machinings that
        /// CreateExportData turns into null are skipped, and a null machining collection gives an
        /// empty list.
        /// </summary>
        public virtual List<MachiningExportData> GetMachinings(IBarPartSegment part)
        {
            var result = new List<MachiningExportData>();

            var machinings = part.GetMachinings();
            if (machinings == null)
            {
                return result;
            }

            foreach (var machining in machinings)
            {
                var ed = CreateExportData(machining);
                if (ed != null)
                {
                    result.AddRange(ed);
                }
            }

            return result;
        }
        #endregion //Machining

        /// <summary>
        /// Lists the selectable panel thicknesses between the minimum and the maximum, always in
        /// millimetres. In metric mode it gives every whole millimetre from the floor of the
        /// minimum to the ceiling of the maximum; for example, 5.5 to 8.2 gives 5, 6, 7, 8, 9.
        /// </summary>
        public static List<Millimeter> GetPanelThicknessList(Millimeter minThickness, Millimeter maxThickness, bool isMetric)
        {
            var list = new List<Millimeter>();
            if (isMetric)
            {
                var from = (int)Math.Floor(minThickness.Value);
                var to = (int)Math.Ceiling(maxThickness.Value);

                for (var i = from; i <= to; i++)
                {
                    list.Add(new Millimeter(i));
                }
            }
            else
            {
                // In imperial mode the list starts with the minimum itself and then adds every
                // multiple of 1/16 inch strictly between the minimum and the maximum. It ends with
                // the maximum unless that value is already present. Example: 0.2 to 0.4 inch gives
                // 0.2, 0.25, 0.3125, 0.375 and 0.4.
                var minThicknessInch = minThickness.ToInch();
                var maxThicknessInch = maxThickness.ToInch();

                var step = new Inch(1 / 16d);
                var thick = step;
                list.Add(minThicknessInch.ToMillimeter());
                while (thick < maxThicknessInch)
                {
                    if (thick > minThicknessInch)
                    {
                        list.Add(thick.ToMillimeter());
                    }
                    thick += step;
                }

                if (!list.Contains(maxThicknessInch.ToMillimeter()))
                {
                    list.Add(maxThicknessInch.ToMillimeter());
                }
            }

            return list;
        }

        /// <summary>
        /// Uses the definition's own minimum, maximum and IsMetric flag.
        /// </summary>
        public static List<Millimeter> GetPanelThicknessList(IBarDefinition bar) => GetPanelThicknessList(bar.PanelThicknessMin, bar.PanelThicknessMax, bar.IsMetric);


        /// <summary>
        /// Calculate the PlanarOffset with FrameDistance
        /// </summary>
        /// <param name="bar">Alu-Bar from Element</param>
        /// <param name="frameDistance">gap between Panelsruns</param>
        /// <returns></returns>
        public static Millimeter GetYOffsetForFrameDistance(IBar bar, Millimeter frameDistance)
        {
            // The offset grows as the surface angle closes: at 180° it is sin 90° = 1, so the
            // offset equals the frame distance. At 90°, 10 mm becomes about 14.14 mm.
            return frameDistance / UnitOperations.Sin(bar.Route.SurfaceAngle / 2);
        }

        /// <summary>
        /// Based on Planar offset of Panel, calculate frameDistance with Position of Panel
        /// </summary>
        /// <param name="panel"></param>
        /// <returns></returns>
        public static Millimeter CalculateMostCommonDistance(IPanel panel, ICollection<IBar> bars)
        {
            // Returns the planar distance shared by the largest number of bars, Millimeter.Null
            // when bars is null, and Millimeter.Null when bars is empty. Each bar's distance is
            // X·cos(a/2)·s + Y·sin(a/2), with X and Y from its route transformation origin
            // converted from centimetres and a its surface angle. Example: distances 3, 3 and 5
            // give 3.
            const double tolerance = 0.0001;

            if (bars == null)
            {
                return Millimeter.Null;
            }

            // The comparer treats distances within the tolerance as one key, so nearly equal
            // values are counted together as they are added.
            var distMap = new SortedDictionary<Millimeter, int>(new MillimeterComparer(tolerance));
            foreach (var bar in bars)
            {
                var barPlanarTransformation = bar.RouteTransformation;
                var distMultiplier = 1.0;
                // The sign s is -1 when the panel's surface normal points more along the bar's
                // left normal than along its right normal. It stays +1 when either normal is
                // missing.
                if (bar.Route.LeftNormal != null && bar.Route.RightNormal != null)
                {
                    var barNormal = panel.Surface.Normal;
                    if (barNormal.ScalarProduct(bar.Route.LeftNormal.Value.AsUnitVector()) > barNormal.ScalarProduct(bar.Route.RightNormal.Value.AsUnitVector()))
                        distMultiplier = -1.0;
                }
                var distance1 = Centimeter.ToMillimeter(barPlanarTransformation.Origin.X) * UnitOperations.Cos(bar.Route.SurfaceAngle / 2) * distMultiplier;
                var distance2 = Centimeter.ToMillimeter(barPlanarTransformation.Origin.Y) * UnitOperations.Sin(bar.Route.SurfaceAngle / 2);
                var distance = distance1 + distance2;

                if (distMap.TryGetValue(distance, out var value))
                {
                    distMap[distance] = value + 1;
                }
                else
                {
                    distMap.Add(distance, 1);
                }
            }

            if (distMap.Count == 0)
                distMap.Add(Millimeter.Null, 1);

            var prev = distMap.First().Key;
            // The keys are copied with ToList, so entries can be removed during the loop. After a
            // merge the combined count sits on the later key, which then becomes prev and can
            // absorb the next one.
            foreach (var key in distMap.Keys.Skip(1).ToList())
            {
                if (Math.Abs(prev.Value - key.Value) < tolerance)
                {
                    //merge two
                    distMap[key] = distMap[prev] + distMap[key];
                    distMap.Remove(prev);
                }
                prev = key;
            }

            // Strict greater-than keeps the first entry in sorted order on a tie, so the smallest
            // of equally common distances wins.
            var max = distMap.First();
            foreach (var dist in distMap.Skip(1))
            {
                if (dist.Value > max.Value)
                    max = dist;
            }
            return max.Key;
        }


        /// <summary>
        /// Classifies which side of the surface a bar is shifted to. It returns Unknown when the
        /// outer loop is missing or has fewer than two edges, and Border when the planar X offset
        /// is exactly zero.
        /// </summary>
        public static PlanarDirection GetBarShiftDirection(IPlanarSurface surface, IBar bar)
        {
            var border = surface?.Geometry?.OuterLoop;
            if (border == null || border.Count() < 2)
            {
                return PlanarDirection.Unknown;
            }
            var barTransX = bar.RouteTransformation.Origin.X;
            if (barTransX == 0.0)
            {
                return PlanarDirection.Border;
            }

            // The probe is moved 0.001 along the bar's local X, in the sign of its planar offset,
            // so the test samples just beside the bar axis rather than on it.
            var axisShiftMtx = new Matrix3D(new Point3D(barTransX > 0 ? 0.001 : -0.001, 0.0, 0.0), Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis);
            var axisMtx = bar.Route.GetCoordinateSystem();

            // Maps world coordinates into the bar's local system and rotates them 90° about X, so
            // the surface loops and the probe point are compared in the same 2D section plane.
            var mtx = axisMtx.Inverted().Transformed(Matrix3D.CreateXRotation(Math.PI / 2));

            {
                // The route midpoint is moved into bar coordinates, shifted there, and then
                // brought back before the section mapping is applied.
                var middlePoint = bar.Route.AsLineSegment().MiddlePoint.Transformed(axisMtx.Inverted());
                middlePoint = middlePoint.Transformed(axisShiftMtx);
                var axisMiddlePoint = middlePoint.Transformed(axisMtx);
                var sectionMiddlePoint = axisMiddlePoint.Transformed(mtx).ToPoint2D();
                var tempSurface = new Polygon2D(border.Select(p => p.StartPoint.Transformed(mtx).ToPoint2D()).ToArray());
                // A probe inside the outer loop counts as Material unless it also lies inside one
                // of the holes; a probe outside the outer loop, or inside a hole, counts as
                // Outside.
                if (tempSurface.Covers(sectionMiddlePoint))
                {
                    if (surface.Geometry.HasHoles)
                    {
                        foreach (var hole in surface.Geometry.InnerLoops)
                        {
                            var tempHole = new Polygon2D(hole.Select(p => p.StartPoint.Transformed(mtx).ToPoint2D()).ToArray());
                            if (tempHole.Covers(sectionMiddlePoint))
                            {
                                return PlanarDirection.Outside;
                            }
                        }
                    }
                    return PlanarDirection.Material;
                }
                else
                {
                    return PlanarDirection.Outside;
                }
            }
        }

        public static GlassAlignment GetAlignment(IBar bar, AxisTransformOrientation o)
        {
            // Forwards the bar's definition and route.
            return GetAlignment(bar.Definition, bar.Route, o);
        }

        /// <summary>
        /// Normal orientation, or a route with neither normal, always gives NONE. Left and right
        /// facade definitions give their own side whenever that normal exists, whatever the
        /// orientation. For other definitions, both normals map Surface1 to LEFT and Surface2 to
        /// RIGHT and any other orientation throws; a single normal gives its side for any
        /// orientation.
        /// </summary>
        public static GlassAlignment GetAlignment(IBarDefinition definition, Axis route, AxisTransformOrientation o)
        {
            if (o == AxisTransformOrientation.Normal)
            {
                return GlassAlignment.NONE;
            }

            if (route.LeftNormal == null && route.RightNormal == null)
            {
                return GlassAlignment.NONE;
            }

            switch (definition.Type)
            {
                case BarDefinitionType.ElementFassadeLeft:
                    if (route.LeftNormal == null)
                    {
                        return GlassAlignment.NONE;
                    }
                    return GlassAlignment.LEFT;

                case BarDefinitionType.ElementFassadeRight:
                    if (route.RightNormal == null)
                    {
                        return GlassAlignment.NONE;
                    }
                    return GlassAlignment.RIGHT;

                default:
                    if (route.LeftNormal != null && route.RightNormal != null)
                    {
                        switch (o)
                        {
                            case AxisTransformOrientation.Surface1:
                                return GlassAlignment.LEFT;

                            case AxisTransformOrientation.Surface2:
                                return GlassAlignment.RIGHT;

                            default:
                                throw new Exception("Unknown orientation");
                        }
                    }
                    else if (route.LeftNormal != null)
                    {
                        return GlassAlignment.LEFT;
                    }
                    else if (route.RightNormal != null)
                    {
                        return GlassAlignment.RIGHT;
                    }
                    return GlassAlignment.NONE;
            }
        }


        /// <summary>
        /// NONE maps to Normal, and an alignment equal to the bar's Surface1 alignment maps to
        /// Surface1. Every other alignment falls through to Surface2, including one that matches
        /// neither surface.
        /// </summary>
        public static AxisTransformOrientation GetTransformOrientation(IBar bar, BarTransformationParameters transformationParams)
        {
            if (transformationParams.Alignment == GlassAlignment.NONE)
            {
                return AxisTransformOrientation.Normal;
            }
            else if (transformationParams.Alignment == GetAlignment(bar, AxisTransformOrientation.Surface1))
            {
                return AxisTransformOrientation.Surface1;
            }
            else
            {
                return AxisTransformOrientation.Surface2;
            }
        }


        public static Matrix2D GetProfileTransformation(IBar bar, GlassAlignment side, Millimeter planarOffset, Millimeter alignmentNormalOffset, Radian rotation)
        {
            // Forwards the bar's definition and route.
            return GetProfileTransformation(bar.Definition, bar.Route, side, planarOffset, alignmentNormalOffset, rotation);
        }

        /// <summary>
        /// Returns null when the side is not one the definition can take on this route; the
        /// rotation offset is applied only to definitions that are not element facades.
        /// </summary>
        public static Matrix2D GetProfileTransformation(IBarDefinition definition, Axis route, GlassAlignment side, Millimeter planarOffset, Millimeter alignmentNormalOffset, Radian rotation)
        {
            if (!CheckAlignment(definition, route, side))
            {
                return null;
            }
            return GetProfileTransformation(route, side, planarOffset, alignmentNormalOffset, rotation, useRotationOffset: !Definitions.BarDefinitionHelper.IsElementFacade(definition));
        }

        /// <summary>
        /// Builds a translation out of two offsets, each converted to centimetres: planarOffset
        /// along the alignment-normal direction and alignmentNormalOffset along the normal
        /// direction. This is combined with the given rotation plus the side's rotation offset.
        /// </summary>
        private static Matrix2D GetProfileTransformation(Axis route, GlassAlignment side, Millimeter planarOffset, Millimeter alignmentNormalOffset, Radian rotation, bool useRotationOffset)
        {
            (Vector2D toAlignmentNormalVector, Vector2D toNormalVector, Radian effectiveRotationOffset) = GetBarTransformRelation(route, side, useRotationOffset);

            // Without a side, the normal offset is divided by sin(a/2); for example, at a = 90°, 5
            // mm becomes about 7.07 mm.
            var actualAlignmentNormalOffset = side == GlassAlignment.NONE ? alignmentNormalOffset / UnitOperations.Sin(route.SurfaceAngle / 2) : alignmentNormalOffset;

            toNormalVector *= actualAlignmentNormalOffset.ToCentimeter().Value;
            toAlignmentNormalVector *= planarOffset.ToCentimeter().Value;

            var effectiveTranslation = toNormalVector + toAlignmentNormalVector;
            var effectiveRotation = rotation + effectiveRotationOffset;

            Matrix2D translation = Matrix2D.CreateTranslation(effectiveTranslation);
            Matrix2D rotationMtx = Matrix2D.CreateRotation(effectiveRotation.Value);
            return translation * rotationMtx;
        }

        /// <summary>
        /// NONE and a null definition always pass. Otherwise the side must equal what GetAlignment
        /// gives for Surface1 or for Surface2.
        /// </summary>
        private static bool CheckAlignment(IBarDefinition definition, Axis route, GlassAlignment side)
        {
            if (side == GlassAlignment.NONE)
            {
                return true;
            }
            // The null check must come first, because GetAlignment reads definition.Type whenever
            // the route has a normal.
            if (definition == null)
            {
                return true;
            }
            if (side == GetAlignment(definition, route, AxisTransformOrientation.Surface1) ||
                side == GetAlignment(definition, route, AxisTransformOrientation.Surface2))
            {
                return true;
            }
            return false;
        }

        public static (Vector2D toAlignmentNormalVector, Vector2D toNormalVector, Radian effectiveRotationOffset) GetBarTransformRelation(IBar bar, AxisTransformOrientation o)
        {
            // The side is derived from the bar and orientation first, so it always matches the
            // bar's available normals.
            var alignment = GetAlignment(bar, o);

            return GetBarTransformRelation(bar.Route, alignment, !Definitions.BarDefinitionHelper.IsElementFacade(bar.Definition));
        }

        /// <summary>
        /// Picks the normal for the side, takes the alignment-normal as the route direction crossed
        /// with that normal (reversed for LEFT), and maps both vectors into the route's local
        /// system. The results are cut to their XY parts and normalised. LEFT and RIGHT need the
        /// matching route normal to be present.
        /// </summary>
        private static (Vector2D toAlignmentNormalVector, Vector2D toNormalVector, Radian effectiveRotationOffset) GetBarTransformRelation(Axis route, GlassAlignment side, bool useRotationOffset)
        {
            UnitVector3D axis = route.Direction;
            UnitVector3D normal;
            switch (side)
            {
                case GlassAlignment.NONE:
                    normal = route.Normal;
                    break;
                case GlassAlignment.LEFT:
                    normal = route.LeftNormal.Value.AsUnitVector();
                    break;
                case GlassAlignment.RIGHT:
                    normal = route.RightNormal.Value.AsUnitVector();
                    break;
                default:
                    throw new InvalidOperationException("invalid glass alignment");
            }

            UnitVector3D toAlignmentNormal = axis.VectorProduct(normal);

            if (side == GlassAlignment.LEFT)
            {
                toAlignmentNormal = toAlignmentNormal.Negated();
            }

            Matrix3D axisCs = route.GetCoordinateSystem();
            axisCs.Invert();

            var effectiveRotationOffset = GetRotationOffset(route, side);

            UnitVector3D toAlignmentNormalUnit = toAlignmentNormal.Transformed(axisCs);
            UnitVector3D toNormalUnit = normal.Transformed(axisCs);

            var toAlignmentNormalVector = new Vector2D(toAlignmentNormalUnit.X, toAlignmentNormalUnit.Y).Normalized();
            var toNormalVector = new Vector2D(toNormalUnit.X, toNormalUnit.Y).Normalized();
            // When useRotationOffset is false the offset is R0, so facade element definitions are
            // never rotated by the side.
            return (toAlignmentNormalVector, toNormalVector, useRotationOffset ? effectiveRotationOffset.ToRadian() : Radian.R0);
        }

        /// <summary>
        /// LEFT gives 90° minus half the surface angle and RIGHT the negative of that. At 180° both
        /// are 0°; at 120° they are 30° and -30°.
        /// </summary>
        private static Degree GetRotationOffset(Axis route, GlassAlignment side)
        {
            switch (side)
            {
                case GlassAlignment.NONE:
                    return Degree.D0;
                case GlassAlignment.LEFT:
                    return Degree.D90 - route.SurfaceAngle / 2;
                case GlassAlignment.RIGHT:
                    return (Degree.D90 - route.SurfaceAngle / 2) * -1;
                default:
                    throw new InvalidOperationException("invalid glass alignment");
            }
        }

        /// <summary>
        /// Only sealing parts can be invalid, namely when their sealing gap is zero or negative.
        /// </summary>
        public static bool IsValid(IBarPartDefinition part)
        {
            if (part is ISealingPartDefinition sPart)
            {
                if (sPart.SealingGap.Value <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A bar is valid when every definition used by every part reference passes IsValid; a bar
        /// without part references is valid.
        /// </summary>
        public static bool IsValid(IBarDefinition bar)
        {
            foreach (var part in bar.PartReferences)
            {

                foreach (var child in part.GetUsedDefinitions())
                {
                    if (!IsValid(child))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public virtual (BBox3D, Matrix3D) GetBBox3D(IBarPartSegment bar)
        {
            // A subclass that provides bounding boxes must override this, because the base version
            // always throws.
            throw new NotImplementedException("Implementation only via Inventor");
        }

        /// <summary>
        /// Uses only the first cut found at each end. An end without a machining yields a default
        /// tuple whose null angles become 90°, meaning a square cut.
        /// </summary>
        public BarSegmentCutAngle GetCuts(IBarPartSegment segment)
        {
            var startAngles = GetCutAnglesAt(segment, AxisPointType.Start).FirstOrDefault();
            var endAngles = GetCutAnglesAt(segment, AxisPointType.End).FirstOrDefault();

            return new BarSegmentCutAngle(startAngles.Item1 ?? Degree.D90, startAngles.Item2 ?? Degree.D90, endAngles.Item1 ?? Degree.D90, endAngles.Item2 ?? Degree.D90);
        }

        /// <summary>
        /// The position check runs when the sequence is first enumerated, not when the method is
        /// called. Because the sequence is lazy, GetCuts computes the plane of the first machining
        /// only.
        /// </summary>
        private IEnumerable<(Degree, Degree)> GetCutAnglesAt(IBarPartSegment segment, AxisPointType position)
        {
            if (position != AxisPointType.Start && position != AxisPointType.End)
            {
                throw new InvalidOperationException("cut angles have to be at axis start or end");
            }

            var machinings = segment.GetMachiningsAt(position, false);
            if (machinings == null || machinings.Count <= 0)
            {
                yield break;
            }

            Axis axis = segment.Route;
            // The top view looks along the route normal and the right view along direction ×
            // normal, both through the route start.
            UnitVector3D sideDirection = axis.Direction.VectorProduct(axis.Normal);
            var planeTopView = new Plane(axis.Start, axis.Normal);
            var planeRightView = new Plane(axis.Start, sideDirection);
            bool startOrEnd = position == AxisPointType.Start;
            Matrix3D mtxSegmentToElement = BarHelper.SegmentCsToElementCs(segment);

            foreach (var machining in machinings)
            {
                // The cut plane comes back in bar coordinates and is moved into element
                // coordinates, so that it matches the route used for the view planes.
                Plane cutPlane = GetCutPlane(machining);
                Point3D rootPoint = cutPlane.RootPoint.Transformed(mtxSegmentToElement);
                Vector3D normal = cutPlane.Normal;
                normal = normal.Transformed(mtxSegmentToElement);
                var elementCutPlane = new Plane(rootPoint, normal.AsUnitVector());

                yield return CalculateCutAngles(elementCutPlane, planeTopView, planeRightView, axis.Direction, startOrEnd);
            }
        }

        /// <summary>
        /// The direction points out of the bar: against the axis at the start and along it at the
        /// end. The cut normal is turned to the same side. Each angle is the signed angle from
        /// direction to normal about the view's normal plus 90°, with the right view's sign
        /// reversed, so a cut square to the axis gives 90° in both views.
        /// </summary>
        private static (Degree, Degree) CalculateCutAngles(Plane cutPlane, Plane planeTopView, Plane planeRightView, UnitVector3D axisDir, bool startOrEnd)
        {
            Vector3D direction = startOrEnd ? axisDir.AsVector().Negated() : axisDir.AsVector();
            Vector3D cutNormal = direction.ScalarProduct(cutPlane.Normal) > 0 ? cutPlane.Normal : cutPlane.Normal.Negated();

            Degree topViewAngle = new Radian(direction.SignedAngleTo(cutNormal, planeTopView.Normal)).ToDegree() + Degree.D90;
            Degree rightViewAngle = new Radian(-direction.SignedAngleTo(cutNormal, planeRightView.Normal)).ToDegree() + Degree.D90;

            return (topViewAngle, rightViewAngle);
        }

        /// <summary>
        /// Returns null, not an empty list, when no part reference is a sealing part with a sealing
        /// gap equal to Millimeter.Null, so callers must check for null.
        /// </summary>
        public static List<IBarPartDefinitionVariableReference> GetNullDistanceParts(IBarDefinition barDefinition)
        {
            List<IBarPartDefinitionVariableReference> result = null;

            foreach (var partReference in barDefinition.PartReferences)
            {
                if (partReference.PartDefinition is ISealingPartDefinition sealingPart && sealingPart.SealingGap == Millimeter.Null)
                {
                    if (result == null)
                    {
                        result = new List<IBarPartDefinitionVariableReference>();
                    }
                    result.Add(partReference);
                }
            }

            return result;
        }
    }
}
