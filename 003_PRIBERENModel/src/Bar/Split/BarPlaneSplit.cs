/*
 * Stores how one bar is split by a plane: one offset-and-gap pair for each cut class, plus the
 * split position along the bar and a direction flag, and turns this to and from bytes. Create
 * finds where the plane crosses the bar axis and builds the instance from that point.
 * GetAddedData, GetDeletedData and GetChangedData compare this split with a newer one and each
 * return only the entries that differ in one way. ToBytes and InitFrom must keep the same field
 * order. InitFrom also reads the older version 1 layout, which has no gap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model.Bar.Split
{
	public class BarPlaneSplit : BarSplitData
	{
		private const int _Version = 2;

		public static BarPlaneSplit Create(BarSplitSourceID sourceId, Plane splitPlane, Axis barAxis, BarPlaneSplitParams offsetsAndGaps)
		{
			// A null point means the plane never meets the axis, so there is nothing to split and
			// the method throws.
			Point3D splitPoint = Helper.GetSplitPoint(barAxis, splitPlane);
			if (splitPoint.IsNull()) {
				throw new InvalidOperationException("no intersection between plane and axis");
			}
			// The offset is the distance from the axis start point to the crossing, converted from
			// centimetres to millimetres.
			Millimeter offset = Centimeter.ToMillimeter(barAxis.AsLineSegment().StartPoint.DistanceTo(splitPoint));
			// The flag is set when the plane normal points against the axis direction. For
			// example, direction (1,0,0) and normal (-1,0,0) give a product of -1, so it is true.
			// A plane parallel to the axis gives 0, but it would not have reached this line
			// because there is no crossing.
			bool invertOffsets = barAxis.Direction.ScalarProduct(splitPlane.Normal.AsUnitVector()) < 0d;
			return new BarPlaneSplit(sourceId, offset, invertOffsets, offsetsAndGaps);
		}

		/// <summary>
		/// This empty constructor leaves OffsetsAndGaps unset. InitFrom must run before the object
		/// is used, as BarSplitsList does when it reads a list.
		/// </summary>
		public BarPlaneSplit() { }

		public BarPlaneSplit(BarSplitSourceID sourceId, Millimeter offsetFromStart, bool invertOffsets,
			BarPlaneSplitParams offsetsAndGaps) : base(sourceId, offsetFromStart, invertOffsets)
		{
			OffsetsAndGaps = offsetsAndGaps ?? throw new ArgumentNullException();
		}

		public override string TypeId => "BPSP";

		public BarPlaneSplitParams OffsetsAndGaps { get; private set; }

		/// <summary>
		/// The count of cut-class entries, not the count of serialized fields.
		/// </summary>
		public override int DataCount => OffsetsAndGaps.Count;

		public override CutClassList GetCutClasses()
		{
			return new CutClassList(OffsetsAndGaps.Keys);
		}

		public override void Remove(CutClassData cutClass)
		{
			OffsetsAndGaps.Remove(cutClass);
		}

		/// <summary>
		/// Returns the entries that exist only in newData. The result takes newData's SourceId but
		/// keeps this instance's OffsetFromStart and InvertOffsets. If newData has no entries, the
		/// result is empty.
		/// </summary>
		public BarPlaneSplit GetAddedData(BarPlaneSplit newData)
		{
			BarPlaneSplit result = new BarPlaneSplit(newData.SourceId, OffsetFromStart, InvertOffsets,
				new BarPlaneSplitParams());
			foreach (KeyValuePair<CutClassData, OffsetAndGap> pair in newData.OffsetsAndGaps) {
				if (!OffsetsAndGaps.ContainsKey(pair.Key)) {
					result.OffsetsAndGaps.Add(pair);
				}
			}
			return result;
		}

		/// <summary>
		/// The mirror of GetAddedData: returns the entries of this split whose cut class no longer
		/// appears in newData, with their old values.
		/// </summary>
		public BarPlaneSplit GetDeletedData(BarPlaneSplit newData)
		{
			BarPlaneSplit result = new BarPlaneSplit(newData.SourceId, OffsetFromStart, InvertOffsets,
				new BarPlaneSplitParams());
			foreach (KeyValuePair<CutClassData, OffsetAndGap> pair in OffsetsAndGaps) {
				if (!newData.OffsetsAndGaps.ContainsKey(pair.Key)) {
					result.OffsetsAndGaps.Add(pair);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the entries that exist in both splits but whose offset or gap differs, comparing
		/// with OffsetAndGap.Equals. The new values from newData are the ones copied.
		/// </summary>
		public BarPlaneSplit GetChangedData(BarPlaneSplit newData)
		{
			BarPlaneSplit result = new BarPlaneSplit(newData.SourceId, OffsetFromStart, InvertOffsets,
				new BarPlaneSplitParams());
			foreach (KeyValuePair<CutClassData, OffsetAndGap> pair in newData.OffsetsAndGaps) {
				if (OffsetsAndGaps.TryGetValue(pair.Key, out OffsetAndGap value) && !pair.Value.Equals(value)) {
					result.OffsetsAndGaps.Add(pair);
				}
			}
			return result;
		}

		public override byte[] ToBytes()
		{
			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);
			// Layout: type id string, version int, 16-byte source GUID, offset double, invert
			// flag, entry count, then for each entry the cut class name, panel side int, offset
			// double and gap double.
			writer.Write(TypeId);
			writer.Write(_Version);
			writer.Write(SourceId.Value.ToByteArray());
			writer.Write(OffsetFromStart.Value);
			writer.Write(InvertOffsets);
			writer.Write(OffsetsAndGaps.Count);
			foreach (KeyValuePair<CutClassData, OffsetAndGap> pair in OffsetsAndGaps) {
				writer.Write(pair.Key.CutClass.Name);
				writer.Write((Int32)Convert(pair.Key.PanelSide));
				writer.Write(pair.Value.Offset.Value);
				writer.Write(pair.Value.Gap.Value);
			}
			return mem.ToArray();
		}

		public override void InitFrom(byte[] bytes, CutClassLib cutClassLib)
		{
			if (bytes == null || bytes.Length == 0) {
				throw new Exception("bytes == null || bytes.Length == 0");
			}
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
			if (reader.ReadString() != TypeId) {
				throw new Exception("Wrong type");
			}
			Int32 version = reader.ReadInt32();
			// Older or equal versions are accepted. Only a version newer than this code's own
			// version is rejected.
			if (version > _Version) {
				throw new Exception("Wrong version");
			}
			// Guid.ToByteArray, which ToBytes uses, always produces 16 bytes.
			byte[] guidBytes = reader.ReadBytes(16);
			SourceId = new BarSplitSourceID(new Guid(guidBytes));
			OffsetFromStart = new Millimeter(reader.ReadDouble());
			InvertOffsets = reader.ReadBoolean();
			// Version 1 data has no gap column. Every other accepted version is read with the
			// current layout.
			if (version == 1) {
				OffsetsAndGaps = ReadOffsets_v1(reader, cutClassLib);
			} else {
				OffsetsAndGaps = ReadOffsets(reader, cutClassLib);
			}
		}

		private static BarPlaneSplitParams ReadOffsets_v1(BinaryReader reader, CutClassLib cutClassLib)
		{
			Int32 count = reader.ReadInt32();
			BarPlaneSplitParams result = new BarPlaneSplitParams(count);
			for (int i = 0; i < count; i++) {
				String cutClassName = reader.ReadString();
				PanelSide panelSide = Convert((PanelSideData)reader.ReadInt32());
				CutClass cutClass = cutClassLib.Get(cutClassName);
				Millimeter offset = new Millimeter(reader.ReadDouble());
				// Version 1 had no gap, so each entry gets Millimeter.Null as its gap.
				result.Add(new CutClassData(panelSide, cutClass), new OffsetAndGap(offset, Millimeter.Null));
			}
			return result;
		}

		private static BarPlaneSplitParams ReadOffsets(BinaryReader reader, CutClassLib cutClassLib)
		{
			Int32 count = reader.ReadInt32();
			BarPlaneSplitParams result = new BarPlaneSplitParams(count);
			for (int i = 0; i < count; i++) {
				String cutClassName = reader.ReadString();
				PanelSide panelSide = Convert((PanelSideData)reader.ReadInt32());
				// The cut class is looked up by name in the supplied library, so the result
				// depends on that library's contents at read time.
				CutClass cutClass = cutClassLib.Get(cutClassName);
				Millimeter offset = new Millimeter(reader.ReadDouble());
				Millimeter gap = new Millimeter(reader.ReadDouble());
				result.Add(new CutClassData(panelSide, cutClass), new OffsetAndGap(offset, gap));
			}
			return result;
		}
	}

	/// <summary>
	/// An immutable pair of one cut-class entry's offset and gap, compared by value so that
	/// GetChangedData can find edited entries.
	/// </summary>
	public class OffsetAndGap
	{
		public OffsetAndGap(Millimeter offset, Millimeter gap)
		{
			Offset = offset;
			Gap = gap;
		}

		public Millimeter Offset { get; }

		public Millimeter Gap { get; }

		public override bool Equals(object other)
		{
			if (other == null) return false;
			if (other == this) return true;
			if (other is OffsetAndGap offsets) {
				return Offset == offsets.Offset && Gap == offsets.Gap;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Equal pairs have equal parts, so summing the two part hashes keeps GetHashCode
			// consistent with Equals.
			return Offset.GetHashCode() + Gap.GetHashCode();
		}

		public static bool operator ==(OffsetAndGap first, OffsetAndGap second)
		{
			// The null check makes two null operands compare equal, and prevents a call to Equals
			// on a null left operand.
			if (first is null) {
				return second is null;
			}
			return first.Equals(second);
		}

		public static bool operator !=(OffsetAndGap first, OffsetAndGap second)
		{
			if (first is null) {
				return !(second is null);
			}
			return !first.Equals(second);
		}
	}
}
