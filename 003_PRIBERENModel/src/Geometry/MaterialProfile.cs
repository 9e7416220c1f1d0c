/*
 * Holds a 2D profile made of line segments and arcs, with an optional material, serialized as a
 * data contract. The segment collection cannot be resized, but Move and Transform change the
 * segments themselves in place. Regions are built from the segments on first access and then kept.
 * After deserialization the material is swapped for the library instance with the same internal
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Helpers;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Geometry
{
	[DataContract(Namespace = "")]
	[KnownType(typeof(LineSegment2D))]
	[KnownType(typeof(Arc2D))]
	public class MaterialProfile : IEquatable<MaterialProfile>, IBounded2D
	{
		static readonly uint _CurrentDataVersion = 2;

		[DataMember]
		ReadOnlyCollection<ISegment2D> _Segments;
		[DataMember]
		Material _Material;

		/// <summary>
		/// Data contract deserialization does not run field initializers, so a loaded value comes
		/// from the stored data, or is 0 if the member is absent.
		/// </summary>
		[DataMember]
		uint _DataVersion = _CurrentDataVersion;

		/// <summary>
		/// This field is not a data member, so it is null after deserialization and is rebuilt
		/// lazily.
		/// </summary>
		MaterialRegions _Regions;

		public MaterialProfile(IEnumerable<ISegment2D> segments, Material material = null)
		{
			// A null sequence yields an empty profile; the input is copied into a new list.
			var list = segments?.ToList() ?? new List<ISegment2D>();
			_Segments = new ReadOnlyCollection<ISegment2D>(list);
			_Material = material;
		}

		/// <summary>
		/// Profiles are equal when their materials are equal, their segment sequences are equal by
		/// each segment's Equals, and their regions match under MaterialRegionComparer.
		/// </summary>
		public bool Equals(MaterialProfile that)
		{
			if (that == null)
				return false;
			if (ReferenceEquals(this, that))
				return true;
			if (!Equals(_Material, that._Material))
				return false;
			if (!ReferenceEquals(_Segments, that._Segments))
			{
				if (_Segments == null)
					return false;
				if (that._Segments == null)
					return false;
				if (!_Segments.SequenceEqual(that._Segments))
					return false;
			}
			return Regions.SequenceEqual(that.Regions, new MaterialRegionComparer());
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as MaterialProfile);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public MaterialRegions Regions
		{
			get
			{
				if (_Regions == null)
				{
					_Regions = new MaterialRegions(_Segments);
				}
				return _Regions;
			}
		}

		public bool IsValid
		{
			get
			{
				var regions = Regions;
				// A profile with no regions, such as an empty one, is invalid; otherwise every
				// region must be Valid.
				if (regions.Count() == 0)
					return false;
				foreach (var r in regions)
				{
					if (!r.Valid)
						return false;
				}
				return true;
			}
		}

		public IReadOnlyCollection<ISegment2D> Segments => _Segments;

		public Material Material
		{
			get => _Material;
			set => _Material = value;
		}

		public void Move(Vector2D dir)
		{
			if (_Segments != null)
			{
				foreach (var segment in _Segments)
				{
					segment.Move(dir);
				}
			}
		}

		public void Transform(Matrix2D matrix)
		{
			if (_Segments != null)
			{
				foreach (var segment in _Segments)
				{
					segment.Transform(matrix);
				}
			}
		}

		public MaterialProfile Copy()
		{
			// The segments are copied, but the Material instance is shared with the original.
			return new MaterialProfile(Segments.Select(segment => segment.Copy()).ToList(), _Material);
		}

		public BBox2D ExtendBBox(BBox2D bbox)
		{
			return _Segments.ExtendBBox(bbox);
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			if (_Material != null)
			{
				// A null material stays null.
				_Material = MaterialLib.Find(_Material.InternalName);
			}
		}
	}
}
