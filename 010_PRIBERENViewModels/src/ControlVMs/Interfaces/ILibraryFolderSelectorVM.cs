/*
 * Exposes a read-only FolderSelectionType: None, Part or Bar.
 */
namespace PRIBEREN.ViewModels.ControlVMs.Interfaces
{
    public interface ILibraryFolderSelectorVM
    {
        FolderSelectionType Type { get; }
    }
}
