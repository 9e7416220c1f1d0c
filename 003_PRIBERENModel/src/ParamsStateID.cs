using System;
using System.Linq;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Represents the state of parameters of an instance of a generative task.
    /// </summary>
    public class ParamsStateID : ObjectID_Ex
    {
        /// <summary>
        /// Getter for a ParamsStateID instance.
        /// </summary>
        /// <param name="gen"></param>
        /// <returns></returns>
        public static ParamsStateID Get(IGenData gen)
        {
            if (gen == null)
            {
                return null;
            }
            // Guid.Empty is treated as no ID stored, so Get returns null both for null data and
            // for a missing or empty entry.
            Guid val = gen.Get(TYPEID, Guid.Empty);
            if (val != Guid.Empty)
            {
                return new ParamsStateID(val);
            }
            return null;
        }

        /// <summary>
        /// Clears the id from the given data.
        /// </summary>
        /// <param name="gen"></param>
        public static void Clear(IGenData gen)
        {
            // Unlike Get, this has no null check on gen.
            gen.Clear(TYPEID);
        }

        public override bool Equals(object other)
        {
            // The type check keeps IDs of other kinds that happen to hold the same Guid from
            // comparing equal.
            if (!(other is ParamsStateID))
                return false;

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// Overriden virtual function of base class ObjectID.
        /// </summary>
        /// <returns></returns>
        protected override string TypeId() { return TYPEID; }

        /// <summary>
        /// Unique id, assigned to a new generated task instance.
        /// </summary>
        public ParamsStateID() : base(Guid.NewGuid()) { }

        public ParamsStateID(Guid value) : base(value) { }

        /// <summary>
        /// Key under which the Guid is stored in IGenData. Changing it orphans IDs already written.
        /// </summary>
        private const string TYPEID = "params_state_id";
    }
}
