/*
 * Typed identifier for a parametric profile definition. It wraps a Guid through ObjectID_Ex and
 * tags it with the attribute name ppd_id. Get uses that name to read the Guid back from an
 * IGenData store, and treats a null store or an empty Guid as no id.
 */
using System;
using PRIBEREN;

namespace PRIBEREN.Model
{
    public class ParametricProfileDefinitionID : ObjectID_Ex
    {
        private const string _typeId = "ppd_id";
        
        /// <summary>
        /// Overriden virtual function of base class ObjectID.
        /// </summary>
        /// <returns></returns>
        protected override string TypeId()
        {
            return _typeId;
        }
        
        /// <summary>
        /// Internal, so fresh random ids can only be created inside this assembly, while the public
        /// constructor wraps an existing Guid.
        /// </summary>
        internal ParametricProfileDefinitionID() : base(System.Guid.NewGuid())
        {
        }
        
        public ParametricProfileDefinitionID(System.Guid guid) : base(guid)
        {
        }

        public static ParametricProfileDefinitionID Get(IGenData gen)
        {
            if (gen == null)
            {
                return null;
            }
            System.Guid val = gen.Get(_typeId, System.Guid.Empty);
            if (val != System.Guid.Empty)
            {
                return new ParametricProfileDefinitionID(val);
            }
            return null;

        }

        public override bool Equals(object other)
        {
            if (!(other is ParametricProfileDefinitionID))
                return false;

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
