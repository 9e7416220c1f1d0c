/*
 * Identifier type whose Guid is kept under its own key in an IGenData, so it stays apart from the
 * other identifiers stored there.
 */
using System;

namespace PRIBEREN.Model
{
    public class BarSplitSourceID : ObjectID_Ex
    {
        private const string _typeId = "split_id";

        protected override string TypeId () => _typeId;

        public BarSplitSourceID () : base(Guid.NewGuid()) { }
        public BarSplitSourceID (Guid g) : base(g) { }
        /// <summary>
        /// Returns null for a null gen or a missing key, because the ObjectID constructor rejects
        /// Guid.Empty.
        /// </summary>
        public static BarSplitSourceID Get (IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_typeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new BarSplitSourceID(id);
        }
        public override bool Equals (object other)
        {
            // Requires both a BarSplitSourceID argument and an equal Guid.
            return other is BarSplitSourceID && base.Equals(other);
        }
        public override int GetHashCode ()
        {
            return base.GetHashCode();
        }
    }
}
