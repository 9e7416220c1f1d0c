/*
 * Value sets for fastener units, filters, views and labels, plus a preview callback.
 */
namespace PRIBEREN.ViewModels.CommandVMs.FastenerVM
{
    #region Enums

    public enum UnitTypes
    {
        Millimeter,
        Inches,
        Undefined
    }

    public enum FilterTypes
    {
        StandardNorms,
        Manufacturer,
        None
    }

    /// <summary>
    /// Matches GdxFolder.ViewDirection by order and value for its ten members, then adds CustomView
    /// at 10.
    /// </summary>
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
        BottomView,
        CustomView
    }

    public enum LabelMode
    {
        OnlyPrefix,
        OnlyLabel,
        Both
    }       

    #endregion

    public delegate void UpdatePreviewAction(bool updateSelectionGraphic);
}
