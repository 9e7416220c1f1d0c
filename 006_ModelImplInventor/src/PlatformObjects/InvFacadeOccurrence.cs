/*
 * Element occurrence whose definition is a facade definition over an assembly.
 */
namespace Model.Impl.Inventor.PlatformObjects
{
	class InvFacadeOccurrence : InvElementOccurrence
	{
		internal InvFacadeOccurrence(global::Inventor.AssemblyComponentDefinition definition)
			: base(new InvFacadeDefinition(definition))
		{
		}
	}
}
