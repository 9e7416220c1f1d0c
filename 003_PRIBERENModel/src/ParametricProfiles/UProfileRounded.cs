/*
 * Models a U-shaped profile with rounded inner corners as a closed outline of eight line segments
 * and two quarter arcs, and recognises that shape in existing geometry. The parameterless
 * CalculateGeometry reads the stored millimetre parameters as centimetres and passes them to the
 * private overload. That overload rebuilds the outline, bounding box, insertion points and
 * dimensions. TryCreate goes the other way: it checks a segment list against Constraints, measures
 * radius, width, height and both thicknesses, and stores them as millimetres. GetValidators ties
 * each parameter to the size checks it can break.
 */
using System;
using System.Collections.Generic;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.ParametricProfiles
{
	internal class UProfileRounded :
		UProfile
	{
		/// <summary>
		/// Registers the inner radius parameter with an 11 mm default; both CalculateGeometry and
		/// the validators read it.
		/// </summary>
		internal UProfileRounded()
			: base(ParametricProfileSubType.Rounded)
		{
			this.Add(
				_InnerRadius,
				new Millimeter(11));
		}

		/// <summary>
		/// Traces the outline from the bottom-left corner up the left outer leg, across its top,
		/// down the inner wall, around arc0, along the inner floor, around arc1, up the right inner
		/// wall, over the right leg top, down the right outer leg and back along the base.
		/// </summary>
		private void CalculateGeometry(
			double width,
			double height,
			double radius,
			double v_thickness,
			double h_thickness)
		{
			// X positions are the outer left edge, the inner left wall, the arc's end on the
			// floor, then the same mirrored on the right; width 10, h_thickness 0.5 and radius 1.1
			// give 0, 0.5, 1.6, 8.4, 9.5, 10.
			Double x0 = 0.0, x1 = h_thickness, x2 = h_thickness + radius,
				x3 = width - h_thickness - radius, x4 = width - h_thickness,
				x5 = width;

			// Y levels are the base, the inner floor, the height where the arcs meet the inner
			// walls, and the leg tops; v_thickness 0.5 and height 5 give 0, 0.5, 1.6, 5.
			Double y0 = 0.0, y1 = v_thickness, y2 = v_thickness + radius,
				y3 = height;

			// p3/p6 join the inner walls to the arcs and p4/p5 join the arcs to the floor, so the
			// outline stays consistent only while x2 < x3 and y2 < y3, which ValidateWidth and
			// ValidateHeight check.
			Point2D p0 = new Point2D(x0, y0), p1 = new Point2D(x0, y3),
				p2 = new Point2D(x1, y3), p3 = new Point2D(x1, y2),
				p4 = new Point2D(x2, y1), p5 = new Point2D(x3, y1),
				p6 = new Point2D(x4, y2), p7 = new Point2D(x4, y3),
				p8 = new Point2D(x5, y3), p9 = new Point2D(x5, y0);

			// Creates centers for arcs
			Point2D a2 = new Point2D(x2, y2), a3 = new Point2D(x3, y2);

			// Arc 0 and 1
			Arc2D arc0 = new Arc2D(a2, radius, Math.PI, _PI_Half),
				arc1 = new Arc2D(
					a3,
					radius,
					(3.0 / 2.0) * Math.PI,
					_PI_Half);

			// Order is fixed by Pattern and by the indices used in Constraints and TryCreate: 3
			// and 5 are the arcs, 0 and 8 the outer legs, 4 the floor, 9 the base. Arc0 starting
			// at angle π begins at (x2 − radius, y2) = p3, and arc1 starting at 3π/2 begins at
			// (x3, y1) = p5.
			this._Geometry = new List<ISegment2D>
			{
				new LineSegment2D(p0, p1),
				new LineSegment2D(p1, p2),
				new LineSegment2D(p2, p3),
				arc0,
				new LineSegment2D(p4, p5),
				arc1,
				new LineSegment2D(p6, p7),
				new LineSegment2D(p7, p8),
				new LineSegment2D(p8, p9),
				new LineSegment2D(p9, p0)
			};

			// The box covers only the outer rectangle; the arcs lie inside it.
			Point2D low_left_corner = new Point2D(x0, y0),
				upp_right_corner = new Point2D(x5, y3);
			this._Bounds = new BBox2D();
			this._Bounds.Add(low_left_corner);
			this._Bounds.Add(upp_right_corner);
			// Horizontal middle of the profile, 5 in the example.
			Double hp_x = (upp_right_corner.X + low_left_corner.X) / 2.0;
			this._InsertionPoints = new Dictionary<InsertPosition, Point2D>
			{
				{
					InsertPosition.BottomLeft,
					new Point2D(x0, y0)
				},
				{ InsertPosition.TopLeft, new Point2D(x0, y3) },
				{
					InsertPosition.BottomCenter,
					new Point2D(hp_x, y0)
				},
				{ InsertPosition.TopCenter, new Point2D(hp_x, y3) },
				{
					InsertPosition.BottomRight,
					new Point2D(x5, y0)
				},
				{
					InsertPosition.TopRight,
					new Point2D(x5, y3)
				}
			};

			// Every SetDimension call receives the outline-only box, because the returned boxes
			// are merged into _Bounds only after all five calls.
			BBox2D wbounds = this.SetDimension(
				_Width,
				DimensionType.Horizontal,
				DimensionDirection.Down,
				p0,
				p9,
				this._Bounds);

			BBox2D tbounds = this.SetDimension(
				_H_Thickness,
				DimensionType.Horizontal,
				DimensionDirection.Up,
				p1,
				p2,
				this._Bounds);

			BBox2D hbounds = this.SetDimension(
				_Height,
				DimensionType.Vertical,
				DimensionDirection.Left,
				p0,
				p1,
				this._Bounds);

			// The vertical thickness is measured on the right outer edge from floor height (x5,
			// y1) down to p9.
			BBox2D vtbounds = this.SetDimension(
				_V_Thickness,
				DimensionType.Vertical,
				DimensionDirection.Right,
				new Point2D(x5, y1),
				p9,
				this._Bounds);

			BBox2D rbounds = this.SetDimension(
				_InnerRadius,
				DimensionType.Radial,
				DimensionDirection.Right,
				arc0.MiddlePoint,
				arc0.Center,
				this._Bounds);

			this._Bounds.Add(wbounds);
			this._Bounds.Add(tbounds);
			this._Bounds.Add(hbounds);
			this._Bounds.Add(vtbounds);
			this._Bounds.Add(rbounds);
		}

		protected override void CalculateGeometry()
		{
			// Geometry is built in centimetres from millimetre parameter values; TryCreate applies
			// the reverse conversion.
			this.CalculateGeometry(
				this._Parameters[_Width].Value.ToCentimeter().Value,
				this._Parameters[_Height].Value.ToCentimeter().Value,
				this._Parameters[_InnerRadius].Value.ToCentimeter().Value,
				this._Parameters[_V_Thickness].Value.ToCentimeter().Value,
				this._Parameters[_H_Thickness].Value.ToCentimeter().Value);
		}

		/// <summary>
		/// Holds when width − 2·radius − 2·h_thickness &gt; 0, so the floor segment between the
		/// arcs has positive length (10 &gt; 2.2 + 1.0 in the example). On failure it returns all
		/// three parameters; on success the out array is null.
		/// </summary>
		private Boolean ValidateWidth(
			out ParametricProfileParameter[] conflictingParameters)
		{
			Boolean is_valid = this.GetValue(_Width) >
				(this.GetValue(_InnerRadius) * 2.0) +
				(this.GetValue(_H_Thickness) * 2.0);

			conflictingParameters = is_valid
				? null
				: new[]
				{
					this._Parameters[_Width],
					this._Parameters[_InnerRadius],
					this._Parameters[_H_Thickness]
				};

			return is_valid;
		}

		/// <summary>
		/// Height &gt; radius + v_thickness keeps y2 below the leg tops, so the inner walls p2–p3
		/// and p6–p7 have positive length (5 &gt; 1.6 in the example).
		/// </summary>
		private Boolean ValidateHeight(
			out ParametricProfileParameter[] conflictingParameters)
		{
			Boolean is_valid = this.GetValue(_Height) >
				this.GetValue(_InnerRadius) + this.GetValue(_V_Thickness);

			conflictingParameters = is_valid
				? null
				: new[]
				{
					this._Parameters[_Height],
					this._Parameters[_InnerRadius],
					this._Parameters[_V_Thickness]
				};

			return is_valid;
		}

		/// <summary>
		/// The radius appears in both inequalities, so it gets both validators; any other name
		/// throws ArgumentException.
		/// </summary>
		protected override IList<ParamValidator> GetValidators(
			ParametricProfileParameter param)
		{
			switch (param.Name)
			{
				case _Width:
					return new List<ParamValidator>
					{
						this.ValidateWidth
					};

				case _Height:
					return new List<ParamValidator>
					{
						this.ValidateHeight
					};

				case _InnerRadius:
					return new List<ParamValidator>
					{
						this.ValidateWidth,
						this.ValidateHeight
					};

				case _H_Thickness:
					return new List<ParamValidator>
					{
						this.ValidateWidth
					};

				case _V_Thickness:
					return new List<ParamValidator>
					{
						this.ValidateHeight
					};
			}

			throw new ArgumentException("Unknown parameter: " + param.Name);
		}

		/// <summary>
		/// Returns null if any constraint fails or if index 3 is not an arc or index 4 or 9 is not
		/// a line.
		/// </summary>
		internal static ParametricProfile TryCreate(
			IReadOnlyList<ISegment2D> geometry)
		{
			if (!AreConstraintsMet(UProfileRounded.Constraints, geometry))
			{
				return null;
			}

			Arc2D arc0 = geometry[3] as Arc2D;
			if (arc0 == null)
			{
				return null;
			}

			LineSegment2D line4 = geometry[4] as LineSegment2D;
			if (line4 == null)
			{
				return null;
			}

			LineSegment2D line9 = geometry[9] as LineSegment2D;
			if (line9 == null)
			{
				return null;
			}

			// Width comes from the base (9), height from the left leg (0) and h_thickness from the
			// left leg's top (1). v_thickness is the gap between the midpoints of floor 4 and base
			// 9, which share an x because the floor is centred: (5, 0.5) to (5, 0) gives 0.5.
			Double radius = arc0.Radius,
				width = line9.StartPoint.DistanceTo(line9.EndPoint),
				height = geometry[0].StartPoint.DistanceTo(
					geometry[0].EndPoint),
				h_thickness = geometry[1].StartPoint.DistanceTo(
					geometry[1].EndPoint),
				v_thickness = line4.MiddlePoint.DistanceTo(
					line9.MiddlePoint);
								
			// Measured lengths are centimetres and are stored as millimetres, matching what
			// CalculateGeometry expects to read.
			UProfileRounded result = new UProfileRounded();
			result.SetValue(
				_InnerRadius,
				new Centimeter(radius).ToMillimeter());
			result.SetValue(_Width, new Centimeter(width).ToMillimeter());
			result.SetValue(_Height, new Centimeter(height).ToMillimeter());
			result.SetValue(
				_H_Thickness,
				new Centimeter(h_thickness).ToMillimeter());
			result.SetValue(
				_V_Thickness,
				new Centimeter(v_thickness).ToMillimeter());

			return result;
		}

		internal static IReadOnlyList<IGeometryConstraint> Constraints
		{
			get
			{
				return UProfileRounded._Constraints.Value;
			}
		}

		/// <summary>
		/// Lazy defers building the list until Constraints is first read, because Pattern is
		/// declared below and static initializers run in textual order. Required: segment 0
		/// vertical, a −π/2 turn from 1 to 2, equal outer legs (0, 8) and leg tops (1, 7), segments
		/// 0, 2, 6, 8 and 1, 4, 7, 9 parallel, and both arcs sweeping π/2.
		/// </summary>
		private static readonly
			Lazy<IReadOnlyList<IGeometryConstraint>> _Constraints =
				new Lazy<IReadOnlyList<IGeometryConstraint>>(() =>
					new List<IGeometryConstraint>
					{
						new SizeConstraint(Pattern.Count),
						new AxisAlignmentConstraint(
							0,
							Vector2D.YAxis),
						new SignedAngleConstraint(
							1,
							2,
							new Radian(-Math.PI / 2.0)),
						new LengthEqualityConstraint(0, 8),
						new LengthEqualityConstraint(1, 7),
						new ParallelismConstraint(0, 2),
						new ParallelismConstraint(0, 6),
						new ParallelismConstraint(0, 8),
						new ParallelismConstraint(1, 4),
						new ParallelismConstraint(1, 7),
						new ParallelismConstraint(1, 9),
						new ArcSweepConstraint(
							3,
							new Radian(Math.PI / 2.0)),
						new ArcSweepConstraint(
							5,
							new Radian(Math.PI / 2.0))
					});

		/// <summary>
		/// Segment type expected at each index, in the order CalculateGeometry emits them; its
		/// count feeds the SizeConstraint.
		/// </summary>
		internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
		{
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (Arc2D),
			typeof (LineSegment2D),
			typeof (Arc2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D)
		};
	}
}
