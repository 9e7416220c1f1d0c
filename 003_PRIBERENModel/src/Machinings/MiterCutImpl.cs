/*
 * Builds and checks a cut between one bar part segment and a border bar. Cut planes are computed
 * from both bars' cut contours and stored as CutPlaneData. A CalculationParams snapshot of the
 * inputs records the state the geometry was built from, and GeometryValid compares that snapshot
 * with the live model. The usual order is GetCurrentParams(true) to record the snapshot, then
 * CalculateGeometryData to replace the stored planes. Saved cuts are rebuilt by the gen-based
 * Create, which restores both the snapshot and the planes, and CalculationParams handles its own
 * versioned binary format.
 */
using static BRAVATEC.Wrappers.IntefaceBarCuts;
using static PRIBEREN.Model.Algorithms.BarCutCalculator;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.Model.Machinings.Params;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace PRIBEREN.Model.Machinings
{
    public class MiterCutImpl : Machining, IPartCut
    {
        /// <summary>
        /// Returns null when any argument is null. A cut made here has no applied params, so
        /// GeometryValid stays false until GetCurrentParams(true) is called.
        /// </summary>
        public static new MiterCutImpl Create(IBarPartSegment owner, PartCutParams Params, BarID borderBarId)
        {
            if (owner == null || Params == null || borderBarId == null)
                return null;

            return new MiterCutImpl(owner, Params, null, borderBarId);
        }

        /// <summary>
        /// Restores a saved cut. When oldParams is given, the legacy record is converted instead of
        /// reading AppliedParamsName from gen. Returns null if no params record is obtained. The
        /// saved geometry may be null, and the constructor accepts that through its ?. call.
        /// </summary>
        public static MiterCutImpl Create(IBarPartSegment owner, IGenData gen, CutCalculationParams_old oldParams = null)
        { // CreateFromSaveData
            if (owner == null || gen == null)
                return null;

            var saved = oldParams == null ? BinaryDataFactory.ReadObject<CalculationParams>(gen, AppliedParamsName) : new CalculationParams(oldParams);

            if (saved == null)
                return null;

            // A missing owner thickness is filled from the owner bar as it is now, so the
            // thickness comparison in GeometryValid matches it on load.
            if (saved.BarPanelThickness == null)
                saved.BarPanelThickness = owner.Bar.PanelThickness;

            if (saved.BorderBarPanelThickness == null)
                saved.BorderBarPanelThickness = Millimeter.Null;

            var savedGeomData = BinaryDataFactory.ReadObject<CutPlaneData>(gen, AppliedGeometryParams);
            // The object initializer runs after the constructor, so the restored snapshot becomes
            // the applied baseline for GeometryValid and Position.
            return new MiterCutImpl(owner, saved.CutParams, savedGeomData, saved.BorderBarId)
            {
                _AppliedParams = saved
            };
        }

        private MiterCutImpl(IBarPartSegment owner, PartCutParams cutParams, CutPlaneData geometryData, BarID borderBarId) : base(owner, borderBarId)
        {
            // Keeps the result of Copy() rather than the caller's instance. A null geometryData
            // leaves _GeometryData null.
            this.CutParams = cutParams.Copy();
            this._GeometryData = geometryData?.Copy() as CutPlaneData;
        }

        public override IMachining Clone(IPart newOwner)
        {
            // A newOwner that is not an IBarPartSegment becomes a null owner. Applied params are
            // not passed on, so the clone's GeometryValid is false until params are applied again.
            return new MiterCutImpl(newOwner as IBarPartSegment, CutParams.Copy(), _GeometryData?.Copy() as CutPlaneData, BorderBarId);
        }

        /// <summary>
        /// Accepts any IPartCut, not only this class. Only the border id and cut params take part;
        /// the geometry and the applied snapshot are ignored.
        /// </summary>
        public override bool EqualsTo(IMachining machining)
        {
            var b = machining as IPartCut;
            return b != null && BorderBarId == b.BorderBarId && CutParams == b.CutParams;
        }        

        /// <summary>
        /// The base constructor receives borderBarId, and this property reads it back through
        /// PartnerObjectId.
        /// </summary>
        public BarID BorderBarId => PartnerObjectId as BarID;
        public PartCutParams CutParams { get; }

        public IPartCutGeometry Geometry => _GeometryData;


        /// <summary>
        /// Valid only when every live input still matches the applied snapshot. The checks cover
        /// the cut params, the owner and border directions and normals (within
        /// _DirectionTolerance), the panel thicknesses, both route transformations, and finally
        /// latch validation at Position. Any mismatch returns false at once.
        /// </summary>
        public override bool GeometryValid
        {
            get
            {
                if (_AppliedParams == null)
                    return false;

                if (CutParams != _AppliedParams.CutParams)
                    return false;

                var route = Owner.Route;
                if (!route.Direction.Equals(_AppliedParams.OwnerDir, _DirectionTolerance))
                    return false;

                if (!route.Normal.Equals(_AppliedParams.OwnerNorm, _DirectionTolerance))
                    return false;

                // A border bar that can no longer be found makes the geometry invalid.
                var borderBar = Owner?.Bar?.Parent?.GetBar(_AppliedParams.BorderBarId);
                if (borderBar == null)
                    return false;

                // Thicknesses are compared unless both bars are Frame bars and the owner chain's
                // sector equals the parent's FrameFaceSide. In that case thickness changes alone
                // do not invalidate the geometry.
                if (Owner.Bar.Definition.Type != Definitions.BarDefinitionType.Frame || borderBar.Definition.Type != Definitions.BarDefinitionType.Frame || Owner.Chain.Sector != Owner.Bar.Parent.FrameFaceSide)
                {
                    if (_AppliedParams.BarPanelThickness != Owner.Bar.PanelThickness || _AppliedParams.BorderBarPanelThickness != borderBar.PanelThickness)
                        return false;
                }

                if (!borderBar.Route.Direction.Equals(_AppliedParams.BorderDir, _DirectionTolerance))
                    return false;

                if (!borderBar.Route.Normal.Equals(_AppliedParams.BorderNorm, _DirectionTolerance))
                    return false;

                if (Owner.Bar.RouteTransformation != _AppliedParams.OwnerRouteTransformation)
                    return false;

                if (borderBar.RouteTransformation != _AppliedParams.BorderRouteTransformation)
                    return false;

                if (!LatchImpl.ValidateAll(Owner, Position))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Collects the cut contours of both bars, trims the border bar's axis with CutBarLine, and
        /// passes both to BarCutCalculator. Zero, one or two planes are accepted, and each is
        /// stored as three points. The result also replaces _GeometryData. _AppliedParams is left
        /// unchanged, so callers pair this with GetCurrentParams(true). Returns null if the border
        /// bar or the owner route is missing.
        /// </summary>
        public CutPlaneData CalculateGeometryData(CalculationParams calcParams)
        {
            // A NONE cut kind has no planes to compute, so it is rejected with an exception rather
            // than a null result.
            if (calcParams.CutParams.Kind == BarCutKind.NONE)
                throw new InvalidOperationException();

            var cutBar = Owner.Bar.Parent.GetBar(calcParams.BorderBarId);
            if (cutBar == null || Owner.Route == null)
                return null;

            var myAxis = Owner.Route;
            var myBar = Owner.Bar;
            var cutParams = calcParams.CutParams;
            // One cut class, made from the owner chain's sector and the owner definition's class,
            // filters the chains of both bars.
            var cutClass = new CutClassData(Owner.Chain.Sector, Owner.Definition.CutClass);

            // The owner bar's regions are gathered around the border route, and the border bar's
            // regions around the owner bar's route.
            var regions = GetCutRegions(Owner, myBar, cutClass, cutBar.Route);
            var cutBarRegions = GetCutRegions(Owner, cutBar, cutClass, myBar.Route);

            var line = CutBarLine(Owner.Alignment, myBar, cutBar);
            // The trimmed line supplies the border axis's start and end, while its normals and
            // alignment come from the full border route.
            var cutBarData = new BarCutData(new Axis(line.StartPoint, line.EndPoint, cutBar.Route.Normal, cutBar.Route.LeftNormal, cutBar.Route.RightNormal, cutBar.Route.Alignment),
                              cutBarRegions, cutBar.Definition.Type, cutBar.GetGroupTransformation());

            var res = BarCutCalculator.CalculateCutPlanes(new BarCutData(myAxis, regions, myBar.Definition.Type, myBar.GetGroupTransformation()), cutBarData, cutParams);

            // A null result or more than two planes throws. An empty list passes and yields
            // CutPlaneData with no planes.
            if (res == null || res.Count > 2)
                throw new Exception("invalid number of cut planes");

            var plns = new List<Tuple<Point3D, Point3D, Point3D>>();
            foreach (var a in res)
            {
                plns.Add(Tuple.Create(a.P0, a.P1, a.P2));
            }

            var geomData = new CutPlaneData(plns);
            _GeometryData = geomData;

            return geomData;
        }

        /// <summary>
        /// For each chain of the bar whose cut class equals cutClass, the neighbours of otherAxis
        /// are looked up. If the chain has only one neighbour, or the owner alignment is NONE, the
        /// first neighbour is used. Otherwise the neighbour whose T-join alignment equals the
        /// owner's alignment is chosen, and if neither matches, the chain adds nothing. Each chosen
        /// segment contributes its definition's cut contour, moved into bar space.
        /// </summary>
        private static List<MaterialRegion> GetCutRegions(IBarPartSegment Owner, IBar bar, CutClassData cutClass, Axis otherAxis)
        {
            var segments = new BarPartList();
            foreach (var chain in bar.PartChains)
            {

                if (chain.CutClass.Equals(cutClass))
                {
                    var nei = chain.GetNeighbours(otherAxis);
                    // A chain with no neighbours at otherAxis is skipped.
                    if (nei == null)
                        continue;

                    if (nei?.Item2 == null || Owner.Alignment == GlassAlignment.NONE)
                        segments.Add(nei.Item1);
                    else
                    {
                        var aligment0 = Axis.GetTJoinV_Aligment(otherAxis, nei.Item1.Route);
                        var aligment1 = Axis.GetTJoinV_Aligment(otherAxis, nei.Item2.Route);
                        var ownerAligment = Owner.Alignment;

                        if (ownerAligment == aligment0)
                            segments.Add(nei.Item1);
                        else if (ownerAligment == aligment1)
                            segments.Add(nei.Item2);
                    }
                }
            }

            var regions = new List<MaterialRegion>();
            foreach (var seg in segments)
            {
                var tr = bar.GetSegmentTransformation(seg);
                // Transform acts on the copy just appended, reached through Last(), using that
                // segment's transformation within the bar.
                regions.Add(seg.Definition.CutContour.Copy());
                regions.Last().Transform(tr);
            }

            return regions;
        }

        /// <summary>
        /// Picks the part of the border route to cut against. If the bars share an endpoint (within
        /// 0.001), the whole route is used. Otherwise the owner endpoint lying on the border route
        /// is joined to one end of that route, and the end is chosen by the side given by
        /// alignment. Example: owner from (0,0,0) to (0,1000,0), normal +z, border from
        /// (-500,1000,0) to (500,1000,0), LEFT. The owner's End lies on the border, the test line
        /// runs to (-500,1000,0), and the cross product is (0,0,0.447). Its dot with the normal is
        /// positive, so the line runs from (0,1000,0) to (-500,1000,0).
        /// </summary>
        private static LineSegment3D CutBarLine(GlassAlignment ownerAlignment, IBar myBar, IBar cutBar)
        {
            const double TOL = 0.001;

            if (cutBar.Route.Start.Equals(myBar.Route.Start, TOL) ||
                cutBar.Route.Start.Equals(myBar.Route.End, TOL) ||
                cutBar.Route.End.Equals(myBar.Route.Start, TOL) ||
                cutBar.Route.End.Equals(myBar.Route.End, TOL))
            {
                return cutBar.Route.AsLineSegment();
            }

            LineSegment3D cutLine = null;

            // LEFT picks the border start when the cross product points along the owner normal.
            // RIGHT picks it when the cross product points against the normal.
            if (ownerAlignment == GlassAlignment.LEFT)
            {
                if (cutBar.Route.ContainsPoint(myBar.Route.End))
                {
                    var testLine = new LineSegment3D(myBar.Route.Start, cutBar.Route.Start);
                    var vprod = myBar.Route.Direction.VectorProduct(testLine.Direction);
                    if (vprod.ScalarProduct(myBar.Route.Normal) > 0)
                        cutLine = new LineSegment3D(myBar.Route.End, cutBar.Route.Start);
                    else
                        cutLine = new LineSegment3D(myBar.Route.End, cutBar.Route.End);
                }
                else if (cutBar.Route.ContainsPoint(myBar.Route.Start))
                {
                    var testLine = new LineSegment3D(myBar.Route.End, cutBar.Route.Start);
                    var vprod = myBar.Route.Direction.VectorProduct(testLine.Direction);
                    if (vprod.ScalarProduct(myBar.Route.Normal) > 0)
                        cutLine = new LineSegment3D(myBar.Route.Start, cutBar.Route.Start);
                    else
                        cutLine = new LineSegment3D(myBar.Route.Start, cutBar.Route.End);
                }
            }
            else if (ownerAlignment == GlassAlignment.RIGHT)
            {
                if (cutBar.Route.ContainsPoint(myBar.Route.End))
                {
                    var testLine = new LineSegment3D(myBar.Route.Start, cutBar.Route.Start);
                    var vprod = myBar.Route.Direction.VectorProduct(testLine.Direction);
                    if (vprod.ScalarProduct(myBar.Route.Normal) < 0)
                        cutLine = new LineSegment3D(myBar.Route.End, cutBar.Route.Start);
                    else
                        cutLine = new LineSegment3D(myBar.Route.End, cutBar.Route.End);
                }
                else if (cutBar.Route.ContainsPoint(myBar.Route.Start))
                {
                    var testLine = new LineSegment3D(myBar.Route.End, cutBar.Route.Start);
                    var vprod = myBar.Route.Direction.VectorProduct(testLine.Direction);
                    if (vprod.ScalarProduct(myBar.Route.Normal) < 0)
                        cutLine = new LineSegment3D(myBar.Route.Start, cutBar.Route.Start);
                    else
                        cutLine = new LineSegment3D(myBar.Route.Start, cutBar.Route.End);
                }
            }
            // With alignment NONE, or neither owner endpoint on the border route, the whole border
            // route is used.
            if (cutLine == null)
            {
                return cutBar.Route.AsLineSegment();
            }
            // The line is turned to run the same way as the border route. In the example it
            // becomes (-500,1000,0) to (0,1000,0).
            if (!cutLine.Direction.Equals(cutBar.Route.Direction, TOL))
                cutLine.SwapDirection();

            return new LineSegment3D(cutLine.StartPoint, cutLine.EndPoint);
        }


        public IBarPartSegment Owner => base.Owner as IBarPartSegment;



        private CutPlaneData _GeometryData;
        /// <summary>
        /// The tolerance used for every unit-vector comparison in GeometryValid.
        /// </summary>
        private const double _DirectionTolerance = 1e-6;
        private AxisPointType _Position;
        /// <summary>
        /// While a snapshot is applied, the position is recomputed on each call from the snapshot's
        /// border id. Without one, the first non-None result is cached in _Position. A missing
        /// border bar gives None, which is not cached, so later calls try again.
        /// </summary>
        public override AxisPointType Position
        {
            get
            {
                if (_AppliedParams != null)
                {
                    return _AppliedParams.GetConnectionType(Owner);
                }

                if (_Position != AxisPointType.None)
                {
                    return _Position;
                }

                var border = Owner.Bar.Parent.GetBar(BorderBarId);
                return _Position = border == null ? AxisPointType.None : Owner.Route.GetConnectionVertexType(border.Route);
            }
        }


        public override IBinaryDataObject AppliedParams => _AppliedParams;
        /// <summary>
        /// Captures the current owner and border state. Returns null if the border bar is missing.
        /// When setAsApplied is true, the capture becomes the baseline that GeometryValid and
        /// Position compare against.
        /// </summary>
        public override IBinaryDataObject GetCurrentParams(bool setAsApplied)
        {
            var cutBar = Owner.Bar.Parent.GetBar(BorderBarId);
            if (cutBar == null)
                return null;

            var curParams = new CalculationParams(Owner, CutParams, cutBar);

            if (setAsApplied)
                _AppliedParams = curParams;

            return curParams;

        }

        private CalculationParams _AppliedParams;
        /// <summary>
        /// A snapshot of every input GeometryValid checks, plus the owner length. Its binary layout
        /// is a type id, a version, length-prefixed cut params, then the fixed fields.
        /// </summary>
        public class CalculationParams : IBinaryDataObject
        {
            /// <summary>
            /// Written into every record. InitFrom accepts any version up to this value, so older
            /// records still load.
            /// </summary>
            private const int _Version = 1;

            public CalculationParams(IBarPartSegment owner, PartCutParams cutParams, IBar borderBar)
            {
                CutParams = cutParams.Copy();
                OwnerDir = owner.Route.Direction;
                OwnerNorm = owner.Route.Normal;
                BarPanelThickness = owner.Bar.PanelThickness;
                BorderBarId = borderBar.Id;
                BorderDir = borderBar.Route.Direction;
                BorderNorm = borderBar.Route.Normal;
                BorderBarPanelThickness = borderBar.PanelThickness;
                OwnerLength = owner.Route.Length;
                OwnerRouteTransformation = owner.Bar.RouteTransformation.Copy();
                BorderRouteTransformation = borderBar.RouteTransformation.Copy();
            }

            /// <summary>
            /// Takes over the legacy values as they are, without Copy calls.
            /// </summary>
            internal CalculationParams(CutCalculationParams_old oldParams)
            {
                this.CutParams = oldParams.CutParams;
                this.OwnerDir = oldParams.OwnerDir;
                this.OwnerNorm = oldParams.OwnerNorm;
                this.BarPanelThickness = oldParams.BarPanelThickness;
                this.BorderBarId = oldParams.BorderBarId;
                this.BorderDir = oldParams.BorderDir;
                this.BorderNorm = oldParams.BorderNorm;
                this.BorderBarPanelThickness = oldParams.BorderBarPanelThickness;
                this.OwnerLength = oldParams.OwnerLength;
                this.OwnerRouteTransformation = oldParams.OwnerRouteTransformation;
                this.BorderRouteTransformation = oldParams.BorderRouteTransformation;
            }

            /// <summary>
            /// Creates CutParams so InitFrom can fill it in place. The other fields keep their
            /// defaults until InitFrom runs.
            /// </summary>
            public CalculationParams()
            {
                CutParams = new PartCutParams();
            }

            /// <summary>
            /// Returns None when the border bar is missing or the owner has no route.
            /// </summary>
            internal AxisPointType GetConnectionType(IBarPartSegment owner)
            {
                var border = owner.Bar.Parent.GetBar(BorderBarId);
                return border == null || owner.Route == null
                    ? AxisPointType.None
                    : owner.Route.GetConnectionVertexType(border.Route);
            }

            public string TypeId => "PCMP";
            public BarID BorderBarId { get; private set; }
            internal Millimeter BarPanelThickness { get; set; }
            internal Millimeter BorderBarPanelThickness { get; set; }
            public PartCutParams CutParams { get; private set; }
            internal UnitVector3D OwnerDir { get; private set; }
            internal UnitVector3D OwnerNorm { get; private set; }
            internal UnitVector3D BorderDir { get; private set; }
            internal UnitVector3D BorderNorm { get; private set; }
            internal Matrix2D OwnerRouteTransformation { get; private set; }
            internal Matrix2D BorderRouteTransformation { get; private set; }
            public double OwnerLength { get; private set; }

            /// <summary>
            /// Reads the fields in exactly the order ToBytes writes them, so both methods must
            /// change together. It throws on empty input, a wrong type id, or a version newer than
            /// _Version.
            /// </summary>
            public void InitFrom(byte[] bytes)
            {
                if (bytes == null || bytes.Length == 0)
                    throw new Exception("bytes == null || bytes.Length == 0");

                var reader = new BinaryReader(new MemoryStream(bytes));

                if (reader == null)
                    throw new Exception("reader is null");

                if (reader.ReadString() != TypeId)
                    throw new Exception("Wrong type");

                if (reader.ReadInt32() > _Version)
                    throw new Exception("Wrong version");

                // The length prefix lets the cut params be read as one block and parsed by their
                // own InitFrom.
                int blen = reader.ReadInt32();
                var b = reader.ReadBytes(blen);
                CutParams.InitFrom(b);
                this.BorderBarId = reader.ReadBarID();
                this.OwnerDir = reader.ReadUnitVector3D();
                this.OwnerNorm = reader.ReadUnitVector3D();
                this.BorderDir = reader.ReadUnitVector3D();
                this.BorderNorm = reader.ReadUnitVector3D();
                this.OwnerLength = reader.ReadDouble();
                // Thicknesses are stored as raw doubles and wrapped in Millimeter again on read.
                this.BarPanelThickness = new Millimeter(reader.ReadDouble());
                this.BorderBarPanelThickness = new Millimeter(reader.ReadDouble());
                this.OwnerRouteTransformation = reader.ReadMatrix2D();
                this.BorderRouteTransformation = reader.ReadMatrix2D();
            }

            /// <summary>
            /// Writes the type id, then the version, then the length-prefixed cut params, followed
            /// by the fixed fields in the order InitFrom reads them.
            /// </summary>
            public byte[] ToBytes()
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);

                writer.Write(TypeId);
                writer.Write(_Version);
                var bp = this.CutParams.ToBytes();
                writer.Write(bp.Length);
                writer.Write(bp);
                writer.Write(this.BorderBarId);
                writer.Write(this.OwnerDir);
                writer.Write(this.OwnerNorm);
                writer.Write(this.BorderDir);
                writer.Write(this.BorderNorm);
                writer.Write(this.OwnerLength);
                writer.Write(this.BarPanelThickness.Value);
                writer.Write(this.BorderBarPanelThickness.Value);
                writer.Write(this.OwnerRouteTransformation);
                writer.Write(this.BorderRouteTransformation);
                return stream.ToArray();
            }
        }
    }
}
