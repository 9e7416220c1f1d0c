/*
 * Links an element to a facade by recording which frame surfaces, base bar, frame axis and
 * bar-to-axis pairs tie it to the facade framework, storing that record in the occurrence data and
 * deriving its placement transformation from it. AttachSurface builds and saves the record,
 * UpdateTransformation recomputes placement from it, IsFrameValid checks that placed bars still
 * lie on their facade axes, and DetachSurface drops it. When an existing platform object is read
 * back, ConnectPlatformObject restores the record. Most element data is read through to the source
 * element.
 */
using PRIBEREN.Model.Algorithms.Topology;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIBEREN.Model.Data;

namespace PRIBEREN.Model
{
	public class ElementRef : GroupRef, IElementRef
	{
		public ElementRef(IElement source)
			: base(source)
		{
		}

		/// <summary>
		/// A reference read back from an existing platform object (the element's occurrence); with
		/// none it is the one-argument form.
		/// </summary>
		public ElementRef(IElement source, PlatformObjects.IPlatformObject platformObject)
			: base(source)
		{
			if (platformObject != null)
				InitializeFrom(platformObject);
		}

		/// <summary>
		/// Key under which the serialized connector is kept in the occurrence data.
		/// </summary>
		const string _PN_FrameConnector = "FrameConnector";

		public override void ConnectPlatformObject(bool initialize)
		{
			base.ConnectPlatformObject(initialize);
			// Only an object read back from the platform has a stored connector and ref id to
			// restore; a newly generated one starts without them.
			if (!initialize)
			{
				FrameConnector = BinaryDataFactory.ReadObject<FrameConnector>(OccurrenceGenData, _PN_FrameConnector);
				ReadRefId();
			}
		}

		public override bool Insert()
		{
			if (!base.Insert())
				return false;

			// Runs only after the base insertion succeeds; a failed insertion returns false with
			// the ref id neither fetched nor saved.
			GetRefId(true);
			SaveRefId();

			return true;
		}

		/// <summary>
		/// Throws without a parent facade and returns quietly without a topology. Each external
		/// bar's route is placed by the computed transformation and matched to a facade axis within
		/// 0.05; the first bar without a match aborts before any connector is stored. On success
		/// the connector is saved and UpdateTransformation applies the placement.
		/// </summary>
		public void AttachSurface(IElementFramework facadeFrameWork, ElementSurface surface, IBar bar, bool barStartOrEnd, Axis frameAxis, bool frameAxisStartOrEnd)
		{
			if (Parent == null)
			{
				throw new System.InvalidOperationException("Element is not attached to a facade");
			}

			var topology = ElementHelper.GetTopology(Source);
			if (topology == null)
			{
				return;
			}

			var transformation = GetTransformation(surface, bar, frameAxis, barStartOrEnd, frameAxisStartOrEnd);
			var success = true;
			var frameConnectors = new Dictionary<BarID, AxisID>();
			foreach (var bcBar in Source.Bars)
			{
				if (!topology.IsExternalBar(bcBar))
				{
					continue;
				}

				var transformedRoute = bcBar.Route.Transformed(transformation);
				var correspondingAxis = facadeFrameWork.AddCorrespondingAxis(transformedRoute, 0.05);
				if (correspondingAxis == null)
				{
					success = false;
					break;
				}

				frameConnectors.Add(bcBar.Id, correspondingAxis.Id);
			}

			if (!success)
			{
				return;
			}

			// Only the planar surface ids are kept; GetFrameSurface rebuilds the surface from
			// them.
			var frameSurfaceIds = surface.PlanarSurfaces.Select(s => s.Item1.Id).ToList();
			FrameConnector = new FrameConnector(frameSurfaceIds, bar.Id, barStartOrEnd, frameAxis.Id, frameAxisStartOrEnd, frameConnectors);
			BinaryDataFactory.WriteObject(OccurrenceGenData, _PN_FrameConnector, FrameConnector);
			UpdateTransformation();
		}

		public void DetachSurface()
		{
			if (FrameConnector != null)
			{
				FrameConnector = null;
				OccurrenceGenData.Clear(_PN_FrameConnector);
			}
		}

		/// <summary>
		/// Null when any input is missing or the surface has no planar parts; otherwise orients the
		/// base bar segment, with its normal on its parent framework's occupied surface, against
		/// the frame axis and the frame surface normal at that axis, each end chosen by its flag.
		/// </summary>
		private static Matrix3D GetTransformation(ElementSurface? surface, IBar baseBar, Axis frameAxis, bool barStartOrEnd, bool frameAxisStartOrEnd)
		{
			if (surface == null || baseBar == null || frameAxis == null)
			{
				return null;
			}

			if (!surface.PlanarSurfaces.Any())
			{
				return null;
			}

			var normal = surface.GetSurfaceNormal(frameAxis);
			var baseBarNormal = baseBar.Parent.Framework.GetOccupiedSurface().GetSurfaceNormal(baseBar.Route);

			return Helper.GetOrientation(baseBar.Route.AsLineSegment(), baseBarNormal, barStartOrEnd, frameAxis.AsLineSegment(), normal, frameAxisStartOrEnd);
		}

		public void UpdateTransformation()
		{
			if (FrameConnector == null)
			{
				return;
			}

			// Every input is read back from the stored ids; a null result leaves the previous
			// Transformation in place.
			var transformation = GetTransformation(GetFrameSurface(), Source.GetBar(FrameConnector.BaseBarId), Parent.Framework.GetAxis(FrameConnector.FrameAxisId),
				FrameConnector.BarStartOrEnd, FrameConnector.FrameAxisStartOrEnd);

			if (transformation != null)
				Transformation = transformation;
		}


		/// <summary>
		/// These members hide base ones with the narrower element types and read through to the
		/// source element.
		/// </summary>
		public new IFacade Parent => base.Parent as IFacade;

		public new IElement Source => base.Source as IElement;

		public new void BeginUpdate() => Source.BeginUpdate();

		public new void EndUpdate(ElementVersionID newVersionGuid = null) => Source.EndUpdate(newVersionGuid);

		public new ReadOnlyCollection<IBar> Bars => Source.Bars;

		public new ReadOnlyCollection<IPanel> Panels => Source.Panels;

		public new ReadOnlyCollection<IFastener> Fasteners => Source.Fasteners;

		public new CutClassLib CutClassLib => Source.CutClassLib;

		public new IElementFramework Framework => Source.Framework;

		public new PanelSide FrameFaceSide => Source.FrameFaceSide;

		/// <summary>
		/// Null while detached; set by AttachSurface or read back in ConnectPlatformObject.
		/// </summary>
		FrameConnector FrameConnector { get; set; }


		public override string? CreateDisplayName()
		{
			return null;
		}

		/// <summary>
		/// True when nothing is attached or no bar pairs exist. Otherwise each bar with a stored
		/// axis must match that axis within 0.05 after transformation, and an axis no longer in the
		/// facade framework fails the check; bars without a pair are not checked.
		/// </summary>
		public bool IsFrameValid()
		{
			if (FrameConnector == null || FrameConnector.FrameConnectors.Count == 0)
			{
				return true;
			}

			foreach (var bar in Bars)
			{
				if (FrameConnector.FrameConnectors.TryGetValue(bar.Id, out var connectorId))
				{
					var transformedRoute = bar.Route.Transformed(Transformation);
					var facadeAxis = Parent.Framework.GetAxis(connectorId);
					if (facadeAxis == null || !Helper.SegmentEquals(transformedRoute, facadeAxis, 0.05))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Null when not attached; otherwise the frame axis comes first, then every paired axis, so
		/// ids can repeat.
		/// </summary>
		public ICollection<AxisID> GetUsedAxisIds()
		{
			if (this.FrameConnector == null)
			{
				return null;
			}

			var ids = new List<AxisID>() { this.FrameConnector.FrameAxisId };
			ids.AddRange(this.FrameConnector.FrameConnectors.Values);
			return ids;
		}

		public ElementSurface? GetFrameSurface()
		{
			if (this.FrameConnector == null)
			{
				return null;
			}
			// Surfaces no longer found in the facade framework are dropped before the surface is
			// rebuilt.
			var planarSurfaces = this.FrameConnector.FrameSurfaceIds.Select(id => Parent.Framework.GetSurface(id)).Where(s => s != null).ToList();
			return ElementSurface.TryCreate(Parent.Framework, planarSurfaces!);
		}

		public (IBar?, AxisPointType) GetBaseBar()
		{
			if (this.FrameConnector == null)
			{
				return (null, AxisPointType.None);
			}

			// True maps to Start and false to End; the bar is null when its id is no longer among
			// the element's bars.
			var axisPointType = this.FrameConnector.BarStartOrEnd ? AxisPointType.Start : AxisPointType.End;
			return (this.Bars.FirstOrDefault(bar => bar.Id == this.FrameConnector.BaseBarId), axisPointType);
		}
	}
}
