/*
 * Two edge kinds: a straight line or an arc.
 */
namespace PRIBEREN.Model
{
    public enum EdgeType
    {
        Line,
        Arc,
    }
}
