/*
 * Wraps a framework part occurrence and exposes its geometry version, a params-state ID and the
 * panel side, the last two read from definition data.
 */
using Inventor;

using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.PlatformObjects;

using Model.Impl.Inventor.Helpers;

namespace Model.Impl.Inventor.PlatformObjects
{
	public class InvFrameworkOccurence : InvPartOccurrence, IFrameworkPlatformPartObject
	{
		private const string PN_PanelSide = "PanelSide";

		private static void SetParamsStateID(PartComponentDefinition part, ParamsStateID id)
		{
			var genData = AttributeHelper.GetGenData(
				part,
				true);

			// A null ID clears the stored one from the part's generation data.
			if (id == null)
				ParamsStateID.Clear(genData);
			else
				id.Save(genData);
		}

		public static void UpdateParamsStateID(PartComponentDefinition part)
		{
			// Stamps the part with a newly created ID.
			var id = new ParamsStateID();

			SetParamsStateID(part, id);
		}

		internal InvFrameworkOccurence(ComponentOccurrence occurence)
			: base(occurence, ElementComponentType.Framework)
		{
		}

        public string GeometryId
        {
            get { return Definition.NativeDefinition.ModelGeometryVersion; }
        }

        public ParamsStateID ParametersStateId
		{
			get { return ParamsStateID.Get(this.DefinitionData); }
			set
			{
				// Writes only when the value differs from the stored one.
				if (value != this.ParametersStateId)
					SetParamsStateID(NativeDefinition, value);
			}
		}

		public PanelSide PanelSide
		{
			// Outside when no side has been stored.
			get { return this.DefinitionData.Get(PN_PanelSide, PanelSide.Outside); }
			set { this.DefinitionData.Set(PN_PanelSide, value); }
		}
	}
}
