/*
 * Represents one straight bar segment as an Inventor part: the segment's solid is an extrusion of
 * one material profile, cut between two work planes whose offsets come from length and gap
 * parameters. The first constructor creates a new occurrence with no body, and the first
 * UpdateBody call generates one. The second constructor attaches to an existing occurrence: it
 * finds the body and sketch by their object IDs and rebuilds the machinings from the part's client
 * features. UpdateBody handles gaps and profile changes, deleting and regenerating the extrusion
 * as needed. The machining methods keep the _Machinings list, and then RestoreLength and
 * UpdateBodyParams bring the additional lengths and CutLength up to date.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.DataExpressions;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Geometry.Expression;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Structure;
using PRIBEREN.Model.ValueObjects;
using Model.Impl.Inventor.Helpers;
using static PRIBEREN.Model.PlatformObjects.Ids;
using Model.Impl.Inventor.PlatformObjects;
using System.Windows.Media.Media3D;

namespace Model.Impl.Inventor
{
    internal class SimpleBarPartSegmentImpl : BarPartSegmentImpl
    {
        /// <summary>
        /// An "as" cast, so this is null if the base occurrence is not an InvPartOccurence.
        /// </summary>
        internal new InvPartOccurence InvOccurence => base.InvOccurence as InvPartOccurence;

        #region Constants

        private const string PROFILE = "Profile";

        /// <summary>
        /// Both IDs are written onto the generated feature and sketch with
        /// InstanceImpl.SetObjectID, and the reopening constructor reads them back with
        /// GetObjectFromDefinition, so the two uses must agree.
        /// </summary>
        private static readonly InvObjectID _BodyID = new InvObjectID("Extrude", 1);
        private static readonly InvObjectID _SketchID = new InvObjectID("Profile", 1);
        private const string BODYCALCPARAMS = "BodyCalcParams";

        private const string StartGapName = "StartGap";
        private const string EndGapName = "EndGap";

        #endregion

        #region Fields

        /// <summary>
        /// Null means no extrusion exists; IsBodyGenerated and DeleteBody both rely on this.
        /// </summary>
        private ExtrudeFeature _Body;
        private PlanarSketch _Sketch;
        /// <summary>
        /// Holds only clones created through SetMachining or machinings built from the part's
        /// client features, each bound to this segment.
        /// </summary>
        private readonly List<IMachining> _Machinings = new List<IMachining>();

        /// <summary>
        /// Set when the definition changes but the body is kept; the next UpdateBody then tries an
        /// in-place profile refresh instead of a rebuild.
        /// </summary>
        private bool _ProfileUpdateRequired;
        /// <summary>
        /// Set when an existing part lacks either gap parameter; UpdateBody then creates both and
        /// rewrites the offset expressions that refer to them.
        /// </summary>
        private bool _GapUpdateRequired;

        /// <summary>
        /// Millimetre model parameters that hold half of each chain gap; the work-plane offset
        /// expressions refer to them by name.
        /// </summary>
        private readonly ModelParameterMM _StartGap = new ModelParameterMM(StartGapName, false);
        private readonly ModelParameterMM _EndGap = new ModelParameterMM(EndGapName, false);
        #endregion

        #region Ctor
        /// <summary>
        /// Builds no geometry: _Body stays null, so the first UpdateBody call will run
        /// GenerateBody.
        /// </summary>
        internal SimpleBarPartSegmentImpl(IBarPartDefinitionConstReference invariant, string name, InvAssemblyDefinition rootAssembly,
                                          InvAssemblyOccurence parent, IGroup group, int profileIndex = 0)
            : base(invariant, new InvPartOccurence(ElementComponentType.SimpleBarPart, rootAssembly, parent, name), group, true)
        {
            // The setter writes only non-zero indices, so for index 0 nothing is stored and no
            // body is deleted.
            ProfileIndex = profileIndex;
            // Comes after ProfileIndex is set because CreateDisplayName uses the index for non-bar
            // parents.
            UpdateDisplayName();

            _StartGap.Init((InvOccurence.NativeDefinition as ComponentDefinition)!);
            _EndGap.Init((InvOccurence.NativeDefinition as ComponentDefinition)!);
        }

        internal SimpleBarPartSegmentImpl(IBarPartDefinitionConstReference invariant, ComponentOccurrence occurrence, IGroup parent)
            : base(invariant, new InvPartOccurence(occurrence, ElementComponentType.SimpleBarPart), parent, false)
        {
            _Body = GetObjectFromDefinition(_BodyID) as ExtrudeFeature;
            _Sketch = GetObjectFromDefinition(_SketchID) as PlanarSketch;

            var cdef = InvOccurence.NativeDefinition;
            // Each client feature goes to the machining factory, and features it returns null for
            // are skipped.
            foreach (ClientFeature cFeature in cdef.Features.ClientFeatures)
            {
                var machining = global::Model.Impl.Inventor.Machinings.Factory.Create(this, cFeature);
                if (machining != null)
                {
                    _Machinings.Add(machining);
                }
            }

            var compDef = InvOccurence.NativeDefinition as ComponentDefinition;
            // Both gap parameters must already exist to bind them now; if either is missing,
            // creation is left to UpdateBody through _GapUpdateRequired.
            if (_StartGap.Exists(compDef!) && _EndGap.Exists(compDef!))
            {
                _StartGap.Init(compDef!);
                _EndGap.Init(compDef!);
            }
            else
            {
                _GapUpdateRequired = true;
            }
        }

        #endregion

        #region Base Segment Impl

        public override bool IsBodyGenerated => _Body != null;

        /// <summary>
        /// Returns null until the segment has both a parent and a bar. A segment that is the bar
        /// itself keeps the base name; otherwise it is named "Profile" with a 1-based index, e.g.
        /// ProfileIndex 2 gives "Profile3".
        /// </summary>
        public override string CreateDisplayName()
        {
            if (Parent == null || Bar == null)
            {
                return null;
            }

            if (Parent == Bar)
            {
                return base.CreateDisplayName();
            }

            return PROFILE + $"{ProfileIndex + 1}";
        }

        /// <summary>
        /// Does nothing for a null reference, or when both the reference ID and the part definition
        /// ID already match. With deleteBody the extrusion is removed and rebuilt on the next
        /// UpdateBody; without it, only the profile sketch is refreshed then.
        /// </summary>
        public override void UpdateDefinition(IBarPartDefinitionConstReference constPartRef, bool deleteBody)
        {
            if (constPartRef == null || constPartRef.PartDefinition == null)
            {
                return;
            }

            if (constPartRef.Id == DefinitionOccurence.Id && constPartRef.PartDefinition.Id == Definition.Id)
            {
                return;
            }

            DefinitionOccurence = constPartRef;
            if (deleteBody)
            {
                DeleteBody();
            }
            else
            {
                _ProfileUpdateRequired = true;
            }
        }

        /// <summary>
        /// Drops the sketch's attribute set and reference, then clears every machining while the
        /// extrusion still exists, and only after that deletes the extrusion itself.
        /// </summary>
        private void DeleteBody()
        {
            if (_Sketch != null)
            {
                AttributeHelper.DeleteAttributeSet(_Sketch);
                _Sketch = null;
            }

            if (_Body != null)
            {
                foreach (var machining in _Machinings)
                {
                    machining.Clear();
                }

                AttributeHelper.DeleteAttributeSet(_Body);
                _Body.Delete(false, false, false);
                _Body = null;
            }
        }

        #endregion

        internal int ProfileIndex
        {
            // Stored in DefinitionGenData, so the value goes with the definition's generated data
            // and not with this object.
            get => DefinitionGenData.Get<int>(nameof(ProfileIndex));
            private set
            {
                if (value != 0)
                {
                    DefinitionGenData.Set(nameof(ProfileIndex), value);
                    DeleteBody();
                }
            }
        }

        public override PanelSide Sector
        {
            get => DefinitionGenData.Get<PanelSide>("Sector");
            // Setting the same value does nothing. A different value clears each machining's
            // geometry but keeps the machinings in the list.
            internal set
            {
                if (Sector != value)
                {
                    DefinitionGenData.Set("Sector", value);
                    foreach (var machining in _Machinings)
                    {
                        machining.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: gap parameters must exist before their values are set, the profile
        /// refresh needs a live body, and regeneration runs last so that every earlier deletion is
        /// rebuilt in the same call.
        /// </summary>
        public override void UpdateBody()
        {
            if (_GapUpdateRequired)
            {
                _StartGap.Init((InvOccurence.NativeDefinition as ComponentDefinition)!);
                _EndGap.Init((InvOccurence.NativeDefinition as ComponentDefinition)!);

                if (IsBodyGenerated)
                {
                    // Model parameters 1 and 2 are taken to be the offsets of the start and end
                    // work planes; they are rewritten so they subtract the newly created gap
                    // parameters.
                    ComponentHelper.GetModelParam(InvOccurence.NativeDefinition, 1).Expression = "= StartAdditionalLen - StartGap";
                    ComponentHelper.GetModelParam(InvOccurence.NativeDefinition, 2).Expression = "= StartAdditionalLen + Length + EndAdditionalLen - StartGap - EndGap";
                }

                _GapUpdateRequired = false;
            }

            // Each adjacent gap is shared with the neighbouring segment, so only half counts here.
            // E.g. gaps 4 and 6 mm give StartGap 2 and EndGap 3; with a BaseLength of 5 mm or less
            // the body is deleted, and GenerateBody then returns without rebuilding it.
            var (startGap, endGap) = Bar.GetChainOf(this).GetSegmentGaps(this);
            // Route.Length is in centimetres and is converted, so BaseLength is in millimetres
            // like the gaps.
            BaseLength = Centimeter.ToMillimeter(Route.Length);
            if (startGap / 2.0 + endGap / 2.0 >= BaseLength)
            {
                DeleteBody();
            }

            _StartGap.Value = startGap / 2.0;
            _EndGap.Value = endGap / 2.0;

            if (IsBodyGenerated && _ProfileUpdateRequired)
            {
                _ProfileUpdateRequired = false;
                // A failed in-place update falls back to deleting the body, and the branch below
                // then regenerates it from scratch.
                if (!UpdateProfile())
                {
                    DeleteBody();
                }
            }

            if (!IsBodyGenerated)
            {
                GenerateBody();
            }
        }

        /// <summary>
        /// Returns without creating anything when the gaps consume the whole length or ProfileIndex
        /// is past the end of Definition.Profiles; _Body then stays null.
        /// </summary>
        private void GenerateBody()
        {
            if (_StartGap.Value + _EndGap.Value >= BaseLength)
            {
                return;
            }

            var profile = ProfileIndex < Definition.Profiles.Count ? Definition.Profiles[ProfileIndex] : null;
            if (profile == null)
            {
                return;
            }

            var invDefinition = InvOccurence.NativeDefinition;

            var application = invDefinition.Application as Application;
            var transientGeometry = application.TransientGeometry;

            const bool visibility = true;

            // The origin plane is normal to work axis 3 at work point 1. The start plane is offset
            // from it and flipped, and the end plane is offset from the start plane. E.g. Length
            // 1000 with no additional lengths and gaps of 2 and 3 gives a 995 mm extrusion.
            var origin = invDefinition.WorkPlanes.AddByNormalToCurve(invDefinition.WorkAxes[3], invDefinition.WorkPoints[1], visibility);
            var startOffset = "= StartAdditionalLen - StartGap";
            var start = invDefinition.WorkPlanes.AddByPlaneAndOffset(origin, startOffset, visibility);
            start.FlipNormal();
            var endOffset = "= StartAdditionalLen + Length + EndAdditionalLen - StartGap - EndGap";
            var end = invDefinition.WorkPlanes.AddByPlaneAndOffset(start, endOffset, visibility);

            // The profile is sketched on work plane 3, so the extrusion runs along the part's Z
            // axis, which UpdateBodyParams measures.
            var source = invDefinition.WorkPlanes[3];

            _Sketch = invDefinition.Sketches.Add(source, false);
            InstanceImpl.SetObjectID(_Sketch, _SketchID);

            // The block definition named "Profile" is reused: it is emptied and refilled with the
            // profile geometry, then placed at the sketch origin.
            var blockDefinition = ComponentHelper.GetBlockDefinition(invDefinition, PROFILE, true);
            SketchBlockHelper.ClearGeometry(blockDefinition);
            SketchBlockHelper.ImportProfile(blockDefinition, profile, Color.Empty);

            _Sketch.SketchBlocks.AddByDefinition(blockDefinition, transientGeometry.CreatePoint2d());

            // Builds a solid profile from the closed loops in the sketch, including the inserted
            // block's geometry.
            var contourProfile = _Sketch.Profiles.AddForSolid(true, Type.Missing, Type.Missing);

            // A from-to extent ties the extrusion to the two work planes, so editing their offset
            // parameters later changes the length without rebuilding the feature.
            _Body = invDefinition.Features.ExtrudeFeatures.AddByFromToExtent(contourProfile, start, true, end, true, PartFeatureOperationEnum.kJoinOperation);
            InstanceImpl.SetObjectID(_Body, _BodyID);

            // Material and render style both come from the profile's material; the render style is
            // applied only when one is found.
            var material = ComponentHelper.GetMaterial(invDefinition, profile.Material);
            invDefinition.Material = material;

            if (ComponentHelper.GetRenderStyle(profile.Material, invDefinition as ComponentDefinition) is RenderStyle renderStyle)
            {
                (invDefinition.Document as PartDocument).ActiveRenderStyle = renderStyle;
            }

            UpdateBodyParams();
        }
        /// <summary>
        /// Returns false when there is no sketch, when ProfileIndex is out of range, or when the
        /// sketch does not hold exactly one block. The caller then deletes the body. DeferUpdates
        /// is restored in the finally block even if the helper throws.
        /// </summary>
        private bool UpdateProfile()
        {
            if (_Sketch == null)
            {
                return false;
            }
            var sketch = _Sketch;

            var index = ProfileIndex;
            var profile = index < Definition.Profiles.Count ? Definition.Profiles[index] : null;
            if (profile == null)
            {
                return false;
            }

            var sketchBlockDefinitions = sketch.SketchBlocks.Cast<SketchBlock>().ToList();
            if (sketchBlockDefinitions.Count != 1)
            {
                return false;
            }

            var blockDef = sketchBlockDefinitions.First().Definition;
            var oldValue = sketch.DeferUpdates;
            sketch.DeferUpdates = true;
            try
            {
                return SketchBlockHelper.TryUpdateProfile(blockDef, profile);
            }
            finally
            {
                sketch.DeferUpdates = oldValue;
            }
        }

        /// <summary>
        /// CutLength is the solid's extent along Z, converted from Inventor's centimetres to
        /// millimetres, or Millimeter.Null when there is no body. The definition document is
        /// updated first so the measured geometry is current.
        /// </summary>
        private void UpdateBodyParams()
        {
            if (_Body == null)
            {
                CutLength = Millimeter.Null;
                return;
            }

            InvOccurence.UpdateDefinitionDocument();
            var transientGeometry = (InvOccurence.NativeDefinition.Application as Application).TransientGeometry;

            CutLength = new Centimeter(GeometryHelper.GetExtentionLength(new List<SurfaceBody> { _Body.SurfaceBody }, transientGeometry.CreateUnitVector(0, 0, 1))).ToMillimeter();
        }
        
        /// <summary>
        /// Machinings are applied in a fixed order: priority first, then partner GUID. When a latch
        /// is present they are reordered afterwards, and then the additional lengths and CutLength
        /// are recomputed.
        /// </summary>
        public override void UpdateMachinings()
        {
            _Machinings.Sort(new MachiningComparer(_Machinings));
            foreach (var machining in _Machinings)
            {
                machining.Update();
            }

            if (_Machinings.Any(m => m is ILatch))
            {
                Inventor.Machinings.Machining.ReorderMachinings(_Machinings.Cast<Inventor.Machinings.Machining>().ToList());
            }

            RestoreLength();
            UpdateBodyParams();
        }

        /// <summary>
        /// With asDefinition it returns the body in part space. Otherwise it walks the element's
        /// occurrences to the bar, searches one or two levels of sub-occurrences for this segment's
        /// definition, and returns a transformed copy of the first match's first body
        /// (SurfaceBodies is 1-based). It returns null if nothing matches.
        /// </summary>
        internal SurfaceBody GetBody(bool asDefinition)
        {
            InvOccurence.UpdateDefinitionDocument();
            if (asDefinition)
            {
                return _Body?.SurfaceBody;
            }

            var invOccurence = InvOccurence.NativeObj;
            var transientBRep = (invOccurence.Application as Application)?.TransientBRep;
            var transientGeometry = (invOccurence.Application as Application)?.TransientGeometry;

            // Builds a frame whose X, Y and Z axes are world Z, X and Y, then inverts it; the
            // copied body ends up with world Z mapped to X, X to Y and Y to Z.
            var matrix = transientGeometry.CreateMatrix();
            var zAxis = transientGeometry.CreateVector(0, 0, 1);
            var xAxis = transientGeometry.CreateVector(1, 0, 0);
            var yAxis = transientGeometry.CreateVector(0, 1, 0);
            matrix.SetCoordinateSystem(transientGeometry.CreatePoint(0, 0, 0), zAxis, xAxis, yAxis);
            matrix.Invert();

            if (invOccurence != null && invOccurence.SurfaceBodies?.Count > 0)
            {
                var bar = Bar as BarImpl;
                var element = bar.Parent as ElementImpl;
                var def = bar.InvOccurence.NativeDefinition;

                foreach (ComponentOccurrence innerOccurence in element.InvOccurence.NativeDefinition.Occurrences)
                {
                    if (innerOccurence.Definition == def)
                    {
                        foreach (ComponentOccurrence subOccurence in innerOccurence.SubOccurrences)
                        {
                            if (subOccurence.SubOccurrences?.Count > 0)
                            {
                                foreach (ComponentOccurrence segmentOccurence in subOccurence.SubOccurrences)
                                {
                                    if (segmentOccurence.Definition == invOccurence.Definition)
                                    {

                                        var surface = segmentOccurence.SurfaceBodies?.Count > 0 ? segmentOccurence.SurfaceBodies[1] : null;
                                        var result = transientBRep.Copy(surface);
                                        transientBRep.Transform(result, matrix);
                                        return result;
                                    }
                                }
                                
                            }
                            else
                            {
                                if (subOccurence.Definition == invOccurence.Definition)
                                {
                                    var surface = subOccurence.SurfaceBodies?.Count > 0 ? subOccurence.SurfaceBodies[1] : null;
                                    var result = transientBRep.Copy(surface);
                                    transientBRep.Transform(result, matrix);
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Any existing cut against the border bar is removed first. A new cut is added only when
        /// the kind is not None, so passing None just removes the cut.
        /// </summary>
        public override void SetCut(PartCutParams cutParams, BarID borderBarId)
        {
            RemoveMachinings<IPartCut>(borderBarId);

            if (cutParams.Kind != BarCutKind.None)
            {
                var machining = global::Model.Impl.Inventor.Machinings.BarPartCut.Create(this, cutParams, borderBarId);
                SetMachining(machining);
            }
        }

        /// <summary>
        /// A null offset or contour list removes the notch for the latch bar. Otherwise an existing
        /// notch is updated in place, or a new one is added.
        /// </summary>
        public override void SetNotch(Millimeter offset, IBar latchBar, List<NotchContourData> contours)
        {
            if (offset == null || contours == null)
            {
                RemoveMachinings<INotch>(latchBar.Id);
                return;
            }

            var notch = GetMachining<INotch>(latchBar.Id);
            if (notch != null)
            {
                notch.OffsetToAxis = offset;
                notch.Contours = contours;
            }
            else
            {
                SetMachining(global::Model.Impl.Inventor.Machinings.NotchImpl.Create(this, offset, latchBar.Id, contours));
            }
        }

        /// <summary>
        /// Works like SetNotch: null parameters remove the latch, an existing latch gets its new
        /// offset and contour activity states, and otherwise a new latch is created.
        /// </summary>
        public override void SetLatch(ChainLatchParameters latchParameters, IBar notchBar)
        {
            if (latchParameters == null)
            {
                RemoveMachinings<ILatch>(notchBar.Id);
                return;
            }

            var latch = GetMachining<ILatch>(notchBar.Id);
            if (latch != null)
            {
                latch.OffsetToAxis = latchParameters.AxisGapLatch;
                latch.ContoursActivity = latchParameters.ActivitiyStates;
            }
            else
            {
                SetMachining(global::Model.Impl.Inventor.Machinings.LatchImpl.Create(this, latchParameters, notchBar));
            }
        }

        /// <summary>
        /// Because SetMachining ignores a second machining of the same type and partner, calling
        /// this again for the same cut plane leaves the existing one unchanged.
        /// </summary>
        public override void SetCutPlane(CutPlaneID cutPlaneID, bool onEndOrStart,Millimeter offset)
        {
            SetMachining(global::Model.Impl.Inventor.Machinings.PartCutPlaneImpl.Create(this, cutPlaneID, onEndOrStart , offset));
        }

        /// <summary>
        /// Returns the first machining of type T whose partner matches, or default if there is
        /// none.
        /// </summary>
        public override T GetMachining<T>(ObjectID partnerID)
        {
            foreach (var machining in _Machinings)
            {
                if (machining is T res && res.PartnerObjectId == partnerID)
                {
                    return res;
                }
            }

            return default;
        }

        /// <summary>
        /// Duplicates are judged by exact runtime type and partner ID. A clone bound to this
        /// segment is stored, so the caller's instance never enters the list.
        /// </summary>
        public override void SetMachining(IMachining machining)
        {
            if (_Machinings.Any(m => m.GetType() == machining.GetType() && m.PartnerObjectId == machining.PartnerObjectId))
            {
                return;
            }

            _Machinings.Add(machining.Clone(this));
        }

        /// <summary>
        /// Tries a reference match first, then the first entry that EqualsTo reports equal. The
        /// match is cleared before removal, and additional lengths and CutLength are not recomputed
        /// here.
        /// </summary>
        public override void RemoveMachining(IMachining machining)
        {
            if (_Machinings.Contains(machining))
            {
                machining.Clear();
                _Machinings.Remove(machining);
                return;
            }

            foreach (var innerMachining in _Machinings)
            {
                if (innerMachining.EqualsTo(machining))
                {
                    innerMachining.Clear();
                    _Machinings.Remove(innerMachining);
                    return;
                }
            }
        }

        public override PartCutParams GetCutParams(BarID bid) => GetCut(bid)?.CutParams;

        /// <summary>
        /// Returns the live list, so changes made by the caller change this segment's machinings.
        /// </summary>
        public override ICollection<IMachining> GetMachinings()
        {
            return _Machinings;
        }

        /// <summary>
        /// Returns a new list, so the caller can change it without affecting the segment.
        /// </summary>
        public override ICollection<T> GetMachinings<T>()
        {
            return _Machinings.OfType<T>().ToList();
        }

        private IPartCut GetCut(BarID bid)
        {
            foreach (var machining in _Machinings)
            {
                if (machining is IPartCut cut && cut.BorderBarId == bid)
                {
                    return cut;
                }
            }

            return null;
        }

        /// <summary>
        /// Works on a snapshot so the list can be changed inside the loop. Every machining with
        /// this partner is removed, and lengths are recomputed after each removal.
        /// </summary>
        public override void RemoveMachinings(ObjectID bid)
        {
            foreach (var machining in _Machinings.Where(m => m.PartnerObjectId == bid).ToList())
            {
                machining.Clear();
                _Machinings.Remove(machining);
                RestoreLength();
                UpdateBodyParams();
            }
        }

        /// <summary>
        /// Removes only the first machining of type T with this partner.
        /// </summary>
        public override void RemoveMachinings<T>(ObjectID bid)
        {
            var machining = _Machinings.FirstOrDefault(m => m is T && m.PartnerObjectId == bid);
            if (machining != null)
            {
                machining.Clear();
                _Machinings.Remove(machining);
                RestoreLength();
                UpdateBodyParams();
            }
        }

        /// <summary>
        /// An additional length is kept only while some machining sits at that end. E.g. if only
        /// End machinings remain, StartAdditionalLen is reset to Millimeter.Null.
        /// </summary>
        private void RestoreLength()
        {
            var vertextTypes = new List<AxisPointType>();
            foreach (var machining in _Machinings)
            {
                vertextTypes.Add(machining.Position);
            }

            if (!vertextTypes.Contains(AxisPointType.Start))
            {
                StartAdditionalLen = Millimeter.Null;
            }

            if (!vertextTypes.Contains(AxisPointType.End))
            {
                EndAdditionalLen = Millimeter.Null;
            }
        }

        /// <summary>
        /// Clears the cut's geometry but keeps it in the list, and does nothing if no cut matches.
        /// </summary>
        public override void InvalidateCut(BarID bid)
        {
            var cut = GetCut(bid);
            cut?.Clear();
        }

        public override bool HasCut(BarID bid) => GetCut(bid) != null;

        /// <summary>
        /// Returns null rather than an empty list when no machining sits at the vertex; with
        /// firstOnly the result holds at most one item.
        /// </summary>
        public override ICollection<IMachining> GetMachiningsAt(AxisPointType vertexType, bool firstOnly)
        {
            ICollection<IMachining> res = null;
            foreach (var midMachining in _Machinings)
            {
                if (midMachining.Position != vertexType)
                {
                    continue;
                }

                if (res == null)
                {
                    res = new List<IMachining>();
                }
                res.Add(midMachining);
                if (firstOnly)
                {
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Throws when ProfileIndex is out of range. The profile is copied before the local
        /// transformation is applied, so the definition's own profile is not changed.
        /// </summary>
        internal MaterialProfile GetMaterialProfile()
        {
            if (ProfileIndex >= Definition.Profiles.Count)
            {
                throw new Exception("Wrong definition or ProfileIndex");
            }

            var res = Definition.Profiles[ProfileIndex].Copy();
            res.Transform(GetLocalTransformation());

            return res;
        }

        /// <summary>
        /// Priorities are computed against the whole machining list. Ties are broken by partner
        /// GUID, which gives a stable order for equal priorities.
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
                var value = Comparer<int>.Default.Compare(Inventor.Machinings.Machining.GetPriority(x, _Machinings), Inventor.Machinings.Machining.GetPriority(y, _Machinings));
                if (value != 0)
                {
                    return value;
                }

                return Comparer<Guid>.Default.Compare(x.PartnerObjectId.Value, y.PartnerObjectId.Value);
            }
        }
    }
}
