/*
 * Text position for manufacturing drawings; only the dimension line is defined.
 */
namespace PRIBEREN.Model
{
    public enum ManufacturingDrawingTextPosition
    {
        DimensionLine,
    }
}
