/*
 * Where on an axis a point lies: start, end, middle or none.
 */
namespace PRIBEREN.Model
{
    public enum AxisPointType
    {
        None,
        Start,
        End,
        Middle
    }
}
