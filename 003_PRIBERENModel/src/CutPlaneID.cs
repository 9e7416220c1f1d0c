/*
 * Identifier type that saves and restores its Guid under a dedicated key in an IGenData.
 */
using System;

namespace PRIBEREN.Model
{
    public class CutPlaneID : ObjectID_Ex
    {
        private const string _typeId = "cut_plan_id";

        protected override string TypeId () => _typeId;

        public CutPlaneID () : base(Guid.NewGuid()) { }
        public CutPlaneID (Guid g) : base(g) { }
        /// <summary>
        /// A null gen or an absent Guid gives null rather than an exception from the base
        /// constructor.
        /// </summary>
        public static CutPlaneID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_typeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new CutPlaneID(id);
        }
        public override bool Equals(object other)
        {
            // Only another CutPlaneID with the same Guid is equal.
            return other is CutPlaneID && base.Equals(other);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
