/*
 * Infill materials: glass, sheet, sheet metal, metal, wood, mixed or different.
 */
namespace PRIBEREN.Model
{
    public enum InfillType
    {
        Glass,
        Sheet,
        Different,
        SheetMetal,
        Metal,
        Mixed,
        Wood,
    }
}
