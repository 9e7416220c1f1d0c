/*
 * Represents the cut that shortens a panel at one bar axis of its element's framework, leaving a
 * gap between the panel and the bar. A trim is either rebuilt from an existing split feature whose
 * generator data stores its id, gap and concave-edge flag, or created fresh for an axis with the
 * gap computed from the bar definition. A fresh trim stays ungenerated until Generate builds a
 * cutting work plane and trims the panel body. Generate then writes those values back into the
 * feature's generator data, so that the first Create path can restore them. Valid checks the
 * feature and Clear removes it.
 */
using System;
using Inventor;
using PRIBEREN.Model.Machinings;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Geometry;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Data.Units;

namespace Model.Impl.Inventor.Machinings
{
	internal class PanelTrim : Machining, IPanelTrim
	{
		#region Поля

		private SplitFeature _SplitFeature;
		private bool _IsOnConcaveEdge;
		readonly TrimID _Id;
		#endregion Поля

		#region Статические

		/// <summary>
		/// Создать обрезку в существующей панели
		/// </summary>
		internal static IPanelTrim Create(PanelPartImpl owner, SplitFeature splitFeature)
		{
			// Each missing link returns null: the owner, the feature, the generator data, the
			// stored id, or an axis that no longer exists in the framework of the owner's
			// grandparent element.
			if (owner == null || splitFeature == null)
			{
				return null;
			}
			IGenData gd = AttributeHelper.GetGenData(splitFeature, false);
			if (gd == null)
			{
				return null;
			}
			TrimID id = TrimID.Get(gd);
			if (id == null)
			{
				return null;
			}
			Axis ax = owner.Parent.Parent.Framework?.GetAxis(new AxisID(id.Value));
			if (ax == null)
			{
				return null;
			}
			// A feature saved without a gap reads back as Millimeter.Null.
			Millimeter trimGap = new Millimeter(gd.Get<double>("TrimGap", Millimeter.Null.Value));
			var res = new PanelTrim(owner, ax, id, trimGap);
			res._SplitFeature = splitFeature;
			res._IsOnConcaveEdge = gd.Get<bool>("IsOnConcaveEdge", false);
			return res;
		}

		internal static IPanelTrim Create(PanelPartImpl owner, Axis ax)
		{
			if (owner == null || ax == null)
			{
				return null;
			}
			// The gap depends on the bar's surface angle, its frame face side and the panel
			// thickness.
			var bar = owner.Parent.Parent.GetBar(ax.Id);
			var tg = bar.Definition.GetDynamicPanelGap(bar.Route.SurfaceAngle, bar.Parent.FrameFaceSide, owner.Parent.Definition.Thickness);
			return new PanelTrim(owner, ax, new TrimID(ax.Id.Value), tg);
		}


		private PanelTrim(PanelPartImpl owner, Axis ax, TrimID trimID, Millimeter trimGap)
			: base(owner, null, false)
		{
			BarAxis = ax;
			_Id = trimID;
			TrimGap = trimGap;
		}
		#endregion Статические

		#region Методы

		public override IMachining Clone(IPart newOwner)
		{
			// The copy keeps the axis, id and gap but has no split feature or concave flag, so it
			// starts ungenerated on the new owner.
			return new PanelTrim(newOwner as PanelPartImpl, this.BarAxis, this._Id, this.TrimGap);
		}

		public override bool EqualsTo(IMachining machining)
		{
			var v = machining as IPanelTrim;
			// Equality ignores the split feature and the concave flag.
			return v != null && BarAxis == v.BarAxis && Id == v.Id && TrimGap == v.TrimGap;
		}

		#endregion Методы

		#region Свойства

		public IPanelPart Owner
		{
			get { return base.Owner as IPanelPart; }
		}

		public override AxisPointType Position
		{
			get { return AxisPointType.End; }
		}

		public bool IsOnConcaveEdge
		{
			get
			{
				return this._IsOnConcaveEdge;
			}
		}

		public Axis BarAxis
		{
			get; private set;
		}

		public TrimID Id
		{
			get { return this._Id; }
		}

		public Millimeter TrimGap
		{
			get;
			private set;
		}

		public override bool Valid
		{
			get
			{
				// Re-resolves BarAxis from the framework on every read, so this getter also
				// refreshes BarAxis. The trim is invalid if the axis or its bar is gone, if the
				// stored gap differs from the gap the bar definition now gives, or if there is no
				// split feature.
				var el = Owner?.Parent?.Parent;
				this.BarAxis = el?.Framework?.GetAxis(new AxisID(this._Id.Value));
				var bar = BarAxis == null ? null : el?.GetBar(BarAxis.Id);
				if (bar == null)
				{
					return false;
				}
				if (TrimGap != bar.Definition.GetDynamicPanelGap(BarAxis.SurfaceAngle, el.FrameFaceSide, Owner.Definition.Thickness))
				{
					return false;
				}
				if (this._SplitFeature == null)
				{
					return false;
				}
				// Reading HealthStatus throws when the feature has been deleted in Inventor; the
				// reference is then dropped, which also makes IsGenerated false.
				try
				{
					//grab exists.
					var v = this._SplitFeature.HealthStatus;
				}
				catch
				{
					this._SplitFeature = null;
				}
				return this._SplitFeature != null;
			}
		}

		public override bool IsGenerated
		{
			get { return this._SplitFeature != null; }
		}

		public override bool Generate()
		{
			if (this.IsGenerated)
			{
				return true;
			}
			// Needs the panel's surface geometry to find the boundary segment that lies on the bar
			// axis. Only SimplePanelPart owners can be trimmed; any other owner returns false.
			if (Owner.Parent.Surface == null)
			{
				return false;
			}
			SimplePanelPart panel = this.Owner as SimplePanelPart;
			if (panel != null)
			{
				var neighbourSeg = Helper.FindNeighbourSegment(Owner.Parent.Surface.Geometry, BarAxis);
				if (neighbourSeg == null)
				{
					return false;
				}
				var bar = Owner.Parent.Parent.GetBar(BarAxis.Id);
				TrimGap = bar.Definition.GetDynamicPanelGap(bar.Route.SurfaceAngle, bar.Parent.FrameFaceSide, Owner.Parent.Definition.Thickness);
				// The side plane passes through the neighbour segment's end points at a right
				// angle to the panel's base plane.
				WorkPoint wpPr1Point = this.ComponentDefinition.WorkPoints.AddFixed(GeometryFactory.Create(neighbourSeg.StartPoint), true);
				WorkPoint wpPr1Point1 = this.ComponentDefinition.WorkPoints.AddFixed(GeometryFactory.Create(neighbourSeg.EndPoint), true);
				WorkAxis wpAxSide = this.ComponentDefinition.WorkAxes.AddByTwoPoints(wpPr1Point, wpPr1Point1, true);
				WorkPlane wpPlSide = this.ComponentDefinition.WorkPlanes.AddByLinePlaneAndAngle(wpAxSide, panel.BasePlaneObject, Math.PI / 2, true);
				var vectorSide = GeometryFactory.Create(wpPlSide.Plane.Normal);
				var nextNeighbourSeg = Owner.Parent.Surface.Geometry.GetNext(neighbourSeg);
				Point3D p = nextNeighbourSeg.EndPoint;
				// The normal is flipped when it points away from the end of the next segment, so
				// that it faces into the panel.
				if (vectorSide.ScalarProduct(neighbourSeg.StartPoint.VectorTo(p).AsUnitVector()) < 0d)
				{
					wpPlSide.FlipNormal();
				}
				// The cutting plane is offset by the gap in centimetres, Inventor's internal
				// length unit, so a 5 mm gap gives an offset of 0.5. Its normal is then aligned
				// with the side plane's normal.
				WorkPlane wpPl = this.ComponentDefinition.WorkPlanes.AddByPlaneAndOffset(wpPlSide, TrimGap.ToCentimeter().Value, true);
				if (wpPlSide.Plane.Normal.DotProduct(wpPl.Plane.Normal) < 0d)
				{
					wpPl.FlipNormal();
				}
				
				var norm = Owner.Parent.Surface.Normal;

				// The edge counts as concave if the corner at either end of the neighbour segment
				// is concave.
				_IsOnConcaveEdge = AreConcave(neighbourSeg, nextNeighbourSeg, norm);
				if (!_IsOnConcaveEdge)
				{
					var prevNeighbourSeg = Owner.Parent.Surface.Geometry.GetPrev(neighbourSeg);
					_IsOnConcaveEdge = AreConcave(prevNeighbourSeg, neighbourSeg, norm);
				}

				this._SplitFeature = this.ComponentDefinition.Features.SplitFeatures.TrimSolid(wpPl, panel.GetBody(), true);
				var gd = AttributeHelper.GetGenData(this._SplitFeature, true);
				// Create(owner, splitFeature) and Valid read these values back later.
				gd.Set("TrimGap", TrimGap.Value);
				gd.Set("Id", Id.Value);
				gd.Set("IsOnConcaveEdge", _IsOnConcaveEdge);
				Id.Save(gd);
				return true;
			}
			return false;

		}

		/// <summary>
		/// Measures the signed angle from the direction of s1 to the direction of s2 about norm; a
		/// positive angle marks the corner as concave.
		/// </summary>
		private bool AreConcave(ISegment3D s1, ISegment3D s2, UnitVector3D norm)
		{
			var l1 = new LineSegment3D(s1.StartPoint, s1.EndPoint);
			var l2 = new LineSegment3D(s2.StartPoint, s2.EndPoint);
			var angle = l1.Direction.SignedAngleTo(l2.Direction, norm);
			return angle > 0d;
		}

		public override void Clear()
		{
			if (this._SplitFeature != null)
			{
				// Deletion errors are swallowed and the state is reset afterwards anyway, so the
				// trim is left ungenerated even when the native delete fails.
				try
				{
					AttributeHelper.DeleteAttributeSet(this._SplitFeature, false);
					this._SplitFeature.Delete(false, false, false);
				}
				catch { }
			}
			this._SplitFeature = null;
			this._IsOnConcaveEdge = false;
		}
		#endregion Методы
	}
}
