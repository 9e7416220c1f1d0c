/*
 * Manages two block lists side by side: the blocks of the drawing's own library and those of a
 * .blk file the user opens. Selecting in either list records that block as ActiveBlock and its
 * library as ActiveLibrary, and rename, delete and preview all act on that pair. Import copies the
 * selected file block into the drawing, and export copies the selected drawing block into the file
 * library. Both ask the user before resolving a name clash. Derived classes create new blocks and
 * insert them; applying is always allowed and reports false.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Libraries.BlockLibrary;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.GdxFolder;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public abstract class NormBlkLibVM : CommandVM
    {
        private Block _SelectedDrawingBlock;
        private Block _SelectedLibraryBlock;

        /// <summary>
        /// Replaced once in the constructor with a list filled from the drawing library; after that
        /// only its contents change.
        /// </summary>
        public ObservableCollection<Block> DrawingBlocks { get; } = new ObservableCollection<Block>();

        /// <summary>
        /// Settable because opening a file swaps in a new collection, which is why OpenBlockLibrary
        /// raises this notification by hand.
        /// </summary>
        public ObservableCollection<Block> LibraryBlocks { get; set; } = new ObservableCollection<Block>();

        public Gdx CurrentPreview { get; } = new Gdx();

        protected NormBlkLibVM(BlockLibrary drawingLibrary)
        {
            // Copies the library's block list at construction; later additions and removals are
            // mirrored into this collection by each command.
            DrawingBlocks = new ObservableCollection<Block>(drawingLibrary.Blocks);
            DrawingLibrary = drawingLibrary;
            CommandCreateNewBlock = new RelayCommand(CreateNewBlock);
            CommandOpenBlkLibrary = new RelayCommand(OpenBlockLibrary);
            // Import, export, delete and purge get can-execute checks; create, open and insert are
            // always enabled.
            CommandImport = new RelayCommand(ImportBlock, CanImportBlock);
            CommandExport = new RelayCommand(ExportBlock, CanExportBlock);
            CommandInsert = new RelayCommand(InsertBlock);
            CommandDelete = new RelayCommand(DeleteBlocks, CanDeleteBlock);
            CommandPurge = new RelayCommand(PurgeBlock, CanPurgeBlock);
        }

        protected abstract Block CreateNewBlock();

        public void CreateNewBlock(object b)
        {
            var block = CreateNewBlock();
            // A null result from the derived creator adds nothing and keeps the current selection.
            if (block != null)
            {
                DrawingBlocks.Add(block);
                SelectedDrawingBlock = block;
            }
        }

        public void OpenBlockLibrary(object b)
        {
            var dialog = new OpenFileDialog {DefaultExt = ".blk", Filter = "Block documents (.blk)|*.blk"};
            var result = dialog.ShowDialog();
            if (result == true)
            {
                var filepath = dialog.FileName;
                var bl = OpenBlkLibrary(filepath);
                LibraryBlocks = new ObservableCollection<Block>(bl.Blocks);
                NotifyPropertyChanged(nameof(LibraryBlocks));
                // BlockLibrary is set before the first block is selected because the
                // SelectedLibraryBlock setter makes BlockLibrary the active library, and the
                // preview reads it.
                BlockLibrary = bl;
                CurrentLibraryFile = filepath;
                NotifyPropertyChanged(nameof(CurrentLibraryFile));
                // Selecting the first block switches the active library to this file; an empty
                // file leaves no library block selected.
                _SelectedLibraryBlock = null;
                SelectedLibraryBlock = bl.Blocks.FirstOrDefault();
                NotifyPropertyChanged(nameof(SelectedLibraryBlock));
            }
        }

        public void ImportBlock(object b)
        {
            // The else below belongs to the name check, so nothing happens when no library block
            // is selected.
            if (CanImportBlock(b))
                if (!DrawingLibrary.IsNameUsed(SelectedLibraryBlock.Name))
                {
                    var importedBlock = DrawingLibrary.ImportBlock(SelectedLibraryBlock, BlockLibrary, UserInput.Nothing);
                    DrawingBlocks.Add(importedBlock);
                    SelectedDrawingBlock = importedBlock;
                }
                else
                {
                    // Yes overwrites the existing drawing block and leaves the list as it is. No
                    // imports the block as a further entry and adds it to the list. Cancel does
                    // nothing.
                    var overwrite = MessageBox("Möchten sie den Block ersetzen?", MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Warning);
                    if (overwrite == MessageBoxResult.Yes)
                    {
                        var importedBlock = DrawingLibrary.ImportBlock(SelectedLibraryBlock, BlockLibrary,
                            UserInput.Yes);
                        SelectedDrawingBlock = importedBlock;
                        // Assigning CurrentBlockName runs the rename path on ActiveBlock with the
                        // library block's name, which repositions the entry and reselects it in
                        // the list of the active library.
                        CurrentBlockName = SelectedLibraryBlock.Name;
                    }
                    else if (overwrite == MessageBoxResult.No)
                    {
                        var importedBlock = DrawingLibrary.ImportBlock(SelectedLibraryBlock, BlockLibrary,
                            UserInput.No);
                        DrawingBlocks.Add(importedBlock);
                        SelectedDrawingBlock = importedBlock;
                    }
                }
        }

        public void ExportBlock(object b)
        {
            if (CanExportBlock(b))
            {
                // CanExportBlock checks only the drawing selection, so exporting before any file
                // is opened ends here with a warning.
                if (BlockLibrary == null)
                {
                    MessageBox("Bibliothek ist nicht vorhanden!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!BlockLibrary.IsNameUsed(SelectedDrawingBlock.Name))
                {
                    var exportedBlock = BlockLibrary.ImportBlock(SelectedDrawingBlock, DrawingLibrary, UserInput.Nothing);
                    LibraryBlocks.Add(exportedBlock);
                    SelectedLibraryBlock = exportedBlock;
                }
                else
                {
                    // The choices are the same as on import with the roles reversed: Yes replaces
                    // the library block, No adds a further entry to LibraryBlocks, and Cancel
                    // leaves both libraries untouched.
                    var overwrite = MessageBox("Möchten sie den Block ersetzen?", MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Warning);
                    if (overwrite == MessageBoxResult.Yes)
                    {
                        var exportedBlock =
                            BlockLibrary.ImportBlock(SelectedDrawingBlock, DrawingLibrary, UserInput.Yes);
                        SelectedLibraryBlock = exportedBlock;
                        CurrentBlockName = SelectedDrawingBlock.Name;
                    }
                    else if (overwrite == MessageBoxResult.No)
                    {
                        var exportedBlock =
                            BlockLibrary.ImportBlock(SelectedDrawingBlock, DrawingLibrary, UserInput.No);
                        LibraryBlocks.Add(exportedBlock);
                        SelectedLibraryBlock = exportedBlock;
                    }
                }
            }
        }

        public bool CanImportBlock(object b)
        {
            return SelectedLibraryBlock != null;
        }

        public bool CanExportBlock(object b)
        {
            return SelectedDrawingBlock != null;
        }

        public void InsertBlock(object b)
        {
            if (SelectedDrawingBlock != null)
                InsertBlock(SelectedDrawingBlock);
        }

        public void PurgeBlock(object b)
        {
            var input = MessageBox("Möchten sie alles bereinigen?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (input == MessageBoxResult.Yes)
            {
                // Purges the drawing library and then empties the visible list; the file library
                // is left as it is.
                DrawingLibrary.PurgeBlocks();
                DrawingBlocks.Clear();
            }
        }

        public bool CanPurgeBlock(object b)
        {
            // Purge is enabled once the drawing library holds at least one block, counted in the
            // library itself rather than in DrawingBlocks.
            if (DrawingLibrary.Blocks.Count >= 1)
                return true;
            return false;
        }

        public void DeleteBlocks(object b)
        {
            var input = MessageBox("Möchten sie den Block löschen?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (input == MessageBoxResult.Yes)
            {
                // Deletes from whichever library was last selected. That library's source then
                // decides which list loses its selected entry: Cfg for the drawing list and
                // BlkData for the file list.
                ActiveLibrary.DeleteBlock(ActiveBlock);
                if (ActiveLibrary.Source == Source.Cfg)
                {
                    DrawingBlocks.Remove(SelectedDrawingBlock);
                }
                else if (ActiveLibrary.Source == Source.BlkData)
                {
                    LibraryBlocks.Remove(SelectedLibraryBlock);
                }
            }
        }

        public bool CanDeleteBlock(object b)
        {
            if (ActiveBlock == null)
                return false;
            return true;
        }

        public Block SelectedDrawingBlock
        {
            get => _SelectedDrawingBlock;
            set
            {
                // A null value or the already active block skips the field update, library switch
                // and preview redraw. ActiveBlock is still assigned below, so a null selection
                // clears ActiveBlock while _SelectedDrawingBlock keeps its last block.
                if (value != null && ActiveBlock != value)
                {
                    _SelectedDrawingBlock = value;
                    ActiveLibrary = DrawingLibrary;
                    NotifyPropertyChanged(nameof(SelectedDrawingBlock));
                    UpdatePreview(_SelectedDrawingBlock);
                }

                ActiveBlock = value;
                NotifyPropertyChanged(nameof(CurrentBlockName));
            }
        }

        public string CurrentBlockName
        {
            get => ActiveBlock == null ? string.Empty : ActiveBlock.Name;
            set
            {
                // An invalid name only shows a warning and leaves the block and both lists
                // unchanged.
                if (ActiveLibrary.NameValid(value))
                {
                    ActiveLibrary.RenameBlock(ActiveBlock, value);
                    if (ActiveLibrary.Source == Source.Cfg)
                    {
                        var toRenamed = ActiveBlock;
                        // Removing and re-adding makes the ObservableCollection raise change
                        // events, so a bound list shows the new name, and Move restores the
                        // position. For example, a block at index 2 of 5 is appended at index 4
                        // and then moved back to 2.
                        var originalIndex = DrawingBlocks.IndexOf(ActiveBlock);
                        DrawingBlocks.Remove(toRenamed);
                        DrawingBlocks.Add(toRenamed);
                        var to = DrawingBlocks.IndexOf(toRenamed);
                        DrawingBlocks.Move(to, originalIndex);
                        // Reselecting the same block skips the preview in the setter because it is
                        // already ActiveBlock, but it raises CurrentBlockName again.
                        SelectedDrawingBlock = toRenamed;
                    }

                    if (ActiveLibrary.Source == Source.BlkData)
                    {
                        var toRenamed = ActiveBlock;
                        var originalIndex = LibraryBlocks.IndexOf(ActiveBlock);
                        LibraryBlocks.Remove(toRenamed);
                        LibraryBlocks.Add(toRenamed);
                        var to = LibraryBlocks.IndexOf(toRenamed);
                        LibraryBlocks.Move(to, originalIndex);
                        SelectedLibraryBlock = toRenamed;
                    }
                }
                else
                {
                    var message = "Ungültiger Name";
                    MessageBox(message, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        public Block SelectedLibraryBlock
        {
            get => _SelectedLibraryBlock;
            set
            {
                if (value != null && ActiveBlock != value)
                {
                    _SelectedLibraryBlock = value;
                    ActiveLibrary = BlockLibrary;
                    NotifyPropertyChanged(nameof(SelectedLibraryBlock));
                    UpdatePreview(_SelectedLibraryBlock);
                }

                ActiveBlock = value;
                NotifyPropertyChanged(nameof(CurrentBlockName));
            }
        }

		protected BlockLibrary DrawingLibrary { get; }
		protected BlockLibrary BlockLibrary { get; set; }
		protected Block ActiveBlock { get; set; }
		protected BlockLibrary ActiveLibrary { get; set; }

		public string CurrentLibraryFile { get; set; }

        protected abstract void InsertBlock(Block selectedBlock);

        private void UpdatePreview(Block selectedBlock)
        {
            // The preview is cleared first so that only the block's own library draws into it;
            // with neither library active it stays empty.
            CurrentPreview.clear();
            if (ActiveLibrary == DrawingLibrary)
            {
                var doc = DalreLor.Main.gdx_image_blk(selectedBlock.InternalName, null);
                CurrentPreview.AddDisplayList(doc);
            }

            if (ActiveLibrary == BlockLibrary)
            {
                // A block from the file library goes through HiddenImportBlock before it is
                // rendered by its internal name with the same call used for drawing blocks.
                BlockLibrary.HiddenImportBlock(selectedBlock);
                var doc = DalreLor.Main.gdx_image_blk(selectedBlock.InternalName, null);
                CurrentPreview.AddDisplayList(doc);
            }

            NotifyPropertyChanged(nameof(CurrentPreview));
        }

        public BlockLibrary OpenBlkLibrary(string libPath)
        {
            // Each call reads a fresh library from the given path; the caller decides whether it
            // replaces the current one.
            var newLibrary = new BlockLibrary();
            newLibrary.ReadBlocksBlkData(libPath);
            return newLibrary;
        }

        public string searchDrawingLibrary { get; set; }

        public string searchBlockLibrary { get; set; }

        public ICommand CommandCreateNewBlock { get; set; }

        public ICommand CommandOpenBlkLibrary { get; set; }

        public ICommand CommandPurge { get; set; }

        public ICommand CommandInsert { get; set; }

        public ICommand CommandImport { get; set; }

        public ICommand CommandExport { get; set; }

        public ICommand CommandDelete { get; set; }
        
        protected override bool CanApply()
        {
            return true;
        }

        /// <summary>
        /// Apply is always allowed, but OnApply returns false.
        /// </summary>
        protected override bool OnApply()
        {
            return false;
        }
    }
}
