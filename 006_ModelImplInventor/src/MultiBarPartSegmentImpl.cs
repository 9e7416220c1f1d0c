/*
 * Models a bar part segment built from several profiles as one Inventor assembly occurrence, with
 * one child SimpleBarPartSegmentImpl under it for each profile. Most operations fan out over the
 * Instances list. Cuts, notches, latches, cut planes, machinings, sector, route and extra lengths
 * are passed to each child, and queries combine or pick from the children's answers. Operations
 * that change geometry end in UpdateBodyParams, which gathers the child bodies and measures them
 * along Z to set CutLength. Only Add appends to the child list, and it first builds the child's
 * native occurrence inside this assembly's definition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Elements;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;

namespace Model.Impl.Inventor
{
    class MultiBarPartSegmentImpl : BarPartSegmentImpl, IGroup, IInstance, IBarPartSegment, IPart
	{
		/// <summary>
		/// Child segments in the order they were added; Instances exposes them read-only.
		/// </summary>
		private readonly List<IInstance> _Instances = new List<IInstance>();

		/// <summary>
		/// Built once, on first read of Instances; it wraps the live list, so later Add and Remove
		/// calls show through it.
		/// </summary>
		private ReadOnlyCollection<IInstance> _Instances_ro;
		/// <summary>
		/// New-part constructor: creates a fresh assembly occurrence under the bar's occurrence and
		/// marks it inseparable in the bill of materials, so the profiles count as one item.
		/// </summary>
		internal MultiBarPartSegmentImpl(IBarPartDefinitionConstReference invariant, BarImpl parent) : base(invariant, new InvAssemblyOccurence(ElementComponentType.BarMultiPartSegment, ComponentHelper.GetAssemblyDefinition(parent.Parent), parent.InvOccurence), parent, true)
		{
			UpdateDisplayName();
			InvOccurence.NativeDefinition.BOMStructure = BOMStructureEnum.kInseparableBOMStructure;

			// Create profiles
			int index = 0;
			foreach (var profile in Definition.Profiles)
			{
				// The index is post-incremented, so three profiles give children named Profile1 to
				// Profile3 with profile indices 0, 1 and 2; each child receives this object as its
				// group.
				new SimpleBarPartSegmentImpl(invariant, $"Profile{index + 1}", ComponentHelper.GetAssemblyDefinition(parent.Parent), InvOccurence, this, index++);
			}
		}

		//Create for occurrence
		internal MultiBarPartSegmentImpl(IBarPartDefinitionConstReference invariant, ComponentOccurrence occurrence, IBar parent) : base(invariant, new InvAssemblyOccurence(occurrence, ElementComponentType.BarMultiPartSegment), parent, false)
		{
			// Reopen constructor: builds one child for each sub-occurrence already in the native
			// assembly, not for each profile of the definition.
			foreach (ComponentOccurrence subOcc in InvOccurence.NativeDefinition.Occurrences)
			{
				new SimpleBarPartSegmentImpl(invariant, subOcc, this);
			}
		}

		private InvAssemblyOccurence InvOccurence => base.InvOccurence as InvAssemblyOccurence;

		protected override string CalculateDefinitionHash()
		{
			return "MP" + Definition.Id;
		}

		/// <summary>
		/// Returns early on a null definition or when both ids are unchanged; otherwise it matches
		/// children to profiles by ProfileIndex. Going from 3 profiles to 2 updates children 0 and
		/// 1 and removes child 2. Going to 4 creates child 3 with this segment's start and end
		/// extra lengths.
		/// </summary>
		public override void UpdateDefinition(IBarPartDefinitionConstReference newDefinition, bool deleteBody)
		{
			if (newDefinition == null || newDefinition.PartDefinition == null)
			{
				return;
			}
			if ((newDefinition.Id == DefinitionOccurence.Id) && (newDefinition.PartDefinition.Id == Definition.Id))
			{
				return;
			}

			DefinitionOccurence = newDefinition;

			// A copy is needed because the last loop calls Remove, which changes the underlying
			// list; Cast throws if any child is another type.
			var currentSegments = Instances.Cast<SimpleBarPartSegmentImpl>().ToList();
			int index = 0;
			foreach (var profile in Definition.Profiles)
			{
				// Find runs at once, so the lambda sees this iteration's index.
				var seg = currentSegments.Find(p => p.ProfileIndex == index);
				if (seg != null)
				{
					seg.UpdateDefinition(newDefinition, deleteBody);
					currentSegments.Remove(seg);
				}
				else
				{
					// Create new
					var newSeg = new SimpleBarPartSegmentImpl(newDefinition, $"Profile{index + 1}", ComponentHelper.GetAssemblyDefinition(Bar.Parent), InvOccurence, this, index);
					// Transfer data from existing one...
					newSeg.StartAdditionalLen = StartAdditionalLen;
					newSeg.EndAdditionalLen = EndAdditionalLen;
				}
				index++;
			}

			// Remove obsolete profiles
			foreach (var seg in currentSegments)
			{
				Remove(seg);
			}
		}

		public override PanelSide Sector
		{
			get
			{
				// Stored in the definition's generic data; Front is returned when no value has
				// been stored.
				return DefinitionGenData.Get("Sector", PanelSide.Front);
			}
			internal set
			{
				DefinitionGenData.Set("Sector", value);
				// The value is already stored before the loop, so an unexpected child type throws
				// only after the earlier children were updated.
				foreach (var instance in Instances)
				{
					SimpleBarPartSegmentImpl mc = instance as SimpleBarPartSegmentImpl;
					if (mc != null)
					{
						mc.Sector = value;
						continue;
					}
					throw new Exception("Unknown instance");
				}
			}
		}

		public override Axis Route
		{
			get
			{
				return base.Route;
			}
			internal set
			{
				base.Route = value;
				// The base route is set first, then each child's; Cast throws on a child that is
				// not a BarPartSegmentImpl.
				foreach (BarPartSegmentImpl segment in Instances.Cast<BarPartSegmentImpl>())
				{
					segment.Route = value;
				}
			}
		}


		public override Millimeter BaseLength
		{
			get
			{
				// Taken from the first child only; First throws when there are no children.
				BarPartSegmentImpl segment = Instances.Cast<BarPartSegmentImpl>().First();
				return segment.BaseLength;
			}
		}

		public override Millimeter StartAdditionalLen
		{
			get
			{
				return base.StartAdditionalLen;
			}
			set
			{
				// Skips equal values, so children are not touched needlessly.
				if (StartAdditionalLen != value)
				{
					base.StartAdditionalLen = value;
					foreach (var instance in Instances.Cast<IBarPartSegment>())
					{
						instance.StartAdditionalLen = value;
					}
				}
			}
		}

		public override Millimeter EndAdditionalLen
		{
			get
			{
				return base.EndAdditionalLen;
			}
			set
			{
				if (EndAdditionalLen != value)
				{
					base.EndAdditionalLen = value;
					foreach (var instance in Instances.Cast<IBarPartSegment>())
					{
						instance.EndAdditionalLen = value;
					}
				}
			}
		}

		public override bool IsBodyGenerated
		{
			get
			{
				// True only when every child that is an IPart reports a generated body; an empty
				// list gives true.
				foreach (var instance in Instances)
				{
					IPart part = instance as IPart;
					if (part != null && !part.IsBodyGenerated)
						return false;
				}
				return true;
			}
		}

		IPartDefinition IPart.Definition => Definition;


		public override void UpdateBody()
		{
			// When all bodies exist, CutLength is not recomputed; otherwise every child is
			// updated, including ones already generated.
			if (IsBodyGenerated)
			{
				return;
			}
			foreach (var instance in Instances)
			{
				instance.UpdateBody();
			}
			UpdateBodyParams();
		}

		private IEnumerable<IBarPartSegment> Segments => Instances.Cast<IBarPartSegment>();


		public override bool HasCut(BarID borderId)
		{
			foreach (IBarPartSegment part in Segments)
			{
				if (part.HasCut(borderId))
					return true;
			}
			return false;
		}

		public override PartCutParams GetCutParams(BarID borderId)
		{
			// Uses the first child only; throws when there are no children.
			return (Instances.First() as IBarPartSegment).GetCutParams(borderId);
		}

		public override ICollection<IMachining> GetMachinings()
		{
			// The first non-null child list is copied. Later children add only machinings whose
			// type and PartnerObjectId pair is not yet present. For example, A gives Drill/5 and B
			// gives Drill/5 and Slot/5, so the result is Drill/5 and Slot/5. The result is null
			// when every child returns null.
			List<IMachining> res = null;
			foreach (var part in Segments)
			{
				var parts = part.GetMachinings();
				if (parts != null)
				{
					if (res == null)
					{
						res = new List<IMachining>(parts);
					}
					else
					{
						var part2 = parts.Where(m1 => res.All(m2 => m2.GetType() != m1.GetType() || (m2.PartnerObjectId != m1.PartnerObjectId)));
						res.AddRange(part2);
					}
				}
			}
			return res;
		}

		public override ICollection<T> GetMachinings<T>()
		{
			List<T> res = null;
			foreach (var part in Segments)
			{
				var parts = part.GetMachinings<T>();
				if (parts != null)
				{
					if (res == null)
					{
						res = new List<T>(parts);
					}
					else
					{
						// Unlike the non-generic version, this one deduplicates by PartnerObjectId
						// alone, ignoring the type.
						var part2 = parts.Where(m1 => res.All(m2 => m2.PartnerObjectId != m1.PartnerObjectId));
						res.AddRange(part2);
					}
				}
			}
			return res;
		}

		public override ICollection<IMachining> GetMachiningsAt(AxisPointType vertex, bool firstOnly)
		{
			List<IMachining> res = null;
			foreach (var part in Segments)
			{
				var parts = part.GetMachiningsAt(vertex, firstOnly);
				if (parts != null)
				{
					// With firstOnly, the first child's non-null result is returned as is, without
					// merging.
					if (firstOnly)
						return parts;
					if (res == null)
					{
						res = new List<IMachining>(parts);
					}
					else
					{
						var part2 = parts.Where(m1 => res.All(m2 => m2.GetType() != m1.GetType() || (m2.PartnerObjectId != m1.PartnerObjectId)));
						res.AddRange(part2);
					}
				}

			}
			return res;
		}

		public override void RemoveMachinings(ObjectID bid)
		{
			foreach (var instance in Instances)
			{
				if (instance is IBarPartSegment part)
				{
					part.RemoveMachinings(bid);
				}
			}

			// Removing machinings can change the bodies, so CutLength is recomputed.
			UpdateBodyParams();
		}

		public override void RemoveMachinings<T>(ObjectID bid)
		{
			foreach (var instance in Instances)
			{
				if (instance is IBarPartSegment part)
				{
					part.RemoveMachinings<T>(bid);
				}
			}

			UpdateBodyParams();
		}

		public override void SetCut(PartCutParams CutParams, BarID borderBarId)
		{
			foreach (var instance in Instances)
			{
				var part = instance as IBarPartSegment;
				if (part != null)
				{
					part.SetCut(CutParams, borderBarId);
				}
			}
		}

		public override void SetNotch(Millimeter offset, IBar latchBar, List<PRIBEREN.Model.Machinings.NotchContourData> contours)
		{
			foreach (var instance in Instances)
			{
				IBarPartSegment part = instance as IBarPartSegment;
				if (part != null)
				{
					part.SetNotch(offset, latchBar, contours);
				}
			}
		}

		public override void SetLatch(ChainLatchParameters latchParameters, IBar notchBar)
		{
			foreach (var instance in Instances)
			{
				IBarPartSegment part = instance as IBarPartSegment;
				if (part != null)
				{
					part.SetLatch(latchParameters, notchBar);
				}
			}
		}

		public override void SetCutPlane(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset)
		{
			foreach (var instance in Instances)
			{
				var part = instance as IBarPartSegment;
				if (part != null)
				{
					part.SetCutPlane(cutPlaneID, onEndOrStart, offset);
				}
			}
		}

		public override T GetMachining<T>(PRIBEREN.Model.ObjectID partnerID)
		{
			// Returns the first match in child order, or default when no child has one.
			foreach (var instance in Instances.Cast<IBarPartSegment>())
			{
				var machining = instance.GetMachining<T>(partnerID);
				if (machining != null)
				{
					return machining;
				}
			}
			return default(T);
		}

		public override void SetMachining(IMachining machining)
		{
			foreach (var instance in Instances)
			{
				IBarPartSegment part = instance as IBarPartSegment;
				if (part != null)
				{
					part.SetMachining(machining);
				}
			}
		}

		public override void RemoveMachining(IMachining machining)
		{
			foreach (var instance in Instances.Cast<IBarPartSegment>())
			{
				instance.RemoveMachining(machining);
			}
		}

		public override void InvalidateCut(BarID borderId)
		{
			foreach (var instance in Instances)
			{
				var part = instance as IBarPartSegment;
				if (part != null)
				{
					part.InvalidateCut(borderId);
				}
			}
		}

		private void UpdateBodyParams()
		{
			var bodies = GetBodies(true);
			// TransientGeometry supplies the Z unit vector along which the extent is measured.
			var tg = (InvOccurence.NativeObj.Application as Application).TransientGeometry;
			// The extent is taken as centimeters and converted, so an extent of 120 gives a
			// CutLength of 1200 mm.
			CutLength = new Centimeter(GeometryHelper.GetExtentionLength(bodies, tg.CreateUnitVector(0, 0, 1))).ToMillimeter();
		}

		public override void UpdateMachinings()
		{
			foreach (var instance in Instances)
			{
				instance.UpdateMachinings();
			}

			UpdateBodyParams();
		}

		internal ICollection<SurfaceBody> GetBodies(bool asDefinition)
		{
			// Refreshes the definition document, then updates each child before reading its body.
			InvOccurence.UpdateDefinitionDocument();
			List<SurfaceBody> bodies = new List<SurfaceBody>();
			foreach (var instance in Instances)
			{
				instance.Update();
				SimpleBarPartSegmentImpl simpleBarPartSegmentImpl = instance as SimpleBarPartSegmentImpl;
				if (simpleBarPartSegmentImpl != null)
				{
					bodies.Add(simpleBarPartSegmentImpl.GetBody(asDefinition));
					continue;
				}
			}
			return bodies;
		}

		public void Add(IInstance instance)
		{
			// Only InstanceImpl is accepted; any other implementation throws before the list
			// changes.
			InstanceImpl instanceImpl = instance as InstanceImpl;
			if (instanceImpl != null)
			{
				instanceImpl.GenerateNativeOccurence(InvOccurence.NativeDefinition, false);
				_Instances.Add(instance);
				return;
			}
			throw new Exception("Unknown instance implementation");
		}

		public virtual void Remove(IInstance instance)
		{
			// Deletes the native occurrence, then drops the child from the list.
			ComponentHelper.RemoveInstance(instance);
			_Instances.Remove(instance);
		}

		public ReadOnlyCollection<IInstance> Instances
		{
			get
			{
				if (_Instances_ro == null)
					_Instances_ro = new ReadOnlyCollection<IInstance>(_Instances);
				return _Instances_ro;
			}
		}
	}
}
