/*
 * Wraps one library folder for display in a tree. It builds child VMs for all subfolders
 * recursively at construction, so the whole subtree exists as soon as the root is created.
 * Expansion and selection state raise change notifications for the view only when their value
 * actually changes.
 */
using System.Collections.ObjectModel;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class LibraryFolderVM : BaseVM
    {
        #region Properties

        public ObservableCollection<LibraryFolderVM> Folders { get; } = new ObservableCollection<LibraryFolderVM>();

        public LibraryFolderVM(BarDefFolder folder, LibraryFolderVM parent)
        {
            Parent = parent;
            ModelFolder = folder;

            // Children are created once here; nothing in this class refreshes the collection from
            // the model later.
            if (ModelFolder.Folders.Count > 0)
            {
                foreach (BarDefFolder subFolder in folder.Folders)
                {
                    Folders.Add(new LibraryFolderVM(subFolder, this));
                }
            }
        }

        public LibraryFolderVM Parent { get; }

        public BarDefFolder ModelFolder { get; }

        public string Label => ModelFolder.Label;

        

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    NotifyPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        private bool _IsSelected;
        public bool IsSelected 
        {
            get { return _IsSelected; }
            set
            {
                if(_IsSelected != value)
                {
                    _IsSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Counts only parts directly in this folder, not in subfolders.
        /// </summary>
        public bool HasParts
        {
            get
            {
                return ModelFolder.Parts.Count > 0;
            }
        }

        public bool HasBars
        {
            get
            {
                return ModelFolder.Bars.Count > 0;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Equality is defined only against a BarDefFolder: it is true when obj is the wrapped
        /// folder and false for any other object, including LibraryFolderVM instances.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is BarDefFolder other))
                return false;
            else
                return this.ModelFolder == other;
        }
        #endregion
    }
}
