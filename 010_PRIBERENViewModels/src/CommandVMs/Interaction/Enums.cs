/*
 * Interaction selection modes; each defaults to its first member: LineOrPoint, Splits or None.
 */
namespace PRIBEREN.ViewModels.CommandVMs.Interaction
{
    public enum SelectionMode
    {
        LineOrPoint
    }

    public enum BarAndWorkPlaneSelectionMode
    {
        Splits,
        BarCutPlanes
    }

    public enum PositionSelectionMode
    {
        None,
        Face,
        Hole
    }
}
