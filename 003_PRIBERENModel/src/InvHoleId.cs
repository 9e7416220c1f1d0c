/*
 * Identifier type that stores and reloads its Guid through a dedicated IGenData key.
 */
using System;

namespace PRIBEREN.Model
{
    public class InvHoleId : ObjectID_Ex
    {
        private const string _typeId = "invhole_id";

        protected override string TypeId () => _typeId;

        public InvHoleId () : base(Guid.NewGuid()) { }
        public InvHoleId (Guid g) : base(g) { }
        /// <summary>
        /// Null gen or missing key returns null, which avoids the base constructor's empty-Guid
        /// exception.
        /// </summary>
        public static InvHoleId Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_typeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new InvHoleId(id);
        }
        public override bool Equals (object other) => other is InvHoleId && base.Equals(other);
        public override int GetHashCode () => base.GetHashCode();
    }
}
