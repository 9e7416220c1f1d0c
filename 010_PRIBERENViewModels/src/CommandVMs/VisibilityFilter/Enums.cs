/*
 * Part kinds and filter categories for visibility filtering; FilterCategory defaults to None.
 */
namespace PRIBEREN.ViewModels.CommandVMs.VisibilityFilter
{
    public enum PartType
    {
        CutClass,
        Panel,
        Fastener
    }
    public enum FilterCategory
    {
        None,
        Material,
        ItemNumber,
        Tag
    }
}
