/*
 * Wraps a part occurrence that holds one bar segment and builds its geometry: a profile sketch
 * extruded between two work planes whose offsets are parameter expressions over the additional
 * lengths, the gaps and Length. Lengths are kept in the part's properties, and the profile index
 * and key in its definition data. The extrude and sketch are tagged with fixed IDs so that a
 * wrapper around an existing occurrence finds them again. GenerateBody keeps a body whose profile
 * key is unchanged, patches the sketch when the new key is compatible, and otherwise deletes the
 * body and rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.Machinings;

using PRIBEREN.Model;
using PRIBEREN.Model.Bar.Parts;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Machinings;

namespace Model.Impl.Inventor.PlatformObjects
{
	public partial class InvBarPartSegmentOccurence : InvPartOccurrence, IBarSinglePartSegmentPlatformObject
	{
		/// <summary>
		/// Creates a new segment part, setting up the property wrapper and both gap parameters at
		/// once, so no gap rewrite is flagged.
		/// </summary>
		internal InvBarPartSegmentOccurence() :
			base(ElementComponentType.BarPartSegment)
		{
			_Props = new BarPartSegmentProps(NativeDefinition);
			_StartGap.Init(NativeDefinition);
			_EndGap.Init(NativeDefinition);
		}

		/// <summary>
		/// Wraps an existing occurrence, where the extrude and sketch are looked up by their fixed
		/// IDs and may be null; a missing gap parameter flags the next GenerateBody to rewrite both
		/// offset expressions with the gaps.
		/// </summary>
		public InvBarPartSegmentOccurence(ComponentOccurrence occurrence) :
			base(occurrence, ElementComponentType.BarPartSegment)
		{
			_Props = new BarPartSegmentProps(NativeDefinition);
			_SolidBody = this.GetComponentById<ExtrudeFeature>(_BodyID);
			_Sketch = this.GetComponentById<PlanarSketch>(_SketchID);

			if (!_StartGap.Exists(NativeDefinition) || !_EndGap.Exists(NativeDefinition))
				_GapUpdateRequired = true;
		}

		public Millimeter StartGap
		{
			get
			{
				// Gap parameters are initialised on first use, because the occurrence-based
				// constructor leaves them uninitialised.
				if (!_StartGap.IsInitialized())
					_StartGap.Init(NativeDefinition);

				return _StartGap.Value;
			}
			set
			{
				if (!_StartGap.IsInitialized())
					_StartGap.Init(NativeDefinition);

				_StartGap.Value = value;
			}
		}

		public Millimeter EndGap
		{
			get
			{
				if (!_EndGap.IsInitialized())
					_EndGap.Init(NativeDefinition);

				return _EndGap.Value;
			}
			set
			{
				if (!_EndGap.IsInitialized())
					_EndGap.Init(NativeDefinition);

				_EndGap.Value = value;
			}
		}

		public Millimeter StartAdditionalLen
		{
			get { return _Props.StartAdditionalLen.Value; }
			set
			{
				// Only a larger value or Millimeter.Null is stored: with 10 set, 5 is ignored
				// while 15 or Null is stored.
				if (value > this.StartAdditionalLen || value == Millimeter.Null)
					_Props.StartAdditionalLen.Value = value;
			}
		}

		public Millimeter EndAdditionalLen
		{
			get { return _Props.EndAdditionalLen.Value; }
			set
			{
				// Same rule as the start length: it only grows or resets to Null.
				if (value > this.EndAdditionalLen || value == Millimeter.Null)
					_Props.EndAdditionalLen.Value = value;
			}
		}

		public Millimeter CutLength
		{
			get { return _Props.CutLength.Value; }
			private set { _Props.CutLength.Value = value; }
		}

		public void UpdateCutLength()
		{
			// Without a body the cut length is Null; otherwise the document is updated first so
			// the extrusion reflects current parameters before it is measured.
			if (_SolidBody == null)
				this.CutLength = Millimeter.Null;
			else
			{
				Definition.UpdateDocument();

				this.CutLength = GeometryHelper.GetZExtentionLength(new List<SurfaceBody>() { _SolidBody.SurfaceBody });
			}
		}

		public Millimeter BaseLength
		{
			get { return _Props.BaseLength.Value; }
			set { _Props.BaseLength.Value = value; }
		}

		private const string DefinitionOccurenceIdName = "DefinitionOccurenceId";

		/// <summary>
		/// Which part occurrence of the bar definition this segment is, kept on the occurrence.
		/// </summary>
		public BarPartDefinitionOccurenceID BarPartDefinitionOccurenceID
		{
			get { return new BarPartDefinitionOccurenceID(this.ObjectData.Get(DefinitionOccurenceIdName, Guid.Empty)); }
			set { this.ObjectData.Set(DefinitionOccurenceIdName, value.Value); }
		}

		internal const string PanelThicknessName = "PanelThickness";
		public Millimeter PanelThickness
		{
			// Reads -1 when no thickness has been stored.
			get { return new Millimeter(this.DefinitionData.Get(PanelThicknessName, -1.0)); }
			set { this.DefinitionData.Set(PanelThicknessName, value.Value); }
		}

		public int ProfileIndex
		{
			// Index into the definition's Profiles, 0 when unset; an index past the end makes
			// GenerateBody and UpdateProfile give up.
			get { return this.DefinitionData.Get("ProfileIndex", 0); }
			set { this.DefinitionData.Set("ProfileIndex", value); }
		}

		private const string ProfileKeyName = "ProfileKey";
		/// <summary>
		/// Any definition that is not an IBarPartDefinition throws; other early returns leave the
		/// part without a new body.
		/// </summary>
		public override void GenerateBody(IInstanceDefinition definition)
		{
			if (!(definition is IBarPartDefinition))
				throw new Exception("Wrong definition type");

			var barPartSegmentDefinition = definition as IBarPartDefinition;

			if (_GapUpdateRequired)
			{
				// The model parameters at indexes 1 and 2 get the same expressions the start and
				// end planes are built with below.
				if (_SolidBody != null)
				{
					ComponentHelper.GetModelParam(this.NativeDefinition, 1).Expression = "= StartAdditionalLen - StartGap";
					
					ComponentHelper.GetModelParam(this.NativeDefinition, 2).Expression =
						"= StartAdditionalLen + Length + EndAdditionalLen - StartGap - EndGap";
				}

				// Cleared even without a body, since a body built later uses the gap-aware
				// expressions directly.
				_GapUpdateRequired = false;
			}

			if (_SolidBody != null)
			{
				var key = barPartSegmentDefinition.ProfileDefinitionKey as ParametricProfileDefinitionKey;

				if (key != null)
				{
					var thisKey = this.ProfileKey;

					// No stored key, or the same key, means the body is current and is kept.
					if (thisKey == null || thisKey.Value == key.Value)
						return;

					// A compatible key gets its sketch patched in place; if the patch fails, the
					// body is deleted and rebuilt below.
					if (key.IsCompatibleTo(thisKey) && this.UpdateProfile(barPartSegmentDefinition))
						return;

					this.DeleteBody();
				}
			}

			// A body still present here has a definition key that is not parametric, and it is
			// kept.
			if (_SolidBody != null)
				return;

			// Gaps that fill the base length leave no material: StartGap 5 plus EndGap 5 against
			// BaseLength 10 gives 10 >= 10, so no body is built.
			if ((this._StartGap.Value + this._EndGap.Value) >= this.BaseLength)
				return;

			MaterialProfile profile = (this.ProfileIndex < barPartSegmentDefinition.Profiles.Count) ? barPartSegmentDefinition.Profiles[this.ProfileIndex] : null;

			if (profile == null)
				return;

			var part = this.NativeDefinition;

			const bool visible = true;

			// The base plane is normal to work axis 3 through work point 1; the start plane is
			// offset from it and flipped, and the end plane is offset from the start plane.
			var axisPlane = part.WorkPlanes.AddByNormalToCurve(part.WorkAxes[3], part.WorkPoints[1], visible);

			// With StartAdditionalLen 20, StartGap 5, Length 1000, EndAdditionalLen 30 and EndGap
			// 5, the start offset is 15 and the end offset 1040.
			const string sStart = "= StartAdditionalLen - StartGap";
			const string sEnd = "= StartAdditionalLen + Length + EndAdditionalLen - StartGap - EndGap";

			var axisPlaneStart = part.WorkPlanes.AddByPlaneAndOffset(axisPlane, sStart, visible);

			axisPlaneStart.FlipNormal();

			var axisPlaneEnd = part.WorkPlanes.AddByPlaneAndOffset(axisPlaneStart, sEnd, visible);

			var refPlane = part.WorkPlanes[3];

			this._Sketch = part.Sketches.Add(refPlane, false);
			this._Sketch.DeferUpdates = true;

			// The key is stored before import so a later GenerateBody compares against it.
			this.ProfileKey = barPartSegmentDefinition.ProfileDefinitionKey as ParametricProfileDefinitionKey;

			this.SetComponentId(this._Sketch, _SketchID);

			SketchBlockHelper.ImportSegments(this._Sketch, profile);

			try
			{
				// A failure in profile or extrude creation is caught and leaves no body, so no ID
				// or material is set below.
				var profSolids = this._Sketch.Profiles.AddForSolid(true);

				this._SolidBody = part.Features.ExtrudeFeatures.AddByFromToExtent(
					profSolids,
					axisPlaneStart, true,
					axisPlaneEnd, true,
					PartFeatureOperationEnum.kJoinOperation);
			}
			catch
			{
				this._SolidBody = null;
			}

			if (_SolidBody != null)
			{
				this.SetComponentId(this._SolidBody, _BodyID);
				this.SetMaterial(profile.Material);
			}
		}

		public override void DeleteBody()
		{
			// Both references are cleared so the next GenerateBody finds no body and builds a new
			// one.
			if (_Sketch != null)
			{
				AttributeHelper.DeleteAttributeSet(_Sketch, false);
				_Sketch = null;
			}

			if (_SolidBody != null)
			{
				AttributeHelper.DeleteAttributeSet(_SolidBody, false);
				_SolidBody.Delete(false, false, false);
				_SolidBody = null;
			}
		}

		private bool UpdateProfile(IBarPartDefinition part)
		{
			// Returns false, so the caller rebuilds, when there is no sketch or the profile index
			// is out of range.
			if (_Sketch == null)
				return false;

			var index = this.ProfileIndex;

			var profile = (index < part.Profiles.Count) ? part.Profiles[index] : null;

			if (profile == null)
				return false;

			// Updates stay deferred during the patch, and the previous setting is restored even if
			// TryUpdateProfile throws.
			var deferUpdates = this._Sketch.DeferUpdates;
			this._Sketch.DeferUpdates = true;

			// The new key is stored whether or not the patch succeeds.
			this.ProfileKey = part.ProfileDefinitionKey as ParametricProfileDefinitionKey;

			try
			{
				return SketchBlockHelper.TryUpdateProfile(this._Sketch, profile);
			}
			finally
			{
				this._Sketch.DeferUpdates = deferUpdates;
			}
		}

		public ParametricProfileDefinitionKey ProfileKey
		{
			get { return ParametricProfileDefinitionKey.Create(this.DefinitionData.Get(ProfileKeyName, "")); }
			// A null key is saved as an empty string.
			set { this.DefinitionData.Set(ProfileKeyName, value == null ? "" : value.Value); }
		}

		#region internal
		internal SurfaceBody SurfaceBody 
			=> this._SolidBody?.SurfaceBody;

		private const string StartGapName = "StartGap";
		private const string EndGapName = "EndGap";

		/// <summary>
		/// Fixed IDs that tag the extrude and sketch so the occurrence-based constructor can find
		/// them again.
		/// </summary>
		private static readonly PlatformObjectID _BodyID = new PlatformObjectID("Extrude", 1);
		private static readonly PlatformObjectID _SketchID = new PlatformObjectID("Profile", 1);

		private ExtrudeFeature _SolidBody;
		private PlanarSketch _Sketch;

		/// <summary>
		/// Set when an existing part lacks the gap parameters; cleared by the first GenerateBody.
		/// </summary>
		private bool _GapUpdateRequired;

		private readonly BarPartSegmentProps _Props;

		private readonly ModelParameterMM _StartGap = new ModelParameterMM(StartGapName, false);
		private readonly ModelParameterMM _EndGap = new ModelParameterMM(EndGapName, false);

		#endregion internal

		#region IMachiningsFactoryOwner

		public void ReorderMachinings(IReadOnlyList<IMachining> orderedMachinings)
		{
			if (orderedMachinings.Count <= 1)
				return;

			var part = (NativeDefinition.Document as PartDocument);
			var pane = part.BrowserPanes["PmDefault"];

			var root = pane.TopNode;

			ClientFeature endOfPartHolder = null;

			var orderedMachinings2 = new List<IMachining>();
			var orderedMachinings3 = orderedMachinings.ToList();

			// Walks the top-level browser nodes in order, collecting the given machinings as they
			// appear there; the first one found is where the end of part is rolled to.
			foreach (BrowserNode node in root.BrowserNodes)
			{
				var obj = node.NativeObject;

				if (obj is ClientFeature browserFeature)
				{
					var machining = orderedMachinings3.FirstOrDefault(m => m.NativeObject == browserFeature);

					if (machining != null)
					{
						orderedMachinings2.Add(machining);

						if (endOfPartHolder == null)
							endOfPartHolder = browserFeature;
					}
				}
			}

			if (orderedMachinings2.Count <= 1)
				return;

			// проверяем не записанные в порядке очереди
			bool useSetEndOfPart = true;
			{
				// Priorities are taken in browser order and must never decrease: browser order A
				// then B with priorities 2 and 1 breaks the run.
				int nn = int.MinValue;
				foreach (IMachining machining in orderedMachinings2)
				{
					var n = machining.GetPriority(orderedMachinings2);

					if (nn > n)
					{
						useSetEndOfPart = false;
						break;
					}

					nn = n;
				}
			}

			// A browser order that already follows the priorities needs no reordering.
			if (useSetEndOfPart)
				return;

			// Features and their nodes follow the requested order, not the browser order.
			var features = orderedMachinings3.Select(m => m.NativeObject as ClientFeature).Where(f => f != null).ToList();

			if (features.Count <= 1)
				return;

			var nodes = features.Select(
				f =>
				pane.GetBrowserNodeFromObject(f)
				).ToList();


			var lastfeature = features.Last();

			// The end-of-part marker goes above the first machining in the browser, each node is
			// then placed right after its predecessor in the requested list, and the marker
			// finally moves below the last requested feature.
			endOfPartHolder.SetEndOfPart(true);

			for (int i = 1, cnt = nodes.Count; i < cnt; i++)
				pane.Reorder(nodes[i - 1], false, nodes[i]);

			lastfeature.SetEndOfPart(false);

			pane.Update();
		}

		public IMachiningGenerator MachiningGenerator => InvMachiningGenerator.Instance;

		/// <summary>
		/// The plane the body's extrusion starts or ends at, in the part's frame; null without a
		/// body.
		/// </summary>
		public PRIBEREN.NetMath.Plane GetPlaneAt(AxisPointType position)
		{
			var extent = _SolidBody?.Extent as FromToExtent;
			// A from or to face that is not a work plane also gives null.
			var face = position == AxisPointType.Start ? extent?.FromFace : extent?.ToFace;
			return face is WorkPlane workPlane ? GeometryFactory.Create(workPlane) : null;
		}
		#endregion
	}
}
