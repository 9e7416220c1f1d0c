/*
 * The values a bar definition's Type can take, from standard and facade bars to DXF, plate
 * material, post, profile and frame.
 */
namespace PRIBEREN.Model.Definitions
{
    public enum BarDefinitionType
    {
        Standard,
        ElementFassadeLeft,
        ElementFassadeRight,
        StandardFassade,
        Left,
        Right,
        Typical,
        AxisLeft,
        AxisRight,
        Bridged,
        Dxf,
        Rectangular,
        Porch_Beam,
        PlateMaterial,
        Horizontal,
        Post,
        Profile,
        Frame,
    }
}
