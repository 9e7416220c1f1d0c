/*
 * Groups the entries of a panel definition library into categories by infill type. The dialog can
 * delete the selected entry, and on apply it passes the selected definition to a callback from the
 * caller. The constructor builds the categories in the order each infill type first appears.
 * Deleting removes the entry from the library first, then from the category that holds it, then
 * raises a change notification. CanApply reports an error when nothing is selected or the
 * selection is not a panel definition.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class PanelDefinitionCategory
    {
        public PanelDefinitionCategory(InfillType infillType)
        {
            InfillType = infillType;
        }

        public InfillType InfillType { get; }

        public string DisplayName
        {
            get
            {
                // Only Glass and Metal get looked-up labels with fallback text; every other infill
                // type shows the fixed, untranslated text Default.
                switch (InfillType)
                {
                    case InfillType.Glass:
                        return Text.DB["PLT_CreatePanel_019", "Isolierglas"];
                    case InfillType.Metal:
                        return Text.DB["PLT_CreatePanel_005", "Blechfüllung"];
                    // Wood has no label of its own, so its category shows the default name.
                    case InfillType.Wood:
                    default:
                        return "Default";
                }
            }
        }

        public ObservableCollection<IPanelDefinition> LibraryEntries { get; } = new ObservableCollection<IPanelDefinition>();
    }

    public class PanelDefinitionDatabaseVM : CommandVM
    {
        private readonly PanelDefinitionLib _PanelDefinitionLib;
        private readonly Action<IPanelDefinition> _LoadLibEntry;
        /// <summary>
        /// Only the delete command checks this flag, so a read-only database can still load entries
        /// through apply.
        /// </summary>
        private readonly bool _IsReadonly;

        public ObservableCollection<PanelDefinitionCategory> PanelDefinitionCategories { get; } = new ObservableCollection<PanelDefinitionCategory>();

        internal PanelDefinitionDatabaseVM(PanelDefinitionLib panelDefinitionLib, Action<IPanelDefinition> loadLibEntry, bool isReadonly)
        {
            _PanelDefinitionLib = panelDefinitionLib ?? throw new ArgumentNullException(nameof(panelDefinitionLib));
            _LoadLibEntry = loadLibEntry ?? throw new ArgumentNullException(nameof(loadLibEntry));
            _IsReadonly = isReadonly;

            // Example: entries Glass, Metal, Glass give two categories, Glass first holding two
            // entries and Metal holding one.
            foreach (IPanelDefinition entry in panelDefinitionLib.Entries)
            {
                if (!PanelDefinitionCategories.Any(item => item.InfillType == entry.InfillType))
                    PanelDefinitionCategories.Add(new PanelDefinitionCategory(entry.InfillType));

                // A matching category always exists here because the check above adds one when it
                // is missing, so First cannot throw.
                PanelDefinitionCategories
                    .Where(item => item.InfillType == entry.InfillType)
                    .First()
                    .LibraryEntries
                    .Add(entry);
            }
        }

        /// <summary>
        /// Typed as object; DeleteEntry and OnApply act only when it holds an IPanelDefinition.
        /// </summary>
        public object SelectedEntry { get; set; }

        public ICommand _CmdDeleteEntry;

        public ICommand CmdDeleteEntry
        {
            get
            {
                // The command is created once on first access. Its can-execute test depends only
                // on the read-only flag and not on the selection.
                if (_CmdDeleteEntry == null)
                    _CmdDeleteEntry = new RelayCommand(o => DeleteEntry(), new Predicate<object>(o => !_IsReadonly));

                return _CmdDeleteEntry;
            }
        }

        private void DeleteEntry()
        {
            // get entry to delete
            IPanelDefinition pd = SelectedEntry as IPanelDefinition;
            // A missing selection, or one that is not a definition, leaves the library and the
            // tree unchanged.
            if (pd == null) return;

            // delete entry
            _PanelDefinitionLib.Remove(pd.Id);

            // update tree view
            System.Collections.Generic.IEnumerable<PanelDefinitionCategory> parent = PanelDefinitionCategories.Where(item => item.LibraryEntries.Contains(SelectedEntry));
            // If no category contains the selection, the entry stays removed from the library but
            // the tree is left as it was.
            if (parent.FirstOrDefault() != null)
                parent.FirstOrDefault().LibraryEntries.Remove(pd);
            // Raised for the whole collection property after the category's own collection has
            // already changed.
            NotifyPropertyChanged(nameof(PanelDefinitionCategories));
        }

        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";

            if (SelectedEntry == null)
            {
                errorMessage = Text.DB["PLT_ParametricProfileDatabase_013", "Keinen Eintrag ausgewählt"];
                return false;
            }

            if (!(SelectedEntry is IPanelDefinition))
            {
                errorMessage = Text.DB["PLT_CreatePanel_045", "Keine Definition ausgewählt"];
                return false;
            }

            return true;
        }

        protected override bool OnApply()
        {
            IPanelDefinition pd = SelectedEntry as IPanelDefinition;
            // This repeats the type test from CanApply; with no definition selected, the method
            // still returns true without loading anything.
            if (pd != null)
                _LoadLibEntry(pd);
            return true;
        }
    }
}
