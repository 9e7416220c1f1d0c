/*
 * Panel occurrence in an assembly. Create wraps a valid occurrence only when the caller asserts
 * the Panel type or the definition's stored type is Panel, and returns null otherwise. The panel
 * definition id is kept in definition-level data, shared by all occurrences of that document. The
 * surface id, offset, edge ids and panel id are kept in per-occurrence data.
 */
using System;
using System.Collections.Generic;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;
using Model.Impl.Inventor.Helpers;

namespace Model.Impl.Inventor.PlatformObjects
{
    public class InvPanelOccurrence : InvAssemblyOccurrence, IPanelPlatformObject
    {
        const string DefinitionID = "DefinitionID";

        static bool IsOfType(ComponentOccurrence occurrence)
        {
            return InvOccurenceDefinition.GetComponentType(occurrence.Definition) == ElementComponentType.Panel;
        }

        internal static InvPanelOccurrence Create(ComponentOccurrence occurrence, ElementComponentType type = ElementComponentType.None)
        {
            if (ComponentHelper.IsValid(occurrence) && (type == ElementComponentType.Panel || IsOfType(occurrence)))
            {
                return new InvPanelOccurrence(occurrence);
            }
            return null;
        }

        InvPanelOccurrence(ComponentOccurrence occurence) :
            base(ElementComponentType.Panel, occurence)
        {}

        internal InvPanelOccurrence() : base(ElementComponentType.Panel, "")
        {}

		public override IPlatformObject CreateReferencedCopy()
		{
			throw new NotImplementedException();
		}

        public PanelDefinitionID DefinitionId
        {
            get
            {
                // An unset id reads as a PanelDefinitionID around Guid.Empty.
                return new PanelDefinitionID(DefinitionData.Get(DefinitionID, Guid.Empty));
            }
            set
            {
                DefinitionData.Set(DefinitionID, value.Value);
            }
        }

        public SurfaceID SurfaceId
        {
            get
            {
                return SurfaceID.Get(ObjectData);
            }
            set
            {
				IGenData _Data = ObjectData;
                if (value == null)
                {
                    // Assigning null removes the stored surface id rather than saving an empty
                    // one.
                    SurfaceID.Clear(_Data);
                }else
                    value.Save(_Data);
            }
        }

        const string PN_Offset = "Offset";
        const string PN_EdgeIDs = "EdgeIDs";

        /// <summary>
        /// Offset of the panel from its surface, kept per occurrence; 0 when none is stored.
        /// </summary>
        public Millimeter Offset
        {
            get => new Millimeter(ObjectData.Get(PN_Offset, 0.0));
            set => ObjectData.Set(PN_Offset, value.Value);
        }

        /// <summary>
        /// Ids of the surface outline segments, kept per occurrence; null when none are stored.
        /// </summary>
        public List<PanelEdgeID> EdgeIDs
        {
            get => ObjectData.Get(PN_EdgeIDs, (List<PanelEdgeID>)null);
            set => ObjectData.Set(PN_EdgeIDs, value);
        }

        public PanelID PanelId
        {
            get
            {
                return PanelID.Get(ObjectData);
            }
            set
            {
				IGenData _Data = ObjectData;
                if (value == null)
                {
                    // Null clears the stored panel id, as with SurfaceId.
                    PanelID.Clear(_Data);
                }
                else
                    value.Save(_Data);
            }
        }
    }
}
