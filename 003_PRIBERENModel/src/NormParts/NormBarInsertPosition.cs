/*
 * Insertion points: 1–9 run bottom to top within each column, columns left to right; NullPoint is
 * 0 and Different is 10.
 */
namespace PRIBEREN.Model.NormParts
{
    public enum NormBarInsertPosition
    {
        NullPoint = 0,
        BottomLeft = 1,
        CenterLeft = 2,
        TopLeft = 3,
        BottomCenter = 4,
        Center = 5,
        TopCenter = 6,
        BottomRight = 7,
        CenterRight = 8,
        TopRight = 9,
        Different = 10
    }
}
