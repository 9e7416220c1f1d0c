/*
 * Keeps a list of material profiles with a deep copy and a transformed copy that leaves the
 * originals unchanged. It also offers a combined bounding box, region checks over all profiles,
 * and a total segment count.
 */
using System.Collections.Generic;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
	public class MaterialProfiles : List<MaterialProfile>
	{
		public MaterialProfiles()
		{
		}

		public MaterialProfiles Copy()
		{
			var result = new MaterialProfiles();
			foreach (var profile in this)
			{
				result.Add(profile.Copy());
			}
			return result;
		}

		public MaterialProfiles GetTransformed(Matrix2D mtx)
		{
			var result = this.Copy();
			foreach (var profile in result)
			{
				profile.Transform(mtx);
			}
			return result;
		}

		/// <summary>
		/// Extends an empty box with every profile.
		/// </summary>
		public BBox2D GetBBox() => this.ExtendBBox(new BBox2D());

		/// <summary>
		/// True as soon as any profile is not IsValid, including a profile with no regions.
		/// </summary>
		public bool HasInvalidRegion()
		{
			foreach (var profile in this)
			{
				if (!profile.IsValid)
					return true;
			}
			return false;
		}
		public bool HasMultipleRegions()
		{
			foreach (var profile in this)
			{
				if (profile.Regions.Count > 1)
				{
					return true;
				}
			}
			return false;
		}

		public int GetAllSegmentsCount()
		{
			var result = 0;
			foreach (var profile in this)
			{
				result += profile.Segments.Count;
			}
			return result;
		}
	}
}
