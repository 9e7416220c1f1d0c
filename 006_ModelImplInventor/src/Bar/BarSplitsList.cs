/*
 * Reads and writes a dictionary of bar split entries, keyed by split source ID, as one versioned
 * binary blob. ToBytes writes a type tag, a version number and an entry count. For each entry it
 * then writes the 16-byte ID, a kind code, a length prefix and the entry's own bytes. InitFrom
 * reads the same layout back and builds a plane or axis split for each entry. It adds the entries
 * to Data without clearing it first.
 */
using System;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.Model.Libraries;
using System.Collections.Generic;
using System.IO;

namespace Model.Impl.Inventor.Bar
{
    /// <summary>
    /// for storing the split planes and axes of a bar
    /// </summary>
    internal class BarSplitsList : IBinaryDataObject<CutClassLib>
    {
        public BarSplitsList()
        {

        }
        /// <summary>
        /// Written right after the type tag and checked on load, so a blob carrying any other
        /// version number is refused.
        /// </summary>
        const int _Version = 1;

        public string TypeId { get => "BSPL"; }

        /// <summary>
        /// so we can save data clean
        /// </summary>
        private enum SplitSourceKind : int
        {
            /// <summary>
            /// These numbers are stored in the blob, so renumbering them would make existing blobs
            /// decode as the wrong kind.
            /// </summary>
            Axis = 0, Plane = 1 
        }

        /// <summary>
        /// Keys are unique and InitFrom uses Add, so a blob that repeats an ID throws. Loading into
        /// a list that already holds one of its IDs throws too.
        /// </summary>
        internal IDictionary<BarSplitSourceID, BarSplitData> Data { get; } = new Dictionary<BarSplitSourceID, BarSplitData>();
        public void InitFrom(byte[] bytes, CutClassLib cutClassLib)
        {
            if (bytes == null || bytes.Length == 0)
            {
                throw new Exception("bytes == null || bytes.Length == 0");
            }

            var ms = new MemoryStream(bytes);
            var reader = new BinaryReader(ms);
            // The header must match what ToBytes writes: first the tag string, then the version.
            if (reader.ReadString() != TypeId)
            {
                throw new Exception("Wrong type");
            }
            if (reader.ReadInt32() != _Version)
            {
                throw new Exception("Wrong version");
            }
            int numData = reader.ReadInt32();
            for (int i = 0; i < numData; i++)
            {
                // get the ID
                var Id = new BarSplitSourceID(new Guid(reader.ReadBytes(16)));
                // get the data type
                var kind = (SplitSourceKind)reader.ReadInt32();
                // generate the item
                int itemSize = reader.ReadInt32();
                // The length prefix gives each item exactly its own bytes, so an item parser
                // cannot read into the next entry.
                byte[] itemBytes = reader.ReadBytes(itemSize);
                BarSplitData item;
                switch (kind)
                {
                    case SplitSourceKind.Axis:
                        {
                            item = new BarAxisSplit();
                            item.InitFrom(itemBytes, cutClassLib);
                            break;
                        }
                    case SplitSourceKind.Plane:
                        {
                            item = new BarPlaneSplit();
                            item.InitFrom(itemBytes, cutClassLib);
                            break;
                        }
                    default:
                        // An unknown kind code stops the whole load, so entries read before it
                        // stay in Data.
                        throw new NotImplementedException($"{nameof(InitFrom)} not implemented for {nameof(SplitSourceKind)}.{kind}");
                }
                Data.Add(Id, item);
            }
        }

        public byte[] ToBytes()
        {
            var ms = new MemoryStream();
            var writer = new BinaryWriter(ms);
            writer.Write(TypeId);
            writer.Write(_Version);
            writer.Write(Data.Count);

            foreach (var kvp in Data)
            {
                // Guid.ToByteArray yields 16 bytes, which matches the ReadBytes(16) in InitFrom.
                writer.Write(kvp.Key.Value.ToByteArray());

                byte[] data;
                // The kind code is chosen by runtime type, and any other split type throws before
                // its ID is followed by a kind.
                if (kvp.Value is BarPlaneSplit)
                {
                    writer.Write((int)SplitSourceKind.Plane);
                    data = kvp.Value.ToBytes();
                }
                else if (kvp.Value is BarAxisSplit)
                {
                    writer.Write((int)SplitSourceKind.Axis);
                    data = kvp.Value.ToBytes();
                }
                else
                {
                    throw new NotImplementedException($"{nameof(ToBytes)} not implemented for type {kvp.Value.GetType()}");
                }

                // The length goes before the payload so InitFrom can slice the item out.
                writer.Write(data.Length);
                writer.Write(data);
            }
            return ms.ToArray();
        }


    }

}
