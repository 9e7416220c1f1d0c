using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using System.Collections.Generic;
using PRIBEREN.Model.PlatformObjects;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Defines a part that can be placed on a <see cref="IPanelDefinition">IPanelDefinition</see>.
    /// </summary>
    public interface IPanelDefinition: IGroupDefinition, IPartDefinition
    {
        /// <summary>
        /// A typed id that replaces the generic DefinitionID on this definition.
        /// </summary>
        PanelDefinitionID Id { get;  }

        InfillType InfillType { get; }

        /// <summary>
        /// Gets the item number of the plans if inported by dxf
        /// </summary>
        PlanarItemNumber PlanarItemNumber { get; }
                    /// <summary>
        /// Gets the collection of the panels parts
        /// </summary>
							List<IPanelPartDefinition> Parts { get; }

		/// <summary>
		/// The whole panel thickness, in millimetres.
		/// </summary>
		Millimeter Thickness { get; }


		/// <summary>
		/// Find a panel definition part based on <see cref="PanelPartDefinitionID">ID</see>.
		/// </summary>
		/// <param name="id">The panel part definition ID</param>
		/// <returns><see cref="IPanelPartDefinition">Panel part definition</see></returns>
		IPanelPartDefinition GetPart( PanelPartDefinitionID id);

        /// <summary>
        /// Recursively check this <see cref="IPanelDefinition"/> defitnition againts the given one.
        /// </summary>
        /// <remarks>
        /// 
        /// Note: There is singificant difference to the of <see cref="Equals"/> method. 
        /// 
        /// Only critical properties are compared (affecting calculations), cosmetic or cumputed attributes are not compared
        /// 
        /// </remarks>
        bool IsEqualTo(IPanelDefinition value);


        /// <summary>
        /// Pairs with MergeBack. This merge is not limited to the parts the two definitions have in
        /// common.
        /// </summary>
        IPanelDefinition MergeWith(IPanelDefinition other);

        /// <summary>
        /// Iterates only over the similar parts of the two panel definitions returning definition that is less restrictive
        /// </summary>
        IPanelDefinition MergeBack(IPanelDefinition other); 


    }
}
