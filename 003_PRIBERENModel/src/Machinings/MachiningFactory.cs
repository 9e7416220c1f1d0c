/*
 * Builds machining objects for one bar part segment and keeps their platform-side native objects
 * in step with them. Stored feature data is read back through the segment's machining generator
 * and classified by its "Type" entry. It then becomes a latch, notch, cut-plane, miter-cut or
 * joint-cut object. Old-format data is regrouped so that machinings sharing a type and partner id
 * become one object holding a list of native objects. Update decides, per machining, whether an
 * existing native object can just be moved or must be cleared and generated again. After each
 * generation or move, the applied parameters and geometry are written onto the native objects
 * under fixed names.
 */
namespace PRIBEREN.Model.Machinings
{
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Machinings.Data;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Data.Units;

public class MachiningFactory
    {
        /// <summary>
        /// Values are the feature kinds read from the "Type" entry of generator data; Create maps
        /// Cut to a miter or joint cut.
        /// </summary>
        public enum FeatureType
        {
            Unknown = 0,
            Cut = 1,
            Latch = 2,
            Notch = 3,
            CutPlane = 4,
            MiterCut = 5,
            JointCut = 6,
        }

        /// <summary>
        /// Null data yields Unknown, and Cut is passed as the fallback value for the "Type" lookup.
        /// </summary>
        public static FeatureType GetType(IGenData gen)
        {
            if (gen == null)
                return FeatureType.Unknown;
            
            return gen.Get("Type", FeatureType.Cut);
        }

        protected readonly IBarPartSegment _Segment;
        /// <summary>
        /// Every read, create and update goes through this segment, so it is required.
        /// </summary>
        internal MachiningFactory(IBarPartSegment owner)
        {
            if (owner == null) {
				throw new ArgumentNullException(nameof(owner));
			}

            _Segment = owner;
        }

         /// <summary>
         /// Resolved on each use; if the segment's platform object is missing or not an
         /// IBarPartSegmentPlatformObject, the cast yields null and any use throws.
         /// </summary>
         IMachiningGenerator Generator => (_Segment.PlatformObject as IBarPartSegmentPlatformObject).MachiningGenerator;

        /// <summary>
        /// Returns null for Unknown or unlisted types, and callers drop those with an is-check.
        /// </summary>
        IMachining Create(IGenData gen)
        {
            var type = GetType(gen);
            switch (type) {
                case FeatureType.Latch:
                    return LatchImpl.Create(_Segment, gen);
                case FeatureType.Notch:
                    return NotchImpl.Create(_Segment, gen);
                case FeatureType.CutPlane:
                    return PartCutPlaneImpl.Create(_Segment, gen);
                case FeatureType.MiterCut:
                    return MiterCutImpl.Create(_Segment, gen);
                case FeatureType.JointCut:
                    return JointCutImpl.Create(_Segment, gen);
                // Cut data carries the old parameter block under AppliedParams, and its cut kind
                // chooses the class, as in the public Create taking PartCutParams.
                case FeatureType.Cut:
                    var calcParamOld = BinaryDataFactory.ReadObject<PRIBEREN.Model.Machinings.Params.CutCalculationParams_old>(gen, Machining.AppliedParamsName);
                    if (calcParamOld.CutParams.Kind.NeedOwnCutPlane())
                        return MiterCutImpl.Create(_Segment, gen, calcParamOld);
                    else
                        return JointCutImpl.Create(_Segment, gen, calcParamOld);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns true when already generated, or once generation was attempted even if the
        /// generator returned null. Returns false only when the owner's body is invalid or there
        /// are no current parameters.
        /// </summary>
        bool Generate(IMachining machining)
        {
            if (machining.IsGenerated)
                return true;

            if (!machining.Owner.IsBodyValid)
                return false;

            var calcParams = machining.GetCurrentParams(true);
            if (calcParams == null)
                return false;

            if (machining is Machining machiningImpl)
            {
                var nativeObj = GenerateNativeObject(machining, calcParams);
                machiningImpl.NativeObject = nativeObj;
                // Parameters are stored only when a native object was produced; a null result
                // leaves the machining ungenerated.
                if (nativeObj != null)
                    WriteData(nativeObj, Machining.AppliedParamsName, calcParams);
            } else
                throw new Exception("Unknown IMachining impl");

            return true;
        }
        /// <summary>
        /// True means nothing more is needed: types that cannot be moved and NotRequired both
        /// return true untouched. Only a Failed move returns false, which makes Update clear and
        /// regenerate.
        /// </summary>
        bool TryUpdatePosition(IMachining machining)
        {
            if (!CanUpdatePosition(machining))
                return true;

            var status = UpdatePosition(machining);
            if (status == UpdateStatus.Failed)
                return false;
            
            if (status == UpdateStatus.NotRequired)
                return true;

            // After a real move, the current parameters are fetched again as applied and the
            // geometry is recomputed from them. Both are then written to every native object.
            var calcParams = machining.GetCurrentParams(true);
            // Null geometry throws here instead of falling back to regeneration.
            var geometryData = GetGeometryData(machining, calcParams) ??
                    throw new Exception("cannot move machining of type " + machining.GetType().Name);

            if (machining is Machining machiningImpl)
            {
                WriteData(machining.NativeObject, Machining.AppliedGeometryParams, geometryData);
                WriteData(machiningImpl.NativeObject, Machining.AppliedParamsName, calcParams);
            } else
                throw new Exception("Unknown IMachining impl");

            return true;
        }

        bool CanUpdatePosition(IMachining machining) =>
            machining is MiterCutImpl || machining is JointCutImpl;

        /// <summary>
        /// Example: three objects reporting NotRequired, then some other status S, then NotRequired
        /// give S. A Failed on the second stops before the third is moved.
        /// </summary>
        UpdateStatus UpdatePosition(IMachining machining)
        {
            var status = UpdateStatus.NotRequired;
            // With several native objects the loop stops at the first failure; otherwise any
            // object that needed a move decides the status, so NotRequired never overwrites it.
            if (machining.NativeObject is List<object> objs)
            {
                foreach (var obj in objs)
                {
                    var objStatus = UpdatePosition(obj, machining);
                    if (objStatus == UpdateStatus.Failed)
                        return objStatus;
                    if (objStatus != UpdateStatus.NotRequired)
                        status = objStatus;
                }
            }
            else
                status = UpdatePosition(machining.NativeObject, machining);
            return status;
        }

        /// <summary>
        /// Returns null for types other than miter and joint cuts; parameters of the wrong class
        /// become null through the as-cast.
        /// </summary>
        IPartCutGeometry GetGeometryData(IMachining machining, IBinaryDataObject calcParams)
        {
            if (machining is MiterCutImpl miterCut)
                return miterCut.CalculateGeometryData(calcParams as MiterCutImpl.CalculationParams);
            else if (machining is JointCutImpl jointCut)
                return jointCut.CalculateGeometryData(calcParams as JointCutImpl.CalculationParams);
            return null;
        }

        /// <summary>
        /// Moves one native object using the parameters last applied to the machining, not the
        /// current ones, together with its position.
        /// </summary>
        UpdateStatus UpdatePosition(object nativeObject, IMachining machining)
        {
            if (machining is MiterCutImpl miterCut)
                return Generator.UpdatePosition(machining.Owner as IBarPartSegment, nativeObject, machining.AppliedParams as MiterCutImpl.CalculationParams, miterCut.Position);
            else if (machining is JointCutImpl jointCut)
                return Generator.UpdatePosition(machining.Owner as IBarPartSegment, nativeObject, machining.AppliedParams as JointCutImpl.CalculationParams, jointCut.Position);
            throw new NotImplementedException("machining type not yet supported");
        }
        /// <summary>
        /// Null is skipped; for a list, the same data is written to each element's generator data
        /// under the given name.
        /// </summary>
        void WriteData(object obj, string name, IBinaryDataObject data)
        {
            void writeData(object o, string n, IBinaryDataObject d) =>
                BinaryDataFactory.WriteObject(Generator.GetGenData(_Segment, o), n, d);

            if (obj == null)
                return;

            if (obj is List<object> objs)
            {
                foreach (var o in objs)
                    writeData(o, name, data);
            }
            else
                writeData(obj, name, data);
        }

        /// <summary>
        /// The old feature format wins: when ReadFeatures_old returns non-null, ReadFeatures is
        /// never consulted, even if the old result is empty.
        /// </summary>
        public List<IMachining> ReadMachinings()
        {
            var raws = Generator.ReadFeatures_old(_Segment);
            if (raws != null)
            {
                var machiningLists = new List<List<IMachining>>();
                foreach (var features in raws)
                {
                    var macs = new List<IMachining>();
                    foreach (var f in features)
                    {
                        if (Create(f.Item1) is Machining mac)
                        {
                            mac.NativeObject = f.Item2;
                            macs.Add(mac);
                        }
                    }
                    machiningLists.Add(macs);
                }
                // Groups across all feature lists by concrete type and partner id. A machining
                // without a partner id gets a fresh Guid and stays alone. For example, two
                // JointCutImpl with the same partner id plus one with none give two groups.
                var macsByType = new Dictionary<(Type type, Guid), List<IMachining>>();
                foreach (var macsL in machiningLists)
                {
                    foreach (var mac in macsL)
                    {
                        var objId = mac.PartnerObjectId == null ? Guid.NewGuid() : mac.PartnerObjectId.Value;
                        var key = (mac.GetType(), objId);
                        if (!macsByType.TryGetValue(key, out var macs))
                        {
                            macs = new List<IMachining>();
                            macsByType.Add(key, macs);
                        }
                        macs.Add(mac);
                    }
                }
                var macsRemapped = new List<IMachining>();
                foreach (var kv in macsByType)
                {
                    // Only the first machining of each group survives. Its native object becomes
                    // the list of all the group's native objects in reading order, even for a
                    // group of one.
                    var macs = kv.Value.Select(m => m.NativeObject).ToList();
                    var first = kv.Value.First();
                    (first as Machining).NativeObject = macs;
                    macsRemapped.Add(first);
                }
                return macsRemapped;
            }

            var result = new List<IMachining>();
            // In the new format each feature yields one machining, and cut features may also yield
            // latches.
            var objs = Generator.ReadFeatures(_Segment);
            if (objs == null)
                return result;

            var latches = new List<ILatch>();
            foreach (var o in objs)
            {
                if (Create(o.Item1) is Machining mac)
                {
                    mac.NativeObject = o.Item2;
                    result.Add(mac);
                    if (mac is IPartCut)
                    {
                        var macLatches = LatchImpl.CreateMany(o.Item1, _Segment);
                        if (macLatches != null)
                        {
                            foreach (var latch in macLatches)
                            {
                                // Latches are deduplicated by partner id across all cuts, so a
                                // latch shared by two cuts is added once. They are appended after
                                // all other machinings.
                                if (!latches.Any(x => x.PartnerObjectId == latch.PartnerObjectId))
                                    latches.Add(latch);
                            }
                        }
                    }
                }
            }
            result.AddRange(latches);
            return result;
        }

        /// <summary>
        /// For miter and joint cuts the geometry is computed first, passed to the generator and
        /// then stored on the result under AppliedGeometryParams. Other listed types go straight to
        /// the generator, and unlisted ones throw.
        /// </summary>
        object GenerateNativeObject(IMachining machining, PRIBEREN.Model.Data.IBinaryDataObject calcParams)
        {
            if (machining is LatchImpl latch)
                return Generator.GenerateLatch(latch.Owner, calcParams as LatchImpl.CalculationParams);

            if (machining is NotchImpl notch)
                return Generator.GenerateNotch(notch.Owner, calcParams as NotchImpl.CalculationParams);

            if (machining is PartCutPlaneImpl cutPlane)
                return Generator.GenerateCutPlane(cutPlane.Owner, calcParams as PartCutPlaneImpl.CalculationParams);

            if (machining is MiterCutImpl miterCut)
            {
                var geometry = miterCut.CalculateGeometryData(calcParams as MiterCutImpl.CalculationParams);
                var result = Generator.GenerateMiterCut(miterCut.Owner, calcParams as MiterCutImpl.CalculationParams, geometry, miterCut.Position);
                WriteData(result, Machining.AppliedGeometryParams, geometry);
                return result;
            }
            
            if (machining is JointCutImpl jointCut)
            {
                var geometry = jointCut.CalculateGeometryData(calcParams as JointCutImpl.CalculationParams);
                var result = Generator.GenerateJointCut(jointCut.Owner, calcParams as JointCutImpl.CalculationParams, geometry, jointCut.Position);
                WriteData(result, Machining.AppliedGeometryParams, geometry);
                return result;
            }

            throw new NotImplementedException("machining type not yet supported");
        }

        /// <summary>
        /// Without a platform object nothing happens, so the machining keeps its native object
        /// reference.
        /// </summary>
        public void Clear(IMachining machining)
        {
            if (_Segment.PlatformObject == null)
                return;

            Generator.Clear(machining.NativeObject);
            if (machining is Machining machiningImpl)
                machiningImpl.NativeObject = null;
        }

        /// <summary>
        /// Generated machinings with valid geometry are only moved, falling back to clear and
        /// regenerate when the move fails. All others are cleared and generated from scratch, and
        /// Generate's result is not checked.
        /// </summary>
        public void Update(List<IMachining> machinings)
        {
            if (machinings.Count == 0)
                return;

            #region get updated/need generate machinings
            // All flags are computed before any machining is processed, so changes made during the
            // loop do not alter the choice.
            var machiningList = machinings.
                Select(m => (machining: m, update: m.IsGenerated && m.GeometryValid)).
                ToList();
            #endregion

            foreach (var (machining, needUpdate) in machiningList)
            {
                if (needUpdate)
                {
                    if (!TryUpdatePosition(machining))
                    {
                        Clear(machining);
                        Generate(machining);
                    }
                }
                else
                {
                    Clear(machining);
                    Generate(machining);
                }
            }
        }

        public ILatch Create(CutClassLatchParameters latchParameters, IBar notchBar) =>
            LatchImpl.Create(_Segment, latchParameters, notchBar);

        public INotch Create(Matrix3D pos, MaterialRegion geometry, Millimeter length) =>
            NotchImpl.Create(_Segment, pos, geometry, length);

        public INotch Create(BarID latchBarId, CutClassNotchParameters latchParameters) =>
            NotchImpl.Create(_Segment, latchBarId, latchParameters);

        public IPartPlaneCut Create(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset) =>
            PartCutPlaneImpl.Create(_Segment, cutPlaneID, onEndOrStart, offset);

        /// <summary>
        /// Kinds that need their own cut plane become miter cuts; all other kinds become joint
        /// cuts.
        /// </summary>
        public IPartCut Create(PartCutParams Params, BarID borderBarId)
        {
            if (Params.Kind.NeedOwnCutPlane())
                return MiterCutImpl.Create(_Segment, Params, borderBarId);
            else
                return JointCutImpl.Create(_Segment, Params, borderBarId);
        }
    }
}
