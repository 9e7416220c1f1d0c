/*
 * Kinds of panel layer, from plate, glazing and spacer layers to filling gas, concrete,
 * polystyrene and PuR.
 */
namespace PRIBEREN.Model
{
    public enum PanelLayerType
    {
        Undefined,
        Plate,
        Glazing,
        Spacer,
        SpacerWithInsulation,
        Different,
        Pane,
        Infill,
        Outer,
        Impost,
        FillingGas,
        DoubleLayer,
        MainStructure,
        Concrete,
        Polystyrene,
        PuR,
    }
}
