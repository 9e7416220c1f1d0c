/*
 * Builds closed chains of 3D line segments, either by ordering and re-orienting a loose set of
 * segments end to end, or by joining a point list in order and closing back to the first point.
 * Points lying within a tolerance of the line through their two neighbours are dropped on the way.
 * The segment list is private and is set only through the factory methods, Copy and Transformed.
 * SetOrientation projects the loop onto the plane of a normal through CheckOrientation, and
 * reverses the loop with SwapDirection when the computed winding differs from the required one.
 * Equality can be tested index by index, or geometrically from a matching start segment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
	public class Loop3D : IReadOnlyList<LineSegment3D>
	{
		#region static factory methods 

		/// <summary>
		/// Works on copies of the input segments and seeds the chain with the last one. It
		/// repeatedly takes the first remaining segment that touches the chain's end, reversing it
		/// if it touches by its end. It returns null when no segment continues the chain or the
		/// ends don't meet. Example: c→a, a→b, c→b gives c→a, then a→b, then c→b reversed to b→c,
		/// which closes at c.
		/// </summary>
		public static Loop3D Create(IEnumerable<LineSegment3D> segments, double tolerance = 1e-6)
		{
			var toProcess = segments.Select(seg => seg.Copy() as LineSegment3D).ToList();
			var processed = new List<LineSegment3D> {toProcess.Last()};
			toProcess.Remove(toProcess.Last());
			while (toProcess.Count > 0)
			{
				LineSegment3D nextSeg = null;
				foreach (var seg in toProcess)
				{
					var lastSeg = processed.Last();
					if (lastSeg.EndPoint.Equals(seg.StartPoint, tolerance))
					{
						nextSeg = seg;
						break;
					}
					if (lastSeg.EndPoint.Equals(seg.EndPoint, tolerance))
					{
						seg.SwapDirection();
						nextSeg = seg;
						break;
					}
				}
				if (nextSeg == null)
					return null;
				processed.Add(nextSeg);
				toProcess.Remove(nextSeg);
			}
			// This closure test uses the same tolerance as the chaining, so a loop whose ends
			// meet within tolerance is accepted.
			if (!processed.First().StartPoint.Equals(processed.Last().EndPoint, tolerance))
			{
				return null;
			}

			// When no collinear point is removed, the chained segments are kept as they are.
			// Otherwise the loop is rebuilt from the reduced start points, which runs the
			// collinear pass again.
			var points = processed.Select(s => s.StartPoint).ToList();
			var countBeforeRemoveCollinear = points.Count;
			RemoveCollinear(points,tolerance);
			var countAfterRemoveCollinear = points.Count;
			if (countBeforeRemoveCollinear == countAfterRemoveCollinear)
			{
				return new Loop3D{_Segments = processed};
			}

			return Create(points,tolerance,Orientation.Undefined);
		}

		/// <summary>
		/// Removes collinear points from the caller's list in place, then requires at least three
		/// points to remain.
		/// </summary>
		public static Loop3D Create(List<Point3D> points, double collinearTolerance, Orientation orientation = Orientation.Undefined)
		{
			if (points == null)
			{
				throw new ArgumentNullException("invalid loop geometry");
			}
			RemoveCollinear(points,collinearTolerance);
			if (points.Count < 3)
			{
				throw new ArgumentException("invalid loop geometry");
			}
			return Create(points, orientation);
		}

		/// <summary>
		/// Does no validation. Segment i joins point i to point i+1, and a last segment joins the
		/// final point back to point 0, so three points give three segments.
		/// </summary>
		public static Loop3D Create(List<Point3D> points, Orientation orientation)
		{
			var result = new Loop3D();
			result.Orientation = orientation;
			for (int i = 0; i < points.Count - 1; ++i)
			{
				result._Segments.Add(new LineSegment3D(points[i],points[i + 1]));
			}
			result._Segments.Add(new LineSegment3D(points[points.Count - 1],points[0]));
			return result;
		}

		#endregion
		#region constructors 

		private List<LineSegment3D> _Segments = new List<LineSegment3D>();

		private Loop3D()
		{
		}

		#endregion

		#region interface

		public Loop3D Copy()
		{
			var segments = _Segments.Select(seg => seg.Copy() as LineSegment3D).ToList();
			return new Loop3D{_Segments = segments,Orientation = this.Orientation};
		}

		public Loop3D Transformed(Matrix3D mtx)
		{
			return new Loop3D{_Segments = _Segments.Select(s => s.Transformed(mtx)).ToList(), Orientation = this.Orientation};
		}

		/// <summary>
		/// Reports the first loop segment that is parallel to lSegment within tol and overlaps it
		/// as BOTTOM, and an antiparallel overlapping one as TOP. While the orientation is
		/// Undefined it reports NONE but still returns true.
		/// </summary>
		public bool IsNeighbour(LineSegment3D lSegment, out GlassAlignment side, double tol)
		{
			foreach (var segment in _Segments)
			{
				var lseg = segment ;
				if (lseg == null)
				{
					throw new System.NotImplementedException("segment type not supported yet");	
				}
				Vector3D dir = lseg.Direction;
				if (dir.Equals(lSegment.Direction,tol))
				{
					if (!lseg.OverlapWith(lSegment,tol))
						continue;
					side = Orientation == Orientation.Undefined ? GlassAlignment.NONE : GlassAlignment.BOTTOM;
					return true;
				}
				dir = lseg.Direction;
				dir = dir.Negated();
				if (dir.Equals(lSegment.Direction,tol) && lseg.OverlapWith(lSegment,tol))
				{
					side = Orientation == Orientation.Undefined ? GlassAlignment.NONE : GlassAlignment.TOP;
					return true;
				}
			}
			side = GlassAlignment.NONE;
			return false;
		}

		public Orientation Orientation { get; private set; }

		/// <summary>
		/// The winding is measured before any flip, so the loop is reversed only when the current
		/// winding differs; the stored Orientation then takes the required value.
		/// </summary>
		public void SetOrientation(Orientation requiredOrientation, UnitVector3D normal)
		{
			var flip = CheckOrientation(normal) != requiredOrientation;
			if (flip)
			{
				SwapDirection();
			}
			Orientation = requiredOrientation;
		}

		public Orientation CheckOrientation(UnitVector3D normal)
		{
			var p = ToPolygon2D(normal);
			// A polygon for which HasValidOrientation is true is reported as Clockwise, and
			// otherwise as CounterClockwise.
			return p.HasValidOrientation() ? Orientation.Clockwise : Orientation.CounterClockwise;
		}

		private IEnumerable<Point3D> GetStartPoints()
		{
			return _Segments.Select(s => s.StartPoint);
		}

		/// <summary>
		/// Reversing both the list order and every segment keeps each segment's end on the next
		/// segment's start. The segments are changed in place.
		/// </summary>
		public void SwapDirection()
		{
			_Segments.Reverse();
			foreach (var lSegment in _Segments)
			{
				lSegment.SwapDirection();
			}
		}

		public Polygon3D ToPolygon()
		{
			return new Polygon3D(GetStartPoints().ToArray());
		}


		/// <summary>
		/// Builds a frame at the first start point: nx is the first direction crossed with the
		/// normal, and ny is nx crossed with the normal. ny, nx and the normal are passed as the
		/// three axes.
		/// </summary>
		public Polygon2D ToPolygon2D(UnitVector3D normal)
		{
			var nVector = normal;
			var nx = _Segments.First().Direction.VectorProduct(nVector);
			var ny = nx.VectorProduct(nVector);
			var to = Matrix3D.ToCoordinateSystem(_Segments.First().StartPoint,ny.AsVector(),nx.AsVector(),nVector.AsVector());
			return To2DPolygon(ToPolygon(),to);
		}

		#endregion

		#region utilities
		public static Polygon2D To2DPolygon(Polygon3D poly, Matrix3D to)
		{
			return new Polygon2D(poly.GetPoints().Select(p => (Point2D)p.Transformed(to)).ToArray());
		}

		/// <summary>
		/// Walks backwards so that a removal never shifts an index still to be visited. Neighbours
		/// wrap around cyclically and are read from the already reduced list. Example:
		/// (0,0,0),(1,0,0),(2,0,0),(2,1,0) at zero tolerance loses only (1,0,0).
		/// </summary>
		private static void RemoveCollinear(List<Point3D> points, double collinearTolerance)
		{
			if (points.Count < 3)
			{
				return;
			}
			for (int i = points.Count - 1; i >= 0; --i)
			{
				var p0 = points[(i-1+points.Count)%points.Count];
				var p = points[i];
				var p1 = points[(i+1)%points.Count];
				var line = new Line3D(p0,p1);
				if (line.DistanceTo(p) <= collinearTolerance)
				{
					points.RemoveAt(i);
				}
			}
		}
		#endregion
		#region IList implementation

		public int Count => ((IReadOnlyCollection<LineSegment3D>)this._Segments).Count;

		public LineSegment3D this[int index] => ((IReadOnlyList<LineSegment3D>)this._Segments)[index];

		public IEnumerator<LineSegment3D> GetEnumerator()
		{
			return _Segments.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _Segments.GetEnumerator();
		}

		/// <summary>
		/// Compares segments at equal indices only, so the same loop started at a different segment
		/// is unequal; see IsGeometricallyEqual.
		/// </summary>
		public bool Equals(Loop3D other, double pointTolerance)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (Count != other.Count) return false;
			var n = Count;
			for (int i = 0; i < n; ++i)
			{
				if (!this[i].Equals(other[i],pointTolerance))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// otherStartPos is the first index of other whose segment equals this loop's first
		/// segment, or -1. The sequences are then compared with SegmentComparer after other is
		/// passed through ShiftBy with that index.
		/// </summary>
		public bool IsGeometricallyEqual(Loop3D other, double tolerance, out int otherStartPos)
		{
			var firstSegment = this[0];
			var otherList = other.ToList();
			otherStartPos = otherList.FindIndex(s => s.Equals(firstSegment,tolerance));
			if (otherStartPos == -1)
			{
				return false;
			}
			return this.SequenceEqual(other.ShiftBy(otherStartPos),new SegmentComparer(tolerance));
		}

		#endregion
	}
}
