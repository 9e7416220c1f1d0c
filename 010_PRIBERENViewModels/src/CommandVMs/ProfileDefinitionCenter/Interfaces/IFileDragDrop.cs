/*
 * Lets bar definition folders take drops: set a target folder, drop data onto one, read the
 * current folder.
 */
using System.Windows;

namespace PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter.Interfaces
{
    public interface IFileDragDrop
    {
        void SetTargetFolder(BarDefFolderVM targetFolder);
        void DropData(IDataObject dataObject, object dragFolder, BarDefFolderVM targetFolder);
        BarDefFolderVM GetCurrentFolder();
    }
}
