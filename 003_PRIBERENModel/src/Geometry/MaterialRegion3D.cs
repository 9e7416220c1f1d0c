/*
 * Grows a chain of 3D segments by joining regions that share an end point within 1e-5, flipping a
 * joined region when needed. Start and end points are refreshed after each join. A region becomes
 * Valid when its ends meet within the stricter 1e-6.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
	public class MaterialRegion3D : IEnumerable<ISegment3D>
	{
		const double epsilon = 0.00001; // .01 mm

		IList<ISegment3D> _Chain = new List<ISegment3D>();

		public Point3D StartPoint { get; private set; }
		public Point3D EndPoint { get; private set; }

		/// <summary>
		/// Set only in Append, so a single-segment region starts as not Valid.
		/// </summary>
		public bool Valid { get; private set; }

		internal MaterialRegion3D(ISegment3D segment)
		{
			_Chain.Add(segment);
			StartPoint = segment.StartPoint;
			EndPoint = segment.EndPoint;
		}

		public IEnumerator<ISegment3D> GetEnumerator()
		{
			return _Chain.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _Chain.GetEnumerator();
		}

		/// <summary>
		/// Returns false when no end points touch. Otherwise it reverses the argument region in
		/// place if it meets this one start-to-start or end-to-end. Example: A→B plus C→B flips the
		/// second to B→C and appends it; A→B→C plus C→A then closes at A and becomes Valid.
		/// </summary>
		internal bool Append(MaterialRegion3D region)
		{
			if (!IsNeighbour(region))
			{
				return false;
			}

			if (StartPoint.Equals(region.StartPoint, epsilon) || EndPoint.Equals(region.EndPoint, epsilon))
			{
				region.SwapDirection();
			}
			if (EndPoint.Equals(region.StartPoint, epsilon))  // 2 regions share an end point: (C1)-->(C2-->)
			{
				foreach (var segment in region._Chain)
					_Chain.Add(segment);
			}
			else if (StartPoint.Equals(region.EndPoint, epsilon))  // 2 regions share an end point: (->C1)-->(C2)
			{
				// Inserting the reversed chain at index 0 one segment at a time leaves it in its
				// own order ahead of this chain.
				foreach (var segment in region._Chain.Reverse())
					_Chain.Insert(0, segment);
			}
			StartPoint = _Chain.First().StartPoint;
			EndPoint = _Chain.Last().EndPoint;
			UpdateValidityState();
			return true;
		}

		bool IsNeighbour(MaterialRegion3D other)
		{
			if (StartPoint.Equals(other.StartPoint, epsilon))
				return true;

			if (StartPoint.Equals(other.EndPoint, epsilon))
				return true;

			if (EndPoint.Equals(other.StartPoint, epsilon))
				return true;

			if (EndPoint.Equals(other.EndPoint, epsilon))
				return true;

			return false;
		}

		public void SwapDirection()
		{
			foreach (var segment in _Chain)
			{
				segment.SwapDirection();
			}
			if (_Chain.Count > 1)
			{
				_Chain = _Chain.Reverse().ToList();
			}
			StartPoint = _Chain.First().StartPoint;
			EndPoint = _Chain.Last().EndPoint;
		}

		private void UpdateValidityState()
		{
			Valid = StartPoint.Equals(EndPoint, 0.000001);
		}
	}
}
