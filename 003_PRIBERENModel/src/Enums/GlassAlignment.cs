/*
 * Alignment values: sides, internal or external, central, area, visible only, or none.
 */
namespace PRIBEREN.Model.Enums
{
    public enum GlassAlignment
    {
        NONE,
        LEFT,
        RIGHT,
        BOTH,
        TOP,
        BOTTOM,
        UNDEFINED,
        EXTERNAL,
        INTERNAL,
        CENTRAL,
        AREA,
        VISIBLE_ONLY,
    }
}
