using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;

using System.Collections.ObjectModel;
using System.Linq;

namespace PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter
{
    /// <summary>
    /// A folder of a bar definition library in the profile definition centre: its sub-folders,
    /// bars and parts, and the bars and parts the user selected in it.
    /// </summary>
    public class BarDefFolderVM : BaseVM
    {
        public BarDefFolderVM(BarDefLibrary library, BarDefFolder folder)
        {
            ActiveLibrary = library;
            Folder = folder;
            Refresh();
        }

        public BarDefLibrary ActiveLibrary { get; }

        public BarDefFolder Folder { get; }

        public string Name => Folder.Label;

        public ObservableCollection<BarDefFolderVM> SubFolders { get; } = new ObservableCollection<BarDefFolderVM>();

        public ObservableCollection<BarDefinitionVM> Bars { get; } = new ObservableCollection<BarDefinitionVM>();

        public ObservableCollection<PartVM> Parts { get; } = new ObservableCollection<PartVM>();

        public ObservableCollection<BarDefinitionVM> SelectedBars { get; } = new ObservableCollection<BarDefinitionVM>();

        public ObservableCollection<PartVM> SelectedParts { get; } = new ObservableCollection<PartVM>();

        /// <summary>
        /// Reads the folder's content again, for instance after an import into it; selections of
        /// items that are gone are dropped.
        /// </summary>
        public void Refresh()
        {
            SubFolders.Clear();
            foreach (var folder in Folder.Folders ?? Enumerable.Empty<BarDefFolder>())
                SubFolders.Add(new BarDefFolderVM(ActiveLibrary, folder));
            Bars.Clear();
            foreach (var bar in Folder.Bars)
                Bars.Add(new BarDefinitionVM(bar));
            Parts.Clear();
            foreach (var part in Folder.Parts)
                Parts.Add(new PartVM(part));
            foreach (var bar in SelectedBars.Where(bar => !Bars.Contains(bar)).ToList())
                SelectedBars.Remove(bar);
            foreach (var part in SelectedParts.Where(part => !Parts.Contains(part)).ToList())
                SelectedParts.Remove(part);
            NotifyPropertyChanged(nameof(Name));
        }

        public override string ToString() => Name;
    }
}
