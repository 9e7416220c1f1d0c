/*
 * A plane-cut machining on a bar part segment that refers to a cut tool by CutPlaneID, cuts at the
 * segment's start or end, and may shift the plane by an offset. The nested CalculationParams
 * computes its geometry from the owner's current state. GetCurrentParams(true) stores those params
 * as applied and rebuilds the Plane. GeometryValid compares freshly computed params with the
 * applied ones to tell whether the stored geometry is stale. Applied params are saved as a "PPCP"
 * blob and restored through the IGenData overload of Create.
 */
using System;
using System.IO;
using System.Linq;

using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Machinings
{
    public class PartCutPlaneImpl : Machining, IPartPlaneCut
    {
        private CalculationParams _AppliedParams = null;
        private Plane _Geometry = null;

        internal static IPartPlaneCut Create(IBarPartSegment owner, CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset)
        {
            // A newly created cut has no applied params or geometry, and GeometryValid stays false
            // until GetCurrentParams(true) is called.
            PartCutPlaneImpl res = new PartCutPlaneImpl(owner, cutPlaneID, onEndOrStart, offset);

            return res;
        }
        internal static IPartPlaneCut Create(IBarPartSegment owner, IGenData gen)
        {
            // Restores the saved params without recomputing them, then rebuilds the plane from the
            // stored base point and cut-plane normal; Extention and ExtentionOrCutMode are not
            // part of the saved bytes, so they stay at their defaults here.
            CalculationParams p = BinaryDataFactory.ReadObject<CalculationParams>(gen, AppliedParamsName);

            PartCutPlaneImpl res = new PartCutPlaneImpl(owner, p.CutPlaneID, p.CutOnEndOrStart, p.Offset);

            res._AppliedParams = p;
            res._Geometry = new Plane(res._AppliedParams.BasePoint, res._AppliedParams.CutPlane.Normal.AsUnitVector());

            return res;
        }

        #region Properties
        public override IBinaryDataObject AppliedParams { get { return _AppliedParams; } }
        #endregion

        #region IPartPlaneCut
        /// <summary>
        /// Millimeter.Null means no offset; CalculationParams moves the plane only when the offset
        /// differs from it.
        /// </summary>
        public Millimeter Offset { get; set; } = Millimeter.Null;
        #endregion IPartPlaneCut

        private PartCutPlaneImpl(IBarPartSegment owner, CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset)
            : base(owner, cutPlaneID)
        {
            CutOnEndOrStart = onEndOrStart;
            Offset = offset;
        }

        public override IMachining Clone(IPart newOwner)
        {
            // The clone carries only the settings; its applied params and geometry start empty, so
            // it needs GetCurrentParams(true) before it has geometry.
            return new PartCutPlaneImpl(newOwner as IBarPartSegment, CutPlaneID, CutOnEndOrStart, Offset);
        }

        public override bool EqualsTo(IMachining machining)
        {
            if (machining is IPartPlaneCut m)
            {
                // Equality covers only the settings, not the computed geometry.
                return (CutOnEndOrStart == m.CutOnEndOrStart
                        && Offset == m.Offset
                        && CutPlaneID == m.CutPlaneID);
            }
            else
            {
                return false;
            }
        }

        #region IPartPlaneCut

        #region IMachining
        public IBarPartSegment Owner { get { return base.Owner as IBarPartSegment; } }
        #endregion
        public CutPlaneID CutPlaneID { get { return PartnerObjectId as CutPlaneID; } }
        public Plane Geometry { get { return _Geometry; } }
        public bool CutOnEndOrStart { get; set; }
        #endregion IPartPlaneCut

        #region IMachining partner
        public override AxisPointType Position { get { return CutOnEndOrStart ? AxisPointType.End : AxisPointType.Start; } }

        public override bool GeometryValid
        {
            get
            {
                if (_AppliedParams == null)
                {
                    return false;
                }

                // Fresh params are compared with the overloaded operator, which allows 1e-05 in
                // base point and normal; a null result, when no plane tool is found, also counts
                // as invalid.
                if (GetCurrentParams(false) as CalculationParams != _AppliedParams)
                {
                    return false;
                }

                return true;
            }
        }

        public override IBinaryDataObject GetCurrentParams(bool setAsApplied)
        {
            CalculationParams p = new CalculationParams(Owner, CutPlaneID, CutOnEndOrStart, Offset);
            // When the cut tool is missing or is not a Plane, CutPlane stays null and nothing is
            // applied, so the previous applied params and geometry remain.
            if (p.CutPlane == null) { return null; }

            if (setAsApplied)
            {
                _AppliedParams = p;
                _Geometry = new Plane(_AppliedParams.BasePoint, _AppliedParams.CutPlane.Normal.AsUnitVector());
            }

            return p;
        }
        #endregion IMachining partner

        #region CalculationParams
        public class CalculationParams : IBinaryDataObject
        {
            /// <summary>
            /// Fixed 50 cm margin added to the distance from the base point to the cut-side route
            /// end.
            /// </summary>
            private static readonly Centimeter _Extention = new Centimeter(50.0);
            private static int version = 1;

            public string TypeId { get { return "PPCP"; } }

            public CalculationParams()
            { }

            internal CalculationParams(IBarPartSegment owner, CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset)
            {
                CutPlaneID = cutPlaneID;
                CutOnEndOrStart = onEndOrStart;
                Offset = offset;

                // Combines the segment's local frame with the route's coordinate system and
                // inverts the result; every point and normal stored below goes through this
                // matrix.
                var t_ownerSegment = owner.GetLocalTransformation();
                var t_elementToSegment = new Matrix3D((Point3D)t_ownerSegment.Origin, (Vector3D)t_ownerSegment.XAxis, (Vector3D)t_ownerSegment.YAxis, new Vector3D(0, 0, 1));
                t_elementToSegment.Transform(owner.Route.GetCoordinateSystem());
                t_elementToSegment.Invert();

                // Only a Plane cut tool yields geometry; otherwise CutPlane, BasePoint and
                // Extention stay unset.
                if (owner.Bar.Parent.GetCutTool(cutPlaneID)?.Geometry is Plane cutPlane)
                {
                    var cutPoint = cutPlane.RootPoint;
                    var cutNorm = cutPlane.Normal;
                    CutPlane = new Plane(cutPoint.Transformed(t_elementToSegment), cutNorm.AsUnitVector().Transformed(t_elementToSegment));
                    // If the tool normal points along the route direction, a start cut flips it;
                    // otherwise an end cut flips it. E.g. a normal along the route with an end cut
                    // gives a dot product above 0 and flip = !true = false.
                    bool flip = owner.Route.Direction.ScalarProduct(cutNorm.AsUnitVector()) > 0
                        ? !onEndOrStart
                        : onEndOrStart;
                    if (flip)
                    {
                        CutPlane = new Plane(CutPlane.RootPoint, CutPlane.Normal.Negated().AsUnitVector());
                    }
                    if (Offset != Millimeter.Null)
                    {
                        // The offset is converted from mm to cm and the root point moves against
                        // the possibly flipped normal, e.g. 5 mm moves it 0.5 cm.
                        CutPlane = new Plane(CutPlane.RootPoint.Moved(CutPlane.Normal * -Offset.ToCentimeter().Value), CutPlane.Normal.AsUnitVector());
                    }
                    var route = owner.Route.AsLineSegment();
                    // The route is stretched 10000 units beyond both ends, so the cut plane is
                    // still hit when it lies outside the segment.
                    var extendedRoute = new LineSegment3D(route.StartPoint.Moved(route.Direction.Negated() * 10000.0), route.EndPoint.Moved(route.Direction * 10000.0));
                    // The base point is found on the unflipped tool plane in element space,
                    // shifted by the same signed offset as CutPlane above, then mapped into
                    // segment space.
                    var cutLinePosition = cutPlane.RootPoint.Moved(cutPlane.Normal * (flip ? 1 : -1) * Offset.ToCentimeter().Value);
                    var cutLine = new Plane(cutLinePosition, cutNorm.AsUnitVector());
                    BasePoint = extendedRoute.GetIntersectionPoint(cutLine).Transformed(t_elementToSegment);

                    var routeEnd = (CutOnEndOrStart ? owner.Route.End : owner.Route.Start).Transformed(t_elementToSegment);
                    // Extention is the distance from the base point to the cut-side route end plus
                    // 50 cm, e.g. a base point 20 cm inside the end gives 70 cm.
                    Extention = new Centimeter(BasePoint.DistanceTo(routeEnd)) + _Extention;
                    // ExtentionOrCutMode is true when the base point coincides with the route end
                    // within 1e-06, or when the route end lies on the negative side of CutPlane's
                    // normal.
                    ExtentionOrCutMode = routeEnd.Equals(BasePoint, 1e-06);
                    if (!ExtentionOrCutMode)
                    {
                        ExtentionOrCutMode = BasePoint.VectorTo(routeEnd).ScalarProduct(CutPlane.Normal) < 0;
                    }
                }
            }

            internal CutPlaneID CutPlaneID { get; private set; }
            public bool CutOnEndOrStart { get; private set; }
            internal Millimeter Offset { get; private set; }
            public Plane CutPlane { get; private set; }
            public Point3D BasePoint { get; private set; }
            public Centimeter Extention { get; private set; }
            public bool ExtentionOrCutMode { get; private set; }

            public byte[] ToBytes()
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);

                writer.Write(TypeId);
                writer.Write(version);

                BinaryDataFactory.Write(writer, CutPlaneID);
                writer.Write(CutOnEndOrStart);
                writer.Write(Offset.Value);
                BinaryDataFactory.Write(writer, CutPlane);
                BinaryDataFactory.Write(writer, BasePoint);

                return stream.ToArray();
            }

            public void InitFrom(byte[] bytes)
            {
                if (bytes == null || bytes.Length == 0)
                {
                    throw new Exception("bytes == null || bytes.Length == 0");
                }

                BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
                if (reader == null)
                {
                    throw new Exception("reader is null");
                }

                if (reader.ReadString() != TypeId)
                {
                    throw new Exception("Wrong type");
                }

                // Only the exact current version is accepted here; an older or newer blob throws.
                if (reader.ReadInt32() != version)
                {
                    throw new Exception("Wrong version");
                }

                CutPlaneID = BinaryDataFactory.ReadCutPlaneID(reader);
                CutOnEndOrStart = reader.ReadBoolean();
                Offset = new Millimeter(reader.ReadDouble());
                CutPlane = BinaryDataFactory.ReadPlane(reader);
                BasePoint = BinaryDataFactory.ReadPoint3D(reader);
            }

            /// <summary>
            /// Compares the id, side and offset exactly and the base point and normal within 1e-05;
            /// the plane's root point, Extention and ExtentionOrCutMode are not compared.
            /// </summary>
            public override bool Equals(object obj)
            {
                CalculationParams other = obj as CalculationParams;
                if (ReferenceEquals(other, null))
                {
                    return false;
                }

                if (ReferenceEquals(other, this))
                {
                    return true;
                }

                if (CutPlaneID != other.CutPlaneID)
                {
                    return false;
                }

                if (CutOnEndOrStart != other.CutOnEndOrStart)
                {
                    return false;
                }

                if (Offset != other.Offset)
                {
                    return false;
                }

                if (!BasePoint.Equals(other.BasePoint, 1e-05))
                {
                    return false;
                }

                if (!CutPlane.Normal.Equals(other.CutPlane.Normal, 1e-05))
                {
                    return false;
                }

                return true;
            }

            public static bool operator ==(CalculationParams p1, CalculationParams p2)
            {
                // Handles a null on either side, as GeometryValid needs; two nulls are equal.
                if (!ReferenceEquals(p1, null))
                {
                    return p1.Equals(p2);
                }

                return ReferenceEquals(p2, null);
            }

            public static bool operator !=(CalculationParams p1, CalculationParams p2)
            {
                return !(p1 == p2);
            }

            public override int GetHashCode()
            {
                // The hash uses only CutPlaneID, which Equals compares exactly, so params that
                // compare equal within tolerance still share a hash.
                return CutPlaneID.GetHashCode();
            }
        }
        #endregion CalculationParams
    }
}
