/*
 * Holds all splits of a bar, keyed by source id, and stores them as one byte block. For each entry
 * the block holds the id, a kind tag that says which split class to create, and that split's own
 * bytes with a length prefix. Read and Write exchange the block with the generic data store
 * through BinaryDataFactory. Write stores only when the Changed flag is set, so code that edits
 * Data must set Changed first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Libraries;

namespace PRIBEREN.Model.Bar.Split
{
	public class BarSplitsList : IBinaryDataObject<CutClassLib>
	{
		/// <summary>
		/// The numeric values, Axis=0 and Plane=1, are written into the byte data, so reordering
		/// the members would make existing data load as the wrong split kind.
		/// </summary>
		private enum SplitSourceKind { Axis, Plane }

		public IDictionary<BarSplitSourceID, BarSplitData> Data { get; } = new Dictionary<BarSplitSourceID, BarSplitData>();

		internal Boolean Changed { get; set; }

		public String TypeId => "BSPL";

		const Int32 _Version = 1;

		public void InitFrom(Byte[] bytes, CutClassLib cutClassLib)
		{
			if (bytes == null || bytes.Length == 0) {
				throw new Exception("bytes == null || bytes.Length == 0");
			}
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
			if (reader.ReadString() != TypeId) {
				throw new Exception("Wrong type");
			}
			// Unlike BarPlaneSplit, this list accepts only its exact version.
			if (reader.ReadInt32() != _Version) {
				throw new Exception("Wrong version");
			}
			Int32 count = reader.ReadInt32();
			for (int i = 0; i < count; ++i) {
				BarSplitSourceID source = new BarSplitSourceID(new Guid(reader.ReadBytes(16)));
				SplitSourceKind sourceKind = (SplitSourceKind)reader.ReadInt32();
				// The length prefix hands each split exactly its own bytes, so its reader cannot
				// run into the next entry.
				Int32 byteCount = reader.ReadInt32();
				Byte[] dataBytes = reader.ReadBytes(byteCount);
				BarSplitData data;
				switch (sourceKind) {
					case SplitSourceKind.Axis:
						data = new BarAxisSplit();
						data.InitFrom(dataBytes, cutClassLib);
						break;
					case SplitSourceKind.Plane:
						data = new BarPlaneSplit();
						data.InitFrom(dataBytes, cutClassLib);
						break;
					default: throw new NotImplementedException($"{nameof(InitFrom)} not implemented for {nameof(SplitSourceKind)}.{sourceKind}");
				}
				// Entries are added to the existing contents of Data. A source id that is already
				// present makes Dictionary.Add throw.
				Data.Add(source, data);
			}
		}

		public Byte[] ToBytes()
		{
			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);
			writer.Write(TypeId);
			writer.Write(_Version);

			writer.Write(Data.Count);
			foreach (KeyValuePair<BarSplitSourceID, BarSplitData> pair in Data) {
				writer.Write(pair.Key.Value.ToByteArray());
				Byte[] dataBytes;
				// The kind tag written here must match the tag that InitFrom's switch expects for
				// the same class.
				switch (pair.Value) {
					case BarPlaneSplit planeSplit:
						writer.Write((Int32)SplitSourceKind.Plane);
						dataBytes = planeSplit.ToBytes();
						break;
					case BarAxisSplit axisSplit:
						writer.Write((Int32)SplitSourceKind.Axis);
						dataBytes = axisSplit.ToBytes();
						break;
					default: throw new NotImplementedException($"{nameof(ToBytes)} not implemented for type {pair.Value.GetType()}");
				}
				writer.Write(dataBytes.Length);
				writer.Write(dataBytes);
			}
			return mem.ToArray();
		}

		internal static BarSplitsList Read(IGenData gen, String name, CutClassLib lib)
		{
			return BinaryDataFactory.ReadObject<BarSplitsList, CutClassLib>(gen, name, lib);
		}

		internal void Write(IGenData gen, String name)
		{
			if (Changed) {
				BinaryDataFactory.WriteObject(gen, name, this);
				// Clearing the flag after writing means an unedited list is not written again.
				Changed = false;
			}
		}
	}
}
