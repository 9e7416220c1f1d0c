/*
 * Cuts the end of a bar part segment against a neighbouring border bar inside an Inventor part,
 * and keeps that cut in step with later model changes. Generate asks BarCutCalculator for either
 * up to two cut planes or a closed cut line. It maps the result into part coordinates, builds work
 * points, work planes, sketches and extrude cut features, and wraps them in a client feature. The
 * inputs used, held in a CalculationParams snapshot, and the cut geometry are written into that
 * feature's generic data, and the IGenData overload of Create reads them back. GeometryValid
 * compares that snapshot with the current bars, UpdatePosition shifts an end cut when the owner's
 * length changes, and CalculateExtension lengthens the owner so the cut has material to remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using BRAVATEC.Wrappers.IntefaceBarCuts;
using PRIBEREN.Model;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using Model.Impl.Inventor.Helpers;
using Inventor;
using Axis = PRIBEREN.Model.Axis;
using CutPlane = BRAVATEC.Wrappers.IntefaceBarCuts.Plane;
using Plane = PRIBEREN.NetMath.Plane;
using Point = Inventor.Point;
using Point2D = PRIBEREN.NetMath.Point2D;
using UnitVector3D = PRIBEREN.NetMath.UnitVector3D;
using Vector = Inventor.Vector;

namespace Model.Impl.Inventor.Machinings {
internal class BarPartCut: Machining, IPartCut {
    //Moved to cut feature instead of machining to move cut after load-save
    private const string AppliedGeometryParams = "AppliedGeometryParams";

    /// <summary>
    /// Builds a cut that has not been generated yet: any null argument gives null, and the geometry
    /// data stays null until Generate fills it.
    /// </summary>
    internal static BarPartCut Create(SimpleBarPartSegmentImpl owner, PartCutParams Params, BarID borderBarId) {
        if (owner == null || Params == null || borderBarId == null) {
            return null;
        }

        return new BarPartCut(owner, Params, null, borderBarId);
    }

    /// <summary>
    /// Rebuilds a cut from data stored on its client feature. It returns null when no snapshot can
    /// be read under the AppliedParams key, so a feature without stored parameters yields no
    /// machining.
    /// </summary>
    internal static BarPartCut Create(SimpleBarPartSegmentImpl owner, IGenData gen) {
        if (owner == null || gen == null) {
            return null;
        }

        CalculationParams calculationParams = BinaryDataFactory.ReadObject<CalculationParams>(gen, AppliedParams);
        if (calculationParams == null) {
            return null;
        }

        // Data saved before panel thicknesses were stored leaves them null; the owner's current
        // thickness is used so the snapshot stays comparable in GeometryValid.
        if (calculationParams.BarPanelThickness == null) {
            calculationParams.BarPanelThickness = owner.Bar.PanelThickness;
        }

        if (calculationParams.BorderBarPanelThickness == null) {
            calculationParams.BorderBarPanelThickness = Millimeter.Null;
        }

        IPartCutGeometry geometryData;
        // The stored geometry type follows the cut kind exactly as Generate writes it: plane kinds
        // store CutPlaneData, all others CutLineData.
        if (calculationParams.CutParams.Kind.NeedOwnCutPlane()) {
            geometryData = BinaryDataFactory.ReadObject<CutPlaneData>(gen, AppliedGeometryParams);
        } else {
            geometryData = BinaryDataFactory.ReadObject<CutLineData>(gen, AppliedGeometryParams);
        }

        // Setting the snapshot here lets GeometryValid and Position work from the saved state
        // without running Generate again.
        return new BarPartCut(owner, calculationParams.CutParams, geometryData, calculationParams.BorderBarId) {
            _AppliedParams = calculationParams,
        };
    }

    private BarPartCut(SimpleBarPartSegmentImpl owner, PartCutParams cutParams, IPartCutGeometry geometryData,
        BarID borderBarId): base(owner, borderBarId, true) {
        CutParams = cutParams.Copy();
        _GeometryData = geometryData?.Copy();
    }
    /// <summary>
    /// The clone carries cut parameters and geometry but no snapshot, so its GeometryValid is false
    /// until it is generated. An owner that is not a SimpleBarPartSegmentImpl is passed on as null.
    /// </summary>
    public override IMachining Clone(IPart newOwner) {
        return new BarPartCut(newOwner as SimpleBarPartSegmentImpl, CutParams.Copy(), _GeometryData?.Copy(), BorderBarId);
    }

    /// <summary>
    /// Two cuts count as equal when they share the border bar and the cut parameters; owner,
    /// geometry and snapshot are not compared.
    /// </summary>
    public override bool EqualsTo(IMachining machining) {
        if ((machining as IPartCut) is { } pck) {
            return 
                (this.BorderBarId == pck.BorderBarId) &&
                this.CutParams == pck.CutParams;
        }
        
        return false;
    }

    /// <summary>
    /// Null when the partner object is not a BarID.
    /// </summary>
    public BarID/*IPart in AC*/ BorderBarId => PartnerObjectId as BarID;
    public PartCutParams CutParams { get; }

    /// <summary>
    /// Null until Generate computes the cut or a stored one is loaded.
    /// </summary>
    public IPartCutGeometry Geometry => _GeometryData;
#region Methods
    private IPartCutGeometry _GeometryData;

    /// <summary>
    /// True only when a snapshot exists and every recorded input still matches: the cut parameters,
    /// owner and border directions and normals within _DirectionTolerance, and both route
    /// transformations. Panel thicknesses are compared only in the case below. Any false result
    /// means the cut must be generated again.
    /// </summary>
    public override bool GeometryValid {
        get {
            if (_AppliedParams == null) {
                return false;
            }

            if (CutParams != _AppliedParams.CutParams) {
                return false;
            }

            Axis ownerRoute = Owner.Route;

            if (!ownerRoute.Direction.Equals(_AppliedParams.OwnerDir, _DirectionTolerance)) {
                return false;
            }

            if (!ownerRoute.Normal.Equals(_AppliedParams.OwnerNorm, _DirectionTolerance)) {
                return false;
            }

            // The border bar is looked up by the id stored in the snapshot, so a missing bar makes
            // the geometry invalid.
            IBar borderBar = Owner?.Bar?.Parent?.GetBar(_AppliedParams.BorderBarId);
            if (borderBar == null) {
                return false;
            }

            // Panel thicknesses matter only when either bar is not Typical or the owner's chain
            // lies on a sector other than the frame face side.
            if ((Owner.Bar.Definition.Type != BarDefinitionType.Typical) ||
                (borderBar.Definition.Type != BarDefinitionType.Typical) ||
                (Owner.Chain.Sector != Owner.Bar.Parent.FrameFaceSide)) {//Backward compatibility
                if ((_AppliedParams.BarPanelThickness != Owner.Bar.PanelThickness) ||
                    (_AppliedParams.BorderBarPanelThickness != borderBar.PanelThickness)) {
                    return false;
                }
            }

            if (!borderBar.Route.Direction.Equals(_AppliedParams.BorderDir, _DirectionTolerance)) {
                return false;
            }

            if (!borderBar.Route.Normal.Equals(_AppliedParams.BorderNorm, _DirectionTolerance)) {
                return false;
            }

            if (Owner.Bar.RouteTransformation != _AppliedParams.OwnerRouteTransformation) {
                return false;
            }

            if (borderBar.RouteTransformation != _AppliedParams.BorderRouteTransformation) {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Collects, in the bar's section coordinates, the cut contours of the segments that meet
    /// otherAxis in chains of the given cut class. When a chain has two neighbours and the owner's
    /// alignment is known, only the neighbour whose T-join alignment equals the owner's is taken;
    /// if neither matches, that chain adds nothing. An empty list comes back when no chain
    /// qualifies.
    /// </summary>
    private List<MaterialRegion> GetCutRegions(IBar bar, CutClassData cutClass, Axis otherAxis) {
        var otherBarSegments = new BarPartList();

        foreach (IBarPartChain chain in bar.PartChains) {
            if (!chain.CutClass.Equals(cutClass)) {
                continue;
            }

            var neighbours = chain.GetNeighbours(otherAxis);
            if (neighbours?.Item1 == null) {
                continue;
            }
            if (neighbours?.Item2 == null || Owner.Alignment == GlassAlignment.Unknown) {
                otherBarSegments.Add(neighbours.Item1);
            } else {
                GlassAlignment sourceAlignment = Axis.GetTJoinV_Aligment(otherAxis, neighbours.Item1.Route);
                GlassAlignment otherAlignment = Axis.GetTJoinV_Aligment(otherAxis, neighbours.Item2.Route);
                GlassAlignment myAlignment = Owner.Alignment;

                if (myAlignment == sourceAlignment) {
                    otherBarSegments.Add(neighbours.Item1);
                } else if (myAlignment == otherAlignment) {
                    otherBarSegments.Add(neighbours.Item2);
                }
            }
        }

        var regions = new List<MaterialRegion>();
        foreach (IBarPartSegment segment in otherBarSegments) {
            // Each contour copy is moved by its segment's transformation so all regions share the
            // bar's coordinate frame.
            Matrix2D toMtx = bar.GetSegmentTransformation(segment);
            regions.Add(segment.Definition.CutContour.Copy());
            regions.Last().Transform(toMtx);
        }

        return regions;
    }
    
    /// <summary>
    /// Adds a fixed, visible work point at p0 in the part.
    /// </summary>
    private WorkPoint CreatePoint(Point3D p0) {
        bool visible = true;
        return ComponentDefinition.WorkPoints.AddFixed(
            GeometryFactory.Create(p0),
            visible);
    }
    
    /// <summary>
    /// Builds a work plane through wp0, normal to the work axis from wp0 to p1. The normal is
    /// flipped when it points away from p1, so it always runs from wp0 toward p1.
    /// </summary>
    private WorkPlane CreatePlane(WorkPoint wp0, Point3D p1) {
        bool visible = true;
        WorkPoint wp1 = ComponentDefinition.WorkPoints.AddFixed(
            GeometryFactory.Create(p1),
            visible);
        
        WorkAxis wa = ComponentDefinition.WorkAxes.AddByTwoPoints(wp0, wp1, visible);
        WorkPlane wPlane = ComponentDefinition.WorkPlanes.AddByNormalToCurve(wa, wp0, visible);
        if (GeometryFactory.Create(wp0.Point).VectorTo(p1).AsUnitVector().ScalarProduct(GeometryFactory.Create(wPlane.Plane.Normal)) < 0)
            {
                wPlane.FlipNormal();
            }
        
        return wPlane;
    }

    /// <summary>
    /// The normal of a three-point plane depends on how Inventor orders the points; callers set its
    /// orientation afterwards.
    /// </summary>
    private WorkPlane CreatePlane(WorkPoint wp0, Point3D p1, Point3D p2) {
        bool visible = true;
        WorkPoint wp1 = ComponentDefinition.WorkPoints.AddFixed(
            GeometryFactory.Create(p1),
            visible);
        WorkPoint wp2 = ComponentDefinition.WorkPoints.AddFixed(
            GeometryFactory.Create(p2),
            visible);
        
        return ComponentDefinition.WorkPlanes.AddByThreePoints(wp0, wp1, wp2, visible);
    }

    /// <summary>
    /// Returns true at once when already generated. Returns false when the owner body is invalid,
    /// the kind is NoCut, the border bar or route is missing, or no extrude feature could be made.
    /// </summary>
    public override bool Generate() {
        if (IsGenerated) {
            return true;
        }

        if (!Owner.IsBodyValid) {
            return false;
        }

        if (CutParams.Kind == BarCutKind.NoCut) {
            return false;
        }

        IBar bar = Owner.Bar;
        IBar otherBar = Owner?.Bar?.Parent?.GetBar(BorderBarId);
        Axis myAxis = Owner.Route;

        if (otherBar == null || myAxis == null) {
            return false;
        }

        // The snapshot is taken from the current state before any geometry is built.
        _AppliedParams = new CalculationParams(Owner, CutParams, otherBar);

        PartCutParams cutParams = CutParams;
        // MyCutOther is calculated as WeldVertical and OtherCutMy as WeldRisk, but only on a local
        // copy; CutParams keeps the original kind for EqualsTo, GeometryValid and storage.
        if (cutParams.Kind == BarCutKind.MyCutOther || cutParams.Kind == BarCutKind.OtherCutMy) {
            cutParams = CutParams.Copy();
            cutParams.Kind = (cutParams.Kind == BarCutKind.MyCutOther) ? BarCutKind.WeldVertical : BarCutKind.WeldRisk;
        }


        Axis otherAxis = null;
        AxisPointType position = Position;

        //look for axis crossing situations
        {
            // Routes that share an end point form a corner joint, and the border route is used
            // whole as the other axis.
            if ((otherBar.Route.Start.Equals(bar.Route.Start, 0.001) ||
                 otherBar.Route.Start.Equals(bar.Route.End) ||
                 otherBar.Route.End.Equals(bar.Route.Start, 0.001) ||
                 otherBar.Route.End.Equals(bar.Route.End, 0.001))) {
                otherAxis = new Axis(otherBar.Route);
            } else {
                // Otherwise the owner ends on the border bar in a T-join. For Sector0 or Sector1
                // alignment a shorter crossing route runs from the owner's touching end to one end
                // of the border route. The end is chosen by the sign of (owner direction ×
                // direction to the far point) · owner normal; Sector1 uses the opposite sign to
                // Sector0.
                LineSegment3D corssingRoute = null;

                if (Owner.Alignment == GlassAlignment.Sector0) {
                    if (otherBar.Route.ContainsPoint(bar.Route.End)) {
                        var test = new LineSegment3D(bar.Route.Start, otherBar.Route.Start);
                        var newPlaceDir = bar.Route.Direction.VectorProduct(test.Direction);
                        var sc = newPlaceDir.ScalarProduct(bar.Route.Normal);
                        if (sc > 0) {
                            corssingRoute = new LineSegment3D(bar.Route.End, otherBar.Route.Start);
                        } else {
                            corssingRoute = new LineSegment3D(bar.Route.End, otherBar.Route.End);
                        }
                    } else if (otherBar.Route.ContainsPoint(bar.Route.Start)) {
                        var test = new LineSegment3D(bar.Route.End, otherBar.Route.Start);
                        var newPlaceDir = bar.Route.Direction.VectorProduct(test.Direction);
                        var sc = newPlaceDir.ScalarProduct(bar.Route.Normal);
                        if (sc > 0) {
                            corssingRoute = new LineSegment3D(bar.Route.Start, otherBar.Route.Start);
                        } else {
                            corssingRoute = new LineSegment3D(bar.Route.Start, otherBar.Route.End);
                        }
                    }
                } else if (Owner.Alignment == GlassAlignment.Sector1) {
                    if (otherBar.Route.ContainsPoint(bar.Route.End)) {
                        var test = new LineSegment3D(bar.Route.Start, otherBar.Route.Start);
                        var newPlaceDir = bar.Route.Direction.VectorProduct(test.Direction);
                       
                        var sc = newPlaceDir.ScalarProduct(bar.Route.Normal);
                        if (sc < 0) {
                            corssingRoute = new LineSegment3D(bar.Route.End, otherBar.Route.Start);
                        } else {
                            corssingRoute = new LineSegment3D(bar.Route.End, otherBar.Route.End);
                        }
                    } else if (otherBar.Route.ContainsPoint(bar.Route.Start)) {
                        var test = new LineSegment3D(bar.Route.End, otherBar.Route.Start);
                        var newPlaceDir = bar.Route.Direction.VectorProduct(test.Direction);
                        var sc = newPlaceDir.ScalarProduct(bar.Route.Normal);
                        if (sc < 0) {
                            corssingRoute = new LineSegment3D(bar.Route.Start, otherBar.Route.Start);
                        } else {
                            corssingRoute = new LineSegment3D(bar.Route.Start, otherBar.Route.End);
                        }
                    }
                }

                // With no crossing route found, including the case where neither owner end lies on
                // the border route, the whole border route is used.
                if (corssingRoute == null) {
                    otherAxis = new Axis(otherBar.Route);
                    
                } else {
                    // The crossing route is turned to run like the border route, so the new axis
                    // has the border's direction together with its normals and alignment.
                    var dir = corssingRoute.Direction;
                    if (!dir.Equals(otherBar.Route.Direction, 0.001)) {
                        corssingRoute.SwapDirection();
                    }

                    otherAxis = new Axis(corssingRoute.StartPoint, corssingRoute.EndPoint,
                        otherBar.Route.Normal, otherBar.Route.LeftNormal, otherBar.Route.RightNormal,
                        otherBar.Route.Alignment);
                }
            }
        }

        // Only segments of this sector and cut class take part, on both the owner side and the
        // border side.
        CutClassData cutClass = new CutClassData(Owner.Chain.Sector, Owner.Definition.CutClass);

        var myCutRegions = GetCutRegions(bar, cutClass, otherBar.Route);
        var otherCutRegions = GetCutRegions(otherBar, cutClass, bar.Route);

        var myCutData = new BarCutCalculator.BarCutData(myAxis,
                                                        myCutRegions,
                                                        bar.Definition.Type,
                                                        bar.GetGroupTransformation());
        // Plane cuts use the crossing axis found above; cut line calculations always use the full
        // border route.
        BarCutCalculator.BarCutData otherCutData;
        if (cutParams.Kind.NeedOwnCutPlane()) {
            otherCutData = new BarCutCalculator.BarCutData(otherAxis,
                otherCutRegions,
                otherBar.Definition.Type,
                otherBar.GetGroupTransformation());
        } else {
            otherCutData = new BarCutCalculator.BarCutData(otherBar.Route,
                otherCutRegions,
                otherBar.Definition.Type,
                otherBar.GetGroupTransformation());
        }

        // backRotation is built from the owner segment's place in its bar and composed with the
        // owner route's coordinate system. Mirroring is tested before the route system is added.
        // The inverse then carries each calculated point into part space before it becomes a work
        // point.
        Matrix2D res = bar.GetSegmentTransformation(Owner);

        Matrix3D backRotation = new Matrix3D(res.Origin, res.XAxis, res.YAxis, new Vector3D(0,0,1));
        bool mirrored = IsMirrored(backRotation);
        backRotation.Transform(myAxis.GetCoordinateSystem());
        backRotation.Invert();

        WorkPoint wp0 = null;
        ExtrudeFeature ef0 = null;
        ExtrudeFeature ef1 = null;
        if (cutParams.Kind.NeedOwnCutPlane()) {
            // At most two planes are accepted; more throw, and a null result leaves ef0 null so
            // Generate returns false below.
            var plains = BarCutCalculator.CalculateCutPlanes(Owner.Bar.Parent.Framework,
                myCutData,
                otherCutData,
                cutParams);
            
            if (plains != null) {
                if (plains.Count > 2) {
                    throw new Exception("invalid number of cut planes");
                }

                // The plane points are stored as the calculator returned them, before
                // backRotation, so saved geometry stays in calculator coordinates.
                var machiningGeometryData = new List<Tuple<Point3D, Point3D, Point3D>>();
                foreach (CutPlane plane in plains) {
                    machiningGeometryData.Add(Tuple.Create(plane.P0, plane.P1, plane.P2));
                }

                _GeometryData = new CutPlaneData(machiningGeometryData);

                // The first work point is kept in wp0; ef0 takes the first plane's feature and ef1
                // the second's.
                foreach (CutPlane plane in plains) {
                    WorkPoint wp_0 = CreatePoint(plane.P0.Transformed(backRotation));
                    if (wp0 == null) {
                        wp0 = wp_0;
                    }

                    WorkPlane wp = CreatePlane(wp_0, plane.P1.Transformed(backRotation), plane.P2.Transformed(backRotation));
                    // The plane normal is forced onto local +Z for an End cut and onto −Z for a
                    // Start cut. Example: at the End, posR is (0,0,1), and a normal with negative
                    // Z is flipped.
                    UnitVector3D posR = new UnitVector3D(0, 0, 1);
                    if (position == AxisPointType.Start)
                    {
                        posR.Negate();
                    }
                    if (posR.ScalarProduct(GeometryFactory.Create(wp.Plane.Normal)) < 0)
                    {
                        wp.FlipNormal();
                    }

                    PlanarSketch sk = ComponentDefinition.Sketches.Add(wp);
                    sk.Visible = false;
                    sk.DeferUpdates = true;
                    TransientGeometry Gm = (sk.Application as global::Inventor.Application).TransientGeometry;
                    // A 2000 by 2000 rectangle centred on the sketch origin stands in as an
                    // unbounded cutting face.
                    sk.SketchLines.AddAsTwoPointRectangle(
                        Gm.CreatePoint2d(-1000, -1000),
                        Gm.CreatePoint2d(1000, 1000));
                    Profile pr = sk.Profiles.AddForSolid();
                    ExtrudeDefinition exDef = ComponentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(
                        pr,
                        PartFeatureOperationEnum.kCutOperation);
                    
                    // The extrusion depth is four times the border route length, taken in
                    // Inventor's negative extent direction.
                    exDef.SetDistanceExtent(otherBar.Route.Length * 4, PartFeatureExtentDirectionEnum.kNegativeExtentDirection);
                    ExtrudeFeature ef2 = ComponentDefinition.Features.ExtrudeFeatures.Add(exDef);
                    if (ef0 == null) {
                        ef0 = ef2;
                    } else {
                        ef1 = ef2;
                    }
                }
            }
        } else {
            // The line branch needs a closed cut line forming exactly one valid region; otherwise
            // Generate returns false.
            List<ISegment2D> cutLine = BarCutCalculator.CalculateCutLine(
                myCutData,
                otherCutData,
                cutParams);
            MaterialRegion cutRegion = GetRegion(cutLine);

            if (cutRegion == null) {
                return false;
            }

            // The cut plane passes through the crossing of the owner axis with the other axis,
            // with its normal along the other axis.
            Point3D cutOriginPoint = myAxis.IntersectWith(otherAxis);
            UnitVector3D cutLineVector = otherAxis.GetDirectionTo(cutOriginPoint);

            wp0 = CreatePoint(cutOriginPoint.Transformed(backRotation));
            WorkPoint wp = wp0;
            Point3D snd = cutOriginPoint.Moved(cutLineVector.AsVector());
            //create cut plane
            WorkPlane wp_ = CreatePlane(wp, snd.Transformed(backRotation));
            // The two flips together leave the normal along the image of −otherAxis.Direction when
            // not mirrored, and +otherAxis.Direction when mirrored. Example: if cutLineVector
            // opposes the axis, the first flip turns the normal to the axis direction and the
            // second reverses it.
            if (cutLineVector.ScalarProduct(otherAxis.Direction) < 0) {
                wp_.FlipNormal();
            }

            if (!mirrored) {
                wp_.FlipNormal();
            }

            // WeldVertical keeps the calculated line as is; other kinds store the open cut line
            // taken from the closed contour.
            var cutLine3d = (cutParams.Kind != BarCutKind.WeldVertical)
                ? BarCutCalculator.GetCutlineFromClosedLine(cutLine)
                : cutLine;
            
            
            // The normal is taken back through the inverse of backRotation so the stored data lies
            // in calculator coordinates, as in the plane branch.
            _GeometryData = new CutLineData(cutLine3d, GeometryFactory.Create(wp_.Plane.Normal).Transformed(backRotation.Inverted()));
            
            

            PlanarSketch skTest = ComponentDefinition.Sketches.Add(wp_);
            skTest.Visible = false;
            skTest.DeferUpdates = true;
            // A fixed work axis along the border's normal, set as the sketch's Y axis, orients the
            // sketch so the region's 2D coordinates line up with the border bar.
            WorkAxis mywAxe = ComponentDefinition.WorkAxes.AddFixed(
                GeometryFactory.Create(cutOriginPoint.Transformed(backRotation)),
                GeometryFactory.Create(otherAxis.Normal.AsVector().Transformed(backRotation)).AsUnitVector(),
                true);
            skTest.AxisEntity = mywAxe;
            skTest.AxisIsX = false;
            skTest.NaturalAxisDirection = true;
            // The profile built next comes from what SketchBlockHelper.ReadRegion adds for
            // cutRegion to the sketch's line and arc collections.
            SketchBlockHelper.ReadRegion(skTest.SketchLines, skTest.SketchArcs, cutRegion, System.Drawing.Color.Empty);

            Profile pr = skTest.Profiles.AddForSolid();
            ExtrudeDefinition exDef = ComponentDefinition.Features.ExtrudeFeatures.CreateExtrudeDefinition(pr,
                                                                                                           PartFeatureOperationEnum
                                                                                                               .
                                                                                                               kCutOperation);
            // The symmetric extent reaches four times the border length to each side of the plane.
            exDef.SetDistanceExtent(otherBar.Route.Length * 4, PartFeatureExtentDirectionEnum.kSymmetricExtentDirection);
            ef0 = ComponentDefinition.Features.ExtrudeFeatures.Add(exDef);
        }

        if (ef0 == null) {
            return false;
        }

        // The extension lands on the end the cut belongs to; a position of None changes neither
        // length.
        Millimeter extension = CalculateExtension(Owner, otherBar, position, cutParams.Kind, cutParams.Offset);
        switch (position) {
            case AxisPointType.Start: Owner.StartAdditionalLen = extension; break;
            case AxisPointType.End: Owner.EndAdditionalLen = extension; break;
        }

        // Both stores go to the client feature's generic data, so the IGenData overload of Create
        // can rebuild this cut after load.
        ClientFeature = CutFeature.Factory.Create(ef0, ef1);

        if (ClientFeature != null) {
            BinaryDataFactory.WriteObject(ClientFeature.GetGenData(true), AppliedParams, _AppliedParams);
        }

        if (ClientFeature != null && _GeometryData != null) {
            BinaryDataFactory.WriteObject(ClientFeature.GetGenData(true), AppliedGeometryParams, _GeometryData);
        }

        return true;
    }

    /// <summary>
    /// Follows a length change of a generated End cut by moving its extrudes instead of
    /// regenerating them. Cuts at other positions, changes below _DirectionTolerance and a missing
    /// border bar return true without moving anything. It returns false when not generated or when
    /// any extrude does not use a distance extent.
    /// </summary>
    public override bool UpdatePosition() {
        if (!IsGenerated) {
            return false;
        }

        if (Position != AxisPointType.End) {
            return true;
        }

        // Example: a recorded length of 120 and a current length of 125 give a shift of 5, so the
        // drive vector is (0,0,-5).
        double shiftLength = Owner.Route.Length - _AppliedParams.OwnerLength;
        if (Math.Abs(shiftLength) < _DirectionTolerance) {
            return true;
        }
        
        IBar borderBar = Owner.Bar.Parent.GetBar(_AppliedParams.BorderBarId);

        if (borderBar == null) {
            return true;
        }

        Vector drive = GeometryFactory.Create(new UnitVector3D(0, 0, -1) * shiftLength);

        IEnumerable<ExtrudeFeature> extrudes = ClientFeature.Definition.ClientFeatureElements
                                                            .OfType<ClientFeatureElement>()
                                                            .Select(element => element.Element)
                                                            .OfType<ExtrudeFeature>();

        if (extrudes.Any(f => f.Definition.ExtentType != PartFeatureExtentEnum.kDistanceExtent)) {
            return false;
        }

        foreach (ExtrudeFeature extrude in extrudes) {
            Move(extrude, drive);
        }

        // The snapshot is taken again and stored, so the next shift is measured from the new
        // length.
        _AppliedParams = new CalculationParams(Owner, CutParams, borderBar);
        BinaryDataFactory.WriteObject(ClientFeature.GetGenData(true), AppliedParams, _AppliedParams);

        return true;
    }
	#endregion

    #region move extrude
    /// <summary>
    /// Moves an extrude by moving the work plane and work axis of the sketch its profile lies on.
    /// Extrudes whose profile is not on a planar sketch are left alone.
    /// </summary>
    private static void Move(ExtrudeFeature extrude, Vector offset)
    {
        PlanarSketch sketch = extrude.Definition.Profile.Parent as PlanarSketch;
        
        if (sketch != null)
        {
            WorkPlane wp = sketch.PlanarEntity as WorkPlane;
            if (wp != null)
            {
                Move(wp, offset);
            }
            WorkAxis wa = sketch.AxisEntity as WorkAxis;
            if (wa != null)
            {
                Move(wa, offset);
            }
        }
    }

    /// <summary>
    /// When an axis drives the plane, its points are moved through that axis only; moving them
    /// directly as well would shift the shared start point twice. A plane by three points has no
    /// axis, so all its points move. Any other driver throws NotSupportedException.
    /// </summary>
    private static void Move(WorkPlane workPlane, Vector offset)
    {
        bool moveChild = workPlane.DrivenBy.OfType<WorkAxis>().Any();
        foreach (object item in workPlane.DrivenBy)
        {
            WorkPoint point = item as WorkPoint;
            if (point != null)
            {
                if (!moveChild)
                {
                    Move(point, offset);
                }
            }
            else
            {
                WorkAxis axis = item as WorkAxis;
                if (axis != null)
                {
                    Move(axis, offset);
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
        }
    }

    /// <summary>
    /// An axis driven by points is moved by moving those points; an axis with no drivers is fixed
    /// again at its root point plus the offset, keeping its direction.
    /// </summary>
    private static void Move(WorkAxis axis, Vector offset)
    {
        
        if (axis.DrivenBy.Count > 0)
        {
            foreach (object item in axis.DrivenBy)
            {
                WorkPoint point = item as WorkPoint;
                if (point != null)
                {
                    Move(point, offset);
                }
            }
        }
        else
        {
            global::Inventor.Line line = axis.Line;
            global::Inventor.Point point = line.RootPoint.Copy();
            point.TranslateBy(offset);
            axis.SetFixed(point, line.Direction);
        }
    }

    /// <summary>
    /// Fixes the work point again at a translated copy of its position.
    /// </summary>
    private static void Move(WorkPoint point, Vector offset)
    {
        global::Inventor.Point pnt = point.Point.Copy();
        pnt.TranslateBy(offset);
        point.SetFixed(pnt);
    }
    #endregion
    /// <summary>
    /// Snapshot of everything a generated cut depends on: cut parameters, border bar id, directions
    /// and normals of both routes, panel thicknesses, route transformations and the owner's length.
    /// </summary>
    private class CalculationParams: IBinaryDataObject, IBinaryDataObject_old {
        //for compatibility with old implementation
        private const string OwnerDirS = "OwnerDir";
        private const string OwnerNormS = "OwnerNorm";
        private const string BorderDirS = "BorderDir";
        private const string BorderNormS = "BorderNorm";
        private const string OwnerLengthS = "OwnerLength";
        #region Constructors
        /// <summary>
        /// BorderBarId must be set before OwnerLength, because GetConnectionType looks the border
        /// bar up through it. OwnerLength is recorded only for an End connection, otherwise 0.
        /// </summary>
        public CalculationParams(IBarPartSegment owner, PartCutParams cutParams, IBar borderBar) {
            CutParams = cutParams;
            OwnerDir = owner.Route.Direction;
            OwnerNorm = owner.Route.Normal;
            BarPanelThickness = owner.Bar.PanelThickness;
            BorderBarId = borderBar.Id;
            BorderDir = borderBar.Route.Direction;
            BorderNorm = borderBar.Route.Normal;
            BorderBarPanelThickness = borderBar.PanelThickness;
            OwnerLength = GetConnectionType(owner) == AxisPointType.End ? owner.Route.Length : 0.0;
            //geometry matrix
            OwnerRouteTransformation = owner.Bar.RouteTransformation.Copy();
            BorderRouteTransformation = borderBar.RouteTransformation.Copy();
        }

        /// <summary>
        /// Used before one of the InitFrom overloads fills the fields.
        /// </summary>
        public CalculationParams() {
            CutParams = new PartCutParams();
        }
        #endregion

        /// <summary>
        /// Returns None when the border bar cannot be found or the owner has no route.
        /// </summary>
        internal AxisPointType GetConnectionType(IBarPartSegment owner) {
            var borderBar = owner.Bar.Parent.GetBar(BorderBarId);
            if (borderBar != null && owner.Route != null) {
                return owner.Route.GetConnectionVertexType(borderBar.Route);
            }

            return AxisPointType.None;
        }
    #region IBinaryDataObject
        /// <summary>
        /// Written first by ToBytes and checked first when reading bytes.
        /// </summary>
        public string TypeId => "PCCP"; //short of PartCutCalculationParams

        /// <summary>
        /// Reads the older attribute format. It fails when the cut parameters fail or when "cutId"
        /// is missing or not a GUID. Thicknesses and transformations are not read here and keep
        /// their defaults.
        /// </summary>
        public bool InitFrom(IGenData gen) {
            if (!CutParams.InitFrom(gen)) {
                return false;
            }

            string cutId = gen?.Get("cutId", "");
            
            if (string.IsNullOrEmpty(cutId) || !Guid.TryParse(cutId, out Guid id)) {
                return false;
            }

            BorderBarId = new BarID(id);
            OwnerDir = AttributeHelper.Get(OwnerDirS, gen);
            OwnerNorm = AttributeHelper.Get(OwnerNormS, gen);
            BorderDir = AttributeHelper.Get(BorderDirS, gen);
            BorderNorm = AttributeHelper.Get(BorderNormS, gen);
            OwnerLength = gen.Get(OwnerLengthS, 0.0);

            return true;
        }

        /// <summary>
        /// The layout is: type id, version, length-prefixed cut parameter bytes, border id, four
        /// unit vectors and the owner length. Version 2 adds both thicknesses and version 3 both
        /// route transformations. Versions above 3 throw, and data below version 3 gets identity
        /// transformations.
        /// </summary>
        public void InitFrom(Byte[] bytes) {
            if (bytes == null || bytes.Length == 0) {
                throw new Exception("bytes == null || bytes.Length == 0");
            }
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
            if (reader == null) {
                throw new Exception("reader is null");
            }
            if (reader.ReadString() != TypeId) {
                throw new Exception("Wrong type");
            }
            Int32 ver = reader.ReadInt32();
            if (ver > version) {
                throw new Exception("Wrong version");
            }
            Int32 ln = reader.ReadInt32();
            Byte[] cutBytes = reader.ReadBytes(ln);
            CutParams.InitFrom(cutBytes);

            BorderBarId = BinaryDataFactory.ReadBarID(reader);
            OwnerDir = BinaryDataFactory.ReadUnitVector3D(reader);
            OwnerNorm = BinaryDataFactory.ReadUnitVector3D(reader);
            BorderDir = BinaryDataFactory.ReadUnitVector3D(reader);
            BorderNorm = BinaryDataFactory.ReadUnitVector3D(reader);
            OwnerLength = reader.ReadDouble();
            if (ver > 1) {
                BarPanelThickness = new Millimeter(reader.ReadDouble());
                BorderBarPanelThickness = new Millimeter(reader.ReadDouble());
            }

            if (ver > 2) {
                OwnerRouteTransformation = BinaryDataFactory.ReadMatrix2D(reader);
                BorderRouteTransformation = BinaryDataFactory.ReadMatrix2D(reader);
            } else {
                OwnerRouteTransformation = Matrix2D.Identity;
                BorderRouteTransformation = Matrix2D.Identity;
            }
        }


        /// <summary>
        /// Always writes the current version layout, in the same order InitFrom reads it.
        /// </summary>
        public Byte[] ToBytes() {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(TypeId);
            writer.Write(version);
            Byte[] cutBytes = this.CutParams.ToBytes();
            writer.Write(cutBytes.Length);
            writer.Write(cutBytes);
            BinaryDataFactory.Write(writer, BorderBarId);
            BinaryDataFactory.Write(writer, OwnerDir);
            BinaryDataFactory.Write(writer, OwnerNorm);
            BinaryDataFactory.Write(writer, BorderDir);
            BinaryDataFactory.Write(writer, BorderNorm);
            writer.Write(OwnerLength);
            writer.Write(BarPanelThickness.Value);
            writer.Write(BorderBarPanelThickness.Value);
            BinaryDataFactory.Write(writer, OwnerRouteTransformation);
            BinaryDataFactory.Write(writer, BorderRouteTransformation);
            return stream.ToArray();
        }
    #endregion

        internal BarID BorderBarId { get; private set; }
        internal Millimeter BarPanelThickness { get; set; }
        internal Millimeter BorderBarPanelThickness { get; set; }
        internal PartCutParams CutParams { get; private set; }
        internal UnitVector3D OwnerDir { get; private set; }
        internal UnitVector3D OwnerNorm { get; private set; }
        internal UnitVector3D BorderDir { get; private set; }
        internal UnitVector3D BorderNorm { get; private set; }
        internal Matrix2D OwnerRouteTransformation { get; private set; }
        internal Matrix2D BorderRouteTransformation { get; private set; }
        internal double OwnerLength { get; set; }

        /// <summary>
        /// Highest version InitFrom accepts and the one ToBytes writes.
        /// </summary>
        private static int version = 3;
    }

    /// <summary>
    /// Null until Generate runs or a stored snapshot is loaded; GeometryValid, Position and
    /// UpdatePosition depend on it.
    /// </summary>
    private CalculationParams _AppliedParams;
    public IBarPartSegment Owner => base.Owner as IBarPartSegment;
    /// <summary>
    /// Also serves as the length threshold in UpdatePosition.
    /// </summary>
    private const double _DirectionTolerance = 1E-06;

    /// <summary>
    /// With a snapshot, the position is worked out again from the current routes each time. Without
    /// one, a result other than None is cached in _Position, while None is looked up again on the
    /// next call.
    /// </summary>
    public override AxisPointType Position {
        get {
            if (_AppliedParams != null) {
                return _AppliedParams.GetConnectionType(Owner);
            }
            if (_Position != AxisPointType.None) {
                return _Position;
            }
            
            IBar otherBar = Owner.Bar.Parent.GetBar(BorderBarId);
            _Position = (otherBar == null) ? AxisPointType.None : Owner.Route.GetConnectionVertexType(otherBar.Route);

            return _Position;
        }
    }
    private AxisPointType _Position;

    /// <summary>
    /// Detects a left-handed frame: (X × Y) · Z is negative. Example: X = (1,0,0), Y = (0,-1,0)
    /// gives X × Y = (0,0,-1), and with Z = (0,0,1) the product is −1, so the frame is mirrored.
    /// </summary>
    private static bool IsMirrored(Matrix3D mtx) {
        Vector3D f = mtx.XAxis.VectorProduct(mtx.YAxis);
        return f.ScalarProduct(mtx.ZAxis) < 0;
    }

    /// <summary>
    /// Works out how far the owner must be lengthened at the cut end so the cut crosses its whole
    /// section. It returns zero for WeldVertical and for parallel bars. The border bar's section
    /// box, widened by the offset, is carried into the owner's route frame. Its edges along the
    /// border direction are intersected with the owner's section limits, giving positions along the
    /// owner axis.
    /// </summary>
    static private Millimeter CalculateExtension(IBarPartSegment owner, IBar cutBar, AxisPointType position, BarCutKind cutKind, Millimeter offset) {
        if (cutKind == BarCutKind.WeldVertical) {
            return Millimeter.Null;
        }

        if (owner.Route.Direction.IsParallel(cutBar.Route.Direction, 0.001)) {
            return Millimeter.Null;
        }

        BBox2D cutBounds = new BBox2D();
        bool once = false;
        // AxisCut uses no section contours, so its box collapses to the origin; other kinds take
        // the contours of the border bar's chains in the owner's cut class.
        if (cutKind != BarCutKind.AxisCut) {
            foreach (IBarPartChain chain in cutBar.PartChains) {
                if (chain.CutClass != owner.Chain.CutClass) {
                    continue;
                }
                
                foreach (IBarPartSegment segment in chain.Segments) {
                    Matrix2D m2d = cutBar.GetSegmentTransformation(segment);
                    MaterialRegion mtr = segment.Definition.CutContour.Copy();
                    mtr.Transform(m2d);
                    mtr.ExtendBBox(cutBounds);
                    once = true;
                }
            }
        }
        
        if (!once) {
            cutBounds.Add(Point2D.Origin);
        }

        // The box grows by the absolute offset, in centimetres, on every side.
        if (offset != null) {
            double off = System.Math.Abs(offset.ToCentimeter().Value);
            var mi = cutBounds.Min.Moved(new Vector2D(-off, -off));
            var ma = cutBounds.Max.Moved(new Vector2D(off, off));
            cutBounds.Add(mi);
            cutBounds.Add(ma);
        }

        Matrix3D otherRoute = cutBar.Route.GetCoordinateSystem();
        Matrix3D undoMyRoute = owner.Route.GetCoordinateSystem();
        undoMyRoute.Invert();
        Matrix3D undoMySegment = ToMatrix3D(owner.Bar.GetSegmentTransformation(owner));
        undoMySegment.Invert();

        Point3D min3 = cutBounds.Min;
        Point3D max3 = cutBounds.Max;
        Vector3D dir3 = cutBar.Route.Direction.AsVector();
        // The combined matrix carries border section points through the border route frame and
        // back out of the owner's route and segment frames; the direction only needs the second
        // part.
        Matrix3D toOtherMatrix = undoMySegment * undoMyRoute;
        Matrix3D toCutCombinet = toOtherMatrix * otherRoute;

        min3.Transform(toCutCombinet);
        max3.Transform(toCutCombinet);
        dir3.Transform(toOtherMatrix);

        BBox2D mcb = new BBox2D();
        owner.Definition.CutContour.ExtendBBox(mcb);

        // Points are projected onto X and Z, with the 2D Y standing for the owner's axis; the
        // owner's section limits become two lines along that axis.
        var otherMin2D = new Point2D(min3.X, min3.Z);
        var otherMax = new Point2D(max3.X, max3.Z);
        var otherDir2D = new Vector2D(dir3.X, dir3.Z);

        var myMin2D = new Point2D(mcb.Min.X, 0);
        var myMax = new Point2D(mcb.Max.X, 0);
        var myDir2D = Vector2D.YAxis;

        List<double> coords;

        // When the border direction has no part in this plane, the Z of the two box corners is
        // used directly.
        if (otherDir2D.Equals(Vector2D.Null, 0.001)) {
            coords = new List<double>() { otherMin2D.Y, otherMax.Y };
        }
        else if (otherDir2D.IsParallelTo(myDir2D, 0.001)) {
            Plane p3d_3 = new Plane(mcb.Min, new UnitVector3D(0, 1, 0));
            Plane p3d_4 = new Plane(mcb.Max, new UnitVector3D(0, 1, 0));
            UnitVector3D dirUn3 = dir3.AsUnitVector();
            Point3D minMax3d = new Point3D(cutBounds.Min.X, cutBounds.Max.Y);
            Point3D maxMin3d = new Point3D(cutBounds.Max.X, cutBounds.Min.Y);
            minMax3d.Transform(toCutCombinet);
            maxMin3d.Transform(toCutCombinet);

            coords = new List<Point3D>
                     {
                        min3.LinePlaneIntersection(dirUn3, p3d_3),
                        max3.LinePlaneIntersection(dirUn3, p3d_3),
                        minMax3d.LinePlaneIntersection(dirUn3, p3d_3),
                        maxMin3d.LinePlaneIntersection(dirUn3, p3d_3),

                        min3.LinePlaneIntersection(dirUn3, p3d_4),
                        max3.LinePlaneIntersection(dirUn3, p3d_4),
                        minMax3d.LinePlaneIntersection(dirUn3, p3d_4),
                        maxMin3d.LinePlaneIntersection(dirUn3, p3d_4),

                     }.Select(p => p.Z).ToList();
        }
        else {
            // In the general case, the owner's two limit lines are intersected with the two border
            // lines through the box corners, giving four positions along the owner axis.
            IEnumerable<Point2D> GetLimitPoints() {
                yield return myMin2D.LineLineIntersection(myDir2D, otherMin2D, otherDir2D);
                yield return myMin2D.LineLineIntersection(myDir2D, otherMax, otherDir2D);
                yield return myMax.LineLineIntersection(myDir2D, otherMin2D, otherDir2D);
                yield return myMax.LineLineIntersection(myDir2D, otherMax, otherDir2D);
            }

            coords = GetLimitPoints().Select(p => p.Y).ToList();
        }

        // At the Start only a positive maximum counts. At the End the minimum plus the base length
        // counts only when negative. Example: base length 100 and minimum −103 give −3, so 3 cm,
        // times 1.1 is 3.3 cm or 33 mm.
        double lenCm;
        if (position == AxisPointType.Start) {
            double max = coords.Max();
            lenCm = (max > 0) ? max : 0;
        }
        else if (position == AxisPointType.End) {
            double min = coords.Min() + owner.BaseLength.ToCentimeter().Value;
            lenCm = (min < 0) ? System.Math.Abs(min) : 0;
        }
        else {
            lenCm = 0;
        }

        return Units.Centimeter.ToMillimeter(lenSafty * lenCm);
    }

    /// <summary>
    /// Lifts a 2D transformation into 3D, keeping Z unchanged, as Generate does for backRotation.
    /// </summary>
    private static Matrix3D ToMatrix3D(Matrix2D mtx) {
        return new Matrix3D(mtx.Origin, mtx.XAxis, mtx.YAxis, Vector3D.ZAxis);
    }

    /// <summary>
    /// Returns null unless the cut line closes into exactly one valid region.
    /// </summary>
    private static MaterialRegion GetRegion(List<ISegment2D> cutLine) {
        var outlines = new MaterialProfile(cutLine, null);
        return (outlines.Regions.Count() == 1 && outlines.Regions.First().Valid) ? outlines.Regions.First() : null;
    }

    /// <summary>
    /// A 10% margin applied to the computed extension.
    /// </summary>
    private const double lenSafty = 1.1;
}
}
