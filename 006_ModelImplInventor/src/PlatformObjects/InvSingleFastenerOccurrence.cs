/*
 * Part occurrence for a single fastener whose solid is generated from norm-part library data.
 * Create accepts a valid occurrence when the caller asserts the SingleFastener type or the stored
 * type matches on a non-assembly definition. CreateReferencedCopy builds a new occurrence around
 * this object's definition, so both share one document. The item number is written through to that
 * shared definition.
 */
using System;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.PlatformObjects;
using Model.Impl.Inventor.Helpers;

namespace Model.Impl.Inventor.PlatformObjects
{
	public class InvSingleFastenerOccurrence : InvPartOccurrence, ISingleFastenerPlatformObject
	{
		static bool IsOfType(ComponentOccurrence occurrence)
		{
			var type = InvOccurenceDefinition.GetComponentType(occurrence.Definition);
			// An assembly-based definition with the fastener tag is rejected.
			return 
				type == ElementComponentType.SingleFastener &&
				!(occurrence.Definition is AssemblyComponentDefinition);
		}

		internal static InvSingleFastenerOccurrence Create(ComponentOccurrence occurrence, ElementComponentType type = ElementComponentType.None)
		{
			if (ComponentHelper.IsValid(occurrence) && (type == ElementComponentType.SingleFastener || IsOfType(occurrence)))
			{
				return new InvSingleFastenerOccurrence(occurrence);
			}
			return null;
		}

		internal InvSingleFastenerOccurrence() : base(ElementComponentType.SingleFastener)
        {
        }

        InvSingleFastenerOccurrence(InvSingleFastenerOccurrence platformObject) 
            : base(InvOccurrenceHelper.Definition(platformObject))
        {}

        private InvSingleFastenerOccurrence(ComponentOccurrence occurence) 
            : base(occurence, ElementComponentType.SingleFastener)
        { }

        public void SetDefinitionItemNumber(PieceItemNumber itemNumber)
        {
            // Stored on the definition, so every occurrence of the same document sees the new
            // number.
            Definition.PieceItemNumber = itemNumber;
        }

        public override IPlatformObject CreateReferencedCopy()
        {
            return new InvSingleFastenerOccurrence(this);
        }

        #region ISingleFastenerPlatformObject Members

        public override void GenerateBody(IInstanceDefinition definition)
        {
            SingleFastenerDefinition _Definition = definition as SingleFastenerDefinition;
            if (_Definition != null)
            {
                // Existing solids are cleared first so the new body replaces any previous one. The
                // unit factor is set before CreateBody, following the family's inch flag. Only the
                // first solid from the library is built, and an empty result makes First throw.
                // Any other definition type throws.
                SolidFactory _SolidFactory = new SolidFactory(this);
                _SolidFactory.Clear();
                var _Solids = NormPartsLibrary.GetSolidData(_Definition);
                _SolidFactory.SetUnitFactor(_Definition.Family.IsInch);
                _SolidFactory.CreateBody(_Solids.First(), false, _SolidFactory.getNormtype(_Definition));
                SetMaterial(_Definition.Material);
            }else
                throw new Exception("Wrong definition type");
        }

        public override void DeleteBody()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
