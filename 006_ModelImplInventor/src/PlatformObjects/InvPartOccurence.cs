/*
 * Specializes the occurrence wrapper for parts. Its constructors create a new part definition
 * under a parent assembly (optionally named), wrap an existing native occurrence, or wrap an
 * InvPartDefinition with no placed occurrence.
 */
using Inventor;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Items;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Parts;
using PRIBEREN.Model.Profiles;
using PRIBEREN.NetMath;

namespace Model.Impl.Inventor.PlatformObjects
{
	/// <summary>
	/// Основная деталь работающая в модели.
	/// Все операции с платформой кроме объявления этого класса должны быть сконцентрированны здесь
	/// </summary>
	internal class InvPartOccurence : InvOccurence
	{
		/// <summary>
		/// parent must not be null, since its definition is passed on. The native occurrence stays
		/// null until one is generated.
		/// </summary>
		internal InvPartOccurence(ElementComponentType componentType, InvAssemblyDefinition rootAssembly, InvAssemblyOccurence parent, string name = null)
			: base(new InvPartDefinition(componentType, rootAssembly, parent.Definition, name), null)
		{
		}

		internal InvPartOccurence(ComponentOccurrence occurence, ElementComponentType componentTypeIfMissed = 0)
			: base(new InvPartDefinition(occurence.Definition as PartComponentDefinition, componentTypeIfMissed), occurence)
		{
		}

		internal InvPartOccurence(InvPartDefinition definition) : base(definition, null)
		{
		}

		internal new InvPartDefinition Definition
		{
			get
			{
				return base.Definition as InvPartDefinition;
			}
		}

		/// <summary>
		/// When no occurrence is placed, the base falls back to the definition's component
		/// definition. The cast gives null for a definition that is not a part.
		/// </summary>
		internal new PartComponentDefinition NativeDefinition
		{
			get
			{
				return base.NativeDefinition as PartComponentDefinition;
			}
		}
	}
}
