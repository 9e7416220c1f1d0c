/*
 * Specializes the occurrence wrapper for assemblies. Its constructors create a new sub-assembly
 * under a parent, wrap an existing native occurrence, or wrap a native or already wrapped
 * definition with no placed occurrence.
 */
using Inventor;
using PRIBEREN.Model.Enums;

namespace Model.Impl.Inventor.PlatformObjects
{
	public class InvAssemblyOccurence : InvOccurence
	{
		#region Constructors

		/// <summary>
		/// parent must not be null, because its definition is read. No native occurrence exists
		/// yet.
		/// </summary>
		internal InvAssemblyOccurence(ElementComponentType componentType, InvAssemblyDefinition rootAssembly, InvAssemblyOccurence parent)
			: base(new InvAssemblyDefinition(componentType, rootAssembly, parent.Definition), null)
		{
		}

		internal InvAssemblyOccurence(ComponentOccurrence occurence, ElementComponentType componentTypeIfMissed = 0)
			: base(new InvAssemblyDefinition(occurence.Definition as AssemblyComponentDefinition, componentTypeIfMissed), occurence)
		{
		}

		internal InvAssemblyOccurence(AssemblyComponentDefinition definition, ElementComponentType componentTypeIfMissed)
			: base(new InvAssemblyDefinition(definition, componentTypeIfMissed), null)
		{
		}

		internal InvAssemblyOccurence(InvAssemblyDefinition definition)
			: base(definition, null)
		{
		}

		/// <summary>
		/// The as-casts yield null when the underlying definition is not an assembly.
		/// </summary>
		internal new InvAssemblyDefinition Definition
		{
			get
			{
				return base.Definition as InvAssemblyDefinition;
			}
		}

		internal new AssemblyComponentDefinition NativeDefinition
		{
			get
			{
				return base.NativeDefinition as AssemblyComponentDefinition;
			}
		}

		#endregion properties
	}
}
