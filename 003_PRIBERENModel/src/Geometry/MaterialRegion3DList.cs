/*
 * Groups segments into connected regions in two stages. First, each segment joins the first
 * existing region it touches, or starts a new one. Then passes repeat that take each region off
 * the front, merge it into any other region that accepts it, or move it to the back. Passes stop
 * after one completes with no merge, so regions bridged only by later segments still fuse.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
	public class MaterialRegion3DList : IEnumerable<MaterialRegion3D>
	{
		readonly IList<MaterialRegion3D> _Regions = new List<MaterialRegion3D>();

		internal MaterialRegion3DList(IReadOnlyCollection<ISegment3D> segments)
		{
			foreach (var segment in segments)
			{
				var region = new MaterialRegion3D(segment);
				foreach (var existingRegion in _Regions)
				{
					if (existingRegion.Append(region))
					{
						region = null;
						break;
					}
				}
				if (region != null)
				{
					_Regions.Add(region);
				}
			}
			var merged = true;
			while (merged)
			{
				merged = false;
				var n = _Regions.Count;
				// n is fixed at the start of each pass, so every region present then is tried
				// exactly once.
				for (var j = 0; j < n; ++j)
				{
					var region0 = _Regions.First();
					_Regions.RemoveAt(0);
					var skip = false;
					foreach (var region in _Regions)
					{
						skip = region.Append(region0);
						if (skip)
							break;
					}
					if (skip)
					{
						merged = true;
						continue;
					}
					_Regions.Add(region0);
				}
			}
		}

		public IEnumerator<MaterialRegion3D> GetEnumerator()
		{
			return _Regions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _Regions.GetEnumerator();
		}
	}
}
