/*
 * Stores how a bar is placed relative to glass: an alignment, a planar and a normal offset, a
 * rotation and a rotation alignment. ToBytes writes the tag "BTRP", the format version, then the
 * alignment, the offsets and the rotation, and InitFrom reads them back in that same order. Read
 * and the Write extension store that blob under a name in an IGenData through BinaryDataFactory.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;

using System;
using System.IO;

namespace PRIBEREN.Model.Bar
{
	public class BarTransformationParameters : IBinaryDataObject
	{
		/// <summary>
		/// Private mirror of GlassAlignment used only for the stored integer, so the blob holds
		/// these ordinals (NONE 0, LEFT 1, RIGHT 2, BOTH 3); both Convert methods throw
		/// NotImplementedException for any other value.
		/// </summary>
		enum GlassAlignmentData
		{
			NONE,
			LEFT,
			RIGHT,
			BOTH,
		}
		/// <summary>
		/// Format version stamped by ToBytes; InitFrom accepts this version or any lower one and
		/// throws for a higher one.
		/// </summary>
		private static readonly int _Version = 2;

		public BarTransformationParameters()
		{ }

		public BarTransformationParameters(GlassAlignment alignment, Millimeter planarOffset,
											Millimeter normalOffset, Radian rotation,
											BarRotationAlignment rotationAlignment)
		{
			Alignment = alignment;
			PlanarOffset = planarOffset;
			NormalOffset = normalOffset;
			Rotation = rotation;
			RotationAlignment = rotationAlignment;
		}

		public GlassAlignment Alignment
		{
			get;
			private set;
		}

		public Millimeter PlanarOffset
		{
			get;
			private set;
		}

		public Millimeter NormalOffset
		{
			get;
			private set;
		}

		public Radian Rotation
		{
			get;
			private set;
		}

		public BarRotationAlignment RotationAlignment
		{
			get;
			private set;
		}

		public string TypeId
		{
			get
			{
				return "BTRP";
			}
		}

		public void InitFrom(byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0)
			{
				throw new Exception("bytes == null || bytes.Length == 0");
			}


			BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
			if (reader == null)
			{
				throw new Exception("reader is null");
			}

			// The tag is a length-prefixed string as BinaryWriter writes it, so a blob from
			// another IBinaryDataObject type fails here before any field is read.
			if (reader.ReadString() != TypeId)
			{
				throw new Exception("Wrong type");
			}
			int version = reader.ReadInt32();
			if (version > _Version)
			{
				throw new Exception("Wrong version");
			}
			Alignment = Convert((GlassAlignmentData)reader.ReadInt32());
			PlanarOffset = new Millimeter(reader.ReadDouble());
			NormalOffset = new Millimeter(reader.ReadDouble());
			Rotation = new Radian(reader.ReadDouble());
			// In blobs older than version 2, LEFT or RIGHT alignment has its stored rotation
			// discarded and replaced by zero; NONE and BOTH keep the value read.
			if (version < 2)
			{
				if (Alignment == GlassAlignment.LEFT || Alignment == GlassAlignment.RIGHT)
				{
					Rotation = Radian.R0; // no rotation
				}
			}
		}

		public byte[] ToBytes()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write(TypeId);
			writer.Write(_Version);

			// Field order must stay in step with InitFrom: an int alignment, then three doubles.
			writer.Write((int)Convert(Alignment));
			writer.Write(PlanarOffset.Value);
			writer.Write(NormalOffset.Value);
			writer.Write(Rotation.Value);

			return stream.ToArray();
		}

		GlassAlignmentData Convert(GlassAlignment value)
		{
			switch (value)
			{
				case GlassAlignment.NONE:
					return GlassAlignmentData.NONE;
				case GlassAlignment.LEFT:
					return GlassAlignmentData.LEFT;
				case GlassAlignment.RIGHT:
					return GlassAlignmentData.RIGHT;
				case GlassAlignment.BOTH:
					return GlassAlignmentData.BOTH;
				default:
					throw new NotImplementedException(string.Format("no mapping for {0}.{1}", "GlassAlignment", value));
			}
		}

		GlassAlignment Convert(GlassAlignmentData value)
		{
			switch (value)
			{
				case GlassAlignmentData.NONE:
					return GlassAlignment.NONE;
				case GlassAlignmentData.LEFT:
					return GlassAlignment.LEFT;
				case GlassAlignmentData.RIGHT:
					return GlassAlignment.RIGHT;
				case GlassAlignmentData.BOTH:
					return GlassAlignment.BOTH;
				default:
					throw new NotImplementedException(string.Format("no mapping for {0}.{1}", "GlassAlignmentData", value));
			}
		}

		internal static BarTransformationParameters Read(IGenData gen, string name)
		{
			return BinaryDataFactory.ReadObject<BarTransformationParameters>(gen, name);
		}
	}

  internal static class BarTransformationParametersExtentions
	{
		/// <summary>
		/// A null value clears the named entry instead of writing a blob.
		/// </summary>
		internal static void Write(this BarTransformationParameters value, IGenData gen, string name)
		{
			if (value == null)
			{
				gen.Clear(name);
				return;
			}
			BinaryDataFactory.WriteObject(gen, name, value);
		}
	}
}
