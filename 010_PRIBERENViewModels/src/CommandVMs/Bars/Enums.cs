/*
 * Selection modes and LogiKal profile kinds; both enums default to None, their first member.
 */
namespace PRIBEREN.ViewModels.CommandVMs.Bars
{
    public enum SelectionMode
    {
        None,
        Edge,
        LongEdge,
        Face,
        BorderFace
    }

    public enum LogiKalProfileType
    {
        None,
        Single,
        Facade,
        Window
    }
}
