/*
 * Rotational orientation: clockwise, counterclockwise, or undefined.
 */
namespace PRIBEREN.Model
{
    public enum Orientation
    {
        Undefined,
        Clockwise,
        CounterClockwise,
    }
}
