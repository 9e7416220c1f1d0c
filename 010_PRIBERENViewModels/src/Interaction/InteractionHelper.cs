/*
 * Decides whether a bar's axis direction counts as inverted. Middle alignment and plate-material
 * bars follow the InvertAxes choice from the selection view model, and every other case uses
 * BarDefinition's rule for that type and alignment.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.ViewModels.Interaction;


namespace PRIBEREN.ViewModels.Interaction
{
    public static class InteractionHelper
    {
        public static bool IsDirectionInverted(BarDefinitionType barDefinitionType, AxisAlignment alignment, IAxisSelectionVM selectionVM)
        {
            if (alignment == AxisAlignment.Middle)
                return selectionVM.InvertAxes;
            if (barDefinitionType == BarDefinitionType.PlateMaterial)            
                return selectionVM.InvertAxes;
            return BarDefinition.IsInverted(barDefinitionType, alignment);
        }
    }
}
