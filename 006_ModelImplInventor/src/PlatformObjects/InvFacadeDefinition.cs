/*
 * Marks an existing assembly definition as a facade: an element definition whose component type is
 * fixed to Facade, with all behaviour inherited.
 */
namespace Model.Impl.Inventor.PlatformObjects
{
    using global::Inventor;
    using Model.Impl.Inventor.Helpers;
    using PRIBEREN.Model;
    using PRIBEREN.Model.Enums;

    /// <summary>
    /// Implement facade definition for Inventor
    /// </summary>
    internal class InvFacadeDefinition : InvElementDefinition
    {
        internal InvFacadeDefinition(AssemblyComponentDefinition definition)
            : base(ElementComponentType.Facade, definition)
        { }
    }
}
