using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition
{
    /// <summary>
    /// A panel dependant part row: one centered part, or a left and a right part (sealings,
    /// mirrored parts), each of which may choose its definition by panel thickness through
    /// secondary definitions.
    /// </summary>
    public class DynamicPartRefVM : BarPartDefinitionVM
    {
        private IInjectorPartDefinition _SelectedDefinitionRight;
        private readonly string _DefaultLabel;

        /// <summary>A centered part.</summary>
        internal DynamicPartRefVM(CreateBarDefinitionVM parent, PanelSide sector, string label, BarPartDefinitionPanelDependantOccurence occ, BarPartType partType, BarDefFolder folder)
            : base(parent, sector, label, occ?.PartDefinition, partType, folder, false)
        {
            _DefaultLabel = label;
            IsCentered = true;
            SecondaryDefinitions = occ?.SecondaryDefinitions;
            SelectionList = CreateSelectionList();
            RefreshDisplayName();
        }

        /// <summary>A left and a right part; with the same definition on both sides it is symmetric.</summary>
        internal DynamicPartRefVM(CreateBarDefinitionVM parent, PanelSide sector, string label, BarPartDefinitionPanelDependantOccurence leftPart, BarPartDefinitionPanelDependantOccurence rightPart, BarPartType partType, BarDefFolder folder)
            : base(parent, sector, label, leftPart?.PartDefinition, partType, folder, false)
        {
            _DefaultLabel = label;
            IsCentered = false;
            SecondaryDefinitions = leftPart?.SecondaryDefinitions;
            SecondaryDefinitionsRight = rightPart?.SecondaryDefinitions;
            _SelectedDefinitionRight = rightPart?.PartDefinition as IInjectorPartDefinition;
            UserDefinedPosition = leftPart?.Position;
            UserDefinedPositionR = rightPart?.Position;
            IsSymetric = rightPart == null || rightPart.PartDefinition == leftPart?.PartDefinition;
            RightProxy = new BarPartDefinitionVM_RightProxy(this);
            SelectionList = CreateSelectionList();
            RefreshDisplayName();
        }

        public bool IsCentered { get; }

        /// <summary>The right part follows the left one, mirrored.</summary>
        public bool IsSymetric { get; set; }

        /// <summary>The right side as a row of its own; null for a centered part.</summary>
        public BarPartDefinitionVM_RightProxy RightProxy { get; }

        public List<PanelDependantDefinitionData> SecondaryDefinitions { get; private set; }

        public List<PanelDependantDefinitionData> SecondaryDefinitionsRight { get; private set; }

        public bool HasSecondaryDefinitions => SecondaryDefinitions != null && SecondaryDefinitions.Count > 0;

        public bool HasSecondaryDefinitionsR => SecondaryDefinitionsRight != null && SecondaryDefinitionsRight.Count > 0;

        public Matrix2D UserDefinedPositionR { get; set; }

        public string LabelR { get; private set; }

        public IInjectorPartDefinition SelectedDefinitionRight
        {
            get => _SelectedDefinitionRight;
            set
            {
                if (_SelectedDefinitionRight == value)
                    return;
                var previous = _SelectedDefinitionRight;
                _SelectedDefinitionRight = value;
                IsSymetric = value == null || value == SelectedDefinition;
                NotifyPropertyChanged();
                RefreshDisplayName();
                UpdateOccurence(this, previous);
            }
        }

        /// <summary>
        /// The right part takes the left one's position; its right alignment mirrors it.
        /// </summary>
        internal void SetSymetricRightPosition()
        {
            UserDefinedPositionR = UserDefinedPosition?.Copy();
        }

        /// <summary>
        /// With secondary definitions the label names the part chosen for the default panel
        /// thickness; otherwise the row keeps its default label.
        /// </summary>
        public void RefreshDisplayName()
        {
            Label = LabelFor(SecondaryDefinitions) ?? _DefaultLabel;
            LabelR = LabelFor(SecondaryDefinitionsRight) ?? _DefaultLabel;
            NotifyPropertyChanged(nameof(Label));
            NotifyPropertyChanged(nameof(LabelR));
        }

        private string LabelFor(List<PanelDependantDefinitionData> secondaryDefinitions)
        {
            if (secondaryDefinitions == null || secondaryDefinitions.Count == 0)
                return null;
            var part = BarPartDefinitionPanelDependantOccurence.GetPartForPanelThickness(secondaryDefinitions, _Parent.DefaultPanelThickness)
                       ?? secondaryDefinitions.First().PartDefinition;
            return part?.Name;
        }

        /// <summary>
        /// Whether a part fits a panel dependant row: a sealing row takes sealings, a centered row
        /// extenders, a left and right row any other injected part.
        /// </summary>
        internal static bool ValidateDefinition(BarPartType partType, IInjectorPartDefinition definition, PanelSide side, bool isStandardBarDefinition, bool isCentered)
        {
            if (definition == null)
                return false;
            if (partType == BarPartType.Sealing)
                return definition is ISealingPartDefinition;
            if (isCentered)
                return definition is IExtenderPartDefinition;
            return !(definition is ISealingPartDefinition);
        }

        protected override bool IsSelectable(IBarPartDefinition definition)
        {
            return definition is IInjectorPartDefinition injector
                   && ValidateDefinition(PartType, injector, Sector, _Parent.IsStandardDefinition, IsCentered);
        }

        internal override void Clear()
        {
            base.Clear();
            _SelectedDefinitionRight = null;
            SecondaryDefinitions = null;
            SecondaryDefinitionsRight = null;
            UserDefinedPositionR = null;
            RefreshDisplayName();
        }

        protected override void UpdateSelection(int reservedParam)
        {
            // A new definition replaces the thickness dependant choice made for the old one.
            SecondaryDefinitions = null;
            if (IsSymetric)
                SecondaryDefinitionsRight = null;
            RefreshDisplayName();
        }

        /// <summary>
        /// Opens the panel thickness dialog; on OK the part of each thickness range is taken over,
        /// for the right side with the ranges of the left one.
        /// </summary>
        protected override ICommand CreateVariantAndThicknessCommand()
        {
            return new RelayCommand(parameter =>
            {
                var secondary = SecondaryDefinitions ?? new List<PanelDependantDefinitionData> { new PanelDependantDefinitionData((IInjectorPartDefinition)SelectedDefinition) };
                var right = SecondaryDefinitionsRight?.Select(item => item.PartDefinition).ToList()
                            ?? (SelectedDefinitionRight == null ? new List<IInjectorPartDefinition>() : new List<IInjectorPartDefinition> { SelectedDefinitionRight });
                var vm = new PanelThicknessSelectionVM(!IsCentered, IsCentered, _Parent.IsMetric, PartType, Sector, secondary, right,
                    _Parent.IsStandardDefinition, AvailableThicknesses(), _SelectionFolder);
                if (_Parent.CallVariantsCommand(vm))
                {
                    SecondaryDefinitions = vm.SecondaryDefinitions;
                    if (!IsCentered && vm.RightSideDefinitions.Count == vm.SecondaryDefinitions.Count)
                        SecondaryDefinitionsRight = vm.RightSideDefinitions
                            .Select((part, index) => new PanelDependantDefinitionData(part, vm.SecondaryDefinitions[index].ThicknessRanges))
                            .ToList();
                    RefreshDisplayName();
                    UpdateOccurence(this, SelectedDefinition);
                }
            }, parameter => SelectedDefinition is IInjectorPartDefinition);
        }

        /// <summary>Whole millimetres from the bar's minimum to its maximum panel thickness.</summary>
        private IList<Millimeter> AvailableThicknesses()
        {
            var result = new List<Millimeter>();
            for (double value = _Parent.PanelThicknessMin.Value; value <= _Parent.PanelThicknessMax.Value; value += 1)
                result.Add(new Millimeter(value));
            if (result.Count == 0)
                result.Add(_Parent.PanelThicknessMin);
            return result;
        }

        protected override string GetSpecialMenuText()
        {
            return Text.DB["PLT_BarPartDefinition_002", "Füllungsdicken..."];
        }
    }
}
