/*
 * Four planar direction values: unknown, material, outside and border.
 */
namespace PRIBEREN.Model.Enums
{
    public enum PlanarDirection
    {
        Unknown,
        Material,
        Outside,
        Border,
    }
}
