/*
 * Typed identifiers over DefinitionID, each built from a Guid or with no argument and serialized
 * as a data contract with an empty namespace. Each type hides the base Empty with an instance of
 * its own type. Only PartDefinitionID replaces equality, comparing the wrapped Value.
 */
namespace PRIBEREN.Model.Definitions
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    public class PartDefinitionID : DefinitionID
    {
        /// <summary>
        /// Hides the base Empty so that this Empty is typed as a PartDefinitionID.
        /// </summary>
        new public static readonly PartDefinitionID Empty = new PartDefinitionID(System.Guid.Empty);

        public PartDefinitionID()
            : base()
        {
        }

        public PartDefinitionID(System.Guid g)
            : base(g)
        {
        }

        /// <summary>
        /// A reference match returns true first; otherwise other must be a PartDefinitionID with
        /// the same Value, so another DefinitionID subclass with that Value is unequal.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            if (other == this)
                return true;

            PartDefinitionID o = other as PartDefinitionID;

            return (object)o != null && Value == o.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// The object casts avoid recursion; two nulls are equal, and a non-null left side defers
        /// to Equals.
        /// </summary>
        public static bool operator ==(PartDefinitionID first, PartDefinitionID second)
        {
            if ((object)first != null)
                return first.Equals(second);

            return (object)second == null;
        }

        /// <summary>
        /// Defined as the negation of == so the two operators stay consistent.
        /// </summary>
        public static bool operator !=(PartDefinitionID first, PartDefinitionID second)
        {
            return !(first == second);
        }
    }

    /// <summary>
    /// Adds nothing beyond its typed Empty; equality comes from DefinitionID.
    /// </summary>
    [DataContract(Namespace = "")]
    public class BarPartDefinitionOccurenceID : DefinitionID
    {
        new public static readonly BarPartDefinitionOccurenceID Empty = new BarPartDefinitionOccurenceID(System.Guid.Empty);

        public BarPartDefinitionOccurenceID()
            : base()
        {
        }

        public BarPartDefinitionOccurenceID(System.Guid g)
            : base(g)
        {
        }
    }

    [DataContract(Namespace = "")]
    public class BarDefinitionID : DefinitionID
    {
        new public static readonly BarDefinitionID Empty = new BarDefinitionID(System.Guid.Empty);

        public BarDefinitionID()
            : base()
        {
        }

        public BarDefinitionID(System.Guid g)
            : base(g)
        {
        }
    }

    [DataContract(Namespace = "")]
    public class PartDefinitionVersionID : DefinitionID
    {
        new public static readonly PartDefinitionVersionID Empty = new PartDefinitionVersionID(System.Guid.Empty);

        public PartDefinitionVersionID()
            : base()
        {
        }

        public PartDefinitionVersionID(System.Guid g)
            : base(g)
        {
        }
    }

    [DataContract(Namespace = "")]
    public class BarDefinitionVersionID : DefinitionID
    {
        new public static readonly BarDefinitionVersionID Empty = new BarDefinitionVersionID(System.Guid.Empty);

        public BarDefinitionVersionID()
            : base()
        {
        }

        public BarDefinitionVersionID(System.Guid g)
            : base(g)
        {
        }
    }
}
