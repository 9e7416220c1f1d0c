/*
 * Declares a panel part definition: its own id type, a layer type, thickness and trim in
 * millimetres, and an equality test against another panel part.
 */
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model
{
    public interface IPanelPartDefinition : IPartDefinition
    {
        bool IsEqualTo(IPanelPartDefinition other);
        /// <summary>The id the panel definition finds its part by (GetPart).</summary>
        new PanelPartDefinitionID Id { get; }
        PanelLayerType LayerType { get; }
        PRIBEREN.Model.Data.Units.Millimeter Thickness { get; }
        PRIBEREN.Model.Data.Units.Millimeter Trim { get; }
    }
}
