/*
 * View directions and view types used by IGdxViewControl; defaults are SouthWest and None.
 */
namespace PRIBEREN.ViewModels.GdxFolder
{
    public enum ViewDirection
    {
        SouthWest,
        SouthEast,
        NorthEast,
        NorthWest,
        FrontView,
        RearView,
        SideViewLeft,
        SideViewRight,
        TopView,
        BottomView
    }
    public enum ViewType
    {
        None,
        Standard,
        HiddenView,
        Raster,
        JoinLeft,
        JoinRight,
        Unwind
    }
}
