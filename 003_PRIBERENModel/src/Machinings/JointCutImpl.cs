/*
 * Represents a cut at the end of a bar segment where it meets a border bar, and decides when that
 * cut's geometry must be recalculated. A snapshot of the inputs (CalculationParams) becomes the
 * applied params when GetCurrentParams(true) is called or when the cut is restored from stored
 * data. GeometryValid then compares the live owner and border bars against that snapshot,
 * including the latches at the same end through LatchImpl.ValidateAll. CalculateGeometryData
 * builds the cut line from the material contours of both bars' neighbouring segments and keeps the
 * result as Geometry. The snapshot is stored as bytes with a type tag, a version and
 * length-prefixed cut parameters.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.Model.Machinings.Params;
using PRIBEREN.Model.Algorithms;
using PRIBEREN.NetMath;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using PRIBEREN.Model.Helpers;


namespace PRIBEREN.Model.Machinings
{
    public class JointCutImpl : Machining, IPartCut
    {
        /// <summary>
        /// Last calculated cut line. It is set by CalculateGeometryData or restored in Create, and
        /// stays null until one of those happens.
        /// </summary>
        private CutLineData _GeometryData;
        private const double _DirectionTolerance = 1e-06;
        /// <summary>
        /// Cached connection end, used by Position only while no applied params exist; None means
        /// not yet resolved.
        /// </summary>
        private AxisPointType _Position = AxisPointType.None;
        /// <summary>
        /// Snapshot of the inputs the geometry was last calculated for; while it is null,
        /// GeometryValid is false.
        /// </summary>
        private JointCutImpl.CalculationParams _AppliedParams;

        /// <summary>
        /// Builds a new cut with no geometry and no applied params, and returns null when any
        /// argument is null.
        /// </summary>
        public static JointCutImpl Create(IBarPartSegment owner, PartCutParams Params, BarID borderBarId)
        {
            if (owner == null || Params == null || borderBarId == null)
                return null;

            return new JointCutImpl(owner, Params, geometryData: null, borderBarId);
        }

        /// <summary>
        /// Restores a stored cut. Converted old-format params take precedence over params read from
        /// gen, and the result is null if neither yields params. A missing owner panel thickness is
        /// taken from its bar, and a missing border thickness becomes Millimeter.Null. Stored
        /// geometry may be absent, which leaves Geometry null.
        /// </summary>
        public static JointCutImpl Create(IBarPartSegment owner, IGenData gen, CutCalculationParams_old oldParams = null)
        {
            if (owner == null || gen == null)
                return null;

            var calcParams = oldParams != null ?
                             new CalculationParams(oldParams) :
                             BinaryDataFactory.ReadObject<CalculationParams>(gen, AppliedParamsName);
            if (calcParams == null)
                return null;
            
            if(calcParams.BarPanelThickness == null)
                calcParams.BarPanelThickness = owner.Bar.PanelThickness;

            if (calcParams.BorderBarPanelThickness == null)
                calcParams.BorderBarPanelThickness = Millimeter.Null;

            var geometryData = BinaryDataFactory.ReadObject<CutLineData>(gen, AppliedGeometryParams);

            // The restored snapshot becomes the applied params, so GeometryValid can be true
            // without recalculating.
            return new JointCutImpl(owner, calcParams.CutParams, geometryData, calcParams.BorderBarId)
                        { _AppliedParams = calcParams };
        }

        private JointCutImpl(IBarPartSegment owner, PartCutParams cutParams, CutLineData geometryData, BarID borderBarId)
            : base(owner, borderBarId)
        {
            // The instance keeps the results of Copy() on the given cut params and geometry, not
            // the caller's own objects.
            this.CutParams = cutParams.Copy();
            _GeometryData = geometryData?.Copy() as CutLineData;
        }

        /// <summary>
        /// The clone gets copied params and geometry but no applied params, so its GeometryValid is
        /// false until GetCurrentParams(true) is called on it.
        /// </summary>
        public override IMachining Clone(IPart newOwner)
        {
            return new JointCutImpl(newOwner as IBarPartSegment, this.CutParams.Copy(), this._GeometryData?.Copy() as CutLineData, BorderBarId);
        }

        /// <summary>
        /// Equality covers the border bar id and cut params only; geometry, owner and applied
        /// params are not compared. Any IPartCut can compare equal, not just a JointCutImpl.
        /// </summary>
        public override bool EqualsTo(IMachining machining)
        {
            IPartCut otherCut = machining as IPartCut;
            return otherCut != null && 
                   this.BorderBarId == otherCut.BorderBarId && 
                   this.CutParams == otherCut.CutParams;
        }

        public BarID BorderBarId
            => this.PartnerObjectId as BarID;

        public PartCutParams CutParams { get; }
        public IPartCutGeometry Geometry => _GeometryData;

        /// <summary>
        /// The first mismatch returns false. Checks run in this order: cut params, owner route
        /// direction and normal, border bar presence, panel thicknesses, border route direction and
        /// normal, both route transformations, then the latches at this end.
        /// </summary>
        public override bool GeometryValid
        {
            get
            {
                if (_AppliedParams == null)
                    return false;

                if (this.CutParams != _AppliedParams.CutParams)
                    return false;

                Axis ownerAxis = Owner.Route;
                if (!ownerAxis.Direction.Equals(_AppliedParams.OwnerDir, _DirectionTolerance)) return false;
                if (!ownerAxis.Normal.Equals(_AppliedParams.OwnerNorm, _DirectionTolerance)) return false;

                IBar border = Owner?.Bar?.Parent?.GetBar(_AppliedParams.BorderBarId);
                if (border == null)
                    return false;

                // Panel thickness only counts when either bar is not a profile or the owner's
                // chain sector differs from the frame face side. Between two profiles on the frame
                // face side, a thickness change alone keeps the cut valid.
                if (this.Owner.Bar.Definition.Type != Definitions.BarDefinitionType.Profile || border.Definition.Type != Definitions.BarDefinitionType.Profile
                    || this.Owner.Chain.Sector != this.Owner.Bar.Parent.FrameFaceSide)
                {
                    if (_AppliedParams.BarPanelThickness != this.Owner.Bar.PanelThickness ||
                         _AppliedParams.BorderBarPanelThickness != border.PanelThickness)
                        return false;
                }

                if (!border.Route.Direction.Equals(_AppliedParams.BorderDir, _DirectionTolerance)) return false;
                if (!border.Route.Normal.Equals(_AppliedParams.BorderNorm, _DirectionTolerance)) return false;
                if (Owner.Bar.RouteTransformation != _AppliedParams.OwnerRouteTransformation) return false;
                if (border.RouteTransformation != _AppliedParams.BorderRouteTransformation) return false;
                // A latch change at the same end also invalidates this cut; ValidateAll compares
                // latches by orientation only.
                if (!LatchImpl.ValidateAll(Owner, Position)) return false;

                return true;
            }
        }

        /// <summary>
        /// Computes the cut line, stores it as the current geometry and returns it; applied params
        /// are not touched. It throws for BarCutKind.NONE. It returns null when the border bar or
        /// owner route is missing, and the previous geometry then stays in place.
        /// </summary>
        public CutLineData CalculateGeometryData(JointCutImpl.CalculationParams calcParams)
        {
            if (calcParams.CutParams.Kind == BarCutKind.NONE)
                throw new InvalidOperationException();

            var border = Owner.Bar.Parent.GetBar(calcParams.BorderBarId);
            if (border == null || Owner.Route == null)
                return null;

            var ownerBar = Owner.Bar;

            // Clinched T joins are calculated as plain ones: CLINCHED_T_JOIN_H becomes T_JOIN_H
            // and CLINCHED_T_JOIN_V becomes T_JOIN_V, and other kinds pass through. The change is
            // made on a copy, so calcParams keeps the clinched kind.
            var kind = calcParams.CutParams.Kind == BarCutKind.CLINCHED_T_JOIN_H ? BarCutKind.T_JOIN_H :
                       (calcParams.CutParams.Kind == BarCutKind.CLINCHED_T_JOIN_V ? BarCutKind.T_JOIN_V :
                       calcParams.CutParams.Kind);

            var modifiedParams = calcParams.CutParams.Copy();
            modifiedParams.Kind = kind;

            var cutClass = new CutClassData(Owner.Chain.Sector, Owner.Definition.CutClass);
            // Each side's regions come from that side's own bar, taken from its segments next to
            // the other bar's axis. Both lists are filtered by the owner's chain sector and cut
            // class and by the owner's alignment.
            var borderCutRgnList = GetCutRegions(ownerBar, Owner.Alignment, cutClass, border.Route);
            var ownerCutRgnList = GetCutRegions(border, Owner.Alignment, cutClass, ownerBar.Route);

            var ownerData = new BarCutCalculator.BarCutData(
                axis: Owner.Route,
                cutRegionList: borderCutRgnList,
                barType: ownerBar.Definition.Type,
                barGroupMtx: ownerBar.GetGroupTransformation()
            );

            var borderData = new BarCutCalculator.BarCutData(
                axis: border.Route,
                cutRegionList: ownerCutRgnList,
                barType: border.Definition.Type,
                barGroupMtx: border.GetGroupTransformation()
            );

            // The cut line normal points against the border route direction.
            var normal = border.Route.Direction.Negated();
            var geometryData = new CutLineData(BarCutCalculator.CalculateCutLine(ownerData, borderData, modifiedParams), normal);
            _GeometryData = geometryData;
            return geometryData;
        }

        /// <summary>
        /// For each part chain of the bar whose cut class matches, this picks the segment next to
        /// otherAxis and returns a copy of its cut contour moved into bar coordinates. If a chain
        /// has two neighbours and an alignment is given, the neighbour whose T-join alignment
        /// against otherAxis equals al is used. If neither neighbour matches, that chain
        /// contributes nothing.
        /// </summary>
        private static List<MaterialRegion> GetCutRegions(
            IBar bar, 
            GlassAlignment al,
            CutClassData cutClass, 
            Axis otherAxis)
        {
            BarPartList cutParts = new BarPartList();

            foreach (var ch in bar.PartChains)
            {
                if (!ch.CutClass.Equals(cutClass))
                    continue;

                Tuple<IBarPartSegment, IBarPartSegment> neighbours = ch.GetNeighbours(otherAxis);
                if (neighbours == null)
                    continue;
                // With no second neighbour or no alignment there is nothing to choose between, so
                // the first neighbour is used.
                if (neighbours?.Item2 == null ||
                    al == GlassAlignment.NONE)
                {
                    cutParts.Add(neighbours.Item1);
                    continue;
                }

                GlassAlignment al1 = Axis.GetTJoinV_Aligment(otherAxis, neighbours.Item1.Route);
                GlassAlignment al2 = Axis.GetTJoinV_Aligment(otherAxis, neighbours.Item2.Route);
                if (al == al1)
                {
                    cutParts.Add(neighbours.Item1);
                }
                else if (al == al2)
                {
                    cutParts.Add(neighbours.Item2);
                }
            }

            List<MaterialRegion> mrs = new List<MaterialRegion>();
            foreach (var segment in cutParts)
            {
                Matrix2D segmentTransform = bar.GetSegmentTransformation(segment);
                // The segment transformation is applied to a copy, not to the definition's own
                // contour.
                mrs.Add(segment.Definition.CutContour.Copy());
                mrs.Last().Transform(segmentTransform);
            }

            return mrs;
        }

        public IBarPartSegment Owner => base.Owner as IBarPartSegment;

        /// <summary>
        /// With applied params, the end is recomputed from the snapshot's border id on every call.
        /// Otherwise the first non-None result is cached in _Position. A missing border leaves
        /// None, so the lookup repeats next time.
        /// </summary>
        public override AxisPointType Position
        {
            get
            {
                if (_AppliedParams != null)
                    return _AppliedParams.GetConnectionType(Owner);

                if (_Position != AxisPointType.None)
                    return _Position;

                var border = Owner.Bar.Parent.GetBar(BorderBarId);
                _Position = border == null ? 
                    AxisPointType.None : 
                    Owner.Route.GetConnectionVertexType(border.Route);

                return _Position;
            }
        }

        public override IBinaryDataObject AppliedParams => _AppliedParams;

        /// <summary>
        /// Builds a snapshot of the current owner, border and cut params, and returns null when the
        /// border bar is gone. With setAsApplied the snapshot replaces the applied params, so
        /// GeometryValid then compares against the present state.
        /// </summary>
        public override IBinaryDataObject GetCurrentParams(bool setAsApplied)
        {
            var border = Owner.Bar.Parent.GetBar(BorderBarId);
            if (border == null)
                return null;

            var data = new CalculationParams(Owner, this.CutParams, border);
            if (setAsApplied)
                this._AppliedParams = data;

            return data;
        }

        public class CalculationParams : IBinaryDataObject
        {
            /// <summary>
            /// Format version written by ToBytes; InitFrom rejects higher versions.
            /// </summary>
            private const int _Version = 1;

            /// <summary>
            /// Construct object for currently applied calculation params
            /// </summary>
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

                // BorderBarId must already be set here because GetConnectionType looks the border
                // up by it. The owner route length is kept only when the cut is at the owner's
                // End; for a Start connection it is 0.
                OwnerLength = this.GetConnectionType(owner) == AxisPointType.End ? owner.Route.Length : 0d;
                OwnerRouteTransformation = owner.Bar.RouteTransformation.Copy();
                BorderRouteTransformation = borderBar.RouteTransformation.Copy();
            }

            /// <summary>
            /// Construct object from old calculation params
            /// </summary>
            internal CalculationParams(CutCalculationParams_old oldParams)
            {
                CutParams = oldParams.CutParams;
                OwnerDir = oldParams.OwnerDir;
                OwnerNorm = oldParams.OwnerNorm;
                BarPanelThickness = oldParams.BarPanelThickness;

                BorderBarId = oldParams.BorderBarId;
                BorderDir = oldParams.BorderDir;
                BorderNorm = oldParams.BorderNorm;
                BorderBarPanelThickness = oldParams.BorderBarPanelThickness;

                OwnerLength = oldParams.OwnerLength;
                OwnerRouteTransformation = oldParams.OwnerRouteTransformation;
                BorderRouteTransformation = oldParams.BorderRouteTransformation;
            }

            /// <summary>
            /// Used before InitFrom. CutParams is created here because InitFrom fills it in place
            /// rather than replacing it.
            /// </summary>
            public CalculationParams()
            {
                CutParams = new PartCutParams();
            }

            internal AxisPointType GetConnectionType(IBarPartSegment owner)
            {
                var border = owner.Bar.Parent.GetBar(BorderBarId);
                if (border != null && owner.Route != null)
                    return owner.Route.GetConnectionVertexType(border.Route);

                return AxisPointType.None;
            }

            public string TypeId => "PCJP";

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

            public double OwnerLength  {get; private set; }

            /// <summary>
            /// Reads the layout ToBytes writes: type tag, version, length-prefixed cut params,
            /// border id, four vectors, owner length, two thicknesses and two matrices. It throws
            /// on empty input, a different type tag or a newer version; older versions are read
            /// with the same layout.
            /// </summary>
            public void InitFrom(byte[] bytes)
            {
                if (bytes == null || bytes.Length == 0) throw new Exception("bytes == null || bytes.Length == 0");
                BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
                if (reader == null) throw new Exception("reader is null");

                string typeId = reader.ReadString();
                if (typeId != this.TypeId)
                    throw new Exception("Wrong type");
                int version = reader.ReadInt32();
                if (version > CalculationParams._Version) throw new Exception("Wrong version");

                int length = reader.ReadInt32();
                var data = reader.ReadBytes(length);
                CutParams.InitFrom(data);

                BorderBarId = reader.ReadBarID();
                OwnerDir = reader.ReadUnitVector3D();
                OwnerNorm = reader.ReadUnitVector3D();
                BorderDir = reader.ReadUnitVector3D();
                BorderNorm = reader.ReadUnitVector3D();

                OwnerLength = reader.ReadDouble();
                BarPanelThickness = new Millimeter(reader.ReadDouble());
                BorderBarPanelThickness = new Millimeter(reader.ReadDouble());
                OwnerRouteTransformation = reader.ReadMatrix2D();
                BorderRouteTransformation = reader.ReadMatrix2D();
            }

            /// <summary>
            /// The write order must match InitFrom field for field. Cut params are length-prefixed
            /// so InitFrom can pass exactly those bytes to CutParams.
            /// </summary>
            public byte[] ToBytes()
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.TypeId);
                writer.Write(CalculationParams._Version);

                var typedata = CutParams.ToBytes();
                writer.Write(typedata.Length);
                writer.Write(typedata);

                writer.Write(BorderBarId);
                writer.Write(OwnerDir);
                writer.Write(OwnerNorm);
                writer.Write(BorderDir);
                writer.Write(BorderNorm);

                writer.Write(OwnerLength);
                writer.Write(BarPanelThickness.Value);
                writer.Write(BorderBarPanelThickness.Value);
                writer.Write(OwnerRouteTransformation);
                writer.Write(BorderRouteTransformation);

                return stream.ToArray();
            }
        }
    }
}
