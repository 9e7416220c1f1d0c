/*
 * Identifier type that keeps its Guid under its own key in an IGenData.
 */
using System;
namespace PRIBEREN.Model
{
    public class RefId : ObjectID_Ex
    {
        private const string _typeId = "ref_id";

        protected override string TypeId () => _typeId;

        public RefId () : base(Guid.NewGuid()) { }
        public RefId (Guid g) : base(g) { }
        /// <summary>
        /// Returns null when gen is null or has no Guid stored under the key.
        /// </summary>
        public static RefId Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_typeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new RefId(id);
        }
        /// <summary>
        /// Only another RefId with the same Guid counts as equal.
        /// </summary>
        public override bool Equals (object other) => other is RefId && base.Equals(other);
        public override int GetHashCode () => base.GetHashCode();
    }
}
