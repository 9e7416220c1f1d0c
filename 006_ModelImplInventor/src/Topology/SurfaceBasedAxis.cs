/*
 * Builds an axis that starts at a given point and runs for a given length along the normal of
 * either an Inventor work plane or a face. The axis remembers that source so CreateCopy can
 * rebuild it with another length. For a face, the axis orientation comes from the face edge
 * nearest the point; for a work plane, it comes from the plane's position data. Two nested payload
 * classes turn axis parameters into bytes behind a type tag and a version number.
 */
using System;
using System.IO;
using Inventor;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor.Topology
{
	public sealed class SurfaceBasedAxis : Axis
	{
		#region internal classes

		/// <summary>
		/// The byte layout is the BinaryWriter length-prefixed type tag, an Int32 version, then X,
		/// Y and Len as doubles; InitFrom must read the fields in the same order.
		/// </summary>
		private class WorkplaneAxisData : IBinaryDataObject
		{
			static int version = 1;
			internal double X;
			internal double Y;
			internal double Len;

			#region IPriberenIM_DataProvider2

			public string TypeId
			{
				get
				{
					return "WPAD";
				}
			}

			#endregion IPriberenIM_DataProvider2

			public WorkplaneAxisData()
			{
			}

			internal WorkplaneAxisData(double x, double y, double len)
			{
				this.X = x;
				this.Y = y;
				this.Len = len;
			}

			public byte[] ToBytes()
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(ms);
				writer.Write(this.TypeId);
				writer.Write(version);
				writer.Write(this.X);
				writer.Write(this.Y);
				writer.Write(this.Len);
				return ms.ToArray();
			}

			/// <summary>
			/// Throws on empty input, on a different type tag or on a different version, so data
			/// written under another version cannot be read back.
			/// </summary>
			public void InitFrom(byte[] bytes)
			{
				if ((bytes == null) || (bytes.Length == 0))
				{
					throw new Exception("bytes == null || bytes.Length == 0");
				}
				MemoryStream ms = new MemoryStream(bytes);
				BinaryReader reader = new BinaryReader(ms);
				if (reader == null)
				{
					throw new Exception("reader is null");
				}
				if (reader.ReadString() != this.TypeId)
				{
					throw new Exception("Wrong type");
				}
				if (reader.ReadInt32() != version)
				{
					throw new Exception("Wrong version");
				}
				this.X = reader.ReadDouble();
				this.Y = reader.ReadDouble();
				this.Len = reader.ReadDouble();
			}
		}

		/// <summary>
		/// After the tag and version, the layout is IsFacePlanar as a bool, the orientation vertex
		/// as an Int32, X, Y, Z and Len as doubles, and EdgeKey as an Int32.
		/// </summary>
		private class FaceBasedAxisData : IBinaryDataObject
		{
			internal enum OrientationVertexType
			{
				Start, End
			}

			static int version = 1;

			internal OrientationVertexType OrientationVertex;
			internal bool IsFacePlanar;
			internal double X;
			internal double Y;
			internal double Z;
			internal double Len;
			internal int EdgeKey;

			#region IPriberenIM_DataProvider2

			public string TypeId
			{
				get
				{
					return "FBAD";
				}
			}

			#endregion IPriberenIM_DataProvider2

			public FaceBasedAxisData()
			{ }

			internal FaceBasedAxisData(bool isFacePlanar, OrientationVertexType Type, double x, double y, double z, double len, int edgeKey)
			{
				this.IsFacePlanar = isFacePlanar;
				this.OrientationVertex = Type;
				this.X = x;
				this.Y = y;
				this.Z = z;
				this.Len = len;
				this.EdgeKey = edgeKey;
			}

			public byte[] ToBytes()
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(ms);
				writer.Write(this.TypeId);
				writer.Write(version);
				writer.Write(this.IsFacePlanar);
				writer.Write((int)this.OrientationVertex);
				writer.Write(this.X);
				writer.Write(this.Y);
				writer.Write(this.Z);
				writer.Write(this.Len);
				writer.Write(this.EdgeKey);
				return ms.ToArray();
			}

			public void InitFrom(byte[] bytes)
			{
				if ((bytes == null) || (bytes.Length == 0))
				{
					throw new Exception("bytes == null || bytes.Length == 0");
				}
				MemoryStream ms = new MemoryStream(bytes);
				BinaryReader reader = new BinaryReader(ms);
				if (reader == null)
				{
					throw new Exception("reader is null");
				}
				if (reader.ReadString() != this.TypeId)
				{
					throw new Exception("Wrong type");
				}
				if (reader.ReadInt32() != version)
				{
					throw new Exception("Wrong version");
				}
				this.IsFacePlanar = reader.ReadBoolean();
				// The enum is cast back without a range check, so any stored integer is accepted.
				this.OrientationVertex = (OrientationVertexType)reader.ReadInt32();
				this.X = reader.ReadDouble();
				this.Y = reader.ReadDouble();
				this.Z = reader.ReadDouble();
				this.Len = reader.ReadDouble();
				this.EdgeKey = reader.ReadInt32();
			}
		}

		#endregion internal classes

		#region Fields

		/// <summary>
		/// Each constructor sets either _WorkPlane or _Face, never both, and CreateCopy uses this
		/// to choose how to rebuild.
		/// </summary>
		private WorkPlane _WorkPlane = null;
		private FaceProxy _Face = null;
		private EdgeProxy _OrientationEdge = null;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Создать ось нормальную в точке пересечения с рабочей поверхностью
		/// </summary>
		/// <param name="workPlane"></param>
		/// <param name="point"></param>
		/// <param name="len"></param>
		public SurfaceBasedAxis(WorkPlane workPlane, Point3D point, double len)
			: base(point, point.Moved(getAxisDir(workPlane, len)), getNorm(workPlane))
		{
			// The end point is the start moved along the plane normal times len. For example, len
			// 2 on a plane with normal (0,0,1), starting at (1,1,0), ends at (1,1,2).
			this._WorkPlane = workPlane;
		}
		/// <summary>
		/// Third base argument is the plane's Y axis, a direction in the plane; the end point is
		/// taken separately from Plane.Normal scaled by len.
		/// </summary>
		private static UnitVector3D getNorm(WorkPlane workPlane)
		{
			workPlane.GetPosition(out Point o, out UnitVector x, out UnitVector n);

			return GeometryFactory.Create(n);
		}

		public SurfaceBasedAxis(FaceProxy face, Point3D point, double len)
			: this(face, getClosestEdge(face, point), point, len)
		{
		}

		/// <summary>
		/// Picks the edge whose line segment lies nearest the point; with strict less-than, the
		/// first of several equally near edges is kept. Edges that do not convert to a segment are
		/// skipped, and a null or edgeless face gives null.
		/// </summary>
		private static EdgeProxy getClosestEdge(FaceProxy face, Point3D point)
		{
			if (face == null || face.Edges == null || face.Edges.Count == 0)
			{
				return null;
			}

			EdgeProxy closest = null;
			double closestDist = double.MaxValue;
			foreach (EdgeProxy edge in face.Edges)
			{
				LineSegment3D ls = GeometryFactory.Create(edge);
				if (ls != null)
				{
					double dist = ls.DistanceTo(point);
					if (dist < closestDist)
					{
						closestDist = dist;
						closest = edge;
					}
				}
			}
			// If no edge converted, this falls back to Edges[1], which is the first edge because
			// Inventor collections start at index 1.
			return closest ?? face.Edges[1] as EdgeProxy;
		}

		private static Vector3D getAxisDir(WorkPlane workPlane, double len)
		{
			return GeometryFactory.Create(workPlane.Plane.Normal).AsVector() * len;
		}

		private static Vector3D getAxisDir(FaceProxy face, Point3D point, double len)
		{
			return GeometryHelper.GetNormalAtPoint(face, point) * len;
		}

		private SurfaceBasedAxis(FaceProxy face, EdgeProxy orientationEdge, Point3D point, double len)
			: base(point, point.Moved(getAxisDir(face, point, len)), GeometryFactory.GetDirection(orientationEdge))
		{
			this._Face = face;
			this._OrientationEdge = orientationEdge;
		}

		#endregion Constructors

		/// <summary>
		/// Rebuilds from the stored source at this axis's start point. For a face, the orientation
		/// edge is chosen again as the edge nearest the start. An axis with neither source yields
		/// null.
		/// </summary>
		public Axis CreateCopy(double newLen)
		{
			if (this._WorkPlane != null)
			{
				return new SurfaceBasedAxis(this._WorkPlane, this.Start, newLen);
			}
			else if (this._Face != null)
			{
				return new SurfaceBasedAxis(this._Face, this.Start, newLen);
			}
			else
			{
				return null;
			}
		}
	}
}
