/*
 * Definition states and export selection modes; defaults are UpToDate and Visibility.
 */
namespace PRIBEREN.ViewModels.CommandVMs.LogiKal
{
    public enum LogiKalDefinitionState
    {
        UpToDate,
        OutOfDate,
        Deleted
    }

    public enum LogiExportSelectionMode
    {
        Visibility,
        ObjectSelection
    }
}
