using Inventor;
using PRIBEREN.Model.Enums;

namespace Model.Impl.Inventor.PlatformObjects
{
    /// <summary>
    /// Part-specific component definition. One constructor creates a new part document and stamps
    /// its type, and the other wraps an existing part definition.
    /// </summary>
    class InvPartDefinition : InvOccurenceDefinition
    { 
        /// <summary>
        /// The part document is created before the base constructor runs, and since this is a first
        /// init, None throws.
        /// </summary>
        internal InvPartDefinition(ElementComponentType componentType) : 
            base(CreatePartDocument().ComponentDefinition, 
                componentType, true)
        {
        }

        /// <summary>
        /// Here the type is only a fallback for definitions with no stored type.
        /// </summary>
        internal InvPartDefinition(PartComponentDefinition definition, ElementComponentType componentTypeIfMissed = ElementComponentType.None) 
            : base(definition, componentTypeIfMissed, false)
        {
        }

        /// <summary>
        /// Hides the base property with a typed view of the same object.
        /// </summary>
        internal PartComponentDefinition NativeDefinition
        {
            get
            {
                return base.NativeDefinition as PartComponentDefinition;
            }
        }
	}
}
