/*
 * Occurrence wrapper without a fixed element type, used to reach the properties of the document an
 * occurrence belongs to. The occurrence constructor passes no definition to the base. The assembly
 * constructor wraps an assembly definition with type None and no occurrence.
 */
using System;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;

namespace Model.Impl.Inventor.PlatformObjects
{

    /// <summary>
    /// Внутренний класс, предоставляет доступ к свойствам документа, в котором находится вхождение
    /// </summary>
    public class UnknownInvOccurrence : InvOccurrence
    {
        internal UnknownInvOccurrence(ComponentOccurrence occurrence) :
            base(null, occurrence)
        {
        }

        internal UnknownInvOccurrence(AssemblyComponentDefinition definition) : 
            base(
                new InvAssemblyDefinition( ElementComponentType.None, definition),
                null
            )
        {
        }

		/// <summary>
		/// Referenced copies are not supported for this wrapper; the call always throws.
		/// </summary>
		public override IPlatformObject CreateReferencedCopy()
		{
			throw new Exception("Wrong call");
		}
	}
}
