/*
 * Defines strongly typed Guid identifiers on a common ObjectID base that forbids Guid.Empty and
 * compares by Guid value. ObjectID_Ex adds a per-type string key, and Save writes the Guid into an
 * IGenData under that key. Each subclass's static Get reads the Guid back and returns null when it
 * is absent, and several subclasses offer Clear to drop the key. Most subclasses also require
 * their own type in Equals, so different kinds of identifier sharing a Guid compare unequal from
 * their side.
 */
using System;

namespace PRIBEREN.Model
{
    public abstract class ObjectID_Ex : ObjectID
    {
        /// <summary>
        /// Builds a throwaway instance only to read its key, so T needs a public parameterless
        /// constructor. Each call generates a fresh Guid that is then discarded.
        /// </summary>
        internal static string GetTypeId<T> () where T : ObjectID_Ex, new()
        {
            return new T().TypeId();
        }
        public ObjectID_Ex (Guid value) : base(value) { }
        protected abstract string TypeId ();
        public void Save (IGenData gen)
        {
            // A null gen is skipped; otherwise the Guid is written as a string under the type key.
            gen?.Set(TypeId(), Value.ToString());
        }

        /// <summary>
        /// Pairs the type key with the Guid, for example "bar_id" and the Guid for a BarID.
        /// </summary>
        public PlatformObjectID AsPlatformObjectID() => new PlatformObjectID(TypeId(), Value);
    }

    public class BarID : ObjectID_Ex
    {
        #region Private fields...
        private const string _TypeId = "bar_id";
        #endregion

        public BarID() : base(Guid.NewGuid()) { }
        public BarID(Guid value) : base(value) { }

        protected override string TypeId() { return _TypeId; }
        /// <summary>
        /// Returns null for a null gen or a missing key instead of constructing, because the
        /// ObjectID constructor throws on Guid.Empty.
        /// </summary>
        public static BarID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new BarID(id);
        }
        /// <summary>
        /// Unlike Get, this dereferences gen directly, so gen must not be null.
        /// </summary>
        public static void Clear(IGenData gen) { gen.Clear(_TypeId); }
        public override bool Equals(object other) => other is BarID && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class PanelEdgeID : ObjectID_Ex
    {
        #region Private fields...
        private const string _TypeId = "panel_edge_id";
        #endregion

        public PanelEdgeID() : base(Guid.NewGuid()) { }
        public PanelEdgeID(Guid value) : base(value) { }

        protected override string TypeId() { return _TypeId; }
        public static PanelEdgeID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new PanelEdgeID(id);
        }
        public override bool Equals(object other) => other is PanelEdgeID && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class InstanceID : ObjectID_Ex
    {
        #region Private fields...
        protected const string _TypeId_old = "barseg_id";
        protected const string _TypeId = "inst_id";
        #endregion

        public InstanceID() : base(Guid.NewGuid()) { }
        public InstanceID(Guid value) : base(value) { }

        protected override string TypeId() { return _TypeId; }
        /// <summary>
        /// Reads the current key first and falls back to the key in _TypeId_old when that gives
        /// Guid.Empty. Data under either key yields an InstanceID, while Save writes only the
        /// current key.
        /// </summary>
        public static InstanceID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty)
                id = gen.Get(_TypeId_old, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new InstanceID(id);
        }
        public override bool Equals(object other) => other is InstanceID && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>
    /// Inherits the "inst_id" key and Equals from InstanceID, so a BarSegmentID and an InstanceID
    /// with the same Guid compare equal.
    /// </summary>
    public class BarSegmentID : InstanceID
    {
        public BarSegmentID() : base() { }
        public BarSegmentID(Guid value) : base(value) { }
        /// <summary>
        /// Hides the base Get, reuses its two-key lookup, and rewraps the Guid so the result has
        /// the derived type.
        /// </summary>
        public new static BarSegmentID Get(IGenData gen)
        {
            if (gen == null) return null;
            InstanceID id = InstanceID.Get(gen);
            if (id == null) return null;
            return new BarSegmentID(id.Value);
        }
    }

    /// <summary>
    /// Without an Equals override, a PanelID compares equal to any ObjectID holding the same Guid.
    /// </summary>
    public class PanelID : ObjectID_Ex
    {
        #region Private fields...
        private const string _TypeId = "panel_id";
        #endregion

        public PanelID() : base(Guid.NewGuid()) { }
        public PanelID(Guid value) : base(value) { }

        protected override string TypeId() { return _TypeId; }
        public static PanelID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new PanelID(id);
        }

        public static void Clear(IGenData gen) { gen.Clear(_TypeId); }
    }

    public class ElementID : ObjectID_Ex
    {
        #region Private fields...
        private const string _TypeId = "elem_id";
        #endregion

        public ElementID() : base(Guid.NewGuid()) { }
        public ElementID(Guid value) : base(value) { }

        protected override string TypeId() { return _TypeId; }
        public static ElementID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new ElementID(id);
        }
        public static void Clear(IGenData gen) { gen.Clear(_TypeId); }
        public override bool Equals(object other) => other is ElementID && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class ElementVersionID : ObjectID_Ex
    {
        #region Private fields...
        private const string _TypeId = "elemver_id";
        #endregion
        /// <summary>
        /// Turns Guid.Empty into null instead of the exception the constructor would throw. The
        /// Guid constructor is private, so outside code uses this method or the parameterless
        /// constructor.
        /// </summary>
        static public ElementVersionID Create (Guid value) => value == Guid.Empty ? null : new ElementVersionID(value);
        public ElementVersionID () :base(Guid.NewGuid()) { }
        ElementVersionID (Guid value) : base(value) { }

        protected override string TypeId() { return _TypeId; }
        public static ElementVersionID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new ElementVersionID(id);
        }
        public static void Clear(IGenData gen) { gen.Clear(_TypeId); }
        public override bool Equals(object other) => other is ElementVersionID && base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class LogiProjectID : ObjectID_Ex
    {
        private const string _TypeId = "logiproject_id";
        public LogiProjectID () :base(Guid.NewGuid()) { }
        public LogiProjectID(Guid value) : base(value) { }

        protected override string TypeId () => _TypeId;
        public static LogiProjectID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_TypeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new LogiProjectID(id);
        }
        public static void Clear (IGenData gen) => gen.Clear(_TypeId);
        public override bool Equals (object other) => other is LogiProjectID && base.Equals(other);
        public override int GetHashCode () => base.GetHashCode();
    }

    /// <summary>Object ID</summary>
    public class ObjectID
    {
        private readonly Guid _Value; //<\summary>Value cannot be Guid.Empty</summary>

        protected ObjectID(Guid value)
        {
            // Every static Get checks for Guid.Empty first so that it never reaches this
            // exception.
            if (value == Guid.Empty)
                throw new System.ArgumentException("ObjectID.Value cannot be empty");
            this._Value = value;
        }

        public Guid Value => _Value;

        /// <summary>
        /// Compares only the Guid, so any two ObjectID instances with equal Guids are equal here.
        /// Subclasses that add a type check narrow this.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other == this) return true;

            ObjectID id = other as ObjectID;
            if ((object)id == null) return false;

            return (this._Value == id._Value);
        }
        public override int GetHashCode() => _Value.GetHashCode();

        public static bool operator ==(ObjectID first, ObjectID second)
        {
            // The object casts keep the null tests from recursing into this operator. Two nulls
            // are equal, and a null never equals a non-null ID.
            if ((object)first == null) return (object)second == null;
            return first.Equals(second);
        }
        public static bool operator !=(ObjectID first, ObjectID second)
        {
            return !(first == second);
        }
    }
}
