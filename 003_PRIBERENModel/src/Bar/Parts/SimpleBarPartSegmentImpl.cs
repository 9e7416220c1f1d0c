/*
 * Keeps a bar part segment in step with its platform object and manages the machinings applied to
 * it: cuts, notches, latches and cut planes. SetPlatformObject copies the profile index and loads
 * the machinings from the platform object. Later changes to the profile index or definition delete
 * the body and clear machinings, and a sector change clears the machinings. UpdateBody sets the
 * end gaps from the bar chain and regenerates the body. UpdateMachinings sorts machinings by
 * priority, updates each one and passes latch order to the platform object. Bulk removals reset
 * the extra start or end length when no machining remains at that end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using DalreLor.Wrappers.Math;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Model.Bar.Parts
{
    public class SimpleBarPartSegmentImpl : BarPartSegmentImpl, IBarPartSegment
    {
        /// <summary>
        /// The segment's own list of machinings; GetMachinings hands out this same instance, so
        /// callers see and can change it, and UpdateMachinings reorders it in place.
        /// </summary>
        private readonly List<IMachining> _Machinings = new List<IMachining>();

        public SimpleBarPartSegmentImpl(IBarPartDefinitionConstReference partDef, IGroupRef parent) : base(partDef, parent)
        {
        }

        /// <summary>
        /// Prefix for the display name of segments that are not directly under the bar.
        /// </summary>
        private const string PROFILE = "Profile";

        /// <summary>
        /// Objects that are not IBarPartSegmentPlatformObject are ignored entirely, including the
        /// base call. Setting ProfileIndex through the property means a changed index is written
        /// back and DeleteBody clears the old machinings before the list is replaced.
        /// </summary>
        public override void SetPlatformObject(IPlatformObject platformObject)
        {
            if (platformObject is IBarPartSegmentPlatformObject pPO)
            {
                base.SetPlatformObject(platformObject);

                ProfileIndex = pPO.ProfileIndex;
                _Machinings.Clear();
                _Machinings.AddRange(this.PlatformObject.GetMachinings());
            }
        }

        /// <summary>
        /// Null when the stored platform object is not the single-part kind; ProfileIndex checks
        /// for this before touching it.
        /// </summary>
        internal IBarSinglePartSegmentPlatformObject PlatformObject => (_PlatformObject as IBarSinglePartSegmentPlatformObject);

        public override bool IsBodyValid
        {
            get
            {
                if(!PlatformObject.HasBody)
                {
                    return false;
                }

                // BaseLength is converted to centimetres before the comparison, e.g. 1000 mm gives
                // 100, valid when Route.Length lies within _LenTolerance of 100.
                return Math.Abs(BaseLength.ToCentimeter().Value - Route.Length) < _LenTolerance;
            }
        }

        public override string CreateDisplayName()
        {
            // Without a parent or bar no name can be built, so null is returned.
            if (Parent == null || Bar == null)
            {
                return null;
            }

            if (Parent == Bar)
            {
                return base.CreateDisplayName();
            }

            // Profile index is zero-based, so index 0 shows as "Profile1".
            return $"{PROFILE}{ProfileIndex + 1}";
        }

        /// <summary>
        /// Null input leaves everything unchanged. Otherwise the new occurrence is stored before
        /// UpdateRequired runs, so it is replaced even when the body is kept.
        /// </summary>
        public override void UpdateDefinition(IBarPartDefinitionConstReference constPartRef)
        {
            if (constPartRef == null || constPartRef.PartDefinition == null)
            {
                return;
            }

            IBarPartDefinition previousDefinition = Definition;

            DefinitionOccurence = constPartRef;

            if (!UpdateRequired(previousDefinition, constPartRef, ProfileIndex))
            {
                return;
            }

            bool deleteBody = true;

            // Parametric profile keys keep the body; if the platform object has no profile key yet
            // it takes the previous key, which stays null when that key was not parametric. Any
            // other key deletes the body and clears machinings.
            if (constPartRef.PartDefinition.ProfileDefinitionKey is ParametricProfileDefinitionKey)
            {
                if(PlatformObject.ProfileKey == null)
                {
                    PlatformObject.ProfileKey = previousDefinition.ProfileDefinitionKey as ParametricProfileDefinitionKey;
                }

                deleteBody = false;
            }

            if (deleteBody)
            {
                DeleteBody();
            }
        }

        /// <summary>
        /// Returns false when the change cannot affect this segment: same non-null profile key,
        /// same Id and VersionID, or equal profiles at profileIndex. The profile check is skipped
        /// when either definition has too few profiles, e.g. index 1 against a one-profile
        /// definition falls through to true.
        /// </summary>
        private static bool UpdateRequired(IBarPartDefinition previousDefinition, IBarPartDefinitionConstReference constPartRef, int profileIndex)
        {
            // Compare Profile DefinitionKey
            if (constPartRef.PartDefinition.ProfileDefinitionKey != null && constPartRef.PartDefinition.ProfileDefinitionKey == previousDefinition.ProfileDefinitionKey)
            {
                return false;
            }
            
            // Compare Definition IDs
            if (constPartRef.PartDefinition.Id == previousDefinition.Id &&  constPartRef.PartDefinition.VersionID == previousDefinition.VersionID)
            {
                return false;
            }
            
            // Compare profiles at profileIndex
            if (constPartRef.PartDefinition.Profiles.Count > profileIndex &&
                previousDefinition.Profiles.Count > profileIndex &&
                constPartRef.PartDefinition.Profiles[profileIndex].Equals(previousDefinition.Profiles[profileIndex]))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears each machining but leaves it in the list.
        /// </summary>
        private void DeleteBody()
        {
            PlatformObject.DeleteBody();
            foreach (var machining in _Machinings)
            {
                machining.Clear();
            }
        }

        private int _ProfileIndex;

        public int ProfileIndex
        {
            get
            {
                return _ProfileIndex;
            }
            set
            {
                // Only an actual change has effect; with a platform object attached, the new index
                // is written to it and the body is deleted.
                if (_ProfileIndex != value)
                {
                    _ProfileIndex = value;
                    if (PlatformObject != null)
                    {
                        PlatformObject.ProfileIndex = value;
                        DeleteBody();
                    }
                }
            }
        }

        public override PanelSide Sector
        {
            get 
            {
                // Stored in DefinitionGenData under the key "Sector", defaulting to
                // PanelSide.None.
                return DefinitionGenData.Get(nameof(Sector), PanelSide.None);
            }
            set
            {
                // A changed sector clears every machining but keeps the body.
                if (Sector != value)
                {
                    DefinitionGenData.Set(nameof(Sector), value);
                    foreach (var machining in _Machinings)
                    {
                        machining.Clear();
                    }
                }
            }
        }

        public override void UpdateBody()
        {
            // Each side takes half of the gap reported for that end, e.g. gaps 10 and 6 give
            // StartGap 5 and EndGap 3. If those halves reach BaseLength, the body and machinings
            // are cleared first; the gaps are then set and GenerateBody is still called.
            var gaps = Bar.GetChainOf(this).GetSegmentGaps(this);
            BaseLength = this.Route.Length.ToMillimeter();
            if (gaps.Item1 / 2 + gaps.Item2 / 2 >= BaseLength)//too small bar
            {
                DeleteBody();
            }
            this.PlatformObject.StartGap = gaps.Item1 / 2;
            this.PlatformObject.EndGap = gaps.Item2 / 2;
            this.PlatformObject.GenerateBody(this.Definition);
        }

        /// <summary>
        /// Orders machinings by the priority each reports relative to the whole list. Ties are
        /// broken by partner id, with a null id sorting before any Guid.
        /// </summary>
        private class MachiningComparer : IComparer<IMachining>
        {
            private readonly IReadOnlyCollection<IMachining> _Machinings;

            internal MachiningComparer(IReadOnlyCollection<IMachining> machinings)
            {
                _Machinings = machinings;
            }

            public int Compare(IMachining x, IMachining y)
            {
                int result = Comparer<int>.Default.Compare(x.GetPriority(_Machinings), y.GetPriority(_Machinings));
                if (result != 0)
                {
                    return result;
                }

                return Comparer<Guid?>.Default.Compare(x.PartnerObjectId?.Value, y.PartnerObjectId?.Value);
            }
        }

        public override void UpdateMachinings()
        {
            // Sorting first makes Update run in priority order.
            _Machinings.Sort(new MachiningComparer(_Machinings));

            foreach (var machining in _Machinings)
            {
                machining.Update();
            }
            // The platform object is told the new order only when at least one latch exists.
            if (_Machinings.Any(m => m is ILatch))
            {
                this.PlatformObject.ReorderMachinings(_Machinings);
            }
            RestoreLength();
            PlatformObject.UpdateCutLength();
        }

        public override void SetCut(PartCutParams cutParams, BarID borderBarId)
        {
            // No-op when the cut for this border bar already has equal parameters. Otherwise
            // existing cuts for that bar are removed, and a new one is added unless the kind is
            // None.
            if (GetCutParams(borderBarId) == cutParams)
            {
                return;
            }
            RemoveMachinings<IPartCut>(borderBarId);

            if (cutParams.Kind != CutKind.None)
            {
                IPartCut cut = PlatformObject.MachiningsFactory.Create(cutParams, borderBarId);
                SetMachining(cut);
            }
        }

        public override void SetNotch(IBar latchBar, CutClassNotchParameters notchParameters)
        {

            // Null parameters or null contours remove the notches for that latch bar. An existing
            // notch has its contours re-sorted. Otherwise a new notch is created.
            if (notchParameters?.Contours == null)
            {
                RemoveMachinings<INotch>(latchBar.Id);
            }
            else
            {
                var machining = GetMachining<INotch>(latchBar.Id);
                if (machining != null)
                {
                    machining.SortContours(latchBar, notchParameters.Contours);
                }
                else
                {
                    SetMachining(PlatformObject.MachiningsFactory.Create(latchBar.Id, notchParameters));
                }
            }
        }

        /// <summary>
        /// Always hands a new notch to SetMachining, which drops it only if a machining of the same
        /// type and partner id exists.
        /// </summary>
        public override void SetNotch(Matrix3D pos, MaterialRegion geometry, Millimeter extrudeLength)
        {
            SetMachining(PlatformObject.MachiningsFactory.Create(pos, geometry, extrudeLength));
        }

        public override void SetLatch(CutClassLatchParameters latchParameters, IBar notchBar)
        {
            // Null parameters remove the latches for that notch bar. An existing latch is updated
            // in place. Otherwise a new latch is created.
            if (latchParameters == null)
            {
                RemoveMachinings<ILatch>(notchBar.Id);
            }
            else
            {
                var machining = GetMachining<ILatch>(notchBar.Id);
                if (machining != null)
                {
                    machining.Update(latchParameters);
                }
                else
                {
                    SetMachining(PlatformObject.MachiningsFactory.Create(latchParameters, notchBar));
                }
            }
        }
        public override void SetCutPlane(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset)
        {
            var factory = PlatformObject.MachiningsFactory;
            var machining = factory.Create(cutPlaneID, onEndOrStart, offset);
            SetMachining(machining);
        }

        /// <summary>
        /// Returns the first machining matching both type and partner id, or null when none does.
        /// </summary>
        public override T GetMachining<T>(ObjectID partnerID)
        {
            foreach (var machining in _Machinings)
            {
                if (machining is T && machining.PartnerObjectId == partnerID)
                {
                    return machining as T;
                }
            }

            return null;
        }

        public override void SetMachining(IMachining machining)
        {
            // A duplicate means the same runtime type and partner id. Machinings without a partner
            // id are always added. The list stores the result of Clone(this), not the passed
            // object.
            if (machining.PartnerObjectId != null && _Machinings.Any(m => m.GetType() == machining.GetType() && m.PartnerObjectId == machining.PartnerObjectId))
                return;
            _Machinings.Add(machining.Clone(this));
        }

        public override void RemoveMachining(IMachining machining)
        {
            // The exact instance is removed if present; otherwise the first machining reporting
            // EqualsTo is removed. Unlike the bulk removals, this path does not call RestoreLength
            // or UpdateCutLength.
            if (_Machinings.Contains(machining))
            {
                machining.Clear();
                _Machinings.Remove(machining);
            }
            else
            {
                foreach (IMachining m in _Machinings)
                {
                    if (m.EqualsTo(machining))
                    {
                        m.Clear();
                        _Machinings.Remove(m);
                        return;
                    }
                }
            }
        }

        public override PartCutParams GetCutParams(BarID bid)
        {
            // Null when no cut exists for that bar.
            return GetCut(bid)?.CutParams;
        }

        public override ICollection<IMachining> GetMachinings()
        {
            return this._Machinings;
        }

        public override ICollection<T> GetMachinings<T>()
        {
            // Returns a new filtered list, so changes to it do not affect the segment.
            return _Machinings.OfType<T>().ToList();
        }

        private IPartCut GetCut(BarID bid)
        {
            foreach (IMachining m in _Machinings)
            {
                // Returns the first cut whose border bar equals bid.
                if (m is IPartCut cut && cut.BorderBarId == bid)
                {
                    return cut;
                }
            }
            return null;
        }

        public override void RemoveMachinings()
        {
            // A copy is passed because removing from _Machinings while enumerating it would throw.
            RemoveMachinings(_Machinings.ToList());
        }

        public override void RemoveMachinings(ObjectID partnerId)
        {
            RemoveMachinings<IMachining>(partnerId);
        }

        public override void RemoveMachinings<T>(ObjectID partnerId)
        {
            // Materialised with ToList for the same reason before removal.
            List<IMachining> machiningsToRemove = _Machinings.Where(m => m is T && m.PartnerObjectId == partnerId).ToList();
            RemoveMachinings(machiningsToRemove);
        }

        private void RemoveMachinings(List<IMachining> machiningsToRemove)
        {
            foreach (IMachining machining in machiningsToRemove)
            {
                machining.Clear();
                _Machinings.Remove(machining);
            }

            // Lengths are recomputed only if something was actually removed.
            if (machiningsToRemove.Count > 0)
            {
                RestoreLength();
                PlatformObject.UpdateCutLength();
            }
        }

        /// <summary>
        /// Resets the extra length at an end when no remaining machining is positioned there. For
        /// example, if only a machining at End remains, StartAdditionalLen becomes Millimeter.Null
        /// and EndAdditionalLen is kept.
        /// </summary>
        private void RestoreLength()
        {
            List<AxisPointType> vertexes = new List<AxisPointType>();
            foreach (IMachining machining in _Machinings)
            {
                vertexes.Add(machining.Position);
            }

            if (!vertexes.Contains(AxisPointType.Start))
            {
                this.StartAdditionalLen = Millimeter.Null;
            }
            if (!vertexes.Contains(AxisPointType.End))
            {
                this.EndAdditionalLen = Millimeter.Null;
            }
        }

        /// <summary>
        /// The cut is cleared but stays in the list, so HasCut still reports true.
        /// </summary>
        public override void InvalidateCut(BarID bid)
        {
            IPartCut cut = GetCut(bid);
            if (cut != null)
                cut.Clear();
        }

        public override bool HasCut(BarID bid)
        {
            return GetCut(bid) != null;
        }

        public override ICollection<IMachining> GetMachiningsAt(AxisPointType vertexType, bool firstOnly)
        {
            // Returns null rather than an empty collection when nothing matches. With firstOnly,
            // the result holds at most one machining.
            ICollection<IMachining> result = null;
            foreach (IMachining machining in _Machinings)
            {
                if (machining.Position == vertexType)
                {
                    if (result == null)
                    {
                        result = new List<IMachining>();
                    }

                    result.Add(machining);
                    if (firstOnly)
                    {
                        return result;
                    }
                }
            }

            return result;
        }

        public MaterialProfile GetMaterialProfile()
        {
            // An index beyond the definition's profiles throws instead of returning a profile.
            if (ProfileIndex >= Definition.Profiles.Count)
                throw new Exception("Wrong definition or ProfileIndex");
            // The transform is applied to the result of Copy(), not to the profile stored in the
            // definition.
            var result = Definition.Profiles[ProfileIndex].Copy();
            result.Transform(GetLocalTransformation());
            return result;
        }
    }
}
