/*
 * Represents a latch on a bar segment at the end where it meets a notch bar, with per-contour
 * settings taken from cut-class latch parameters. As with the joint cut, a CalculationParams
 * snapshot becomes the applied params, and GeometryValid compares it with a freshly built one. The
 * joint cut calls ValidateAll, so a change in latch orientation invalidates that cut too.
 * WriteMany and CreateMany store several latches under one key as a count followed by
 * length-prefixed snapshots. The snapshot format is versioned, and older records are completed
 * with defaults when read.
 */
using DalreLor;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIBEREN.Model.Machinings
{
    public class LatchImpl : Machining, ILatch
    {
        /// <summary>
        /// Current snapshot format version; InitFrom accepts versions up to this and rejects higher
        /// ones.
        /// </summary>
        private static int version = 4;
        private const string _PN_Latches = "Latches";

        private CalculationParams _AppliedParams;
        /// <summary>
        /// Latch contour settings for the owner chain's definition; every snapshot built from this
        /// latch includes them, so changing them through Update invalidates the geometry.
        /// </summary>
        private List<LatchContourParams> _Contours;

        /// <summary>
        /// Update contours from latch parameters
        /// </summary>
        public void Update(CutClassLatchParameters latchParameters)
            => _Contours = latchParameters.GetContours(Owner.Chain.Definition.Id);
        
        /// <summary>
        /// Looks up contours by the owner chain's definition id. No applied params are set, so
        /// GeometryValid is false until GetCurrentParams(true) is called.
        /// </summary>
        internal static ILatch Create(IBarPartSegment owner, CutClassLatchParameters latchParameters, IBar notchBar)
             => new LatchImpl(owner, latchParameters.GetContours(owner.Chain.Definition.Id), notchBar.Id);

        /// <summary>
        /// Restores one latch from the applied params stored in gen, and returns null when none are
        /// stored or they carry no notch bar id.
        /// </summary>
        internal static ILatch Create(IBarPartSegment owner, IGenData gen)
        {
            var calcParams = BinaryDataFactory.ReadObject<CalculationParams>(gen, AppliedParamsName);
            if (calcParams?.NotchBarId == null)
                return null;

            return new LatchImpl(owner, calcParams.Contours.ToList(), calcParams.NotchBarId)
                        { _AppliedParams = calcParams };
        }

        public override IBinaryDataObject AppliedParams => _AppliedParams;

        private LatchImpl(IBarPartSegment owner, List<LatchContourParams> contours, BarID notchBarId) : base(owner, notchBarId)
        {
            NotchBarId = notchBarId;
            _Contours = contours;
        }

        /// <summary>
        /// The clone gets its own contour list but no applied params.
        /// </summary>
        public override IMachining Clone(IPart newOwner)
        {
            return new LatchImpl(newOwner as IBarPartSegment, this._Contours.ToList(), NotchBarId);
        }

        /// <summary>
        /// Equality covers the contour sequence and notch bar id only, and any ILatch can compare
        /// equal.
        /// </summary>
        public override bool EqualsTo(IMachining machining)
        {
            ILatch otherLatch = machining as ILatch;
            return otherLatch != null &&
                   this._Contours.SequenceEqual(otherLatch.Contours) &&
                   this.NotchBarId == otherLatch.NotchBarId;
        }

        public IBarPartSegment Owner => base.Owner as IBarPartSegment;

        /// <summary>
        /// Uses the full comparison, including latch length and base point, unlike ValidateAll. It
        /// is false when nothing is applied, or when the current snapshot cannot be built, since a
        /// null never equals a non-null snapshot.
        /// </summary>
        public override bool GeometryValid
        {
            get
            {
                if (_AppliedParams == null)
                    return false;

                var currentParams = this.GetCurrentParams(false) as CalculationParams;
                if (currentParams != _AppliedParams)
                    return false;

                return true;
            }
        }

        public IReadOnlyList<LatchContourParams> Contours => _Contours;
        public BarID NotchBarId { get; }
        /// <summary>
        /// Recomputed on every call with no caching; None when the notch bar is missing or the
        /// owner has no route.
        /// </summary>
        public override AxisPointType Position
        {
            get
            {
                var notch = Owner.Bar.Parent.GetBar(NotchBarId);
                if (notch != null && Owner.Route != null)
                    return Owner.Route.GetConnectionVertexType(notch.Route);

                return AxisPointType.None;
            }
        }

        public override IBinaryDataObject GetCurrentParams(bool setAsApplied)
        {
            // Without notch contours on the owner definition, or without the notch bar, there are
            // no current params, so the latch reads as invalid.
            if (Owner?.Definition?.NotchContours == null || Owner.Bar.Parent?.GetBar(NotchBarId) == null)
                return null;

            var data = new CalculationParams(_Contours, Owner, NotchBarId);
            if (setAsApplied)
                this._AppliedParams = data;

            return data;
        }

        /// <summary>
        /// Checks every latch at the given end of owner, and a latch lacking applied or current
        /// params fails. The orientation-only comparison ignores latch length and base point. With
        /// no latches at that end the result is true.
        /// </summary>
        internal static bool ValidateAll(IBarPartSegment owner, AxisPointType position)
        {
            foreach (var latch in owner.GetMachiningsAt(position).OfType<ILatch>().ToList())
            {
                var applied = latch.AppliedParams as CalculationParams;
                var current = latch.GetCurrentParams(false) as CalculationParams;

                if (applied == null || current == null)
                    return false;

                if (!applied.Equals(current, orientationOnly: true))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Writes a count, then the length and bytes of each snapshot. Each latch's current params
        /// also become its applied params. A latch whose current params cannot be built writes its
        /// old applied params instead. A latch with neither is left out, so the count can be lower
        /// than latches.Count.
        /// </summary>
        public static void WriteMany(IGenData gen, ICollection<ILatch> latches)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            var items = latches.Select(ml => ml.GetCurrentParams(true) ?? ml.AppliedParams).Where(p => p != null).ToList();
            writer.Write(items.Count);
            foreach (var p in items)
            {
                var data = p.ToBytes();
                writer.Write(data.Length);
                writer.Write(data);
            }
            writer.Flush();
            gen.Set(_PN_Latches, stream.ToArray());
            writer.Close();
        }

        /// <summary>
        /// Returns null when nothing is stored under the key. Each entry becomes a latch whose
        /// applied params are the stored snapshot. An entry that throws is logged and skipped, so
        /// the result can hold fewer latches than the stored count.
        /// </summary>
        public static ICollection<ILatch> CreateMany(IGenData gen, IBarPartSegment owner)
        {
            var data = gen.Get(_PN_Latches);
            if (data == null)
                return null;

            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            var count = reader.ReadInt32();

            var result = new List<ILatch>(count);
            for (int i = 0; i < count; i++)
            {
                try
                {
                    var length = reader.ReadInt32();
                    var ld = reader.ReadBytes(length);

                    CalculationParams calcParams = new CalculationParams();
                    calcParams.InitFrom(ld);
                    var rslt = new LatchImpl(owner, calcParams.Contours.ToList(), calcParams.NotchBarId)
                    { _AppliedParams = calcParams };

                    result.Add(rslt);
                }
                catch (Exception e)
                {
                    ExceptionLogger.logException(e);
                }
            }
            reader.Close();

            return result;
        }

        /// <summary>
        /// Snapshot of the latch geometry inputs, compared by GeometryValid and ValidateAll and
        /// stored as bytes.
        /// </summary>
        public class CalculationParams : IBinaryDataObject
        {
            public string TypeId => "PLAP";

            private List<LatchContourParams> _Contours = new List<LatchContourParams>();
            /// <summary>
            /// Stays the identity unless the constructor sets it or version 2 or later data
            /// supplies it.
            /// </summary>
            public Matrix3D BarDefGroupMtx { get; private set; } = Matrix3D.Identity;

            public CalculationParams() { }
            /// <summary>
            /// The notch bar must exist in the owner's parent; GetCurrentParams checks this before
            /// calling.
            /// </summary>
            internal CalculationParams(
                List<LatchContourParams> contours,
                IBarPartSegment latchPart, 
                BarID notchBarId)
            {
                _Contours = contours;
                NotchBarId = notchBarId;

                IBar notch = latchPart.Bar.Parent?.GetBar(notchBarId);
                Axis notchAxis = notch.Route;
                // The base point is the latch route vertex that connects to the notch axis.
                LatchBasePoint = latchPart.Route.GetConnectionVertex(notchAxis);
                LatchAxNorm = latchPart.Route.Normal;
                LatchAxDir = latchPart.Route.Direction;
                NotchAxNorm = notchAxis.Normal;
                NotchAxDir = notchAxis.Direction;
                LatchDir = GetLatchDir(latchPart.Route, notchAxis);
                var gaps = latchPart.Bar.GetChainOf(latchPart).GetSegmentGaps(latchPart);
                // The outer gap is half the difference of the two segment gaps in centimetres, and
                // the latch length is half the route length left after removing it. For example,
                // gaps of 3 and 1 give an outer gap of 1, and a route length of 50 then gives
                // LatchLen 24.5.
                var outerGap = (gaps.Item1.ToCentimeter().Value - gaps.Item2.ToCentimeter().Value) / 2;
                LatchLen = (latchPart.Route.Length - outerGap) / 2;
                // OwnerPartMtx lets Equals compare points and vectors after moving them into
                // segment coordinates.
                OwnerPartMtx = BarHelper.ElementCsToSegmentCs(latchPart);
                // The notch bar's group transformation is conjugated by the notch axis coordinate
                // system (C * G * C inverted), so the stored matrix is expressed relative to that
                // axis.
                BarDefGroupMtx = notchAxis.GetCoordinateSystem() * BarHelper.GetGroupTransformation(notch) * notchAxis.GetCoordinateSystem().Inverted();
            }

            internal BarID NotchBarId { get; private set; }
            public IReadOnlyCollection<LatchContourParams> Contours
            {
                get
                {
                    return _Contours;
                }
                // The setter keeps its own list built from value.
                set
                {
                    _Contours = value.ToList();
                }
            }
            public Point3D LatchBasePoint { get; private set; }
            public UnitVector3D LatchDir { get; private set; }
            public double LatchLen { get; private set; }
            public UnitVector3D LatchAxNorm { get; private set; }
            public UnitVector3D LatchAxDir { get; private set; }
            public UnitVector3D NotchAxNorm { get; private set; }
            public UnitVector3D NotchAxDir { get; private set; }
            public Matrix3D OwnerPartMtx { get; private set; }

            /// <summary>
            /// Returns the direction from the latch end lying on the notch axis towards the other
            /// end, so it points away from the notch. It returns Invalid when neither end lies on
            /// the notch axis.
            /// </summary>
            private static UnitVector3D GetLatchDir(Axis latchAxis, Axis notchAxis)
            {
                Point3D returnStart;
                if (notchAxis.ContainsPoint(latchAxis.Start))
                    returnStart = latchAxis.Start;
                else if (notchAxis.ContainsPoint(latchAxis.End))
                    returnStart = latchAxis.End;
                else
                    return UnitVector3D.Invalid;
                Point3D returnEnd = returnStart == latchAxis.Start ? latchAxis.End : latchAxis.Start;
                return returnStart.VectorTo(returnEnd).AsUnitVector();
            }

            /// <summary>
            /// Contours are written as a count, then the active flag and gap value of each, which
            /// is the version 4 layout InitFrom expects.
            /// </summary>
            public byte[] ToBytes()
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(this.TypeId);
                writer.Write(version);
                writer.Write(NotchBarId);
                writer.Write(LatchBasePoint);
                writer.Write(LatchDir);
                writer.Write(LatchLen);
                writer.Write(LatchAxNorm);
                writer.Write(LatchAxDir);
                writer.Write(NotchAxNorm);
                writer.Write(NotchAxDir);
                writer.Write(OwnerPartMtx);
                writer.Write(BarDefGroupMtx);
                writer.Write(Contours.Count);
                foreach (var c in Contours)
                {
                    writer.Write(c.IsActive);
                    writer.Write(c.AxisGapLatch.Value);
                }

                return stream.ToArray();
            }
            /// <summary>
            /// Versions below 4 store one gap right after the notch id, and that gap is used for
            /// every contour. BarDefGroupMtx is present from version 2, and earlier records keep
            /// the identity default. Contour lists start at version 3, and version 1 or 2 data
            /// yields one active contour with the single gap. For example, a version 3 record with
            /// two contours gives two contours sharing that gap.
            /// </summary>
            public void InitFrom(byte[] bytes)
            {
                if (bytes == null || bytes.Length == 0) throw new Exception("bytes == null || bytes.Length == 0");
                BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
                if (reader == null) throw new Exception("reader is null");
                string typeId = reader.ReadString();
                if (typeId != this.TypeId)
                    throw new Exception("Wrong type");

                var readVersion = reader.ReadInt32();
                if (readVersion > LatchImpl.version) throw new Exception("Wrong version");
                NotchBarId = reader.ReadBarID();

                Millimeter latchGap = Millimeter.Null;
                if (readVersion < 4)
                    latchGap = new Millimeter(reader.ReadDouble());

                LatchBasePoint = reader.ReadPoint3D();
                LatchDir = reader.ReadUnitVector3D();
                LatchLen = reader.ReadDouble();
                LatchAxNorm = reader.ReadUnitVector3D();
                LatchAxDir = reader.ReadUnitVector3D();
                NotchAxNorm = reader.ReadUnitVector3D();
                NotchAxDir = reader.ReadUnitVector3D();
                OwnerPartMtx = reader.ReadMatrix3D();
                if (readVersion >= 2)
                    BarDefGroupMtx = reader.ReadMatrix3D();
                // Cleared so that an object that is read again does not keep contours from an
                // earlier read.
                _Contours.Clear();
                if (readVersion >= 3)
                {
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        bool isActive = reader.ReadBoolean();
                        Millimeter gap = readVersion >= 4 ? new Millimeter(reader.ReadDouble()) : latchGap;
                        _Contours.Add(new LatchContourParams(isActive, gap));
                    }
                }
                else
                    _Contours.Add(new LatchContourParams(true, latchGap));
            }

            public override bool Equals(object obj)
            {
                var other = obj as CalculationParams;
                if (other == null) return false;
                return this.Equals(other, orientationOnly: false);
            }

            /// <summary>
            /// Vectors and the base point on each side are first transformed by that side's own
            /// OwnerPartMtx and then compared with tolerance 1e-10, so snapshots of differently
            /// placed elements can still match. orientationOnly skips latch length and base point.
            /// Notch id, directions, group matrix and contours are always compared.
            /// </summary>
            public bool Equals(CalculationParams other, bool orientationOnly)
            {
                bool CompareTransformed(UnitVector3D myVec, UnitVector3D otherVec)
                {
                    var thisTransfomed = myVec.Transformed(this.OwnerPartMtx);
                    return thisTransfomed.Equals(otherVec.Transformed(other.OwnerPartMtx), 1e-10);
                }

                if (other == null) return false;
                if (this.NotchBarId != other.NotchBarId) return false;
                if (!orientationOnly)
                {
                    // Latch length is compared exactly, with no tolerance.
                    if (this.LatchLen != other.LatchLen) return false;
                    Point3D thisLatchBasePoint = LatchBasePoint;
                    thisLatchBasePoint = thisLatchBasePoint.Transformed(this.OwnerPartMtx);
                    if (!thisLatchBasePoint.Equals(other.LatchBasePoint.Transformed(other.OwnerPartMtx), 1e-10)) return false;
                }
                if (!CompareTransformed(LatchDir, other.LatchDir)) return false;
                if (!CompareTransformed(LatchAxNorm, other.LatchAxNorm)) return false;
                if (!CompareTransformed(LatchAxDir, other.LatchAxDir)) return false;
                if (!CompareTransformed(NotchAxNorm, other.NotchAxNorm)) return false;
                if (!CompareTransformed(NotchAxDir, other.NotchAxDir)) return false;
                if (!BarDefGroupMtx.IsEqualTo(other.BarDefGroupMtx, 1e-10)) return false;
                if (!this.Contours.SequenceEqual(other.Contours))
                    return false;
                return true;
            }

            public static bool operator ==(CalculationParams p1, CalculationParams p2)
            {
                return ReferenceEquals(p1, null) ? ReferenceEquals(p2, null) : p1.Equals(p2);
            }
            public static bool operator !=(CalculationParams p1, CalculationParams p2)
            {
                return !(p1 == p2);
            }
            /// <summary>
            /// Hashes only the notch bar id, which Equals always requires to match, so equal
            /// snapshots hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return NotchBarId.GetHashCode();
            }

            /// <summary>
            /// Perpendicular to the notch axis direction and normal, flipped to point the same way
            /// as LatchDir. For example, a product of (0,0,1) with LatchDir (0,0,-1) gives a
            /// negative scalar product, so the result becomes (0,0,-1).
            /// </summary>
            public UnitVector3D GetOffsetDirection()
            {
                var ld = NotchAxDir.VectorProduct(NotchAxNorm);
                if (ld.ScalarProduct(LatchDir) < 0)
                    ld = ld.Negated();
                return ld;
            }
        }
    }
}
