/*
 * Identifier type whose Guid is saved to and restored from its own key in an IGenData.
 */
using System;

namespace PRIBEREN.Model
{
    public class WorkPlaneID : ObjectID_Ex
    {
        private const string _typeId = "workplan_id";

        protected override string TypeId() => _typeId;

        public WorkPlaneID() : base(Guid.NewGuid()) { }
        public WorkPlaneID(Guid g) : base(g) { }
        /// <summary>
        /// Returns null when gen is null or the key holds no Guid, because the base constructor
        /// rejects Guid.Empty.
        /// </summary>
        public static WorkPlaneID Get(IGenData gen)
        {
            if (gen == null) return null;
            Guid id = gen.Get(_typeId, Guid.Empty);
            if (id == Guid.Empty) return null;
            return new WorkPlaneID(id);
        }
        public override bool Equals(object other)
        {
            // Requires a WorkPlaneID argument as well as an equal Guid.
            return other is WorkPlaneID && base.Equals(other);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
