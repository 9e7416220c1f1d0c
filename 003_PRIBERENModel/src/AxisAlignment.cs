/*
 * Ways of aligning along an axis: middle, left, right or none.
 */
namespace PRIBEREN.Model
{
    public enum AxisAlignment
    {
        Middle,
        Left,
        Right,
        None,
    }
}
