/*
 * Holds the settings of one cut: its kind, offset, mode, shadow flag, first-cut-orthogonal flag
 * and mutual flag. These six values travel three ways. They are data contract members, a versioned
 * byte array written by ToBytes and read by InitFrom(byte[]), and keyed IGenData entries read by
 * the obsolete InitFrom. Copy duplicates all six, and Equals compares all six.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.Model
{
    /// <summary>A class for the values that defines a plate cut</summary>
    [DataContract]
    public class PartCutParams : IBinaryDataObject, IBinaryDataObject_old
    {
        #region Private fields...
        /// <summary>
        /// These key names are used only by the obsolete IGenData reader.
        /// </summary>
        private const string _Offset = "Offset";
        private const string _Mod = "Mod";
        private const string _IsShadow = "IsShadow";
        private const string _IsFirstCutOthogonal = "IsFirstCutOthogonal";
        private const string _IsMutual = "IsMutual";
        #endregion

        [DataMember] public Millimeter Offset { get; set; } = Millimeter.Null;
        [DataMember] public Mode Mod { get; set; } = Mode.FACADE;
        [DataMember] public bool IsShadow { get; set; } = true;
        /// <summary>
        /// Default constructor
        /// </summary>
        public PartCutParams()
        {
            // Only Kind is set here. Offset starts as Millimeter.Null, Mod as FACADE and IsShadow
            // as true, and the other two flags start false.
            this.Kind = BarCutKind.NONE;
        }
        /// <summary>
        /// Backs Copy. Every field is assigned here, so a new field must be added here too or
        /// copies will lose it.
        /// </summary>
        private PartCutParams(PartCutParams data)
        {
            this.Kind = data.Kind;
            this.Offset = data.Offset;
            this.Mod = data.Mod;
            this.IsShadow = data.IsShadow;
            this.IsFirstCutOthogonal = data.IsFirstCutOthogonal;
            this.IsMutual = data.IsMutual;
        }
        public PartCutParams Copy()
        {
            return new PartCutParams(this);
        }
        /// <summary>
        /// ToBytes writes this value and InitFrom(byte[]) demands it exactly, so changing it makes
        /// byte arrays written with the other value unreadable.
        /// </summary>
        private static int version = 1;
        #region IBinaryDataObject
        public string TypeId => "PACP";
        #endregion //IBinaryDataObject

        #region IBinaryDataObject_old
        /// <summary>Cut type</summary>
        [DataMember] public BarCutKind Kind { get; set; }
        /// <summary>Is first cut ortogonal</summary>
        [DataMember] public bool IsFirstCutOthogonal { get; set; }
        /// <summary>Paired or not</summary>
        [DataMember] public bool IsMutual { get; set; }

        [Obsolete]
        public bool InitFrom(IGenData gen)
        {
            if (gen == null) return false;
            // Returns false without touching any field when no entry named after BarCutKind
            // exists. Otherwise every field is overwritten, and any missing entry falls back to
            // the default given in its call.
            if (!gen.HasValue(nameof(BarCutKind)))
                return false;

            Kind = gen.Get<BarCutKind>(null, BarCutKind.NONE);
            Offset = new Millimeter(gen.Get(_Offset, 0d));
            Mod = gen.Get(_Mod, Mode.FACADE);
            IsShadow = gen.Get(_IsShadow, true);
            IsFirstCutOthogonal = gen.Get(_IsFirstCutOthogonal, false);
            IsMutual = gen.Get(_IsMutual, false);

            return true;
        }
        public void InitFrom(Byte[] bytes)
        {
            var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes));
            if (reader == null) throw new Exception("No reader");
            // Reads in exactly the order ToBytes writes: type string, version int, Kind as int,
            // offset double, Mod as int, then three bools. A wrong type or version throws before
            // any field changes, but a truncated array can throw after some fields are already
            // set.
            if (reader.ReadString() != TypeId) throw new Exception("Wrong type"); // type
            if (reader.ReadInt32() != PartCutParams.version) throw new Exception("Wrong version"); // version
            Kind = (BarCutKind)reader.ReadInt32();
            Offset = new Millimeter(reader.ReadDouble());
            Mod = (Mode)reader.ReadInt32();
            IsShadow = reader.ReadBoolean();
            IsFirstCutOthogonal = reader.ReadBoolean();
            IsMutual = reader.ReadBoolean();
        }
        public byte[] ToBytes()
        {
            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(stream);
            if (writer == null) throw new Exception("No writer");
            writer.Write(TypeId);
            writer.Write(PartCutParams.version);
            // Enums are stored as integers, so reordering the members of Mode or BarCutKind
            // changes what stored bytes mean.
            writer.Write((int)Kind);
            writer.Write(Offset.Value);
            writer.Write((int)Mod);
            writer.Write(IsShadow);
            writer.Write(IsFirstCutOthogonal);
            writer.Write(IsMutual);
            return stream.ToArray();
        }
        #endregion //IBinaryDataObject_old
        public enum Mode { BASIC, FACADE, AXIS, GLASS, SPECIFIC }

        #region overrides
        /// <summary>
        /// All six fields must match, and Offset is compared with Millimeter's own inequality.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;
            if (!(other is PartCutParams)) return false;

            PartCutParams param = other as PartCutParams;

            if (this.Kind != param.Kind) return false;
            if (this.Offset != param.Offset) return false;
            if (this.Mod != param.Mod) return false;
            if (this.IsShadow != param.IsShadow) return false;
            if (this.IsMutual != param.IsMutual) return false;
            if (this.IsFirstCutOthogonal != param.IsFirstCutOthogonal) return false;

            return true;
        }
        public static bool operator ==(PartCutParams first, PartCutParams second)
        {
            if ((object)first == null) return ((object)second == null);
            return first.Equals(second);
        }
        public static bool operator !=(PartCutParams first, PartCutParams second)
        {
            // Mirrors operator ==: a null first operand differs only from a non-null second
            // operand.
            if ((object)first == null) return ((object)second != null);
            return !first.Equals(second);
        }
        /// <summary>
        /// Hashing only Kind stays consistent with Equals, because equal objects always share a
        /// Kind. Objects that differ only in other fields get the same hash.
        /// </summary>
        public override int GetHashCode() => this.Kind.GetHashCode();
        public override string ToString() => $"{this.Kind.ToString()}, {this.Mod.ToString()}, Offset={this.Offset.ToString()}, IsMutual={this.IsMutual.ToString()}";
        #endregion //overrides

        /// <summary>
        /// True only when the kind is symmetric and the cut is mutual. A symmetric kind with
        /// IsMutual false gives false.
        /// </summary>
        public bool IsSymmetric() => Kind.IsSymmetric() && IsMutual;
    }
}
