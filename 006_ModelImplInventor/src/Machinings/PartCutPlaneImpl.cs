/*
 * Cuts a bar part segment by a plane taken from a cut tool on the bar's parent, built in Inventor
 * as a hidden sketch rectangle extruded as a cut. CalculationParams turns the segment, cut plane
 * id, end or start choice and offset into a local cut plane, base point and extension. Generate
 * keeps the params it applied and writes them into the feature's attribute data. GeometryValid
 * later recomputes the params and compares them, which drives regeneration through
 * Machining.Update. The restoring Create reads the stored params back, so the geometry is known
 * without rebuilding.
 */
namespace Model.Impl.Inventor.Machinings
{
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Bar.Parts;
    using PRIBEREN.Model.Data;
    using PRIBEREN.Model.Data.Units;
    using PRIBEREN.Model.Machinings;
    using PRIBEREN.NetMath;
    using System;

    internal class PartCutPlaneImpl : Machining, IPartPlaneCut
    {
        /// <summary>
        /// Builds a cut that is not yet generated; GeometryValid stays false until Generate applies
        /// parameters.
        /// </summary>
        internal static IPartPlaneCut Create(IBarPartSegment owner, CutPlaneID cutPlaneID, bool onEndOrStart, PRIBEREN.Model.Data.Units.Millimeter offset)
        {
            return new PartCutPlaneImpl(owner, cutPlaneID, onEndOrStart, offset);
        }

        /// <summary>
        /// Restores a cut from attribute data that Generate wrote under the AppliedParams key. It
        /// fills in the applied params and the geometry but sets no ClientFeature, so IsGenerated
        /// stays false here.
        /// </summary>
        internal static IPartPlaneCut Create(SimpleBarPartSegmentImpl owner, IGenData gen)
        {
            var calculationParams = BinaryDataFactory.ReadObject<CalculationParams>(gen, "AppliedParams");
            var cut = new PartCutPlaneImpl(owner, calculationParams.CutPlaneID, calculationParams.CutOnEndOrStart, calculationParams.Offset);
            cut._AppliedParams = calculationParams;
            cut._Geometry = new Plane(cut._AppliedParams.BasePoint, cut._AppliedParams.CutPlane.Normal.AsUnitVector());
            return cut;
        }

        /// <summary>
        /// Params in effect for the current feature; null means none were applied, which makes
        /// GeometryValid false.
        /// </summary>
        private CalculationParams _AppliedParams;
        private Plane _Geometry;

        public PRIBEREN.Model.Data.Units.Millimeter Offset { get; set; } = PRIBEREN.Model.Data.Units.Millimeter.Null;

        private PartCutPlaneImpl(IBarPartSegment owner, CutPlaneID cutPlaneID, bool onEndOrStart, PRIBEREN.Model.Data.Units.Millimeter offset)
            : base(owner, cutPlaneID, true)
        {
            this.CutOnEndOrStart = onEndOrStart;
            this.Offset = offset;
        }

        /// <summary>
        /// Copies only the id, the tip choice and the offset, so the clone has no applied params or
        /// feature and must be generated for its new owner.
        /// </summary>
        public override IMachining Clone(IPart newOwner)
        {
            return new PartCutPlaneImpl(newOwner as SimpleBarPartSegmentImpl, this.CutPlaneID, this.CutOnEndOrStart, this.Offset);
        }

        /// <summary>
        /// Compares the requested inputs, not the computed geometry, so two cuts with the same
        /// settings match even on different owners.
        /// </summary>
        public override bool EqualsTo(IMachining machining)
        {
            var other = machining as IPartPlaneCut;
            return other != null && this.CutOnEndOrStart == other.CutOnEndOrStart &&
                this.Offset == other.Offset && this.CutPlaneID == other.CutPlaneID;
        }

        public CutPlaneID CutPlaneID => this.PartnerObjectId as CutPlaneID;

        public Plane Geometry => this._Geometry;

        public bool CutOnEndOrStart { get; set; }

        public override AxisPointType Position => this.CutOnEndOrStart ? AxisPointType.End : AxisPointType.Start;

        public override bool GeometryValid
        {
            get
            {
                if (this._AppliedParams == null)
                {
                    return false;
                }

                // Recomputes from the owner's current placement. If the segment moved, the base
                // point or normal differs beyond the 1e-05 tolerance of CalculationParams.Equals,
                // so this returns false and Update clears and regenerates.
                var calcParams = new CalculationParams(this.Owner as IBarPartSegment, this.CutPlaneID, this.CutOnEndOrStart, this.Offset);
                if (calcParams.CutPlane == null)
                {
                    return false;
                }

                if (calcParams != this._AppliedParams)
                {
                    return false;
                }

                return true;
            }
        }

        public override bool Generate()
        {
            if (this.IsGenerated)
            {
                return true;
            }

            if (!this.Owner.IsBodyValid)
            {
                return false;
            }

            var calculationParams = new CalculationParams(this.Owner as IBarPartSegment, this.CutPlaneID, this.CutOnEndOrStart, this.Offset);
            if (calculationParams.CutPlane == null)
            {
                return false;
            }

            // Params are assigned before the feature is built and reset to null when creation
            // fails, so a failed attempt leaves GeometryValid false.
            this._AppliedParams = calculationParams;
            this.ClientFeature = CreateFeature(this.ComponentDefinition, this._AppliedParams);
            if (this.ClientFeature == null)
            {
                this._AppliedParams = null;
                return false;
            }
            this._Geometry = new Plane(this._AppliedParams.BasePoint, _AppliedParams.CutPlane.Normal.AsUnitVector());
            var seg = this.Owner as IBarPartSegment;
            if (this.ClientFeature != null && seg != null)
            {
                // In extension mode the segment is lengthened by the extension and the side flag
                // is passed inverted. The same amount is then recorded as additional length on the
                // cut end or start.
                if (this._AppliedParams.ExtentionOrCutMode)
                {
                    seg.Bar.GetChainOf(seg).SetSegmentLength(seg.BaseLength + this._AppliedParams.Extention.ToMillimeter(), !this._AppliedParams.CutOnEndOrStart);
                    if (this._AppliedParams.CutOnEndOrStart)
                    {
                        seg.EndAdditionalLen = this._AppliedParams.Extention.ToMillimeter();
                    }
                    else
                    {
                        seg.StartAdditionalLen = this._AppliedParams.Extention.ToMillimeter();
                    }
                }

                // Storing the applied params on the feature is what lets the restoring Create
                // rebuild this object without recalculating.
                BinaryDataFactory.WriteObject(AttributeHelper.GetGenData(this.ClientFeature, true), "AppliedParams", this._AppliedParams);
            }

            return true;
        }

        /// <summary>
        /// Returns null on any failure, which Generate treats as a failed generation.
        /// </summary>
        private static global::Inventor.ClientFeature CreateFeature(global::Inventor.PartComponentDefinition componentDefinition, CalculationParams calculationParams)
        {
            try
            {
                // Builds an orthonormal frame: z is the cut normal, x points from the plane root
                // toward another point on the plane, and y = x × z. x is then recomputed as z × y,
                // so it is exactly perpendicular to z even if the first x was not.
                var z = calculationParams.CutPlane.Normal.AsUnitVector();
                var x = calculationParams.CutPlane.RootPoint.VectorTo(calculationParams.CutPlane.PointOnPlane()).AsUnitVector();
                var y = x.VectorProduct(z);
                x = z.VectorProduct(y);
                // The work plane sits at BasePoint, so the sketch rectangle is centred on the
                // point where the segment crosses the cut plane.
                var localPlane = ComponentHelper.CreatePlane(componentDefinition.WorkPlanes, calculationParams.BasePoint, y, x, null, true);
                var app = componentDefinition.Application as global::Inventor.Application;
                var sk = componentDefinition.Sketches.Add(localPlane);
                sk.Visible = false;
                sk.DeferUpdates = true;
                // The same k sets both the rectangle, with corners (-k,-k) and (k,k) and so 20000
                // on a side, and the cut depth in the positive direction.
                var k = 10000;
                sk.SketchLines.AddAsTwoPointRectangle(app.TransientGeometry.CreatePoint2d(-k, -k), app.TransientGeometry.CreatePoint2d(k, k));
                var prof = sk.Profiles.AddForSolid();
                var feat = componentDefinition.Features.ExtrudeFeatures.AddByDistanceExtent(prof, k, global::Inventor.PartFeatureExtentDirectionEnum.kPositiveExtentDirection, global::Inventor.PartFeatureOperationEnum.kCutOperation);
                return CutPlaneFeature.Factory.Create(feat);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Holds a cut's inputs and its derived local geometry; it is serialized into feature
        /// attributes and compared with tolerance to detect stale geometry.
        /// </summary>
        private class CalculationParams : IBinaryDataObject
        {
            /// <summary>
            /// Added to the base-to-tip distance: a base point 3 cm from the tip gives an extension
            /// of 53 cm.
            /// </summary>
            private static readonly Centimeter _Extention = new Centimeter(50);
            public CalculationParams()
            {
                // used in factory
            }

            internal CalculationParams(IBarPartSegment owner, CutPlaneID cutPlaneID, bool onEndOrStart, PRIBEREN.Model.Data.Units.Millimeter offset)
            {
                this.CutPlaneID = cutPlaneID;
                this.CutOnEndOrStart = onEndOrStart;
                this.Offset = offset;
                // The owner's local transformation, combined with its route coordinate system and
                // then inverted, maps model coordinates into the segment's local frame used by the
                // sketch.
                var localCoordSystem = owner.GetLocalTransformation();
                var localCS3D = new Matrix3D(localCoordSystem.Origin, localCoordSystem.XAxis, localCoordSystem.YAxis, new Vector3D(0, 0, 1));
                localCS3D.Transform(owner.Route.GetCoordinateSystem());
                localCS3D.Invert();
                // A missing cut tool leaves CutPlane, BasePoint and Extention unset, and callers
                // treat a null CutPlane as failure.
                var cut = owner.Bar.Parent.GetCutTool(cutPlaneID)?.Geometry;
                if (cut != null)
                {
                    this.CutPlane = new Plane(cut.RootPoint.Transformed(localCS3D), cut.Normal.AsUnitVector().Transformed(localCS3D));
                    // The normal is flipped to point a fixed way relative to the segment. For a
                    // start cut, direction·normal = 0.7 gives true and the normal is negated. For
                    // an end cut the test is inverted, so the same 0.7 keeps the normal.
                    var segDirInCutPlane = owner.Route.Direction.ScalarProduct(cut.Normal.AsUnitVector()) > 0;
                    segDirInCutPlane = onEndOrStart ? !segDirInCutPlane : segDirInCutPlane;
                    if (segDirInCutPlane)
                    {
                        this.CutPlane = new Plane(this.CutPlane.RootPoint, this.CutPlane.Normal.Negated().AsUnitVector());
                    }

                    if (!this.Offset.Equals(PRIBEREN.Model.Data.Units.Millimeter.Null))
                    {
                        // Shifts the local root point against the normal by the offset converted
                        // to centimetres.
                        this.CutPlane = new Plane(this.CutPlane.RootPoint.Moved(this.CutPlane.Normal * -this.Offset.ToCentimeter().Value), this.CutPlane.Normal.AsUnitVector());
                    }

                    var seg3d0 = owner.Route.AsLineSegment();
                    // The route is extended by 10000 along its direction at both ends, so the
                    // intersection is found even when the cut plane lies beyond the segment.
                    var seg3d1 = new LineSegment3D(seg3d0.StartPoint.Moved((seg3d0.Direction.Negated() * 10000)), seg3d0.EndPoint.Moved(seg3d0.Direction * 10000));
                    // The intersection uses the unflipped model-space plane, shifted along its
                    // normal by the offset with the sign from the flip test. The point is then
                    // mapped into the local frame.
                    var cutPlane = new Plane(cut.RootPoint.Moved((cut.Normal * (segDirInCutPlane ? 1 : -1)) * this.Offset.ToCentimeter().Value), cut.Normal.AsUnitVector());
                    var basePointOnLocalCutplane = seg3d1.GetIntersectionPoint(cutPlane);
                    this.BasePoint = basePointOnLocalCutplane.Transformed(localCS3D);

                    // посчитаем удлиннение
                    var tipPoint = this.CutOnEndOrStart ? owner.Route.End : owner.Route.Start;
                    tipPoint.Transform(localCS3D);
                    this.Extention = new Centimeter(this.BasePoint.DistanceTo(tipPoint)) + _Extention;
                    // Extension mode holds when the tip coincides with the base point within 1e-06
                    // or lies on the side opposite the local normal.
                    this.ExtentionOrCutMode = tipPoint.Equals(BasePoint, 1e-06);
                    if (!this.ExtentionOrCutMode)
                    {
                        this.ExtentionOrCutMode = this.BasePoint.VectorTo(tipPoint).ScalarProduct(this.CutPlane.Normal) < 0;
                    }
                }
            }

            internal CutPlaneID CutPlaneID { get; private set; }

            internal bool CutOnEndOrStart { get; private set; }

            internal PRIBEREN.Model.Data.Units.Millimeter Offset { get; private set; }

            internal Plane CutPlane { get; private set; }

            internal Point3D BasePoint { get; private set; }

            internal Centimeter Extention { get; private set; }

            internal bool ExtentionOrCutMode { get; private set; }

            public string TypeId => "PPCP";

            /// <summary>
            /// 1 - Create
            /// </summary>
            private static int version = 1;

            /// <summary>
            /// Field order must match InitFrom. Extention and ExtentionOrCutMode are not written,
            /// so restored params carry their default values for those.
            /// </summary>
            public byte[] ToBytes()
            {
                var bytes = new System.IO.MemoryStream();
                using (var writer = new System.IO.BinaryWriter(bytes))
                {
                    writer.Write(this.TypeId);
                    writer.Write(version);
                    BinaryDataFactory.Write(writer, this.CutPlaneID);
                    writer.Write(this.CutOnEndOrStart);
                    writer.Write(this.Offset.Value);
                    BinaryDataFactory.Write(writer, this.CutPlane);
                    BinaryDataFactory.Write(writer, this.BasePoint);
                }

                return bytes.ToArray();
            }

            /// <summary>
            /// Throws on empty input, a different TypeId or a version other than 1, then reads the
            /// fields in the order ToBytes wrote them.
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

                if (reader.ReadString() != this.TypeId)
                {
                    throw new Exception("Wrong type");
                }

                if (reader.ReadInt32() != version)
                {
                    throw new Exception("Wrong version");
                }

                this.CutPlaneID = BinaryDataFactory.ReadCutPlaneID(reader);
                this.CutOnEndOrStart = reader.ReadBoolean();
                this.Offset = new PRIBEREN.Model.Data.Units.Millimeter(reader.ReadDouble());
                this.CutPlane = BinaryDataFactory.ReadPlane(reader);
                this.BasePoint = BinaryDataFactory.ReadPoint3D(reader);
            }

            /// <summary>
            /// Ignores Extention, ExtentionOrCutMode and the plane root point. BasePoint and the
            /// normal are compared within 1e-05, while the id, the flag and the offset must match
            /// exactly.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as CalculationParams;

                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(other, this))
                {
                    return true;
                }

                if (this.CutPlaneID != other.CutPlaneID)
                {
                    return false;
                }

                if (this.CutOnEndOrStart != other.CutOnEndOrStart)
                {
                    return false;
                }

                if (this.Offset != other.Offset)
                {
                    return false;
                }

                if (!this.BasePoint.Equals(other.BasePoint, 1e-05))
                {
                    return false;
                }

                if (!this.CutPlane.Normal.Equals(other.CutPlane.Normal, 1e-05))
                {
                    return false;
                }

                return true;
            }

            public static bool operator ==(CalculationParams p1, CalculationParams p2)
            {
                // Two nulls compare equal, and a null compared with an instance does not.
                return p1?.Equals(p2) ?? p2 is null;
            }

            public static bool operator !=(CalculationParams p1, CalculationParams p2)
            {
                return !(p1 == p2);
            }

            public override int GetHashCode()
            {
                // Hashing only the id stays consistent with Equals, since equal params always
                // share an id.
                return this.CutPlaneID.GetHashCode();
            }
        }
    }
}
