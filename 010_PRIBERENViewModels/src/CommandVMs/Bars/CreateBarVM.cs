using PRIBEREN.Model;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.ControlVMs.Interfaces;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Interaction;

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.Bars
{
    /// <summary>
    /// Creates bars of a bar definition from the library along the axes the user picks in the
    /// model. The picking and the sub-dialogs of the definition selector belong to the platform,
    /// which derives from this class.
    /// </summary>
    public abstract class CreateBarVM : CommandVM, IBarDefinitionSelectorVM, ILibraryFolderSelectorVM, IAxisSelectionVM
    {
        protected readonly IElementRef _WorkElement;

        protected CreateBarVM(IApplication application, IElementRef workElement, Theme theme)
        {
            _WorkElement = workElement;
            BarDefinitionSelector = new BarDefinitionSelectorVM(this, application.CurrentBarDefLibrary, application.LogiKalLibrary, application.LogiKal, null, false, theme);
        }

        /// <summary>The choice of the bar definition and its variant.</summary>
        public BarDefinitionSelectorVM BarDefinitionSelector { get; }

        /// <summary>The axes picked for the new bars, one bar each.</summary>
        public ObservableCollection<Axis> SelectedAxes { get; } = new ObservableCollection<Axis>();

        /// <summary>Bars run against the direction of the picked axes.</summary>
        public bool InvertAxes { get; set; }

        public FolderSelectionType Type => FolderSelectionType.Bar;

        /// <summary>What the field of the picked axes shows.</summary>
        public string SelectionText => new AxisSelectionHelper().GetSelectionText(AxisSelectionMode.LongEdge, SelectedAxes.Count);

        /// <summary>Picks the axes in the model into SelectedAxes.</summary>
        public ICommand CmdSelectAxes => _CmdSelectAxes ?? (_CmdSelectAxes = new RelayCommand(param =>
        {
            StartAxisSelection();
            NotifyPropertyChanged(nameof(SelectionText));
            RefreshWindow();
        }));

        private ICommand _CmdSelectAxes;

        public ICommand CmdRemoveSelection => _CmdRemoveSelection ?? (_CmdRemoveSelection = new RelayCommand(param =>
        {
            ClearSelection();
            NotifyPropertyChanged(nameof(SelectionText));
            RefreshWindow();
        }, param => SelectedAxes.Count > 0));

        private ICommand _CmdRemoveSelection;

        protected abstract void StartAxisSelection();

        public abstract void ClearSelection();

        public abstract bool CallFolderSelectionCommand(CommandVM vm);

        public abstract bool CallSealingGapsCommand(CommandVM vm);

        public abstract bool CallBarDefinitionCommand(Model.Libraries.BarDefLibrary library, Model.Definitions.IBarDefinition definition);

        public abstract bool Authenticate(IPriviTia logi, Theme theme);

        /// <summary>The selected definition changed, so the window shows its new state.</summary>
        public void RefreshParent()
        {
            NotifyPropertyChanged(nameof(BarDefinitionSelector));
            RefreshWindow();
        }

        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";
            if (HasValidationErrors)
            {
                errorMessage = Text.DB["PLT_CreatePanel_027", "Einige Parameter sind ungültig."];
                return false;
            }
            if (_WorkElement == null)
            {
                errorMessage = Text.DB["PLT_CreateBar_001", "Kein Element vorhanden"];
                return false;
            }
            if (BarDefinitionSelector.BarVariantDefinition == null)
            {
                errorMessage = Text.DB["PLT_CreateBar_002", "Keine Stabdefinition ausgewählt"];
                return false;
            }
            if (SelectedAxes.Count == 0)
            {
                errorMessage = Text.DB["PLT_CreateParametricProfile_008", "Keine Achse ausgewählt"];
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one bar of the selected variant per picked axis, all in one update of the element,
        /// and clears the picked axes.
        /// </summary>
        protected override bool OnApply()
        {
            var definition = BarDefinitionSelector.BarVariantDefinition;
            _WorkElement.BeginUpdate();
            foreach (var axis in SelectedAxes.ToList())
                _WorkElement.Source.AddBar(InvertAxes ? axis.InvertedCopy() : axis, definition);
            _WorkElement.EndUpdate();
            SelectedAxes.Clear();
            ClearSelection();
            NotifyPropertyChanged(nameof(SelectionText));
            return true;
        }
    }
}
