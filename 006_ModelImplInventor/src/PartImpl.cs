/*
 * Narrows InstanceImpl to parts: it passes a part definition and part occurrence to the base
 * constructor and re-exposes InvOccurence and Definition with part types, casting the base values
 * with as.
 */
using PRIBEREN.Model;
using Inventor;
using Model.Impl.Inventor.PlatformObjects;

namespace Model.Impl.Inventor
{
    /// <summary>
    /// IInstance implementation class
    /// </summary>
    internal abstract class PartImpl : InstanceImpl, IPart
    {
        internal PartImpl(IPartDefinition definition, InvPartOccurence occurence, IGroup parent)
            : base(definition, occurence, parent)
        {
        }


        internal new InvPartOccurence InvOccurence { get { return base.InvOccurence as InvPartOccurence; } }

        public new IPartDefinition Definition
        {
            get
            {
                return base.Definition as IPartDefinition;
            }

            protected set
            {
                base.Definition = value;
            }
        }


        public abstract bool IsBodyGenerated { get; }

    }
}
