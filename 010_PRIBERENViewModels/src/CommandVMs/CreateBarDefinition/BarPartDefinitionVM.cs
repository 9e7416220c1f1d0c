using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Editors;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition
{
    /// <summary>
    /// One part row of the bar definition window: the part definition chosen for a side of the
    /// bar from the parts of a library folder, its position and its commands. Every change is
    /// handed to the owning CreateBarDefinitionVM, which rebuilds the definition.
    /// </summary>
    public abstract class BarPartDefinitionVM : BaseVM
    {
        /// <summary>An entry of the part selection list.</summary>
        public class BarPartDefinitionItem
        {
            public BarPartDefinitionItem(IBarPartDefinition definition)
            {
                Definition = definition;
            }

            public IBarPartDefinition Definition { get; }

            public string DisplayName => Definition?.Name;

            public override string ToString() => DisplayName;
        }

        protected readonly CreateBarDefinitionVM _Parent;
        protected BarDefFolder _SelectionFolder;
        private IBarPartDefinition _SelectedDefinition;
        private ObservableCollection<BarPartDefinitionItem> _SelectionList;
        private bool _IsMouseOver;
        private bool _UseSubFolders;
        private ICommand _VariantAndThicknessCommand;
        private ICommand _CmdTransform;
        private ICommand _CmdSelectFolder;
        private ICommand _CmdDelete;

        protected BarPartDefinitionVM(CreateBarDefinitionVM parent, PanelSide sector, string label, IBarPartDefinition partDefinition, BarPartType partType, BarDefFolder folder, bool isStatic)
        {
            _Parent = parent;
            Sector = sector;
            Label = label;
            PartType = partType;
            IsStatic = isStatic;
            _SelectionFolder = folder;
            _SelectedDefinition = partDefinition;
            _SelectionList = CreateSelectionList();
        }

        public PanelSide Sector { get; }

        public string Label { get; protected set; }

        public BarPartType PartType { get; }

        /// <summary>True for a fixed part with variants, false for a panel dependant one.</summary>
        public bool IsStatic { get; }

        /// <summary>The position the user gave the part in the editor; null for the default.</summary>
        public Matrix2D UserDefinedPosition { get; set; }

        public string SpecialMenuText => GetSpecialMenuText();

        public virtual Visibility VariantsVisibility => Visibility.Collapsed;

        public virtual Visibility PanelthicknesssVisibility => Visibility.Visible;

        public ObservableCollection<BarPartDefinitionItem> SelectionList
        {
            get => _SelectionList;
            set
            {
                if (_SelectionList != value)
                {
                    _SelectionList = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A new choice is handed to the parent with the previous one, so the parent knows
        /// whether the part was just filled in or cleared.
        /// </summary>
        public IBarPartDefinition SelectedDefinition
        {
            get => _SelectedDefinition;
            set
            {
                if (_SelectedDefinition == value)
                    return;
                var previous = _SelectedDefinition;
                _SelectedDefinition = value;
                UpdateSelection(0);
                NotifyPropertyChanged();
                _Parent.UpdateOccurence(this, previous);
            }
        }

        public bool IsMouseOver
        {
            get => _IsMouseOver;
            set
            {
                if (_IsMouseOver != value)
                {
                    _IsMouseOver = value;
                    if (_IsMouseOver)
                        HighlightDefinition(GlassAlignment.LEFT);
                    else
                        ResetDefinitionHighlight();
                    NotifyPropertyChanged();
                }
            }
        }

        public ICommand VariantAndThicknessCommand => _VariantAndThicknessCommand ?? (_VariantAndThicknessCommand = CreateVariantAndThicknessCommand());

        /// <summary>Opens the editor with this part in the transform mode given as parameter.</summary>
        public ICommand CmdTransform => _CmdTransform ?? (_CmdTransform = new RelayCommand(parameter =>
        {
            var rightReference = parameter as string == BarPartDefinitionVM_RightProxy.CmdParamValue;
            _Parent.TransformOccurence(this, rightReference, parameter is BarPartTransform mode ? mode : BarPartTransform.Move);
        }, parameter => SelectedDefinition != null));

        /// <summary>Lets the user choose the library folder the parts are offered from.</summary>
        public ICommand CmdSelectFolder => _CmdSelectFolder ?? (_CmdSelectFolder = new RelayCommand(parameter =>
        {
            var vm = new LibraryFolderSelectionVM(_Parent.Library, _SelectionFolder, null, false);
            if (_Parent.CallVariantsCommand(vm) && vm.CurrentFolderVM != null)
            {
                _SelectionFolder = vm.CurrentFolderVM.ModelFolder;
                SelectionList = CreateSelectionList();
            }
        }));

        /// <summary>Clears the choice of a fixed row, removes an added row.</summary>
        public ICommand CmdDelete => _CmdDelete ?? (_CmdDelete = new RelayCommand(parameter =>
        {
            var previous = SelectedDefinition;
            Clear();
            _Parent.DeletePart(this);
            if (previous != null)
                _Parent.UpdateOccurence(this, previous);
        }));

        internal virtual void Clear()
        {
            _SelectedDefinition = null;
            UserDefinedPosition = null;
            NotifyPropertyChanged(nameof(SelectedDefinition));
        }

        internal void HighlightDefinition(GlassAlignment alignment)
        {
            _Parent.HighlightDefinition(this, alignment);
        }

        internal void ResetDefinitionHighlight()
        {
            _Parent.ResetDefinitionHighlight();
        }

        internal void UpdateOccurence(BarPartDefinitionVM occurenceVM, IBarPartDefinition previousDefinition)
        {
            _Parent.UpdateOccurence(occurenceVM, previousDefinition);
        }

        /// <summary>The parts of the selection folder that fit this row's part type.</summary>
        protected virtual bool IsSelectable(IBarPartDefinition definition)
        {
            switch (PartType)
            {
                case BarPartType.Main:
                case BarPartType.MainPart:
                    return definition is IMainPartDefinition;
                case BarPartType.Sealing:
                    return definition is ISealingPartDefinition;
                case BarPartType.Extender:
                    return IsStatic ? definition is IExtenderPartDefinition : definition is IInjectorPartDefinition;
                default:
                    return true;
            }
        }

        /// <summary>Offers the parts of the selection folder, with useSubFolders also those of its sub-folders.</summary>
        public void RefreshSelectionList(bool useSubFolders)
        {
            _UseSubFolders = useSubFolders;
            SelectionList = CreateSelectionList();
        }

        protected ObservableCollection<BarPartDefinitionItem> CreateSelectionList()
        {
            var parts = PartsOf(_SelectionFolder).Where(IsSelectable);
            return new ObservableCollection<BarPartDefinitionItem>(parts.Select(part => new BarPartDefinitionItem(part)));
        }

        private IEnumerable<IBarPartDefinition> PartsOf(BarDefFolder folder)
        {
            if (folder == null)
                return Enumerable.Empty<IBarPartDefinition>();
            var parts = folder.Parts.Cast<IBarPartDefinition>();
            if (_UseSubFolders && folder.Folders != null)
                parts = parts.Concat(folder.Folders.SelectMany(PartsOf));
            return parts;
        }

        protected abstract ICommand CreateVariantAndThicknessCommand();

        protected abstract string GetSpecialMenuText();

        /// <summary>Called after the selected definition changed.</summary>
        protected virtual void UpdateSelection(int reservedParam)
        {
        }
    }
}
