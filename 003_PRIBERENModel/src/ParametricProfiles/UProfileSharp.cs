/*
 * Models a U profile with square inner corners as an eight-segment closed outline, and recognises
 * that shape in existing geometry. CalculateGeometry converts the stored millimetre parameters to
 * centimetres and rebuilds the outline, bounds, insertion points and four dimensions. TryCreate
 * checks a segment list against Constraints, measures it and stores the results in millimetres.
 * The validators keep the inner floor and walls at positive length, and GetValidators picks the
 * ones a given parameter can affect.
 */
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;

namespace PRIBEREN.Model.ParametricProfiles
{
	internal class UProfileSharp :
		UProfile
	{
		internal UProfileSharp()
			:base(
				ParametricProfileSubType.Sharp)
		{ }

		/// <summary>
		/// Traces the outline from the bottom-left corner up the left leg, across its top, down the
		/// inner wall, along the floor, up the right inner wall, over the right top, down the right
		/// leg and back along the base. Width 10, height 5 and thicknesses 0.5 give x = 0, 0.5,
		/// 9.5, 10 and y = 0, 0.5, 5.
		/// </summary>
		private void CalculateGeometry(
			Double width,
			Double height,
			Double v_thickness,
			Double h_thickness)
		{
			Double x0 = 0.0, x1 = h_thickness, x2 = width - h_thickness,
				x3 = width;

			Double y0 = 0.0, y1 = v_thickness, y2 = height;

			Point2D p0 = new Point2D(x0, y0), p1 = new Point2D(x0, y2),
				p2 = new Point2D(x1, y2), p3 = new Point2D(x1, y1),
				p4 = new Point2D(x2, y1), p5 = new Point2D(x2, y2),
				p6 = new Point2D(x3, y2), p7 = new Point2D(x3, y0);

			// Order must match Pattern and the indices in Constraints and TryCreate: 0 and 6 are
			// the outer legs, 3 the inner floor, 7 the base.
			this._Geometry = new List<ISegment2D>
			{
				new LineSegment2D(p0, p1),
				new LineSegment2D(p1, p2),
				new LineSegment2D(p2, p3),
				new LineSegment2D(p3, p4),
				new LineSegment2D(p4, p5),
				new LineSegment2D(p5, p6),
				new LineSegment2D(p6, p7),
				new LineSegment2D(p7, p0)
			};

			// p0 and p6 are opposite outer corners, so this box is the full outline before the
			// dimension boxes are merged in.
			this._Bounds = new BBox2D();
			this._Bounds.Add(p0);
			this._Bounds.Add(p6);

			// Horizontal middle of the profile, 5 in the example.
			Double hp_x = width / 2.0;
			this._InsertionPoints = new Dictionary<InsertPosition, Point2D>
			{
				{
					InsertPosition.BottomLeft,
					new Point2D(x0, y0)
				},
				{ InsertPosition.TopLeft, new Point2D(x0, y2) },
				{
					InsertPosition.BottomCenter,
					new Point2D(hp_x, y0)
				},
				{ InsertPosition.TopCenter, new Point2D(hp_x, y2) },
				{
					InsertPosition.BottomRight,
					new Point2D(x3, y0)
				},
				{
					InsertPosition.TopRight,
					new Point2D(x3, y2)
				}
			};

			// Each dimension is placed against the outline-only box; the returned boxes are merged
			// into _Bounds only after all four calls.
			BBox2D wbounds = this.SetDimension(
				_Width,
				DimensionType.Horizontal,
				DimensionDirection.Down,
				p0,
				p7,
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

			// The vertical thickness is measured on the right outer edge from (x3, y1) down to p7.
			BBox2D vtbounds = this.SetDimension(
				_V_Thickness,
				DimensionType.Vertical,
				DimensionDirection.Right,
				new Point2D(x3, y1),
				p7,
				this._Bounds);

			this._Bounds.Add(wbounds);
			this._Bounds.Add(tbounds);
			this._Bounds.Add(hbounds);
			this._Bounds.Add(vtbounds);
		}

		protected override void CalculateGeometry()
		{
			// Converts millimetre parameter values to the centimetres the geometry uses; TryCreate
			// reverses this.
			this.CalculateGeometry(
				this._Parameters[_Width].Value.ToCentimeter().Value,
				this._Parameters[_Height].Value.ToCentimeter().Value,
				this._Parameters[_V_Thickness].Value.ToCentimeter().Value,
				this._Parameters[_H_Thickness].Value.ToCentimeter().Value);
		}

		/// <summary>
		/// Width &gt; 2·h_thickness leaves the floor between the inner walls with positive length
		/// (10 &gt; 1 in the example). On failure both parameters are returned; on success the
		/// array is null.
		/// </summary>
		private Boolean ValidateWidth(
			out ParametricProfileParameter[] conflictingParameters)
		{
			Boolean is_valid = this.GetValue(_Width) >
				(this.GetValue(_H_Thickness) * 2.0);

			conflictingParameters = is_valid
				? null
				: new[] { this._Parameters[_Width], this._Parameters[_H_Thickness] };

			return is_valid;
		}

		private Boolean ValidateHeight(
			out ParametricProfileParameter[] conflictingParameters)
		{
			// Height > v_thickness keeps the floor below the leg tops, so the inner walls have
			// positive length.
			Boolean is_valid = this.GetValue(_Height) >
				this.GetValue(_V_Thickness);

			conflictingParameters = is_valid
				? null
				: new[]
				{
					this._Parameters[_Height],
					this._Parameters[_V_Thickness]
				};

			return is_valid;
		}

		/// <summary>
		/// Each parameter gets the single check it appears in; an unknown name throws
		/// ArgumentException.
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
		/// Returns null if any constraint fails or if index 3 or 7 is not a line segment.
		/// </summary>
		internal static ParametricProfile TryCreate(
			IReadOnlyList<ISegment2D> geometry)
		{
			if (!AreConstraintsMet(UProfileSharp.Constraints, geometry))
			{
				return null;
			}

			LineSegment2D line3 = geometry[3] as LineSegment2D;
			if (line3 == null)
			{
				return null;
			}

			LineSegment2D line7 = geometry[7] as LineSegment2D;
			if (line7 == null)
			{
				return null;
			}

			// Width comes from the base (7) and height from the left leg (0). The length of
			// segment 1 equals the horizontal thickness. The gap between the midpoints of floor 3
			// and base 7 equals the vertical thickness: (5, 0.5) to (5, 0) gives 0.5.
			Double width = line7.StartPoint.DistanceTo(line7.EndPoint),
				height = geometry[0].StartPoint.DistanceTo(
					geometry[0].EndPoint),
				v_thickness = geometry[1].StartPoint.DistanceTo(
					geometry[1].EndPoint),
				h_thickness = line3.MiddlePoint.DistanceTo(
					line7.MiddlePoint);

			// The local v_thickness (segment 1's length) is stored as _H_Thickness and the local
			// h_thickness (floor-to-base gap) as _V_Thickness, matching how CalculateGeometry lays
			// them out; values go from centimetres to millimetres.
			UProfileSharp result = new UProfileSharp();
			result.SetValue(_Width, new Centimeter(width).ToMillimeter());
			result.SetValue(_Height, new Centimeter(height).ToMillimeter());
			result.SetValue(
				_H_Thickness,
				new Centimeter(v_thickness).ToMillimeter());
			result.SetValue(
				_V_Thickness,
				new Centimeter(h_thickness).ToMillimeter());

			return result;
		}

		internal static IReadOnlyList<IGeometryConstraint> Constraints
		{
			get
			{
				return UProfileSharp._Constraints.Value;
			}
		}

		/// <summary>
		/// Lazy delays reading Pattern.Count until Pattern, declared below, has been initialised.
		/// Required: segment 0 vertical, a −π/2 turn from 1 to 2, equal outer legs (0, 6) and tops
		/// (1, 5), and segments 0, 2, 4, 6 and 1, 3, 5, 7 parallel.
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
						new LengthEqualityConstraint(0, 6),
						new LengthEqualityConstraint(1, 5),
						new ParallelismConstraint(0, 2),
						new ParallelismConstraint(0, 4),
						new ParallelismConstraint(0, 6),
						new ParallelismConstraint(1, 3),
						new ParallelismConstraint(1, 5),
						new ParallelismConstraint(1, 7),
					});

		/// <summary>
		/// Segment type expected at each index; its count feeds the SizeConstraint.
		/// </summary>
		internal static IReadOnlyList<Type> Pattern { get; } = new List<Type>
		{
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D),
			typeof (LineSegment2D)
		};
	}
}
