/*
 * Identifier wrapping a Guid that is stored through data contract serialization, with equality,
 * hashing and the == and != operators all based on the Guid value.
 */
using System;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions
{
    [DataContract(Namespace = "")]
    public class DefinitionID
    {
        [DataMember]
        private Guid _Guid;

        /// <summary>
        /// Each parameterless construction draws a fresh Guid, so two newly created ids differ.
        /// </summary>
        public DefinitionID()
        {
            this._Guid = Guid.NewGuid();
        }

        protected DefinitionID(Guid g)
        {
            _Guid = g;
        }

        public Guid Value
        {
            get { return _Guid; }
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (other == this)
            {
                return true;
            }

            DefinitionID oIdr = other as DefinitionID;
            // Casting to object makes the null check a reference test rather than a call back into
            // the overloaded ==.
            return (object)oIdr != null && this._Guid == oIdr._Guid;
        }

        public override int GetHashCode()
        {
            return _Guid.GetHashCode();
        }

        public static bool operator ==(DefinitionID first, DefinitionID second)
        {
            // Two nulls are equal; a null against an instance is not.
            if ((object)first != null)
            {
                return first.Equals(second);
            }

            return ((object)second == null);
        }

        public static bool operator !=(DefinitionID first, DefinitionID second)
        {
            return !(first == second);
        }

    }
}
