/*
 * Part occurrence marked with the PanelPart component type, built either as a new part or around
 * an existing occurrence.
 */
using System;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;

namespace Model.Impl.Inventor.PlatformObjects
{
    class InvPanelPartOccurrence : InvPartOccurrence
    {
        /// <summary>
        /// Creates a new component, passing only the type to the base.
        /// </summary>
        internal InvPanelPartOccurrence() : base (ElementComponentType.PanelPart) {}

        internal InvPanelPartOccurrence(ComponentOccurrence occurence) : base(occurence, ElementComponentType.PanelPart)
        { }

		public override IPlatformObject CreateReferencedCopy()
		{
			throw new NotImplementedException();
		}

		public override void DeleteBody()
		{
			throw new NotImplementedException();
		}

		public override void GenerateBody(IInstanceDefinition definition)
		{
			throw new NotImplementedException();
		}
	}
}
