/*
 * Lets the user pick a folder of a bar definition library from a tree, for bars or parts as set by
 * the selector's FolderSelectionType. The constructor wraps each top-level folder below the
 * library's main folder in a LibraryFolderVM, which builds its own subtree. It then finds the VM
 * for the folder passed in by a depth-first search and selects it. Changing CurrentFolderVM
 * immediately makes that folder current in the library. CanApply allows applying only when the
 * chosen folder holds the needed content and, unless subfolders are included, differs from the
 * starting folder.
 */
using System;
using System.Collections.ObjectModel;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.ControlVMs.Interfaces;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class LibraryFolderSelectionVM : CommandVM
    {
        #region Properties

        public ObservableCollection<LibraryFolderVM> LibMainFolders { get; } = new ObservableCollection<LibraryFolderVM>();

        /// <summary>
        /// Holds the folder that was current when the dialog opened; HasFolderChanged compares
        /// against it.
        /// </summary>
        public BarDefFolder _SelectedFolder;

        private LibraryFolderVM _CurrentFolder;

        public LibraryFolderSelectionVM(BarDefLibrary library, BarDefFolder currentFolder, ILibraryFolderSelectorVM mainVM, bool useSubFolder)
        {
            ActiveLibrary = library;

            _SelectedFolder = currentFolder;

            MainVM = mainVM;

            // The main folder itself gets no VM; its direct children become the roots, each with a
            // null parent.
            foreach (BarDefFolder folder in library.MainFolder.Folders)
            {                
                LibMainFolders.Add(new LibraryFolderVM(folder, null));                
            }

            // Does nothing for a null folder or one not found in the tree, which leaves
            // CurrentFolderVM null, so CanApply returns false.
            SetSelection(currentFolder);

            UseSubFolders = useSubFolder;
        }

        public LibraryFolderVM CurrentFolderVM
        {
            get { return _CurrentFolder; }
            set
            {
                // Setting the VM also sets the library's current folder, so the model follows the
                // selection before apply.
                if(_CurrentFolder != value)
                {
                    _CurrentFolder = value;
                    ActiveLibrary.SetCurrentFolder(_CurrentFolder.ModelFolder);
                    
                    NotifyPropertyChanged(nameof(CurrentFolderVM));
                }
            }
        }

        private ILibraryFolderSelectorVM MainVM { get; }

        public BarDefLibrary ActiveLibrary { get; private set; }

        public bool UseSubFolders { get; set; }

        /// <summary>
        /// The subfolder option is shown only when parts are being selected.
        /// </summary>
        public bool SubFolderSelectionVisibility => MainVM.Type == FolderSelectionType.Part;

        #endregion

        #region Methods

        protected override bool OnApply()
        {
            var test = CurrentFolderVM.ModelFolder;

            var test2 = _SelectedFolder;

            return true;
        }

        protected override bool CanApply()
        {
            if (MainVM.Type == FolderSelectionType.Part && CurrentFolderVM != null)
            {
                // With subfolders included, no change of folder is required: parts in the folder
                // or in any descendant are enough.
                if (UseSubFolders)                
                    return this.HasParts(CurrentFolderVM.ModelFolder);
                
                // Otherwise the folder must differ from the starting one and hold parts directly.
                if (!HasFolderChanged())
                    return false;
                else
                    return CurrentFolderVM.HasParts;
            }

            if (MainVM.Type == FolderSelectionType.Bar && CurrentFolderVM != null)
            {
                if (!HasFolderChanged())
                    return false;

                else
                    return CurrentFolderVM.HasBars;
            }

            // Reached when there is no current folder, or when the selection type is neither Part
            // nor Bar.
            return false;
        }

        private void SetSelection(BarDefFolder folder)
        {
            if (folder == null)
                return;

            foreach (var libFolderVM in LibMainFolders)
            {
                var currentFolder = this.FindlibFolderVM(folder, libFolderVM);
                if (currentFolder != null)
                {
                    CurrentFolderVM = currentFolder;
                    CurrentFolderVM.IsSelected = true;
                    return;
                }
                
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that compares model folders and returns the first matching
        /// VM, or null.
        /// </summary>
        private LibraryFolderVM FindlibFolderVM(BarDefFolder folder, LibraryFolderVM folderVM)
        {
            if (folder == folderVM.ModelFolder)
                return folderVM;

            foreach (var subFolder in folderVM.Folders)
            {
                var result = this.FindlibFolderVM(folder, subFolder);
                if (result != null)
                    return result;
            }
            
            return null;
        }

        /// <summary>
        /// Untyped form for use from the view; any argument that is not a LibraryFolderVM becomes
        /// null through the cast.
        /// </summary>
        public Func<object, object, bool> IsDescendantOfPredicate => IsDescendantOf;

        private bool IsDescendantOf(object descendant, object ancestor)
        {
            return IsDescendantOf(descendant as LibraryFolderVM, ancestor as LibraryFolderVM);
        }

        private bool IsDescendantOf(LibraryFolderVM descendant, LibraryFolderVM ancestor)
        {
            if (FindParent(descendant, ancestor) is null)
                return false; // No ancestor

            else
                return true; // Descendant is a child in tree structure -> descendant IS descendant of ancestor
        }

        /// <summary>
        /// Returns the direct parent of descendant within ancestor's subtree, or null if descendant
        /// is not below ancestor. Example: for root R with child A and grandchild B, FindParent(B,
        /// R) recurses into A and returns A.
        /// </summary>
        public LibraryFolderVM FindParent(LibraryFolderVM descendant, LibraryFolderVM ancestor)
        {
            foreach (var folder in ancestor.Folders)
            {
                if (folder == descendant)
                    return ancestor;

                var result = FindParent(descendant, folder);

                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Unlike LibraryFolderVM.HasParts, this also searches all nested folders.
        /// </summary>
        private bool HasParts(BarDefFolder folder)
        {
            if (folder.Parts.Count > 0)
                return true;

            foreach (var pFolder in folder.Folders)
            {
                if (this.HasParts(pFolder))
                    return true;
            }

            return false;
        }

        private bool HasFolderChanged()
        {
            // Relies on LibraryFolderVM.Equals, which matches the wrapped model folder against a
            // BarDefFolder. As a result, a null starting folder always counts as changed.
            if (CurrentFolderVM != null && CurrentFolderVM.Equals(_SelectedFolder))
                return false;
            else
                return true;
        }

        #endregion

        #region Fields

        #endregion
    }
}
