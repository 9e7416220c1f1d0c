/*
 * Identifier type that persists its Guid in an IGenData under its own key.
 */
using System;

namespace PRIBEREN.Model
{
    public class InvExtrudeId : ObjectID_Ex
    {
        private const string _typeId = "invextrude_id";

        protected override string TypeId () => _typeId;

        public InvExtrudeId () : base(Guid.NewGuid()) { }
        public InvExtrudeId (Guid g) : base(g) { }
        /// <summary>
        /// Gives null instead of throwing when gen is null or holds no Guid under the key.
        /// </summary>
        public static InvExtrudeId Get (IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_typeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new InvExtrudeId(id);
        }
        /// <summary>
        /// Both the type and the Guid must match.
        /// </summary>
        public override bool Equals (object other) => other is InvExtrudeId && base.Equals(other);
        public override int GetHashCode () => base.GetHashCode();
    }
}
