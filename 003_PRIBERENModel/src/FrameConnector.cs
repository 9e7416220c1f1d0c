/*
 * Serializable record of how an element is tied to a facade frame: frame surface ids, base bar id
 * with its end flag, frame axis id with its end flag, and a map from element bars to facade axes.
 * ToBytes writes the type tag, the version and the fields in a fixed order, and InitFrom reads
 * them back in that same order, so the two must change together.
 */
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIBEREN.Model.Data;

namespace PRIBEREN.Model
{
	public class FrameConnector : IBinaryDataObject
	{
		/// <summary>
		/// Lets the record be created empty and then filled by InitFrom.
		/// </summary>
		public FrameConnector()
		{
		}

		public FrameConnector(List<SurfaceID> frameSurfaceIds, BarID barId, bool barStartOrEnd, AxisID frameAxisId, bool frameAxisStartOrEnd, Dictionary<BarID, AxisID> frameConnectors)
		{
			FrameSurfaceIds = frameSurfaceIds;
			BaseBarId = barId;
			BarStartOrEnd = barStartOrEnd;
			FrameAxisId = frameAxisId;
			FrameAxisStartOrEnd = frameAxisStartOrEnd;
			// Only the bar-to-axis map is null-checked.
			FrameConnectors = frameConnectors ?? throw new ArgumentNullException("frameConnectors");
		}

		public BarID BaseBarId { get; private set; }

		public bool BarStartOrEnd { get; private set; }

		public AxisID FrameAxisId { get; private set; }

		public bool FrameAxisStartOrEnd { get; private set; }

		public List<SurfaceID> FrameSurfaceIds { get; private set; }

		public Dictionary<BarID, AxisID> FrameConnectors { get; private set; }

		public string TypeId => "FCON";

		/// <summary>
		/// Format version written by ToBytes; InitFrom also accepts any lower version.
		/// </summary>
		const int _Version = 2;

		public void InitFrom(byte[] bytes)
		{
			// Null or empty input, a foreign type tag or a version above the current one throws.
			if (bytes == null || bytes.Length == 0)
			{
				throw new Exception("bytes == null || bytes.Length == 0");
			}

			var reader = new BinaryReader(new MemoryStream(bytes));
			if (reader == null)
			{
				throw new Exception("reader is null");
			}

			var id = reader.ReadString();
			if (id != TypeId)
			{
				throw new Exception("Wrong type");
			}

			var version = reader.ReadInt32();
			if (version > _Version)
			{
				throw new Exception("Wrong version");
			}

			// Version 0 stored no surface ids, version 1 exactly one, and version 2 a count
			// followed by that many ids; every later field has the same layout in all versions.
			FrameSurfaceIds = new List<SurfaceID>();
			if (version == 0)
			{
				// No frame plane ID
			}
			else if (version == 1)
			{
				FrameSurfaceIds = new List<SurfaceID>()
				{
					BinaryDataFactory.ReadSurfaceID(reader),
				};
			}
			else
			{
				var numFrameSurfaces = reader.ReadInt32();
				for (var i = 0; i < numFrameSurfaces; i++)
				{
					FrameSurfaceIds.Add(BinaryDataFactory.ReadSurfaceID(reader));
				}
			}

			BaseBarId = BinaryDataFactory.ReadBarID(reader);
			BarStartOrEnd = reader.ReadBoolean();
			FrameAxisId = BinaryDataFactory.ReadAxisID(reader);
			FrameAxisStartOrEnd = reader.ReadBoolean();
			// Duplicate bar ids in the stored pairs make Dictionary.Add throw.
			FrameConnectors = new Dictionary<BarID, AxisID>();
			var count = reader.ReadInt32();
			for (var i = 0; i < count; ++i)
			{
				var barId = BinaryDataFactory.ReadBarID(reader);
				var axisId = BinaryDataFactory.ReadAxisID(reader);
				FrameConnectors.Add(barId, axisId);
			}
		}

		public byte[] ToBytes()
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);

			writer.Write(TypeId);
			writer.Write(_Version);

			// Always written in the version 2 layout with the count first, so data read in an
			// older layout is written back in this one.
			writer.Write(FrameSurfaceIds.Count);
			foreach (var frameSurfaceId in FrameSurfaceIds)
			{
				BinaryDataFactory.Write(writer, frameSurfaceId);
			}

			BinaryDataFactory.Write(writer, BaseBarId);
			writer.Write(BarStartOrEnd);
			BinaryDataFactory.Write(writer, FrameAxisId);
			writer.Write(FrameAxisStartOrEnd);
			writer.Write(FrameConnectors.Count);
			foreach (var entry in FrameConnectors)
			{
				BinaryDataFactory.Write(writer, entry.Key);
				BinaryDataFactory.Write(writer, entry.Value);
			}

			return stream.ToArray();
		}
	}
}
