using PRIBEREN.Model.PlatformObjects;

namespace PRIBEREN.Model
{
    public abstract class PartImpl : InstanceUnique, IPart
    {
        public abstract bool IsBodyValid { get; }

        public PartImpl(IPartDefinition definition, IPlatformPartObject occurence, IGroup parent)
            : base(definition, parent)
        {
            InitializeFrom(occurence);
            // The parent's Add (base constructor) places children that hold a platform object; this
            // one gets it only here, so a new one is placed now.
            if (Parent != null && occurence.Empty)
                Insert();
        }

        protected IPlatformPartObject PlatformObject
        {
            // Gives null if the stored base object is not an IPlatformPartObject.
            get { return base.PlatformObject as IPlatformPartObject; }
        }

        /// <summary>
        /// Hides the base property; the setter writes through, so both views always return the same
        /// object.
        /// </summary>
        public new IPartDefinition Definition
        {
            get { return base.Definition as IPartDefinition; }
            protected set { base.Definition = value; }
        }
    }
}
