/*
 * Wraps an assembly occurrence that groups single fasteners, either found among existing
 * occurrences or created empty with an inseparable BOM structure. Child wrappers are cached,
 * filled from the definition's occurrences on first access and extended by CreateChild, which
 * appends a new single fastener.
 */
using System.Collections.Generic;

using Inventor;

using Model.Impl.Inventor.Helpers;

using PRIBEREN.Model;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;

namespace Model.Impl.Inventor.PlatformObjects
{
	public class InvMultipleFastenerOccurrence : InvAssemblyOccurrence, IFastenerPlatformObject
	{
		private static bool IsOfType(ComponentOccurrence occurrence)
		{
			return InvOccurenceDefinition.GetComponentType(occurrence.Definition) == ElementComponentType.MultipleFastener;
		}

		/// <summary>
		/// Returns null for an invalid occurrence or one of another type; passing MultipleFastener
		/// skips the type lookup on the definition.
		/// </summary>
		internal static InvMultipleFastenerOccurrence Create(ComponentOccurrence occurrence, ElementComponentType type = ElementComponentType.Undefined)
		{
			if (occurrence.IsValid())
			{
				if (type == ElementComponentType.MultipleFastener || IsOfType(occurrence))
				{
					return new InvMultipleFastenerOccurrence(occurrence);
				}
			}

			return null;
		}

		private readonly List<IPlatformObject> _Children = new List<IPlatformObject>();

		internal InvMultipleFastenerOccurrence()
			: base(ElementComponentType.MultipleFastener)
		{
			// A new group is marked inseparable in the bill of materials.
			this.Definition.NativeDefinition.BOMStructure = BOMStructureEnum.kInseparableBOMStructure;
		}

		private InvMultipleFastenerOccurrence(ComponentOccurrence occurence)
			: base(ElementComponentType.MultipleFastener, occurence)
		{
		}

		/// <summary>
		/// Built over the given object's definition; used by CreateReferencedCopy.
		/// </summary>
		private InvMultipleFastenerOccurrence(InvMultipleFastenerOccurrence platformObject)
			: base(platformObject.Definition())
		{
		}

		public void SetDefinitionItemNumber(PieceItemNumber itemNumber)
		{
			this.Definition.PieceItemNumber = itemNumber;
		}

		public override IReadOnlyCollection<IPlatformObject> Children
		{
			get
			{
				// Children are read from the definition only while the cache is empty; CreateChild
				// also adds to this cache, so it reads the existing children first.
				if (_Children.Count == 0)
				{
					foreach (var occurrence in this.Definition.GetOccurrences())
						_Children.Add(InvSingleFastenerOccurrence.Create(occurrence, ElementComponentType.SingleFastener));
				}

				return _Children;
			}
		}

		public override IPlatformObject CreateChild()
		{
			var existing = this.Children;
			var child = new InvSingleFastenerOccurrence();
			_Children.Add(child);
			return child;
		}

		public override IPlatformObject CreateReferencedCopy()
		{
			return new InvMultipleFastenerOccurrence(this);
		}
	}
}
