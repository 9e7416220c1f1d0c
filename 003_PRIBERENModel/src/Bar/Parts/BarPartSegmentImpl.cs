/*
 * Implements one segment of a bar: it keeps the segment's route axis, base and extra lengths, part
 * definition and a list of machinings (cuts, notches, latches, cut planes), and mirrors them onto
 * a platform object that holds the generated body. Machinings are added as clones, deduplicated by
 * type and partner, and removing any of them resets the extra end lengths and recalculates the cut
 * length. ConnectPlatformObject either pushes the constructed state onto a new platform object or
 * reads it back from an existing one. The helper class splits a segment at a position and shares
 * its machinings between the two halves.
 */
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Bar.Parts
{
	static class BarPartSegmentImplHelper
	{
		/// <summary>
		/// Delegates to the framework of the bar's parent, checking the segment route and the panel
		/// surface for the segment's glass alignment.
		/// </summary>
		internal static bool IsNeighbour(this IBarPartSegment segment, IPanel panel)
		{
			var prj = segment.Bar.Parent.Framework;
			return prj.AreNeighbours(segment.Route, panel.Surface, segment.Alignment);
		}

		/// <summary>
		/// The original part keeps the first half of the split axis and the new part gets the
		/// second; routes are reassigned before the middle machinings are checked, so the distance
		/// tests below use the shortened segments.
		/// </summary>
		internal static IBarPartSegment Split(this IBarPartSegment part, Millimeter position)
		{
			var route = BarPartSplit.SplitAxis(part.Route, position);
			// Both lookups must run before the split changes anything; GetMachiningsAt returns
			// null rather than an empty list, hence the null checks below.
			var machs1 = part.GetMachiningsAt(AxisPointType.End, false);
			var machs2 = part.GetMachiningsAt(AxisPointType.Middle, false);
			
			var newPart = ModelFactory.Create(part.DefinitionOccurence, part.Bar, null) as IBarPartSegment;
			((BarPartSegmentImpl)part).Route = route.Item1;
			((BarPartSegmentImpl) newPart).Route = route.Item2;
			
			if (machs1 != null)
			{
				BarPartSplit.MoveMachinings(part, newPart, machs1);
			}

			// A middle machining is copied to the new part if the partner bar's connection point
			// lies within 100 mm of it, and removed from the original if that point is more than
			// 100 mm away, so one near both halves ends up on both. Example: distances 40 mm to
			// the original and 80 mm to the new part leave it on both.
			if (machs2 != null)
			{
				var r = new Millimeter(100);
				var ls1 = part.Route.AsLineSegment();
				var ls2 = newPart.Route.AsLineSegment();
				foreach (var m2 in machs2)
				{
					var partnerBarId = m2.PartnerObjectId as BarID;
					if (partnerBarId != null)
					{
						var partBar = part.Bar.Parent.GetBar(partnerBarId);
						var relatedPoint = partBar.Route.GetConnectionVertex(part.Bar.Route);
						var d1 = ls1.DistanceTo(relatedPoint).ToMillimeter();
						var d2 = ls2.DistanceTo(relatedPoint).ToMillimeter();
						if (d2 <= r)
						{
							(newPart).SetMachining(m2);
						}

						if (d1 > r)
						{
							part.RemoveMachining(m2);
						}
					}
				}
			}

			return newPart;
		}
	}

	/// <summary>
	/// Machinings live in _Machinings and are mirrored onto the platform object through
	/// MachiningFactory; lengths are cached in fields and written through to the platform object
	/// whenever it exists.
	/// </summary>
	internal class BarPartSegmentImpl : InstanceUnique, IBarPartSegment
	{
		private const string PN_Sector = "Sector";
		private IPlatformObjectStringProperty _ProfileItemNumber;

		private void CreateProperties()
		{
			_Sector = CreateProperty<PanelSide>(PN_Sector, PanelSide.None, true);
		}

		private readonly List<IMachining> _Machinings = new List<IMachining>();
		private IGroupRef _UniqueParent;
		private BarSegmentID _Id;
		private Axis _Axis;
		private const double _LenTolerance = 0.00001;
		private ModelProperty<PanelSide> _Sector;
		private Millimeter _StartAdditionalLen = Millimeter.Null;
		private Millimeter _EndAdditionalLen = Millimeter.Null;
		private IBarPartDefinitionConstReference _DefinitionOccurence;
		private Millimeter _BaseLength = Millimeter.Null;


		/// <summary>
		/// The axis and base length are taken from the bar's route at construction; an absent route
		/// gives Millimeter.Invalid as base length.
		/// </summary>
		internal BarPartSegmentImpl(IBarPartDefinitionConstReference partDef, IGroupRef parent) : base(partDef.PartDefinition, parent.Source)
		{
			CreateProperties();
			_UniqueParent = parent;
			_Axis = Bar.Route;
			_BaseLength = _Axis == null ? Millimeter.Invalid : _Axis.Length.ToMillimeter();
			_DefinitionOccurence = partDef;
			_Id = new BarSegmentID();
			Sector = partDef.PanelSide;
			MachiningFactory = new MachiningFactory(this);
		}

		private IBarPartSegmentPlatformObject PlatformObject
		{
			get { return base.PlatformObject as IBarPartSegmentPlatformObject; }
		}

		private MachiningFactory MachiningFactory { get; }

		public IBarPartChain Chain => Bar?.GetChainOf(this);

		protected override bool IsTagable => true;

		public override void ConnectPlatformObject(bool initialization)
		{
			base.ConnectPlatformObject(initialization);

			_ProfileItemNumber = PlatformObject.InitPropStr("ProfileItemNumber");

			// A new platform object receives the constructed state: re-running the
			// DefinitionOccurence setter writes the occurrence id, sector, definition and item
			// number now that the platform object is connected.
			if (initialization)
			{
				// LoadDefinition
				var def = _DefinitionOccurence;
				_DefinitionOccurence = null;
				DefinitionOccurence = def;
				
				if(ModelHelper.IsLogiKalElement(Bar.Parent))
					this.PlatformObject.IsBomFantom = true;
				
			}
			else
			{
				// Read data
				_Id = BarSegmentID.Get(OccurrenceGenData);

				_Machinings.Clear();
				_Machinings.AddRange(MachiningFactory.ReadMachinings());
				
				_StartAdditionalLen = PlatformObject.StartAdditionalLen;
				_EndAdditionalLen = PlatformObject.EndAdditionalLen;
				_BaseLength = PlatformObject.BaseLength;
			}
		}

		/// <summary>
		/// The id and lengths are stored only when the base insert succeeds; otherwise nothing is
		/// written and false is returned.
		/// </summary>
		public override bool Insert()
		{
			if (base.Insert())
			{
				_Id.Save(OccurrenceGenData);

				PlatformObject.BaseLength = BaseLength;
				PlatformObject.StartAdditionalLen = StartAdditionalLen;
				PlatformObject.EndAdditionalLen = EndAdditionalLen;
				PlatformObject.BarPartDefinitionOccurenceID = _DefinitionOccurence.Id;
				return true;
			}

			return false;
		}

		public bool IsBodyValid
		{
			get
			{
				if ((PlatformObject == null) || !PlatformObject.HasBody)
					return false;
				
				// BaseLength is converted to centimetres before it is compared with the raw route
				// length; a difference under 0.00001 counts as equal, and a missing or bodiless
				// platform object is always invalid.
				var platfLen = BaseLength.ToCentimeter().Value;
				var axisLen = Route.Length;
				
				return Math.Abs(platfLen - axisLen) < _LenTolerance;
			}
		}
		#region IBarPartSegment methods

		/// <summary>
		/// Does nothing if the cut towards this border bar is unchanged; otherwise any existing cut
		/// to that bar is removed, and a new one is added unless the kind is NONE, so NONE simply
		/// removes the cut.
		/// </summary>
		public void SetCut(PartCutParams cutParams, BarID borderBarId)
		{
			if (GetCutParams(borderBarId) != cutParams)
			{
				RemoveMachinings<IPartCut>(borderBarId);
				if (cutParams.Kind != BarCutKind.NONE)
				{
					IPartCut cut = MachiningFactory.Create(cutParams, borderBarId);
					SetMachining(cut);
				}
			}
		}

		public void SetNotch(IBar latchBar, CutClassNotchParameters notchParameters)
		{
			// A null parameter set or null contours removes the notch for that latch bar; an
			// existing notch is re-sorted rather than recreated.
			if (notchParameters?.Contours == null)
			{
				RemoveMachinings<INotch>(latchBar.Id);
			}
			else
			{
				var notch = GetMachining<INotch>(latchBar.Id);
				if (notch == null)
				{
					SetMachining(MachiningFactory.Create(latchBar.Id, notchParameters));
				}
				else
				{
					notch.SortContours(latchBar,notchParameters.Contours);
				}
			}
		}


		/// <summary>
		/// A null parameter removes the latch for that notch bar; an existing latch is updated in
		/// place instead of being replaced.
		/// </summary>
		public void SetLatch(CutClassLatchParameters latchParameters, IBar notchBar)
		{
			if (latchParameters == null)
			{
				RemoveMachinings<ILatch>(notchBar.Id);
			}
			else
			{
				var latch = GetMachining<ILatch>(notchBar.Id);
				if (latch == null)
				{
					SetMachining(MachiningFactory.Create(latchParameters, notchBar));
				}
				else
				{
					latch.Update(latchParameters);
				}
			}
		}

		public void SetNotch(Matrix3D pos, MaterialRegion geometry, Millimeter extrudeLength)
		{
			SetMachining(MachiningFactory.Create(pos, geometry, extrudeLength));
		}

		public void SetCutPlane(CutPlaneID cutPlaneID, bool onEndOrStart, Millimeter offset)
		{
			SetMachining(MachiningFactory.Create(cutPlaneID, onEndOrStart, offset));
		}

		public PartCutParams GetCutParams(BarID bid)
		{
			return GetCut(bid)?.CutParams;
		}

		private IPartCut GetCut(BarID bid)
		{
			foreach (var mach in _Machinings)
			{
				var cut = mach as IPartCut;
				if ((cut != null) && (cut.BorderBarId == bid))
				{
					return cut;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the live internal list, so changes by the caller bypass the factory cleanup done
		/// by the removal methods.
		/// </summary>
		public ICollection<IMachining> GetMachinings()
		{
			return _Machinings;
		}

		public ICollection<T> GetMachinings<T>() where T : IMachining
		{
			return _Machinings.OfType<T>().ToList();
		}

		public void RemoveMachinings()
		{
			RemoveMachinings(_Machinings.ToList());
		}

		public void RemoveMachinings(ObjectID partnerId)
		{
			RemoveMachinings<IMachining>(partnerId);
		}

		/// <summary>
		/// The matches are copied into a list first, because the private overload removes items
		/// from _Machinings while iterating.
		/// </summary>
		public void RemoveMachinings<T>(ObjectID partnerId) where T : IMachining
		{
			var machiningsToRemove = _Machinings.Where(m => m is T && m.PartnerObjectId == partnerId).ToList();

			RemoveMachinings(machiningsToRemove);
		}

		/// <summary>
		/// Each machining is cleared through the factory before it leaves the list; the length
		/// reset and cut-length update run only if at least one was removed.
		/// </summary>
		private void RemoveMachinings(List<IMachining> machiningsToRemove)
		{
			foreach (var machining in machiningsToRemove)
			{
				MachiningFactory.Clear(machining);
				_Machinings.Remove(machining);
			}

			if (machiningsToRemove.Count > 0)
			{
				RestoreLength();
				PlatformObject.UpdateCutLength();
			}
		}

		/// <summary>
		/// Clears the cut's result through the factory but keeps the cut in the list, unlike
		/// RemoveMachinings.
		/// </summary>
		public void InvalidateCut(BarID bid)
		{
			var cut = GetCut(bid);
			if (cut != null)
			{
				MachiningFactory.Clear(cut);
			}
		}

		public bool HasCut(BarID bid)
		{
			return (GetCut(bid) != null);
		}

		/// <summary>
		/// Returns null, not an empty collection, when nothing sits at the given axis point; with
		/// firstOnly it stops at the first match.
		/// </summary>
		public ICollection<IMachining> GetMachiningsAt(AxisPointType vertexType, bool firstOnly)
		{
			ICollection<IMachining> machinings = null;
			foreach (var machining in _Machinings)
			{
				if (machining.Position == vertexType)
				{
					if (machinings == null)
					{
						machinings = new List<IMachining>();
					}
					machinings.Add(machining);
					if (firstOnly)
					{
						return machinings;
					}
				}
			}
			return machinings;
		}

		/// <summary>
		/// A segment's hash is its part definition id.
		/// </summary>
		public override string CalculateDefinitionHash() => "P" + Definition.Id;

		public override void UpdateBody()
		{
			// Each neighbouring gap is halved, e.g. gaps of 4 and 6 give a StartGap of 2 and an
			// EndGap of 3; the base length is refreshed and Insert is called before the gaps and
			// body are written to the platform object.
			var (filler1, filler2) = Bar.GetChainOf(this).GetSegmentGaps(this);
			var filler = filler1 / 2;
			var filler1Quarter = filler2 / 2;
			
			BaseLength = Route.Length.ToMillimeter();
			Insert();
			PlatformObject.StartGap = filler;
			PlatformObject.EndGap = filler1Quarter;
			PlatformObject.GenerateBody(Definition);
		}

		/// <summary>
		/// Machining results are cleared through the factory before the base class deletes the
		/// body; the machinings stay in the list.
		/// </summary>
		protected override void DeleteBody()
		{
			var machinings = GetMachinings();
			foreach (var machining in machinings)
			{
				MachiningFactory.Clear(machining);
			}
			base.DeleteBody();
		}

		/// <summary>
		/// A definition change only drops the body when UpdateRequired says the profile actually
		/// changed.
		/// </summary>
		public void UpdateDefinition(IBarPartDefinitionConstReference constPartRef)
		{
			if (constPartRef == null || constPartRef.PartDefinition == null)
			{ 
				// Master is probably scanned out while doing a reference variant material replacement.
				return;
			}

			var previousDefinition = Definition;
			DefinitionOccurence = constPartRef;

			if (UpdateRequired(previousDefinition, constPartRef))
				DeleteBody();
		}

		/// <summary>
		/// No update is needed for a parametric profile key, for an unchanged non-null profile key,
		/// or for the same definition id and version; any other change requires one.
		/// </summary>
		private static bool UpdateRequired(IBarPartDefinition previousDefinition, IBarPartDefinitionConstReference constPartRef)
		{
			// There is other lengthcalculation with a parametric sleeve profile - no update is required
			if (constPartRef.PartDefinition.ProfileDefinitionKey is ParametricProfileDefinitionKey)
				return false;

			if (constPartRef.PartDefinition.ProfileDefinitionKey != null && constPartRef.PartDefinition.ProfileDefinitionKey == previousDefinition.ProfileDefinitionKey)
				return false;

			if (constPartRef.PartDefinition.Id == previousDefinition.Id && constPartRef.PartDefinition.VersionID == previousDefinition.VersionID)
				return false;

			return true;
		}

		public IBarPartDefinition Definition
		{
			get { return base.Definition as IBarPartDefinition; }
			private set { base.Definition = value; }
		}

		IPartDefinition IPart.Definition => base.Definition as IPartDefinition;

		public IBar Bar => (_UniqueParent as IBar) ?? (_UniqueParent.Parent as IBar);

		public GlassAlignment Alignment => Bar.GetChainOf(this).Alignment;

		#endregion

		#region IBarPartSegment Member

		public BarSegmentID Id => _Id;

		public virtual Axis Route
		{
			get { return _Axis; }
			internal set
			{
				_Axis = value;
			}
		}

		/// <summary>
		/// Changing the sector clears every machining's result through the factory; the machining
		/// objects themselves stay in the list.
		/// </summary>
		public PanelSide Sector
		{
			get { return _Sector.Value; }
			set
			{
				if (Sector != value)
				{
					_Sector.Value = value;
					foreach (var mach in _Machinings)
					{
						MachiningFactory.Clear(mach);
					}
				}
			}
		}

		/// <summary>
		/// Machinings are sorted by priority and partner before the factory updates them; the
		/// platform order is only rewritten when a latch exists, and the lengths are then reset and
		/// the cut length recalculated.
		/// </summary>
		public override void UpdateMachinings()
		{
			_Machinings.Sort(new MachiningComparer(_Machinings));
			MachiningFactory.Update(_Machinings);
			if (_Machinings.OfType<ILatch>().Any())
			{
				PlatformObject.ReorderMachinings(_Machinings);
			}
			RestoreLength();
			PlatformObject.UpdateCutLength();
		}

		/// <summary>
		/// An end with no machining left loses its additional length, e.g. with only an End cut
		/// remaining, StartAdditionalLen becomes Null while EndAdditionalLen is kept.
		/// </summary>
		private void RestoreLength()
		{
			var types = new List<AxisPointType>();
			foreach (var machining in _Machinings)
			{
				types.Add(machining.Position);
			}
			if (!types.Contains(AxisPointType.Start))
			{
				StartAdditionalLen = Millimeter.Null;
			}
			if (!types.Contains(AxisPointType.End))
			{
				EndAdditionalLen = Millimeter.Null;
			}
		}
		
		public T GetMachining<T>(ObjectID partnerID) where T : class, IMachining
		{
			foreach (var m in _Machinings)
			{

				if (m is T m2 && m2.PartnerObjectId == partnerID)
				{
					return m2;
				}
			}
			return null;
		}

		/// <summary>
		/// A machining with a partner is ignored if one of the same runtime type and partner
		/// already exists; ones without a partner are always added. The list stores a clone bound
		/// to this segment, not the passed instance.
		/// </summary>
		public void SetMachining(IMachining machining)
		{
			if ((machining.PartnerObjectId != null) &&
			    _Machinings.Any(m => ((m.GetType() == machining.GetType()) && (m.PartnerObjectId == machining.PartnerObjectId))))
			{
				return;
			}
			_Machinings.Add(machining.Clone(this));
		}

		/// <summary>
		/// Falls back to EqualsTo matching because the list holds clones, so the instance a caller
		/// passes in is often not in the list itself; only the first equal machining is removed.
		/// </summary>
		public void RemoveMachining(IMachining machining)
		{
			if (_Machinings.Contains(machining))
			{
				MachiningFactory.Clear(machining);
				_Machinings.Remove(machining);
			}
			else
			{
				foreach (var mach in _Machinings)
				{
					if (mach.EqualsTo(machining))
					{
						MachiningFactory.Clear(mach);
						_Machinings.Remove(mach);
						break;
					}
				}
			}
		}


		public IBarPartDefinitionConstReference DefinitionOccurence
		{
			get { return _DefinitionOccurence; }
			// The setter has no equality check, so assigning the same value again still re-applies
			// the id, sector, definition and item number.
			private set
			{
				_DefinitionOccurence = value;
				if (_DefinitionOccurence != null)
				{
					// An empty platform object is skipped and receives the occurrence id later,
					// from Insert.
					if ((PlatformObject != null) && !PlatformObject.Empty)
					{
						// In case of migration with changeProperty, platformObjects is empty.
						PlatformObject.BarPartDefinitionOccurenceID = _DefinitionOccurence.Id;
					}

					Sector = _DefinitionOccurence.PanelSide;
					Definition = _DefinitionOccurence.PartDefinition;

					this.RefreshItemNumber();
				}
			}
		}

		public Millimeter StartAdditionalLen
		{
			get { return _StartAdditionalLen; }
			set
			{
				if (_StartAdditionalLen != value)
				{
					_StartAdditionalLen = value;
					if (PlatformObject != null)
					{
						PlatformObject.StartAdditionalLen = value;
					}
				}
			}
		}

		public Millimeter EndAdditionalLen
		{
			get { return _EndAdditionalLen; }
			set
			{
				if (_EndAdditionalLen != value)
				{
					_EndAdditionalLen = value;
					if (PlatformObject != null)
					{
						PlatformObject.EndAdditionalLen = value;
					}
				}
			}
		}

		public Millimeter CutLength => PlatformObject.CutLength;

		public Millimeter BaseLength
		{
			get { return _BaseLength; }
			private set
			{
				if (_BaseLength != value)
				{
					_BaseLength = value;
					if (PlatformObject != null)
					{
						PlatformObject.BaseLength = value;
					}
				}
			}
		}

		/// <summary>
		/// Produces the definition name, plus an alignment suffix for posts with a one-sided
		/// alignment, plus a 1-based index when the chain has more than one segment, e.g. "Name -
		/// Left [2]".
		/// </summary>
		public override string CreateDisplayName()
		{
			if (Parent == null || Bar == null)
			{
				return null;
			}
			var def = DefinitionOccurence;
			if (def == null)
			{
				return null;
			}
			var align = def.Alignment;
			string alignStr = null;
			if ((Bar.Definition.Type == BarDefinitionType.Post) && (align != GlassAlignment.BOTH) &&
				(align != GlassAlignment.NONE))
			{
				alignStr = " - " + align.GetDisplayName();
			}
			var res = Definition.Name + alignStr;
			var chain = Bar.GetChainOf(this);
			if (chain == null) return res;
			if (chain.Size > 1)
			{
				res = res + " [" + (chain.Segments.IndexOf(this) + 1) + "]";
			}

			return res;
		}

		public Matrix2D GetLocalTransformation()
		{
			return Bar.GetSegmentTransformation(this);
		}

		/// <summary>
		/// Works on a copy, so transforming the contours into segment coordinates leaves the
		/// definition's contours unchanged; null when the definition has none.
		/// </summary>
		public MaterialRegions GetNotchContours()
		{
			var res = Definition.NotchContours?.Copy();
			
			if (res != null)
			{
				var transform = GetLocalTransformation();
				foreach (var contour in res)
				{
					contour.Transform(transform);
				}
			}
			return res;
		}

		public MaterialRegion GetNotchContour(int indx)
		{
			if (Definition.NotchContours == null
				|| indx >= Definition.NotchContours.Count)
			{
				return null;
			}
			var transform = GetLocalTransformation();
			var notch = Definition.NotchContours[indx].Copy();
			notch.Transform(transform);
			return notch;
		}

		public void RefreshItemNumber()
		{
			if (this._ProfileItemNumber != null)
				this._ProfileItemNumber.Value = this.Definition.ItemNumber.Value;
		}

		#endregion

		/// <summary>
		/// Compare all machinings relating to their priority and partner id.
		/// </summary>
		private class MachiningComparer : IComparer<IMachining>
		{
			private readonly IReadOnlyCollection<IMachining> _Machinings;

			internal MachiningComparer(IReadOnlyCollection<IMachining> machinings)
			{
				_Machinings = machinings;
			}

			/// <summary>
			/// Orders by priority first, then by partner id; machinings without a partner sort
			/// before those with one.
			/// </summary>
			public int Compare(IMachining x, IMachining y)
			{
				int res = Comparer<int>.Default.Compare(x.GetPriority(_Machinings), y.GetPriority(_Machinings));
				if (res != 0)
				{
					return res;
				}
				return Comparer<Guid?>.Default.Compare(x.PartnerObjectId?.Value, y.PartnerObjectId?.Value);
			}
		}
	}
}
