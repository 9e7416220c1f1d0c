/*
 * Folder selection kinds; an unset value reads as None.
 */
namespace PRIBEREN.ViewModels.ControlVMs
{
    public enum FolderSelectionType
    {
        None,
        Part,
        Bar
    }
}
