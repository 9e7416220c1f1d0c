/*
 * Treats a bar part that spans several profiles as one segment that owns one child segment per
 * profile and passes calls on to those children. The children live in _Instances, and each is
 * matched to a profile by its ProfileIndex. Platform objects are handed to the children by
 * position in SetPlatformObject, and the Segments getter creates any that are still missing. Cut
 * and machining calls are sent to every child. Machining queries merge the children's answers, and
 * calls that change cut length finish by refreshing the cut length on the group's platform object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using PRIBEREN.NetMath;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Helpers;

namespace PRIBEREN.Model.Bar.Parts
{
    public class MultiBarPartSegmentImpl : BarPartSegmentImpl, IBarPartSegment, IPart, IInstance, IInstanceRef, IGroup, IGroupRef
    {
        private readonly List<IInstanceRef> _Instances = new List<IInstanceRef>();
        private ReadOnlyCollection<IInstanceRef> _Instances_ro;

        /// <summary>
        /// Creates one child segment for each profile of the definition, with this object as
        /// parent, and numbers them 0, 1, 2 in profile order.
        /// </summary>
        public MultiBarPartSegmentImpl(IBarPartDefinitionConstReference partRef, IBar parent)
            : base(partRef, parent)
        {
            int i = 0;
            foreach (var mp in Definition.Profiles)
            {
                SimpleBarPartSegmentImpl Segment = new SimpleBarPartSegmentImpl(partRef, this);
                Segment.ProfileIndex = i++;
            }
        }

        public override void SetPlatformObject(IPlatformObject platformObject)
        {
            // Only a multiple-part platform object is accepted; any other type throws, so the
            // child pairing below can rely on Children.
            if (platformObject is IBarMultiplePartSegmentPlatformObject po)
            {
                base.SetPlatformObject(platformObject);

                UpdateDisplayName();

                //set fantom flag
                if (Bar.Parent.IsLogiKalElement())
                    platformObject.IsBomFantom = true;
                else
                    PlatformObject.IsBomFantom = false;


                // Children are paired by position: the i-th instance gets the i-th child platform
                // object. Instances beyond the child count keep none until Segments creates one
                // for them.
                List<IPlatformObject> poList = po.Children.ToList();
                int i = 0;
                foreach (var ir in _Instances)
                {
                    IPlatformObject iPo = poList.ElementAtOrDefault(i);
                    if (iPo != null)
                        ir.SetPlatformObject(iPo);
                    i++;
                }
            }
            else
                throw new Exception("Wrong platform object");
        }

        public override Tag Tag
        {
            get => base.Tag;
            set
            {
                base.Tag = value;

                // Only clears the fantom flag; setting Tag.Fantom does not set it back to true.
                if (Tag != Tag.Fantom)
                    PlatformObject.IsBomFantom = false;
            }
        }

        IPlatformGroupObject IGroupRef.PlatformObject => PlatformObject as IPlatformGroupObject;
        public new IBarMultiplePartSegmentPlatformObject PlatformObject => base.PlatformObject as IBarMultiplePartSegmentPlatformObject;

        public override string CalculateDefinitionHash()
        {
            // The hash depends only on the definition Id, so for example Id 42 gives "MP42".
            return "MP" + Definition.Id;
        }

        public override void UpdateDefinition(IBarPartDefinitionConstReference newDefinition)
        {
            // A null reference or one without a part definition leaves the segment unchanged.
            if (newDefinition == null || newDefinition.PartDefinition == null)
                return;

            DefinitionOccurence = newDefinition;

            // Reading Segments here first creates platform objects for any children that lack one.
            // After that, existing children are matched to the new profiles by ProfileIndex.
            List<SimpleBarPartSegmentImpl> segs = Segments.Cast<SimpleBarPartSegmentImpl>().ToList();

            int i = 0;
            foreach (var mp in Definition.Profiles)
            {
                // For example, if the children have indices 0, 1 and 2 and the new definition has
                // two profiles, 0 and 1 are updated and 2 is left in segs, so it is removed below.
                // With four profiles, a new child is created for index 3.
                SimpleBarPartSegmentImpl InstSegment = segs.Find(p => p.ProfileIndex == i);
                if (InstSegment != null)
                {
                    InstSegment.UpdateDefinition(newDefinition);
                    segs.Remove(InstSegment);
                }
                else
                {
                    SimpleBarPartSegmentImpl instance = new SimpleBarPartSegmentImpl(newDefinition, this);
                    instance.SetPlatformObject(PlatformObject.CreateChild());

                    instance.ProfileIndex = i;

                    // A new child takes the parent's extra start and end lengths so that its body
                    // matches its siblings.
                    instance.StartAdditionalLen = StartAdditionalLen;
                    instance.EndAdditionalLen = EndAdditionalLen;
                    // hidden child for export all machinings
                    instance.PlatformObject.IsBomFantom = true;
                }
                i++;
            }

            foreach (var instaceToRemove in segs)
                Remove(instaceToRemove);
        }

        public override PanelSide Sector
        {
            // The value is stored in the definition's general data under "Sector" and reads as
            // PanelSide.None when it has not been set.
            get => DefinitionGenData.Get("Sector", PanelSide.None);
            set => DefinitionGenData.Set("Sector", value);
        }

        public override Axis Route
        {
            get
            {
                return base.Route;
            }
            set
            {
                base.Route = value;
                // Every child is given the same route so that the profiles stay on one axis.
                foreach (var bi in Instances.Cast<BarPartSegmentImpl>())
                    bi.Route = value;
            }
        }

        public override bool IsBodyValid
        {
            get
            {
                // BaseLength is converted to centimetres because Route.Length is compared in
                // centimetres. The body is invalid once the gap exceeds _LenTolerance, or as soon
                // as any child is invalid.
                if (Math.Abs(BaseLength.ToCentimeter().Value - Route.Length) > _LenTolerance)
                    return false;

                foreach (var bi in _Instances.Cast<SimpleBarPartSegmentImpl>())
                    if (!bi.IsBodyValid)
                        return false;
                return true;
            }
        }

        IPartDefinition IPart.Definition => Definition;

        public override void UpdateBody()
        {
            // Read before the validity check, so missing child platform objects are created even
            // when the body is already valid and nothing is rebuilt.
            var Segments = this.Segments;

            if (IsBodyValid)
                return;

            //Update Children             
            foreach (var instance in Segments)
                instance.UpdateBody();
            // The group's cut length is refreshed only after all children have rebuilt.
            PlatformObject.UpdateCutLength();
        }

        /// <summary>
        /// Runs eagerly rather than as an iterator: each read creates any missing child platform
        /// object, hidden from the BOM and given its ProfileIndex, and then returns a cast view
        /// over the live instance list.
        /// </summary>
        private IEnumerable<IBarPartSegment> Segments
        {
            get
            {
                foreach (var instance in _Instances)
                {
                    if (instance.PlatformObject == null)//Create instance platform object
                    {
                        int i = (instance as SimpleBarPartSegmentImpl).ProfileIndex;
                        var po = PlatformObject.CreateChild() as IBarPartSegmentPlatformObject;
                        instance.SetPlatformObject(po);
                        po.IsBomFantom = true;

                        po.ProfileIndex = i;
                    }
                }

                return Instances.Cast<IBarPartSegment>();
            }
        }
        public override bool HasCut(BarID borderId)
        {
            foreach (var seg in Segments)
                if (seg.HasCut(borderId))
                    return true;
            return false;
        }

        public override PartCutParams GetCutParams(BarID borderId)
        {
            // Only the first child is asked, and First() throws when there are no instances.
            return ((Instances.First()) as IBarPartSegment).GetCutParams(borderId);
        }

        #region Machinings

        /// <summary>
        /// Takes the first non-null list whole, then adds machinings from later children only when
        /// no kept machining has the same runtime type and PartnerObjectId. For example, X/5
        /// followed by X/5 and Y/5 gives X/5 and Y/5. Returns null if no child returned a list.
        /// </summary>
        public override ICollection<IMachining> GetMachinings()
        {
            List<IMachining> res = null;
            foreach (var seg in Segments)
            {
                var l = seg.GetMachinings();
                if (l != null)
                {
                    if (res == null)
                        res = new List<IMachining>(l);
                    else
                    {
                        var eL = l.Where(m1 => res.All(m2 => m2.GetType() != m1.GetType() || m2.PartnerObjectId != m1.PartnerObjectId));
                        res.AddRange(eL);
                    }
                }
            }
            return res;
        }

        public override ICollection<T> GetMachinings<T>()
        {
            List<T> res = null;
            foreach (var seg in Segments)
            {
                var l = seg.GetMachinings<T>();
                if (l != null)
                {
                    if (res == null)
                        res = new List<T>(l);
                    else
                    {
                        // Unlike the non-generic overload, duplicates here are detected by
                        // PartnerObjectId alone.
                        var eL = l.Where(m1 => res.All(m2 => m2.PartnerObjectId != m1.PartnerObjectId));
                        res.AddRange(eL);
                    }
                }
            }
            return res;
        }

        public override ICollection<IMachining> GetMachiningsAt(AxisPointType vertex, bool firstOnly)
        {
            List<IMachining> res = null;
            foreach (var seg in Segments)
            {
                var l = seg.GetMachiningsAt(vertex, firstOnly);
                if (l != null)
                {
                    // With firstOnly, the first child that returns a list decides the result, and
                    // nothing is merged.
                    if (firstOnly)
                        return l;

                    if (res == null)
                        res = new List<IMachining>(l);
                    else
                    {
                        var eL = l.Where(m1 => res.All(m2 => m2.GetType() != m1.GetType() || m2.PartnerObjectId != m1.PartnerObjectId));
                        res.AddRange(eL);
                    }
                }
            }
            return res;
        }

        public override void RemoveMachinings()
        {
            foreach (var seg in Segments)
                seg.RemoveMachinings();
            // Removing machinings can change the cut length, so the group value is refreshed after
            // all children are done.
            PlatformObject.UpdateCutLength();
        }

        public override void RemoveMachinings(ObjectID partnerId)
        {
            foreach (var seg in Segments)
                seg.RemoveMachinings(partnerId);
            PlatformObject.UpdateCutLength();
        }

        public override void RemoveMachinings<T>(ObjectID partnerId)
        {
            foreach (var seg in Segments)
                seg.RemoveMachinings<T>(partnerId);
            PlatformObject.UpdateCutLength();
        }

        public override void SetCut(PartCutParams CutParams, BarID borderBarId)
        {
            foreach (var seg in Segments)
                (seg as IBarPartSegment)?.SetCut(CutParams, borderBarId);
        }

        public override void SetNotch(IBar latchBar, CutClassNotchParameters nothParameters)
        {
            foreach (var seg in Segments)
                seg.SetNotch(latchBar, nothParameters);
        }

        public override void SetNotch(Matrix3D pos, MaterialRegion geometry, Millimeter extrudeLength)
        {
            foreach (var seg in Segments)
                (seg as IBarPartSegment)?.SetNotch(pos, geometry, extrudeLength);
        }

        public override void SetLatch(CutClassLatchParameters latchParameters, IBar notchBar)
        {
            foreach (var seg in Segments)
                (seg as IBarPartSegment)?.SetLatch(latchParameters, notchBar);
        }

        public override void SetCutPlane(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset)
        {
            foreach (var seg in Segments)
                (seg as IBarPartSegment)?.SetCutPlane(cutPlaneID, onEndOrStart, offset);
        }


        /// <summary>
        /// Returns the first match in child order, or default(T) if no child has one.
        /// </summary>
        public override T GetMachining<T>(ObjectID partnerID)
        {
            foreach (var seg in Segments)
            {
                T m = seg.GetMachining<T>(partnerID);
                if (m != null)
                    return m;
            }
            return default(T);
        }

        public override void SetMachining(IMachining machining)
        {
            foreach (var seg in Segments)
                (seg as IBarPartSegment)?.SetMachining(machining);
        }

        public override void RemoveMachining(IMachining machining)
        {
            foreach (var seg in Segments)
                seg.RemoveMachining(machining);
        }

        public override void InvalidateCut(BarID borderId)
        {
            foreach (var seg in Segments)
                (seg as IBarPartSegment)?.InvalidateCut(borderId);
        }
        #endregion

        public override void UpdateMachinings()
        {
            foreach (var seg in Segments)
                seg.UpdateMachinings();
            PlatformObject.UpdateCutLength();
        }

        public ReadOnlyCollection<IInstanceRef> Instances
        {
            get
            {
                // The wrapper is created once and reads the live list, so later Add, Remove and
                // Clear calls show through it.
                if (_Instances_ro == null)
                    _Instances_ro = new ReadOnlyCollection<IInstanceRef>(_Instances);
                return _Instances_ro;
            }
        }

        IGroup IGroupRef.Source => Source as IGroup;

        public void Add(IInstanceRef instance)
        {
            (instance as InstanceRefImpl).Parent = this;
            _Instances.Add(instance);
        }

        /// <summary>
        /// Returns the smallest positive position index no instance uses; for example, used indices
        /// 1, 2 and 4 give 3.
        /// </summary>
        public int GetFreePartIndex()
        {
            int index = 1;
            if (Instances == null)
                return index;

            HashSet<int> indexes = new HashSet<int>();
            foreach (var p in Instances)
                indexes.Add(p.PositionNumber.Index);

            for (; indexes.Contains(index); index++) { }

            return index;
        }

        public virtual void Remove(IInstanceRef instance)
        {
            // The instance is detached first and then dropped from the list.
            instance.Remove();
            _Instances.Remove(instance);
        }

        public IInstanceRef CreateChildInstance(IPlatformObject platformObject)
        {
            throw new NotSupportedException();
        }

        public void CompleteCreating()
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            // Clears the platform object before the list of instances.
            PlatformObject.Clear();
            _Instances.Clear();
        }
    }
}
