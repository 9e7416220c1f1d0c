/*
 * Pairs one material with one thickness for a panel layer; both are set once in the constructor
 * and only readable from outside.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Definitions
{
    public class PanelDefinitionLayer
    {
        public PanelDefinitionLayer(Material material, Millimeter thickness)
        {
            this.Material = material;
            this.Thickness = thickness;
        }

        public Material Material { get; private set; }
        public Millimeter Thickness { get; private set; }
    }
}
