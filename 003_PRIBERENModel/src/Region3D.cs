using System;
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
	#region Region3D

	/// <summary>
	/// Ein Liste von Segment3D-Instanzen(sollten zusammengehörig sein)
	/// </summary>
	public class Region3D : List<ISegment3D>
	{
		/// <summary>
		/// Falls vorhanden liefert diese Funktion das darauffolgende Segment3D zurück
		/// </summary>
		/// <param name="segment"></param>
		/// <returns></returns>
		public ISegment3D GetNext(ISegment3D segment)
		{
			// Wraps around: the first segment follows the last. Last() throws on an empty region,
			// and the comparison is by reference.
			if (this.Last() == segment)
				return this.First();
			bool prevFound = false;
			foreach (var seg in this)
			{
				if (prevFound)
					return seg;
				if (seg == segment)
					prevFound = true;
			}
			return null;
		}
		/// <summary>
		/// Falls vorhanden liefert diese Funktion das vorherige Segment3D zurück
		/// </summary>
		/// <param name="segment"></param>
		/// <returns></returns>
		public ISegment3D GetPrev(ISegment3D segment)
		{
			// Wraps around backwards; First() throws when empty. The reverse walks a copy so the
			// list itself stays untouched.
			if (this.First() == segment)
				return this.Last();
			var prevFound = false;
			var l = new List<ISegment3D>(this);
			l.Reverse();
			foreach (var seg in l)
			{
				if (prevFound)
					return seg;
				if (seg == segment)
					prevFound = true;
			}
			return null;
		}

		/// <summary>
		/// Gibt einen für diese Region eindeutigen String für die Vertizes zurück. Vorsicht: Start- und Endpunkt des Polylines können in der Geometrie vertauscht werden.
		/// </summary>
		/// <returns></returns>
		public string GetVertexKey()
		{
			// Depends on the order of segments and on StartPoint.ToString; the same outline
			// traversed from another start gives a different key.
			string key = "SPK;";
			foreach (var polyLine in this)
				key += polyLine.StartPoint + ";";
			return key;
		}

		/// <summary>
		/// Gibt einen kopierten Instance von Region3D
		/// </summary>
		/// <returns></returns>
		public Region3D Copy()
		{
			Region3D region = new Region3D();
			foreach (ISegment3D segment in this)
			{
				// A deep copy: each segment is copied as well, so editing the copy leaves this
				// region alone.
				region.Add(segment.Copy());
			}
			return region;
		}

	}
	#endregion

	#region SurfaceList
	public class SurfaceList : List<ISurface>, ISurfaces
	{
		private readonly UnitVector3D _FirstNormal;
		/// <summary>Konstruktor</summary>
		public SurfaceList(UnitVector3D firstNormal)
		{
			_FirstNormal = firstNormal;
		}
		public UnitVector3D FirstNormal => _FirstNormal;
	}
	#endregion
}
