/*
 * Models a notch machining on a bar part segment, placed either by an explicit orientation matrix
 * or by a partner latch bar whose chain segments supply the contour geometry. The three Create
 * factories feed one private constructor. GetCurrentParams turns the owner, latch bar, orientation
 * and contours into a CalculationParams snapshot. When asked, it stores that snapshot as the
 * applied one, and GeometryValid later compares a fresh snapshot against it. CalculationParams
 * also serializes itself with a versioned binary layout, and InitFrom must read fields in exactly
 * the order ToBytes writes them.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Machinings
{
    public class NotchImpl : Machining, INotch
    {
        /// <summary>
        /// Snapshot of the parameters last used for geometry, set by the stored-data factory or by
        /// GetCurrentParams(true). While it is null, GeometryValid reports false.
        /// </summary>
        private CalculationParams _AppliedParams = null;

        /// <summary>
        /// Explicit placement, kept only when there is no latch bar; otherwise it is null and the
        /// orientation is derived from the latch bar on demand.
        /// </summary>
        private Matrix3D _Orientation;

        /// <summary>
        /// Replaces Contours with a renumbered list whose geometry is taken from the given latch
        /// bar.
        /// </summary>
        public void SortContours(IBar latchBar, IReadOnlyCollection<NotchContourParams> contours)
        {
            Contours = SortContours(Owner, latchBar, contours);
        }

        /// <summary>
        /// Contours are numbered consecutively within each run of equal LatchChainId, restarting at
        /// 0 whenever the id changes. For example, chain ids A, A, B give indices 0, 1, 0. Each
        /// contour's geometry is picked from the latch chain at that running index. First() throws
        /// on an empty collection.
        /// </summary>
        private static List<NotchContourParams> SortContours(IBarPartSegment notchPart, IBar latchBar, IReadOnlyCollection<NotchContourParams> contours)
        {
            var sortedContours = new List<NotchContourParams>();

            var index = 0;
            var latchId = contours.First().LatchChainId;
            foreach (var item in contours)
            {
                if (item.LatchChainId != latchId)
                    index = 0;
                latchId = item.LatchChainId;

                // The first chain segment is used when the latch bar starts on the notch bar's
                // route; otherwise the last one is used, meaning the latch bar touches the notch
                // bar at its end.
                var latchChain = latchBar.GetChain(latchId);
                var latchSegment = notchPart.Bar.Route.ContainsPoint(latchBar.Route.Start)
                    ? latchChain.Segments.First()
                    : latchChain.Segments.Last();

                var contourGeometry = latchSegment.GetNotchContours();
                // Rejects a contour whose stored Index has no matching geometry on the chosen
                // latch segment.
                if (contourGeometry.Count <= item.Index)
                    throw new System.Exception("Wrong contour index");

                sortedContours.Add(new NotchContourParams(item.IsActive, item.EdgesOffsets, item.AxisGapNotch, item.LatchChainId, index, contourGeometry[index]));
                index++;
            }

            return sortedContours;
        }


        /// <summary>
        /// Immutable-by-convention record of everything that determines the notch geometry. It is
        /// compared with == to detect stale geometry and stored as bytes under the "PNOP" type id.
        /// </summary>
        public class CalculationParams : IBinaryDataObject
        {
            /// <summary>
            /// Highest layout version this code writes and accepts. InitFrom rejects any greater
            /// version and branches on smaller ones.
            /// </summary>
            private static readonly int _Version = 8;

            private Matrix3D _NotchOrientation;
            #region Creation
            public CalculationParams() { }

            /// <summary>
            /// With no latch bar, the extrusion axes come from the orientation's X and Y axes and
            /// no group transform applies. With a latch bar, they come from the notch bar route,
            /// and the bar's group transformation is conjugated by the route coordinate system (C *
            /// G * C⁻¹).
            /// </summary>
            internal CalculationParams(IBarPartSegment notchPart, BarID latchBarID, Matrix3D orientation, List<NotchContourParams> contoursData, Millimeter length)
            {
                LatchBarID = latchBarID;
                var notchAxis = notchPart.Bar.Route;

                if (LatchBarID == null)
                {
                    ExtrudeXdir = orientation.XAxis.AsUnitVector();
                    ExtrudeYdir = orientation.YAxis.AsUnitVector();
                    BarDefGroupMtx = Matrix3D.Identity;
                }
                else
                {
                    ExtrudeXdir = notchAxis.Direction;
                    ExtrudeYdir = notchAxis.Normal;
                    BarDefGroupMtx = notchAxis.GetCoordinateSystem()
                        * Helpers.BarHelper.GetGroupTransformation(notchPart.Bar)
                        * notchAxis.GetCoordinateSystem().Inverted();
                }
                // A copy is stored so later changes to the caller's matrix do not alter this
                // snapshot.
                _NotchOrientation = orientation.Copy();
                OwnerPartMtx = Helpers.BarHelper.ElementCsToSegmentCs(notchPart);
                Contours = contoursData;
                Length = length;
            }
            /// <summary>
            /// Builds the notch frame at the vertex where the latch bar meets the notch bar. Y is
            /// the latch normal, X is latch direction × latch normal, and Z points along the latch
            /// bar away from that contact end.
            /// </summary>
            internal static Matrix3D GetNotchOrientation(IBarPartSegment notchPart, IBar latchBar)
            {
                var connectionPoint = latchBar.Route.GetConnectionVertex(notchPart.Bar.Route);
                var dirx = latchBar.Route.Direction.VectorProduct(latchBar.Route.Normal).AsVector();
                var diry = latchBar.Route.Normal.AsVector();
                var dirz = GetNotchDir(notchPart.Bar.Route, latchBar.Route).AsVector();
                return new Matrix3D(connectionPoint, dirx, diry, dirz);
            }
            internal Matrix3D NotchOrientation => _NotchOrientation;
            public string TypeId => "PNOP";
            public BarID LatchBarID { get; private set; }
            public Point3D NotchBasePoint => _NotchOrientation.Origin;
            public UnitVector3D NotchXDirection => _NotchOrientation.XAxis.AsUnitVector();
            public UnitVector3D LatchNormal => _NotchOrientation.YAxis.AsUnitVector();
            public UnitVector3D NotchDir => _NotchOrientation.ZAxis.AsUnitVector();
            public UnitVector3D ExtrudeXdir { get; private set; }
            public UnitVector3D ExtrudeYdir { get; private set; }
            public Matrix3D OwnerPartMtx { get; private set; }
            public Matrix3D BarDefGroupMtx { get; private set; } = Matrix3D.Identity;
            public List<NotchContourParams> Contours { get; } = new List<NotchContourParams>();
            public Millimeter Length { get; private set; }
            /// <summary>
            /// Fallback length used for notches created from cut parameters and for data older than
            /// version 8, which stored no length.
            /// </summary>
            internal static Millimeter DefaultLength { get; } = Centimeter.ToMillimeter(100000d);
            #region Complicated Calculation
            /// <summary>
            /// Finds which end of the latch bar lies on the notch bar route and returns the unit
            /// vector from that end to the other end. If neither end lies on the route, it returns
            /// UnitVector3D.Invalid.
            /// </summary>
            private static UnitVector3D GetNotchDir(Axis notchAxis, Axis latchAxis)
            {
                Point3D perpendicularPoint;

                if (notchAxis.ContainsPoint(latchAxis.Start))
                {
                    perpendicularPoint = latchAxis.Start;
                }
                else if (notchAxis.ContainsPoint(latchAxis.End))
                {
                    perpendicularPoint = latchAxis.End;
                }
                else return UnitVector3D.Invalid;

                var farPoint = perpendicularPoint == latchAxis.Start ? latchAxis.End : latchAxis.Start;
                return perpendicularPoint.VectorTo(farPoint).AsUnitVector();
            }
            #endregion
            #endregion
            #region Data format
            /// <summary>
            /// Layout: type id, version, latch bar id, orientation, the two extrusion directions,
            /// owner matrix, and contour count. Then come all offset lists, then per-contour
            /// fields, then the group matrix and the length. Contour geometry is not written.
            /// </summary>
            public byte[] ToBytes()
            {
                var stream = new System.IO.MemoryStream();
                var writer = new System.IO.BinaryWriter(stream);
                writer.Write(TypeId);
                writer.Write(_Version);
                BinaryDataFactory.WriteNullable(writer, LatchBarID);
                BinaryDataFactory.WriteNullable(writer, _NotchOrientation);
                BinaryDataFactory.Write(writer, ExtrudeXdir);
                BinaryDataFactory.Write(writer, ExtrudeYdir);
                BinaryDataFactory.Write(writer, OwnerPartMtx);
                writer.Write(Contours.Count);
                foreach (var item in Contours)
                    BinaryDataFactory.Write(writer, item.EdgesOffsets.Select(e => e.Value).ToList());
                foreach (var item in Contours)
                {
                    BinaryDataFactory.WriteNullable(writer, item.LatchChainId);
                    writer.Write(item.IsActive);
                    writer.Write(item.Index);
                    // Writes an empty placeholder so the per-contour record keeps the slot that
                    // InitFrom reads and discards.
                    BinaryDataFactory.Write(writer, PartDefinitionID.Empty);
                    writer.Write(item.AxisGapNotch.Value);
                }
                BinaryDataFactory.Write(writer, BarDefGroupMtx);

                writer.Write(Length.Value);
                return stream.ToArray();
            }

            public void InitFrom(byte[] bytes)
            {
                if (bytes == null || bytes.Length == 0)
                    throw new System.Exception("bytes == null || bytes.Length == 0");

                var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes));
                if (reader == null)
                    throw new System.Exception("reader is null");

                // The type id and version must come first, because every later read depends on the
                // version.
                if (reader.ReadString() != TypeId)
                    throw new System.Exception("Wrong type");

                var version = reader.ReadInt32();
                if (version > _Version)
                    throw new System.Exception("Wrong version");

                // Before version 7 the latch bar id was always present, so the non-nullable reader
                // is used.
                if (version < 7) LatchBarID = BinaryDataFactory.ReadBarID(reader);
                else             LatchBarID = BinaryDataFactory.ReadBarIDNullable(reader);

                var commonOffsetModelID = BarPartDefinitionOccurenceID.Empty;
                if (version < 5) commonOffsetModelID = BinaryDataFactory.ReadBarPartDefinitionOccurenceID(reader);

                var commonAxisGap = Millimeter.Null;
                if (version < 6) commonAxisGap = new Millimeter(reader.ReadDouble());

                // Before version 7 the frame was stored as separate vectors in the order origin,
                // dirx, extrude X, extrude Y, dirz, diry. It is rebuilt with X = dirz × diry, Y =
                // diry and Z = dirx, which matches the current axis layout.
                if (version < 7)
                {
                    var origin = BinaryDataFactory.ReadPoint3D(reader);
                    var dirx = BinaryDataFactory.ReadUnitVector3D(reader);
                    ExtrudeXdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    ExtrudeYdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    var dirz = BinaryDataFactory.ReadUnitVector3D(reader);
                    var diry = BinaryDataFactory.ReadUnitVector3D(reader);
                    _NotchOrientation = new Matrix3D(origin, dirz.VectorProduct(diry).AsVector(), diry.AsVector(), dirx.AsVector());
                    OwnerPartMtx = BinaryDataFactory.ReadMatrix3D(reader);
                }
                else
                {
                    _NotchOrientation = BinaryDataFactory.ReadMatrix3DNullable(reader);
                    ExtrudeXdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    ExtrudeYdir = BinaryDataFactory.ReadUnitVector3D(reader);
                    OwnerPartMtx = BinaryDataFactory.ReadMatrix3D(reader);
                }

                // Offset lists are read first because the per-contour records that follow are
                // matched to them by position.
                var tempOffsetLengths = new List<List<Millimeter>>();
                {
                    var countOffsets = reader.ReadInt32();
                    for (int i = 0; i < countOffsets; i++)
                    {
                        var tempOffsets = BinaryDataFactory.ReadDoubles<List<double>>(reader).Select(d => new Millimeter(d)).ToList();
                        tempOffsetLengths.Add(tempOffsets);
                    }
                }

                Contours.Clear();
                // Version 5 and later store a full record per contour. Version 4 stores only the
                // active flag and uses the shared axis gap and model id read earlier. Older data
                // marks every contour active. Contours loaded here have null geometry until
                // GetCurrentParams re-sorts them.
                if (version >= 5)
                    foreach (var edges in tempOffsetLengths)
                    {
                        var offsetModelID = version >= 7 ? BinaryDataFactory.ReadBarPartDefinitionOccurenceIdNullable(reader) : BinaryDataFactory.ReadBarPartDefinitionOccurenceID(reader);
                        var isActive = reader.ReadBoolean();
                        var index = reader.ReadInt32();
                        BinaryDataFactory.ReadPartDefinitionID(reader);
                        var axisGap = (version >= 6 ? new Millimeter(reader.ReadDouble()) : commonAxisGap);
                        Contours.Add(new NotchContourParams(isActive, edges, axisGap, offsetModelID, index, null));
                    }
                else if (version == 4)
                    foreach (var edges in tempOffsetLengths)
                    {
                        var isActive = reader.ReadBoolean();
                        Contours.Add(new NotchContourParams(isActive, edges, commonAxisGap, commonOffsetModelID, 0, null));
                    }
                else
                    foreach (var edges in tempOffsetLengths)
                        Contours.Add(new NotchContourParams(true, edges, commonAxisGap, commonOffsetModelID, 0, null));

                // Versions 2 to 4 carry one trailing part definition id, which is read only to
                // advance the stream.
                if (version >= 2 && version < 5)
                    BinaryDataFactory.ReadPartDefinitionID(reader);

                // Before version 3 no group matrix was stored, so the current value, Identity on a
                // new instance, is kept.
                if (version >= 3)
                    BarDefGroupMtx = BinaryDataFactory.ReadMatrix3D(reader);

                Length = version > 7 ? new Millimeter(reader.ReadDouble()) : DefaultLength;

            }
            #endregion
            #region Comparison
            /// <summary>
            /// Value comparison over every stored field and the contour list. GeometryValid relies
            /// on this through the == operator.
            /// </summary>
            public override bool Equals(object obj)
            {
                var p = obj as CalculationParams;
                if ((object)p == null)
                    return false;

                if (ReferenceEquals(p, this))
                    return true;

                if (LatchBarID != p.LatchBarID)
                    return false;

                if (_NotchOrientation != p._NotchOrientation)
                    return false;

                if (ExtrudeXdir != p.ExtrudeXdir)
                    return false;

                if (ExtrudeYdir != p.ExtrudeYdir)
                    return false;

                if (OwnerPartMtx != p.OwnerPartMtx)
                    return false;

                if (BarDefGroupMtx != p.BarDefGroupMtx)
                    return false;

                if (Length != p.Length)
                    return false;

                if (!OffsetsEqual(Contours, p.Contours))
                    return false;

                return true;
            }
            /// <summary>
            /// Contours are compared in sequence order, not as sets. Two null collections are
            /// equal. Null EdgesOffsets on both sides count as equal, and offsets are compared
            /// element by element. Geometry is not compared.
            /// </summary>
            internal static bool OffsetsEqual(IEnumerable<NotchContourParams> o1, IEnumerable<NotchContourParams> o2)
            {
                if (o1 == null && o2 == null)
                    return true;
                if ((o1 == null && o2 != null) || (o1 != null && o2 == null))
                    return false;

                if (o1.Count() != o2.Count())
                    return false;

                var count = o1.Count();
                for (int i = 0; i < count; i++)
                {
                    var contour1 = o1.ElementAt(i);
                    var contour2 = o2.ElementAt(i);

                    if (contour1.IsActive != contour2.IsActive)
                        return false;
                    if (contour1.AxisGapNotch != contour2.AxisGapNotch)
                        return false;
                    if (contour1.LatchChainId != contour2.LatchChainId)
                        return false;
                    if (contour1.Index != contour2.Index)
                        return false;
                    if (contour1.LatchChainId != contour2.LatchChainId)
                        return false;


                    if (contour1.EdgesOffsets?.Count == contour2.EdgesOffsets?.Count)
                    {
                        if (contour1.EdgesOffsets != null && contour2.EdgesOffsets != null)
                        {
                            for (int e = 0; e < contour1.EdgesOffsets.Count; e++)
                            {
                                if (contour1.EdgesOffsets[e] != contour2.EdgesOffsets[e])
                                    return false;
                            }
                        }
                    }
                    else return false;
                }
                return true;
            }


            /// <summary>
            /// The cast to object avoids recursing into this operator. Two nulls are equal; null
            /// and non-null are not.
            /// </summary>
            public static bool operator ==(CalculationParams p1, CalculationParams p2)
            {
                if ((object)p1 != null)
                    return p1.Equals(p2);
                return (object)p2 == null;
            }
            public static bool operator !=(CalculationParams p1, CalculationParams p2)
            {
                return !(p1 == p2);
            }
            public override int GetHashCode()
            {
                return Contours.GetHashCode();
            }
            #endregion

        }

        /// <summary>
        /// Creates a free-standing notch with one active contour carrying the supplied geometry, no
        /// edge offsets and no latch bar.
        /// </summary>
        internal static INotch Create(IBarPartSegment owner, Matrix3D pos, MaterialRegion geometry, Millimeter length)
        {
            var listContours = new List<NotchContourParams>() { new NotchContourParams(true, null, Millimeter.Null, null, 0, geometry) };
            return new NotchImpl(owner, latchBarID: null, orientation: pos, contours: listContours, length: length);
        }

        /// <summary>
        /// Creates a latch-bound notch. Its contours are renumbered and given geometry from the
        /// latch bar right away, and it uses the default length.
        /// </summary>
        internal static INotch Create(IBarPartSegment owner, BarID latchBarId, CutClassNotchParameters notchParameters)
        {
            var latchBar = owner.Bar.Parent.GetBar(latchBarId);
            var contours = SortContours(owner, latchBar, notchParameters.Contours);
            return new NotchImpl(owner, latchBarId, null, contours, CalculationParams.DefaultLength);
        }

        /// <summary>
        /// Restores a notch from stored parameters and marks them as applied so GeometryValid can
        /// detect later changes. Returns null when there are no stored parameters, or when there is
        /// neither an orientation nor a resolvable latch bar.
        /// </summary>
        internal static INotch Create(IBarPartSegment owner, IGenData gen)
        {
            var param = BinaryDataFactory.ReadObject<CalculationParams>(gen, AppliedParamsName);
            if (param == null)
                return null;

            var latchBar = owner.Bar.Parent.GetBar(param.LatchBarID);
            if (param.NotchOrientation == null && latchBar == null)
                return null;

            return new NotchImpl(owner, param.LatchBarID, param.NotchOrientation, param.Contours, param.Length)
            { _AppliedParams = param };
        }

        #region Interface - IMachining
        public override IBinaryDataObject AppliedParams => _AppliedParams;
        #endregion

        #region Construction
        /// <summary>
        /// Requires an orientation or a latch bar. When both are given, the latch bar wins and the
        /// orientation is dropped. Contours are copied into a new list.
        /// </summary>
        private NotchImpl(IBarPartSegment owner, BarID latchBarID, Matrix3D orientation, IReadOnlyCollection<NotchContourParams> contours, Millimeter length)
            : base(owner, latchBarID)
        {
            if (orientation == null && latchBarID == null)
                throw new System.Exception("Either Orientation or latchBarID must be set");
            _Orientation = latchBarID == null ? orientation : null;
            Contours = contours.ToList();
            Length = length;
        }

        /// <summary>
        /// The clone shares neither the contour list nor the applied parameters, so its
        /// GeometryValid is false until parameters are applied again.
        /// </summary>
        public override IMachining Clone(IPart newOwner)
        {
            return new NotchImpl(newOwner as IBarPartSegment, LatchBarID, _Orientation, Contours, Length);
        }


        /// <summary>
        /// Compares the latch bar id, the explicit orientation and the contours (via OffsetsEqual).
        /// </summary>
        public override bool EqualsTo(IMachining machining)
        {
            var c = machining as NotchImpl;
            return
                (c != null
                && LatchBarID == c.LatchBarID
                && _Orientation == c._Orientation
                && CalculationParams.OffsetsEqual(Contours, c.Contours));
        }
        #endregion

        #region Interface - IBarCut

        public BarID LatchBarID => PartnerObjectId as BarID;
        public IReadOnlyList<NotchContourParams> Contours { get; set; }

        /// <summary>
        /// Hides the base Owner with the segment-typed view. It yields null when the owner is not
        /// an IBarPartSegment.
        /// </summary>
        public new IBarPartSegment Owner => base.Owner as IBarPartSegment;

        public override AxisPointType Position => AxisPointType.Middle;

        public Millimeter Length { get; set; }

        /// <summary>
        /// Geometry counts as valid when parameters have been applied and recomputing them gives an
        /// equal snapshot.
        /// </summary>
        public override bool GeometryValid
        {
            get
            {
                if (_AppliedParams == null)
                    return false;
                // A free-standing notch with one contour and no geometry is accepted without
                // recomputing.
                if (_Orientation != null && Contours.Count == 1 && Contours.First().Geometry == null)
                    return true;

                var currentParams = GetCurrentParams(false) as CalculationParams;
                if (currentParams != _AppliedParams)
                    return false;

                return true;
            }
        }

        #endregion

        #region Interface - IMachining

        /// <summary>
        /// Resolves the latch bar and uses the explicit orientation when present, otherwise the one
        /// derived from the latch bar.
        /// </summary>
        public override IBinaryDataObject GetCurrentParams(bool setAsApplied)
        {
            var partner = Owner.Bar.Parent.GetBar(LatchBarID);
            var orientation = _Orientation ?? CalculationParams.GetNotchOrientation(Owner, partner);

            // If any contour lacks geometry, as after loading from bytes, all contours are
            // re-sorted against the latch bar. The break makes sure this happens once.
            foreach (var contour in Contours)
            {
                if (contour.Geometry == null)
                {
                    this.SortContours(partner, Contours);
                    break;
                }
            }
            // Contours is read again here, so the snapshot reflects any list just rebuilt by
            // SortContours.
            var param = new CalculationParams(Owner, LatchBarID, orientation, Contours.ToList(), Length);
            if (setAsApplied)
                _AppliedParams = param;
            return param;
        }

        #endregion
    }
}
