/*
 * Keeps per-edge inset overrides in millimetres for one panel part and turns them into bytes and
 * back. The byte form is the type tag, a version, a count, then one pair per edge: the edge ID
 * written by BinaryDataFactory, followed by the inset as a double. InitFrom reads the exact layout
 * that ToBytes writes. It expects a fresh instance, because Dictionary.Add throws on an edge that
 * is already present.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows.Media.Media3D;
using I = Inventor;
using M = PRIBEREN.Model;
using MD = PRIBEREN.Model.Data;
using MDU = PRIBEREN.Model.Data.Units;
using MG = PRIBEREN.Model.Geometry;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;

namespace Model.Impl.Inventor
{
    internal class PanelPartInsets : IBinaryDataObject
    {
        public string TypeId => "PPIN";

        internal int Count => Insets.Count;

        private Dictionary<PanelEdgeID, Millimeter> Insets { get; } = new Dictionary<PanelEdgeID, Millimeter>();

        internal Millimeter Get(PanelEdgeID panelEdgeId)
        {
            // A missing edge yields the default Millimeter, which callers test against null.
            Insets.TryGetValue(panelEdgeId, out var value);
            return value;
        }

        internal void Set(PanelEdgeID panelEdgeId, Millimeter value)
        {
            if (value == null) {
                throw new ArgumentNullException("invalid inset value");
            }
            // The indexer replaces any earlier inset for the same edge.
            Insets[panelEdgeId] = value;
        }

        internal void Remove(PanelEdgeID panelEdgeId)
        {
            Insets.Remove(panelEdgeId);
        }

        /// <summary>
        /// Written on save; on load, data of this version or older is accepted.
        /// </summary>
        private const int _Version = 1;

        public void InitFrom(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) {
                throw new Exception("bytes == null || bytes.Length == 0");
            }
            var reader = new BinaryReader(new MemoryStream(bytes));
            if (reader == null) {
                throw new Exception("reader is null");
            }
            if (reader.ReadString() != TypeId) {
                throw new Exception("Wrong type");
            }
            // Example: stored version 2 throws, while 0 or 1 reads on.
            if (reader.ReadInt32() > _Version) {
                throw new Exception("Wrong version");
            }
            var count = reader.ReadInt32();
            for (var i = 0; i < count; ++i) {
                // The edge ID comes first and then the raw millimetre double, in the same order
                // ToBytes writes them.
                var pe = BinaryDataFactory.ReadPanelEdgeID(reader);
                var value = reader.ReadDouble();
                Insets.Add(pe, new Millimeter(value));
            }
        }

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // A length-prefixed string, which ReadString in InitFrom reads back.
            writer.Write(TypeId);
            writer.Write(_Version);
            var count = Insets.Count;
            writer.Write(count);
            foreach (var i in Insets) {
                BinaryDataFactory.Write(writer, i.Key);
                writer.Write(i.Value.Value);
            }
            return stream.ToArray();
        }
    }
}
