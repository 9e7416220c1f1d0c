/*
 * What tagging covers: nothing, everything, cut classes, or extended item numbers and materials.
 */
namespace PRIBEREN.Model
{
    public enum TaggingMode
    {
        None,
        All,
        CutClasses,
        ExtendedItemnumber,
        ExtendedMaterial,
    }
}
