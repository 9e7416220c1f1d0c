/*
 * Backs a dialog that creates a new bar definition or edits one from the current library folder,
 * working on a separate BarDefinition until the user applies. The constructor turns the
 * definition's room-side and weather-side occurrences into part view models: main parts, panel
 * connectors, and additional static, centered or mirrored left/right parts. For each view model it
 * records the part references that view model produced. Property setters write straight into the
 * working definition and reopen the optional editor, while part changes go through UpdateOccurence
 * or TransformOccurence into UpdateCurrentBar, which clears the definition's parts and rebuilds
 * them from all view models with CreateDefinitionEntries. CanApply checks ranges and the part
 * count; OnApply copies the result back into the edited object, or adds it to the library and
 * resets the form for the next definition.
 */
using BRAVATEC.Common.WPF;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Fields;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Editors;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.Resources;
using PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
 
namespace PRIBEREN.ViewModels.CommandVMs
{
    /// <summary>
    /// Takes its apply and complete flow from CommandVM and overrides CanApply, OnApply and
    /// OnComplete to validate, store and close the editor.
    /// </summary>
    public class CreateBarDefinitionVM : CommandVM
    {
        #region Singleton Classes

        #region Private fields

        /// <summary>
        /// Supplies the current folder for part lookups and the uniqueness check for generated
        /// names, and receives new definitions on apply.
        /// </summary>
        private readonly BarDefLibrary _Library;
        /// <summary>
        /// The definition that all setters and rebuilds act on. In edit mode it is a copy of
        /// _EditObject; in new mode it is the object passed in. A reset after applying replaces it
        /// with a fresh instance of the same type.
        /// </summary>
        private BarDefinition _WorkDefinition;
        /// <summary>
        /// Optional editor; every call to it goes through a null check, so the view model also
        /// works without one, and HasEditor reports which case holds.
        /// </summary>
        private readonly IBarDefinitionEditor _Editor;
        /// <summary>
        /// Localized prefix for generated names; a number is appended and raised until the library
        /// has no definition with that name.
        /// </summary>
        private static string _DefaultNamePrefix = Text.DB["PLT_CreateBarDefinition_021", "Neue Stabdefinition"];
        /// <summary>
        /// Set while UpdateCurrentBar runs, so a nested call returns at once instead of clearing
        /// and rebuilding the definition a second time.
        /// </summary>
        private bool _InUpdate;

        #endregion

        #region Edit Mode
        /// <summary>
        /// Non-null only when the object passed to the constructor is among the current folder's
        /// bars; IsEditMode and IsNewMode are both derived from this field.
        /// </summary>
        private BarDefinition _EditObject;
        #endregion

        #region Occurences

        /// <summary>
        /// Maps each part view model to the one or two references it produced in _WorkDefinition;
        /// HighlightDefinition reads it and CreateDefinitionEntries rebuilds it. Dictionary.Add
        /// throws on a repeated key, so each view model may be registered only once per build.
        /// </summary>
        private readonly Dictionary<BarPartDefinitionVM, ICollection<IBarPartDefinitionVariableReference>> _VM_PartDefinitions
                            = new Dictionary<BarPartDefinitionVM, ICollection<IBarPartDefinitionVariableReference>>();
        /// <summary>
        /// Starts at Left, so a Left definition leaves it untouched in the constructor, while a
        /// Right one passes through the setter.
        /// </summary>
        private BarDefinitionType _SelectedFacadeOrientation = BarDefinitionType.Left;                              
        /// <summary>
        /// Each AddPart on the inside sets this to false; no code in this class sets it back to
        /// true.
        /// </summary>
        private bool _AddInsidePartEnabled = true;
        private bool _AddOutsidePartEnabled = true;

        // static parts
        private readonly BarPartDefinitionVM _MainPartInsideVM;
        /// <summary>
        /// Both main part view models exist from construction on, even when the definition has no
        /// main part yet; the occurrence they receive is then null.
        /// </summary>
        private readonly BarPartDefinitionVM _MainPartOutsideVM;

        // dynamic parts
        private readonly DynamicPartRefVM _PanelConnectorInsideVM;
        /// <summary>
        /// Panel connectors for both sides. For a standard definition each is built from the left
        /// and right sealings together; otherwise it is a single non-centered part.
        /// </summary>
        private readonly DynamicPartRefVM _PanelConnectorOutsideVM;
        /// <summary>
        /// Additional parts beyond the main parts and connectors. Because it is a set, adding a
        /// view model that is already present leaves it unchanged. UpdateCurrentBar appends its
        /// contents after the four fixed view models.
        /// </summary>
        private readonly ICollection<BarPartDefinitionVM> _OccurenceVMs = new HashSet<BarPartDefinitionVM>();

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the working definition, the fixed and additional part view models, the
        /// orientation list and the add-part commands, and opens the editor last. The editor field
        /// is assigned only at the end, so setters that call RefreshEditor during construction find
        /// it null and do nothing.
        /// </summary>
        public CreateBarDefinitionVM(BarDefLibrary library, IBarDefinition editObject, IBarDefinitionEditor editor, Theme theme)
        {
            InsideParts = new ObservableCollection<BarPartDefinitionVM>();
            OutsideParts = new ObservableCollection<BarPartDefinitionVM>();

            _Library = library;

            // Edit mode depends on membership in the current folder, not on whether editObject is
            // null; an object from anywhere else is treated as a new definition.
            if (_Library.CurrentFolder.Bars.Contains(editObject))
            {
                _EditObject = editObject as BarDefinition;
            }

            if (IsEditMode)
            {
                // Copying into a new instance keeps every edit away from the stored definition
                // until OnApply copies the result back.
                _WorkDefinition = new BarDefinition(_EditObject.Type);
                _EditObject.Copy(_EditObject.Name, _WorkDefinition);
            }
            else
            {
                _WorkDefinition = editObject as BarDefinition;

                // find unique default name
                int unique = 1;
                // Example: with "<prefix> 1" and "<prefix> 2" already in the library, the loop
                // stops at 3 and the name becomes "<prefix> 3".
                while(_Library.HasBarDefinition(_DefaultNamePrefix + " " + unique.ToString()))
                {
                    unique++;
                }
                _WorkDefinition.Name = _DefaultNamePrefix + " " + unique.ToString();
            }

            // Standard definitions show different facade controls and build their panel connectors
            // as sealing pairs; the flag is fixed for the life of this view model.
            IsStandardDefinition = (_WorkDefinition?.Type == BarDefinitionType.Standard);
            ElementFacadeVisibility = (IsStandardDefinition) ? Visibility.Collapsed : Visibility.Visible;
            StandardFacadeVisibility = (IsStandardDefinition) ? Visibility.Visible : Visibility.Collapsed;

            // A Standard type matches neither branch, so the orientation field keeps its initial
            // Left while the definition keeps its Standard type.
            if (_WorkDefinition.Type == BarDefinitionType.Left)
            {
                SelectedFacadeOrientation = BarDefinitionType.Left;
            }
            else if (_WorkDefinition.Type == BarDefinitionType.Right)
            {
                SelectedFacadeOrientation = BarDefinitionType.Right;
            }

            BarPartDefinitionVariantOccurence o;
            BarPartDefinitionPanelDependantOccurence l, r;

            // MainPart inside
            o = _WorkDefinition.RoomSide?.MainPart as BarPartDefinitionVariantOccurence;
            _MainPartInsideVM = new StaticPartRefVM(this, PanelSide.Inside, Text.DB["PLT_CreateBarDefinition_022", "Hauptteil"], o, BarPartType.MainPart, _Library.CurrentFolder);
            if (o != null)
            {
                // Registered only when a main part exists, so highlighting a main part that has no
                // definition finds no entry and does nothing.
                _VM_PartDefinitions.Add(_MainPartInsideVM, new List<IBarPartDefinitionVariableReference>() { o });
            }

            // MainPart outside
            o = _WorkDefinition.WeatherSide?.MainPart as BarPartDefinitionVariantOccurence;
            _MainPartOutsideVM = new StaticPartRefVM(this, PanelSide.Outside, Text.DB["PLT_CreateBarDefinition_023", "Hauptteil"], o, BarPartType.MainPart, _Library.CurrentFolder);
            if (o != null)
            {
                _VM_PartDefinitions.Add(_MainPartOutsideVM, new List<IBarPartDefinitionVariableReference>() { o });
            }

            // If the room side is null, both sealings stay null and the connector view model
            // starts empty.
            l = _WorkDefinition.RoomSide?.LeftSealing;
            r = _WorkDefinition.RoomSide?.RightSealing;
            if (IsStandardDefinition)
            {
                // In the standard case one view model holds both sealings. Otherwise the left
                // sealing is preferred, the right one is used only when no left one exists, and
                // the view model is created non-centered with the sealing label.
                _PanelConnectorInsideVM = CreateSealingVM(PanelSide.Inside, l, r);
            }
            else
            {
                _PanelConnectorInsideVM = CreatePanelDependantPartDefinitionVM(PanelSide.Inside, l ?? r, false);
            }

            // At most one Add runs per connector, because the else branch only sees cases where
            // one sealing or none is set.
            if (l != null && r != null)
            {
                _VM_PartDefinitions.Add(_PanelConnectorInsideVM, new List<IBarPartDefinitionVariableReference>() { l, r });
            }
            else
            {
                if(l != null)
                {
                    _VM_PartDefinitions.Add(_PanelConnectorInsideVM, new List<IBarPartDefinitionVariableReference>() { l });
                }

                if(r != null)
                {
                    _VM_PartDefinitions.Add(_PanelConnectorInsideVM, new List<IBarPartDefinitionVariableReference>() { r });
                }
            }

            // panel connector outside
            l = _WorkDefinition.WeatherSide?.LeftSealing;
            r = _WorkDefinition.WeatherSide?.RightSealing;
            if(IsStandardDefinition)
            {
                _PanelConnectorOutsideVM = CreateSealingVM(PanelSide.Outside, l, r);
            }
            else
            {
                _PanelConnectorOutsideVM = CreatePanelDependantPartDefinitionVM(PanelSide.Outside, l ?? r, false);
            }

            if (l != null && r != null)
            {
                _VM_PartDefinitions.Add(_PanelConnectorOutsideVM, new List<IBarPartDefinitionVariableReference>() { l, r });
            }
            else
            {
                if (l != null)
                {
                    _VM_PartDefinitions.Add(_PanelConnectorOutsideVM, new List<IBarPartDefinitionVariableReference>() { l });
                }

                if (r != null)
                {
                    _VM_PartDefinitions.Add(_PanelConnectorOutsideVM, new List<IBarPartDefinitionVariableReference>() { r });
                }
            }

            // Holds right-aligned occurrences already merged into a mirrored view model, so the
            // loop skips them when it reaches them.
            var processedOccurences = new List<BarPartDefinitionPanelDependantOccurence>();
            _OccurenceVMs.Clear();
            // Each other part becomes a static view model if it is a variant occurrence, or a
            // dynamic one if it is panel-dependant; parts of any other kind are ignored.
            foreach (var otherPart in _WorkDefinition.RoomSide.OtherParts)
            {
                var variantPart = otherPart as BarPartDefinitionVariantOccurence;
                if (variantPart != null)
                {
                    var variant = CreateVariantPartDefinitionVM(PanelSide.Inside, variantPart);
                    _OccurenceVMs.Add(variant);
                    _VM_PartDefinitions.Add(variant, new List<IBarPartDefinitionVariableReference>() { otherPart });
                }
                else
                {
                    var panelDependant = otherPart as BarPartDefinitionPanelDependantOccurence;
                    if (panelDependant != null)
                    {
                        // A left-aligned occurrence that has a mirrored partner becomes one
                        // left/right view model covering both. Without a partner it becomes a
                        // centered dynamic view model of its own.
                        if(panelDependant.Alignment == GlassAlignment.Left)
                        {
                            var mirroredPartner = _WorkDefinition.RoomSide.FindMirroredPartner(panelDependant) as BarPartDefinitionPanelDependantOccurence;
                            if (mirroredPartner == null)
                            {
                                var panelDependantVM = CreatePanelDependantPartDefinitionVM(PanelSide.Inside, panelDependant, true);
                                _OccurenceVMs.Add(panelDependantVM);
                                _VM_PartDefinitions.Add(panelDependantVM, new List<IBarPartDefinitionVariableReference>() { otherPart });
                            }
                            else
                            {
                                processedOccurences.Add(mirroredPartner);
                                var panelDependantVM = CreateMirroredPartsVM(PanelSide.Inside, panelDependant, mirroredPartner);
                                _OccurenceVMs.Add(panelDependantVM);
                                // Only the left occurrence is registered for the mirrored view
                                // model, so until the next rebuild registers both references,
                                // highlighting reaches the left one alone.
                                _VM_PartDefinitions.Add(panelDependantVM, new List<IBarPartDefinitionVariableReference>() { otherPart });
                            }
                        }
                        else if (!processedOccurences.Contains(panelDependant))
                        {
                            // Occurrences that are not left-aligned and were not consumed by a
                            // mirrored pair each get their own centered view model.
                            var panelDependantVM = CreatePanelDependantPartDefinitionVM(PanelSide.Inside, panelDependant, true);
                            _OccurenceVMs.Add(panelDependantVM);
                            _VM_PartDefinitions.Add(panelDependantVM, new List<IBarPartDefinitionVariableReference>() { otherPart });
                        }
                    }
                }
            }

            // Emptied so that weather-side processing does not skip occurrences that were only
            // partners on the room side.
            processedOccurences.Clear();
            // Follows the same rules as the room-side loop, with the view models placed on the
            // outside.
            foreach (var otherPart in _WorkDefinition.WeatherSide.OtherParts)
            {
                var variantPart = otherPart as BarPartDefinitionVariantOccurence;
                if (variantPart != null)
                {
                    var variant = CreateVariantPartDefinitionVM(PanelSide.Outside, variantPart);
                    _OccurenceVMs.Add(variant);
                    _VM_PartDefinitions.Add(variant, new List<IBarPartDefinitionVariableReference>() { otherPart });
                }
                else
                {
                    var panelDependant = otherPart as BarPartDefinitionPanelDependantOccurence;
                    if (panelDependant != null)
                    {
                        if (panelDependant.Alignment == GlassAlignment.Left)
                        {
                            var mirroredPartner = _WorkDefinition.WeatherSide.FindMirroredPartner(panelDependant) as BarPartDefinitionPanelDependantOccurence;
                            if (mirroredPartner == null)
                            {
                                var panelDependantVM = CreatePanelDependantPartDefinitionVM(PanelSide.Outside, panelDependant, true);
                                _OccurenceVMs.Add(panelDependantVM);
                                _VM_PartDefinitions.Add(panelDependantVM, new List<IBarPartDefinitionVariableReference>() { otherPart });
                            }
                            else
                            {
                                processedOccurences.Add(mirroredPartner);
                                var panelDependantVM = CreateMirroredPartsVM(PanelSide.Outside, panelDependant, mirroredPartner);
                                _OccurenceVMs.Add(panelDependantVM);
                                _VM_PartDefinitions.Add(panelDependantVM, new List<IBarPartDefinitionVariableReference>() { otherPart });
                            }
                        }
                        else if (!processedOccurences.Contains(panelDependant))
                        {
                            var panelDependantVM = CreatePanelDependantPartDefinitionVM(PanelSide.Outside, panelDependant, true);
                            _OccurenceVMs.Add(panelDependantVM);
                            _VM_PartDefinitions.Add(panelDependantVM, new List<IBarPartDefinitionVariableReference>() { otherPart });
                        }
                    }
                }
            }

            // Null entries are skipped, and each remaining view model is placed in the displayed
            // list of its own sector.
            foreach(var occurenceVM in _OccurenceVMs.Where(item => item != null))
            {
                if(occurenceVM.Sector == PanelSide.Inside)
                {
                    InsideParts.Add(occurenceVM);
                }
                else if(occurenceVM.Sector == PanelSide.Outside)
                {
                    OutsideParts.Add(occurenceVM);
                }
            }

            string leftIconPath;
            string rightIconPath;
            // The icons differ only by theme; the two items let the user pick Left or Right
            // orientation.
            if (theme == Theme.Dark)
            {
                leftIconPath = "../Resources/PanelGap/Dark/PanelGapLeftActive_Dark.ico";
                rightIconPath = "../Resources/PanelGap/Dark/PanelGapRightActive_Dark.ico";
            }
            else
            {
                leftIconPath = "../Resources/PanelGap/Light/PanelGapLeftActive_Light.ico";
                rightIconPath = "../Resources/PanelGap/Light/PanelGapRightActive_Light.ico";
            }

            // The property is static, so every construction replaces the shared array with items
            // that carry the icons of this instance's theme.
            FacadeOrientationTypes = new[]
            {
                new ListGridItemVM(BarDefinitionType.Left, leftIconPath, Text.DB["PLT_CreateBarDefinition_028", "Links"], false, true),
                new ListGridItemVM(BarDefinitionType.Right, rightIconPath, Text.DB["PLT_CreateBarDefinition_029", "Rechts"], false, true),
            };

            // Each command passes a fixed key to AddPart. These strings must match its case
            // labels, or AddPart throws NotSupportedException.
            OutsidePartCommands = new List<Tuple<ICommand, string>>()
            {
                new Tuple<ICommand, string>(new RelayCommand((parameter) => { AddPart("OutsideStatic");} ), Text.DB["PLT_CreateBarDefinition_043", "Statisch"]),
                new Tuple<ICommand, string>(new RelayCommand((parameter) => { AddPart("OutsideDynamicCenter");} ), Text.DB["PLT_CreateBarDefinition_045", "Dynamisch zentriert"]),
                new Tuple<ICommand, string>(new RelayCommand((parameter) => { AddPart("OutsideDynamicLeftRight");} ), Text.DB["PLT_CreateBarDefinition_046", "Dynamisch links/rechts"]),
            };

            InsidePartCommands = new List<Tuple<ICommand, string>>()
            {
                new Tuple<ICommand, string>(new RelayCommand((parameter) => { AddPart("InsideStatic");} ), Text.DB["PLT_CreateBarDefinition_043", "Statisch"]),
                new Tuple<ICommand, string>(new RelayCommand((parameter) => { AddPart("InsideDynamicCenter");} ), Text.DB["PLT_CreateBarDefinition_045", "Dynamisch zentriert"]),
                new Tuple<ICommand, string>(new RelayCommand((parameter) => { AddPart("InsideDynamicLeftRight");} ), Text.DB["PLT_CreateBarDefinition_046", "Dynamisch links/rechts"]),
            };

            _Editor = editor;
            if (_Editor != null)
            {
                // Opens with no transform and no interacted reference, showing the definition as
                // loaded or as created.
                _Editor.Open(_WorkDefinition, StaticPanelSide, BarPartTransform.NoTransform, null);
            }
        }
        #endregion

        #region Public properties
        
        public BarDefinition EditObject
        {
            get { return _EditObject; }
        }

        public bool IsEditMode
        {
            get { return _EditObject != null; }
        }

        public bool IsNewMode
        {
            get { return _EditObject == null; }
        }

        internal bool HasEditor
        {
            get { return _Editor != null; }
        }

        /// <summary>
        /// Set by every setter that edits the definition and by each non-reset update; CanApply
        /// refuses edit mode while it is false. Orientation changes do not set it.
        /// </summary>
        private bool HasChange { get; set; } = false;

        public static ListGridItemVM[] FacadeOrientationTypes { get; private set; }

        #endregion

        #region Internal properties

        internal BarDefLibrary CurrentLibrary
        {
            get { return _Library; }
        }

        /// <summary>
        /// Always the inside; every editor Open call passes this side.
        /// </summary>
        public PanelSide StaticPanelSide
        {
            get { return PanelSide.Inside; }
        }

        public bool IsStandardDefinition { get; }

        /// <summary>
        /// Shows the library's full folder label followed by the library name in brackets; with no
        /// library both interpolated parts are empty.
        /// </summary>
        public string FolderName
        {
            get
            {
                return $"{_Library?.GetFolderFullLabel()} [{_Library?.Name}]";
            }
        }

        /// <summary>
        /// Setting it writes the value into the definition's Type and reopens the editor, without
        /// setting HasChange.
        /// </summary>
        public BarDefinitionType SelectedFacadeOrientation
        {
            get { return _SelectedFacadeOrientation; }
            set
            {
                if (_SelectedFacadeOrientation != value)
                {
                    _SelectedFacadeOrientation = value;
                    _WorkDefinition.Type = _SelectedFacadeOrientation;
                    NotifyPropertyChanged("SelectedFacadeOrientation");
                    RefreshEditor();
                }
            }
        }

        internal BarDefinition WorkDefinition
        {
            get { return _WorkDefinition; }
        }

        /// <summary>
        /// Renaming marks a change and notifies only Name; the editor is not reopened.
        /// </summary>
        public string Name
        {
            get { return _WorkDefinition.Name; }
            set
            {
                if(_WorkDefinition.Name != value)
                {
                    _WorkDefinition.Name = value;
                    HasChange = true;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        #region Definitions 

        #region Angles
        // Angles
        public Degree AngleDefault
        {
            get { return _WorkDefinition.AngleDefault; }
            // Also notifies AngleDefaultIsValid, so the range indicator follows the new value.
            set
            {
                if (_WorkDefinition.AngleDefault != value)
                {
                    _WorkDefinition.AngleDefault = value;
                    HasChange = true;
                    NotifyPropertyChanged("AngleDefault");
                    NotifyPropertyChanged("AngleDefaultIsValid");
                    RefreshEditor();
                }
            }
        }
        /// <summary>
        /// Inclusive range test. Example: with min 90 and max 270, a default of 270 is valid and
        /// 271 is not.
        /// </summary>
        public bool AngleDefaultIsValid
        {
            get { return (_WorkDefinition.AngleDefault >= _WorkDefinition.AngleMin) && (_WorkDefinition.AngleDefault <= _WorkDefinition.AngleMax); }
        }
        /// <summary>
        /// Changing the minimum also changes whether the room-side rotation depth is enabled, which
        /// is why its extra notification is raised.
        /// </summary>
        public Degree AngleMin
        {
            get { return _WorkDefinition.AngleMin; }
            set
            {
                if (AngleMin != value)
                {
                    _WorkDefinition.AngleMin = value;
                    HasChange = true;
                    NotifyPropertyChanged("AngleMin");
                    NotifyPropertyChanged("RotationPointDepth_R_Enabled");
                    NotifyPropertyChanged("AngleDefaultIsValid");
                    RefreshEditor();
                }
            }
        }

        /// <summary>
        /// Changing the maximum also changes whether the weather-side rotation depth is enabled.
        /// </summary>
        public Degree AngleMax
        {
            get { return _WorkDefinition.AngleMax; }
            set
            {
                if (AngleMax != value)
                {
                    _WorkDefinition.AngleMax = value;
                    HasChange = true;
                    NotifyPropertyChanged("AngleMax");
                    NotifyPropertyChanged("RotationPointDepth_W_Enabled");
                    NotifyPropertyChanged("AngleDefaultIsValid");
                    RefreshEditor();
                }
            }
        }
        #endregion

        #region Panel thickness

        /// <summary>
        /// Dynamic parts with secondary definitions choose their part by this thickness, so the bar
        /// is rebuilt through UpdateCurrentBar and the display names of the connectors and dynamic
        /// parts are refreshed.
        /// </summary>
        public Millimeter DefaultPanelThickness
        {
            get { return _WorkDefinition.DefaultPanelThickness; }
            set
            {
                if (DefaultPanelThickness != value)
                {
                    _WorkDefinition.DefaultPanelThickness = value;
                    HasChange = true;
                    NotifyPropertyChanged("DefaultPanelThickness");
                    NotifyPropertyChanged("DefaultPanelThicknessIsValid");
                    UpdateCurrentBar(false);
                    PanelConnectorInsideVM.RefreshDisplayName();
                    PanelConnectorOutsideVM.RefreshDisplayName();
                    foreach (var vm in InsideParts.OfType<DynamicPartRefVM>())
                    {
                        vm.RefreshDisplayName();
                    }
                    foreach (var vm in OutsideParts.OfType<DynamicPartRefVM>())
                    {
                        vm.RefreshDisplayName();
                    }
                }
            }
        }
        /// <summary>
        /// Inclusive in the same way as AngleDefaultIsValid.
        /// </summary>
        public bool DefaultPanelThicknessIsValid
        {
            get { return (_WorkDefinition.DefaultPanelThickness >= _WorkDefinition.PanelThicknessMin) && (_WorkDefinition.DefaultPanelThickness <= _WorkDefinition.PanelThicknessMax); }
        }

        /// <summary>
        /// Only validity is notified here; the bar is not rebuilt, because part choice in
        /// CreateDefinitionEntries reads DefaultPanelThickness alone.
        /// </summary>
        public Millimeter PanelThicknessMin
        {
            get { return _WorkDefinition.PanelThicknessMin; }
            set
            {
                if (PanelThicknessMin != value)
                {
                    _WorkDefinition.PanelThicknessMin = value;
                    HasChange = true;
                    NotifyPropertyChanged("PanelThicknessMin");
                    NotifyPropertyChanged("DefaultPanelThicknessIsValid");
                }
            }
        }

        public Millimeter PanelThicknessMax
        {
            get { return _WorkDefinition.PanelThicknessMax; }
            set
            {
                if (PanelThicknessMax != value)
                {
                    _WorkDefinition.PanelThicknessMax = value;
                    HasChange = true;
                    NotifyPropertyChanged("PanelThicknessMax");
                    NotifyPropertyChanged("DefaultPanelThicknessIsValid");
                }
            }
        }

        /// <summary>
        /// Reopens the editor without rebuilding parts.
        /// </summary>
        public Millimeter PanelGap
        {
            get { return _WorkDefinition.PanelGap; }
            set
            {
                if (PanelGap != value)
                {
                    _WorkDefinition.PanelGap = value;
                    HasChange = true;
                    NotifyPropertyChanged("PanelGap");
                    RefreshEditor();
                }
            }
        }

        /// <summary>
        /// The gap label differs between standard and element definitions.
        /// </summary>
        public string PanelGapName
        {
            get { return IsStandardDefinition ? Text.DB["PLT_CreateBarDefinition_020", "Achsabstand (A)"] : Text.DB["PLT_CreateBarDefinition_042", "Glasabstand (A)"]; }
        }

        #endregion

        #region Rotation point

        /// <summary>
        /// Stored in the definition as its RotationGap.
        /// </summary>
        public Millimeter Clearance
        {
            get { return _WorkDefinition.RotationGap; }
            set
            {
                if (Clearance != value)
                {
                    _WorkDefinition.RotationGap = value;
                    HasChange = true;
                    NotifyPropertyChanged("Clearance");
                    RefreshEditor();
                }
            }
        }

        public Millimeter RotationPointDepth_W
        {
            get { return _WorkDefinition.RotationPointDepth_W; }
            set
            {
                if (RotationPointDepth_W != value)
                {
                    _WorkDefinition.RotationPointDepth_W = value;
                    HasChange = true;
                    NotifyPropertyChanged("RotationPointDepth_W");
                    RefreshEditor();
                }
            }
        }
               
        public Millimeter RotationPointDepth_R
        {
            get { return _WorkDefinition.RotationPointDepth_R; }
            set
            {
                if (RotationPointDepth_R != value)
                {
                    _WorkDefinition.RotationPointDepth_R = value;
                    HasChange = true;
                    NotifyPropertyChanged("RotationPointDepth_R");
                    RefreshEditor();
                }
            }
        }

        /// <summary>
        /// Example: an AngleMin of 90 enables it, while an AngleMin of 180 or more disables it.
        /// </summary>
        public bool RotationPointDepth_R_Enabled
        {
            get { return  _WorkDefinition.AngleMin < Degree.D180; }
        }

        /// <summary>
        /// Example: an AngleMax of 270 enables it, while an AngleMax of 180 or less disables it.
        /// </summary>
        public bool RotationPointDepth_W_Enabled
        {
            get { return _WorkDefinition.AngleMax > Degree.D180; }            
        }

        #endregion

        #endregion

        #region Occurences

        public bool AddInsidePartEnabled { 
            get { return _AddInsidePartEnabled; } 
            set
            {
                if(_AddInsidePartEnabled != value)
                {
                    _AddInsidePartEnabled = value;
                    NotifyPropertyChanged("AddInsidePartEnabled");
                }
            }
        }

        public bool AddOutsidePartEnabled 
        { 
            get { return _AddOutsidePartEnabled; } 
            set
            {
                if (_AddOutsidePartEnabled != value)
                {
                    _AddOutsidePartEnabled = value;
                    NotifyPropertyChanged("AddOutsidePartEnabled");
                }
            }
        }

        public BarPartDefinitionVM MainPartInsideVM
        {
            get { return _MainPartInsideVM; }
        }

        public BarPartDefinitionVM MainPartOutsideVM
        {
            get { return _MainPartOutsideVM; }
        }

        public DynamicPartRefVM PanelConnectorInsideVM
        {
            get { return _PanelConnectorInsideVM; }
        }

        public DynamicPartRefVM PanelConnectorOutsideVM
        {
            get { return _PanelConnectorOutsideVM; }
        }

        /// <summary>
        /// Displayed parts. AddPart places new parts here at once, while _OccurenceVMs receives
        /// them only after a definition is chosen, through UpdateOccurence.
        /// </summary>
        public ObservableCollection<BarPartDefinitionVM> InsideParts { get; }

        public ObservableCollection<BarPartDefinitionVM> OutsideParts { get; }

        #endregion

        /// <summary>
        /// Collapsed for standard definitions and visible otherwise; StandardFacadeVisibility is
        /// the reverse.
        /// </summary>
        public Visibility ElementFacadeVisibility { get; }

        public Visibility StandardFacadeVisibility { get; }

        public ICollection<Tuple<ICommand, string>> OutsidePartCommands { get; }

        public ICollection<Tuple<ICommand, string>> InsidePartCommands { get; }
        #endregion

        #region Internal members

        /// <summary>
        /// Removes the view model from whichever list holds it, checking the inside first; a view
        /// model found in neither list is ignored.
        /// </summary>
        internal void DeletePart(BarPartDefinitionVM partDefinition)
        {
            if (InsideParts.Contains(partDefinition))
            {
                InsideParts.Remove(partDefinition);
                NotifyPropertyChanged("InsideParts");
            }
            else if (OutsideParts.Contains(partDefinition))
            {
                OutsideParts.Remove(partDefinition);
                NotifyPropertyChanged("OutsideParts");
            }
        }

        /// <summary>
        /// Rebuilds with the given view model as the transformed part; rightReference selects
        /// whether the editor acts on its right reference.
        /// </summary>
        internal void TransformOccurence(BarPartDefinitionVM occurenceVM, bool rightReference, BarPartTransform transformMode)
        {
            UpdateCurrentBar(false, occurenceVM, rightReference, transformMode);
        }

        /// <summary>
        /// Called with a part view model and the definition it had before the change; every branch
        /// ends in a rebuild.
        /// </summary>
        internal void UpdateOccurence(BarPartDefinitionVM occurenceVM, IBarPartDefinition prevDefinition)
        {
            if (occurenceVM == _MainPartInsideVM) // Innenseite: Hauptteil
            {
                if (!IsStandardDefinition)
                {
                    // For element definitions, the inside main part's profile height becomes the
                    // room-side rotation depth through the setter, which also reopens the editor.
                    // A null or non-main-part selection sets the depth to null.
                    RotationPointDepth_R = (_MainPartInsideVM.SelectedDefinition as IMainPartDefinition)?.ProfileHeight;
                }
            }
            else if (occurenceVM == _MainPartOutsideVM) // Aussenseite: Hauptteil
            {
                if (!IsStandardDefinition)
                {
                    RotationPointDepth_W = (_MainPartOutsideVM.SelectedDefinition as IMainPartDefinition)?.ProfileHeight;
                }
            }
            else if (occurenceVM != PanelConnectorInsideVM && occurenceVM != PanelConnectorOutsideVM)
            {
                // A view model enters _OccurenceVMs on its first selection, when the previous
                // definition is null, and leaves it when its selection is cleared. Connectors are
                // skipped since UpdateCurrentBar always lists them.
                if (prevDefinition == null)
                {
                    _OccurenceVMs.Add(occurenceVM);
                }
                else if (occurenceVM.SelectedDefinition == null)
                {
                    _OccurenceVMs.Remove(occurenceVM);
                }
            }

            // Runs in every case, including main parts and connectors.
            UpdateCurrentBar(false);
        }

        #endregion

        #region PrivatMmethods

        /// <summary>
        /// Adds an empty part view model to one side's list; each add disables further adds on that
        /// side.
        /// </summary>
        private void AddPart(string parameter)
        {
            switch (parameter)
            {
                // innenseite statisch
                case "InsideStatic":
                    InsideParts.Add(CreateVariantPartDefinitionVM(PanelSide.Inside, BarPartType.Extender));
                    AddInsidePartEnabled = false;
                    break;
                // innenseite dynamisch zentriert
                case "InsideDynamicCenter":
                    InsideParts.Add(CreatePanelDependantPartDefinitionVM(PanelSide.Inside));
                    AddInsidePartEnabled = false;
                    break;
                // innenseite dynamisch links/rechts
                case "InsideDynamicLeftRight":
                    // With both parts null, this is an empty mirrored left/right view model.
                    var mirroredPart = CreateMirroredPartsVM(PanelSide.Inside, null, null);
                    InsideParts.Add(mirroredPart);
                    AddInsidePartEnabled = false;
                    break;
                // aussenseite statisch
                case "OutsideStatic":
                    OutsideParts.Add(CreateVariantPartDefinitionVM(PanelSide.Outside, BarPartType.Extender));
                    AddOutsidePartEnabled = false;
                    break;
                // aussenseite dynamisch zentriert
                case "OutsideDynamicCenter":
                    OutsideParts.Add(CreatePanelDependantPartDefinitionVM(PanelSide.Outside));
                    AddOutsidePartEnabled = false;
                    break;
                // aussenseite dynamisch links/rechts
                case "OutsideDynamicLeftRight":
                    mirroredPart = CreateMirroredPartsVM(PanelSide.Outside, null, null);
                    OutsideParts.Add(mirroredPart);
                    AddOutsidePartEnabled = false;
                    break;
                default:
                    // Any key other than the six used by the command lists throws.
                    throw new NotSupportedException("The parameter " + parameter + " is not supported.");
            }
        }
        /// <summary>
        /// Highlights the references a view model produced. Left or Right narrows them to that
        /// side; any other alignment value highlights all of them.
        /// </summary>
        internal void HighlightDefinition(BarPartDefinitionVM barPartDefinitionVM, GlassAlignment alignment)
        {
            // ignore all commands if the VM is not relevant
            if (barPartDefinitionVM == null || _WorkDefinition == null)
                return;

            if (!_VM_PartDefinitions.ContainsKey(barPartDefinitionVM))
                return;

            var references = _VM_PartDefinitions[barPartDefinitionVM];
            if (alignment == GlassAlignment.Left)
            {
                // ToList builds a new list, so the stored collection is left unaltered.
                references = references.Where(item => item.Alignment == GlassAlignment.Left).ToList();
            }
            else if (alignment == GlassAlignment.Right)
            {
                references = references.Where(item => item.Alignment == GlassAlignment.Right).ToList();
            }
            _Editor?.HighLight(_WorkDefinition, references);
        }

        internal void ResetDefinitionHighlight()
        {
            _Editor?.ResetHighLight();
        }

        /// <summary>
        /// Returns the origin; a subclass can override it to give the editor a position for
        /// transformations.
        /// </summary>
        protected virtual Point2D GetTransformEditorPosition()
        {
            return new Point2D(0, 0);
        }

        /// <summary>
        /// Redraws without rebuilding parts; setters that change only values of the definition
        /// itself use it.
        /// </summary>
        private void RefreshEditor()
        {
            _Editor?.Open(_WorkDefinition, StaticPanelSide, transformMode: BarPartTransform.NoTransform);
        }

        /// <summary>
        /// Rebuilds the bar's parts from all view models, or with reset starts a blank definition,
        /// and then opens the editor. When a transform gives the interacted reference a position,
        /// that position is stored in the view model and the bar is rebuilt once more.
        /// </summary>
        internal void UpdateCurrentBar(bool reset, BarPartDefinitionVM transformationVM = null,  bool transfortRightRef = false, BarPartTransform transformMode = BarPartTransform.NoTransform )
        {
            if (_InUpdate)
                return;

            _InUpdate = true;

            IBarPartDefinitionVariableReference interactedReference = null;

            #region Bar Update

            // create list of all occurences
            var vms = new List<BarPartDefinitionVM>();
            // Fixed order: inside main part, outside main part, inside connector, outside
            // connector, then additional parts. Parts are added to the definition in this order.
            vms.AddRange(new[] { MainPartInsideVM, MainPartOutsideVM, PanelConnectorInsideVM, PanelConnectorOutsideVM });
            vms.AddRange(_OccurenceVMs);

            if (reset)
            {
                // Only the type survives; every value returns to what a new BarDefinition holds,
                // which is why all the value properties are notified below.
                _WorkDefinition = new BarDefinition(_WorkDefinition.Type);
                _VM_PartDefinitions.Clear();

                // find unique default name
                int unique = 1;
                while (_Library.HasBarDefinition(_DefaultNamePrefix + " " + unique.ToString()))
                {
                    unique++;
                }
                // Goes through the Name setter, which also sets HasChange.
                Name = _DefaultNamePrefix + " " + unique.ToString();

                foreach (var vm in vms)
                {
                    // Each view model clears its own selection; the main parts and connectors stay
                    // in place.
                    vm.Clear();
                }
                _OccurenceVMs.Clear();
                InsideParts.Clear();
                OutsideParts.Clear();
                NotifyPropertyChanged("InsideParts");
                NotifyPropertyChanged("OutsideParts");

                NotifyPropertyChanged("AngleDefault");
                NotifyPropertyChanged("AngleMax");
                NotifyPropertyChanged("AngleMin");
                NotifyPropertyChanged("DefaultPanelThickness");
                NotifyPropertyChanged("PanelThicknessMax");
                NotifyPropertyChanged("PanelThicknessMin");
                NotifyPropertyChanged("Clearance");
                NotifyPropertyChanged("PanelGap");
                NotifyPropertyChanged("RotationPointDepth_W");
                NotifyPropertyChanged("RotationPointDepth_R");
                NotifyPropertyChanged("RotationPointDepth_R_Enabled");
                NotifyPropertyChanged("RotationPointDepth_W_Enabled");
            }
            else
            {
                HasChange = true;
                // Returns the reference built for transformationVM, right or left according to
                // transfortRightRef, or null when no view model is given or it produced nothing.
                interactedReference = CreateDefinitionEntries(_WorkDefinition, vms, _VM_PartDefinitions, transformationVM, transfortRightRef);               
            }

            // The editor receives the transform mode, the reference to act on and the position
            // from GetTransformEditorPosition.
            _Editor?.Open(_WorkDefinition, StaticPanelSide, transformMode, interactedReference, GetTransformEditorPosition());

            #endregion

            #region Recalc update

            // A position exists only when a reference was found and carries one. It is copied into
            // the view model so that the next rebuild keeps it.
            if(interactedReference?.Position != null)
            {
                var dynamicVM = transformationVM as DynamicPartRefVM;
                if (dynamicVM != null)
                {
                    if (transfortRightRef)
                    {
                        dynamicVM.UserDefinedPositionR = interactedReference.Position;

                    }
                    else
                    {
                        dynamicVM.UserDefinedPosition = interactedReference.Position;
                        // For a symmetric dynamic part the right position is mirrored from the
                        // left. A sealing in a non-standard bar is excluded, because it gets no
                        // right reference.
                        if (!(dynamicVM.SelectedDefinition is ISealingPartDefinition && _WorkDefinition.Type != BarDefinitionType.Standard) && dynamicVM.IsSymetric)
                        {
                            dynamicVM.SetSymetricRightPosition();
                        }
                    }
                }
                else
                {
                    // Static parts have a single position only.
                    transformationVM.UserDefinedPosition = interactedReference.Position;
                }
                

                // recreate updated references after second position
                CreateDefinitionEntries(_WorkDefinition, vms, _VM_PartDefinitions);

                // Reopens without a transform to show the bar rebuilt with the stored positions.
                _Editor?.Open(_WorkDefinition, StaticPanelSide, BarPartTransform.NoTransform);
            }

            #endregion

            _InUpdate = false;
        }

        /// <summary>
        /// Clears the definition's parts and the map, then for each view model builds zero, one or
        /// two references, adds them to the definition and registers them under that view model.
        /// </summary>
        private static IBarPartDefinitionVariableReference CreateDefinitionEntries(BarDefinition bardefinition, List<BarPartDefinitionVM> vms, Dictionary<BarPartDefinitionVM, ICollection<IBarPartDefinitionVariableReference>> vmPartDefinitions, BarPartDefinitionVM interactedVM = null, bool transfortRightRef = false)
        {
            IBarPartDefinitionVariableReference interactedReference = null;
            bardefinition.ClearParts();
            vmPartDefinitions.Clear();
            foreach (var vm in vms)
            {
                IBarPartDefinitionVariableReference leftRef = null;
                IBarPartDefinitionVariableReference rightRef = null;

                var panelDependantVM = vm as DynamicPartRefVM;
                if (panelDependantVM != null)
                {
                    IBarPartDefinition leftDefinition;
                    // Without secondary definitions the selected part is used directly. With them,
                    // the one matching the default panel thickness is chosen, falling back to the
                    // first entry.
                    if(!panelDependantVM.HasSecondaryDefinitions)
                    {
                        leftDefinition = panelDependantVM.SelectedDefinition;
                    }
                    else
                    {
                        leftDefinition = BarPartDefinitionPanelDependantOccurence.GetPartForPanelThickness(panelDependantVM.SecondaryDefinitions, bardefinition.DefaultPanelThickness);
                        if(leftDefinition == null)
                        {
                            leftDefinition = panelDependantVM.SecondaryDefinitions.First().PartDefinition;
                        }
                    }

                    // symetric case left == right always
                    if(panelDependantVM.IsCentered)
                    {
                        // Centered parts produce one reference only: extenders without an
                        // alignment and sealings aligned by the bar type. Any other non-null part
                        // kind throws, and no selection produces nothing.
                        var injector = leftDefinition as IExtenderPartDefinition;
                        if(injector != null)
                        {
                            leftRef = new BarPartDefinitionPanelDependantOccurence(injector, panelDependantVM.SecondaryDefinitions, vm.Sector, vm.UserDefinedPosition);
                        }
                        else
                        {
                            var sealing = leftDefinition as ISealingPartDefinition;
                            if (sealing != null)
                            {
                                leftRef = new BarPartDefinitionPanelDependantOccurence(sealing, panelDependantVM.SecondaryDefinitions, vm.Sector, bardefinition.Type.ToGlassAlignment(), vm.UserDefinedPosition);
                            }
                            else if (leftDefinition != null)
                            {
                                throw new Exception("Unknown part");
                            }
                        }
                    }
                    else
                    {
                        IBarPartDefinition rightDefinition;
                        // The right side is chosen the same way from the right-hand secondary
                        // definitions.
                        if (!panelDependantVM.HasSecondaryDefinitionsR)
                        {
                            rightDefinition = panelDependantVM.SelectedDefinitionRight;
                        }
                        else
                        {
                            rightDefinition = BarPartDefinitionPanelDependantOccurence.GetPartForPanelThickness(panelDependantVM.SecondaryDefinitionsRight, bardefinition.DefaultPanelThickness);
                            if(rightDefinition == null)
                            {
                                rightDefinition = panelDependantVM.SecondaryDefinitionsRight?.First().PartDefinition;
                            }
                        }

                        // A symmetric part with no right selection reuses the left part on the
                        // right.
                        if (rightDefinition == null && panelDependantVM.IsSymetric)
                        {
                            rightDefinition = leftDefinition;
                        }

                        // Non-centered parts need an injector on the left; without one, this view
                        // model produces no reference.
                        var injectorLeft = leftDefinition as IInjectorPartDefinition;
                        if (injectorLeft != null)
                        {
                            // Example: a sealing in a Left or Right bar gets a single reference
                            // aligned by the bar type, while the same sealing in a Standard bar
                            // gets a Left reference plus a Right one.
                            var isSealing = (leftDefinition as ISealingPartDefinition != null && bardefinition.Type != BarDefinitionType.Standard);
                            var alignment = isSealing ? bardefinition.Type.ToGlassAlignment() : GlassAlignment.Left;
                            leftRef = new BarPartDefinitionPanelDependantOccurence(injectorLeft, panelDependantVM.SecondaryDefinitions, panelDependantVM.Sector, alignment, panelDependantVM.UserDefinedPosition);

                            // right reference -> not for sealings
                            if (!isSealing)
                            {
                                var injectorRight = rightDefinition as IInjectorPartDefinition;
                                if (injectorRight != null)
                                {
                                    // The mirrored right position is set before the right
                                    // reference reads UserDefinedPositionR.
                                    if(panelDependantVM.IsSymetric)
                                    {
                                        panelDependantVM.SetSymetricRightPosition();
                                    }

                                    rightRef = new BarPartDefinitionPanelDependantOccurence(injectorRight, panelDependantVM.SecondaryDefinitionsRight, panelDependantVM.Sector, GlassAlignment.Right, panelDependantVM.UserDefinedPositionR);
                                }                                
                            }
                        }
                    }
                }
                else
                {
                    StaticPartRefVM staticPartVM = vm as StaticPartRefVM;
                    if(staticPartVM != null)
                    {
                        // Static parts yield a variant occurrence for a main part or an extender;
                        // any other selection yields nothing.
                        var partDefinition = vm.SelectedDefinition;
                        var mainPartDefinition = partDefinition as IMainPartDefinition;
                        if (mainPartDefinition != null)
                        {
                            leftRef = new BarPartDefinitionVariantOccurence(mainPartDefinition, vm.Sector, staticPartVM.Variants, vm.UserDefinedPosition);
                        }
                        else
                        {
                            var injector = partDefinition as IExtenderPartDefinition;
                            if (injector != null)
                            {
                                leftRef = new BarPartDefinitionVariantOccurence(injector, vm.Sector, staticPartVM.Variants, vm.UserDefinedPosition);
                            }
                        }
                    }
                }

                if(leftRef != null)
                {
                    bardefinition.Add(leftRef);
                }

                if(rightRef != null)
                {
                    bardefinition.Add(rightRef);
                }

                // Follows the same one-Add rule as the constructor, so each view model appears in
                // the map at most once.
                if(leftRef != null && rightRef != null)
                {
                    vmPartDefinitions.Add(vm, new List<IBarPartDefinitionVariableReference>() { leftRef, rightRef });
                }
                else
                {
                    if (leftRef != null)
                    {
                        vmPartDefinitions.Add(vm, new List<IBarPartDefinitionVariableReference>() { leftRef });
                    }

                    if (rightRef != null)
                    {
                        vmPartDefinitions.Add(vm, new List<IBarPartDefinitionVariableReference>() { rightRef });
                    }
                }

                // register interacted definition
                if (vm == interactedVM)
                {
                    // May be null when the chosen side produced no reference.
                    interactedReference = (transfortRightRef) ? rightRef : leftRef;
                }
            }

            return interactedReference;
        }

        #region Create definition VMs      


        // metode für dynamische Teile (Dichtungen, Anbauteile)
        // Ein dynamisches Teil ist:
        // 1. wenn es Seiten abhängig ist, also im Raum/außen auswählbar ist
        // 2. Profilgrößen abhängig ist; das dynamische Teil wird anhand der Profilgröße des Stabes ausgewählt
        private DynamicPartRefVM CreatePanelDependantPartDefinitionVM(PanelSide panel)
        {
            return new DynamicPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_034", "Teil [dynamisch]"], null, BarPartType.Extender, _Library.CurrentFolder);
        }
        /// <summary>
        /// With no occurrence the type follows the centered flag, Extender when centered and
        /// Sealing otherwise; with an occurrence it comes from the occurrence's part.
        /// </summary>
        private DynamicPartRefVM CreatePanelDependantPartDefinitionVM(PanelSide panel, BarPartDefinitionPanelDependantOccurence occ, bool isCentered)
        {
            var label = (isCentered) ? Text.DB["PLT_CreateBarDefinition_035", "Teil [dynamisch]"] : Text.DB["PLT_CreateBarDefinition_024", "Dichtung"];
            var type = (occ == null) ? ((isCentered) ? BarPartType.Extender : BarPartType.Sealing) : PartDefinitionFactory.GetPartType(occ.PartDefinition);
            return new DynamicPartRefVM(this, panel, label, occ, type, _Library.CurrentFolder) { UserDefinedPosition = occ?.Position };
        }

        /// <summary>
        /// Pairs the two sealings in one view model; no user position is copied.
        /// </summary>
        private DynamicPartRefVM CreateSealingVM(PanelSide panel, BarPartDefinitionPanelDependantOccurence lPart, BarPartDefinitionPanelDependantOccurence rPart)
        {
            return new DynamicPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_024", "Dichtung"], lPart, rPart, BarPartType.Sealing, _Library.CurrentFolder);
        }

        /// <summary>
        /// Takes its position from the left part, which is null when there is no left part.
        /// </summary>
        private DynamicPartRefVM CreateMirroredPartsVM(PanelSide panel, BarPartDefinitionPanelDependantOccurence lPart, BarPartDefinitionPanelDependantOccurence rPart)
        {
            return new DynamicPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_035", "Teil [dynamisch]"], lPart, rPart, BarPartType.Extender, _Library.CurrentFolder) { UserDefinedPosition = lPart?.Position };
        }

        // statische Teile (Hauptteil, Einhängedichtungen)
        // ein statisches Teil ist:
        // 1. Profilgrößen nicht abhängig und auch Seitenunabhängig, es wird komplett unabhängig ausgewählt
        private StaticPartRefVM CreateVariantPartDefinitionVM(PanelSide panel, BarPartType barPartType)
        {
            return new StaticPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_036", "Teil [statisch]"], null, barPartType, _Library.CurrentFolder);
        }
        /// <summary>
        /// Keeps the occurrence's position as the user-defined one.
        /// </summary>
        private StaticPartRefVM CreateVariantPartDefinitionVM(PanelSide panel, BarPartDefinitionVariantOccurence occ)
        {
            return new StaticPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_037", "Teil [statisch]"], occ, PartDefinitionFactory.GetPartType(occ.PartDefinition), _Library.CurrentFolder) { UserDefinedPosition = occ?.Position };
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks run in order and the first failure returns its message. Example: min 4, max 10,
        /// default 12 passes the first two checks and fails at the comparison with the maximum.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";

            // Returns false with an empty message.
            if (HasValidationErrors)
            {
                return false;
            }

            if (_WorkDefinition.PanelThicknessMax < _WorkDefinition.PanelThicknessMin)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_038", "Die maximale und minimale Einspannung passen nicht zueinander."];
                return false;
            }

            if (_WorkDefinition.DefaultPanelThickness < _WorkDefinition.PanelThicknessMin)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_039", "Einspannung is kleiner als der minimale Wert."];
                return false;
            }

            if (_WorkDefinition.DefaultPanelThickness > _WorkDefinition.PanelThicknessMax)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_040", "Einspannung is großer als der maximale Wert."];
                return false;
            }

            // References exist only after a rebuild has added them to the definition.
            if (_WorkDefinition.PartReferences.Count == 0)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_041", "Keine Teile in der Definition."];
                return false;
            }

            // angle min < angle def < angle max
            if(AngleDefault < AngleMin)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_047", "Definitionswinkel ist zu klein."];
                return false;
            }

            if (AngleDefault > AngleMax)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_048", "Definitionswinkel ist zu groß."];
                return false;
            }

            // Edit mode with no change cannot apply and leaves the message empty.
            if (IsEditMode && !HasChange)
                return false;

            return true;
        }

        #endregion

        #region Aphlication & Dispose

        /// <summary>
        /// Returns true in both modes.
        /// </summary>
        protected override bool OnApply()
        {
            if (IsEditMode)
            {
                // Copies the result into the stored definition under the working name, then
                // updates that definition's version id.
                _WorkDefinition.Copy(_WorkDefinition.Name, _EditObject);
                _EditObject.UpdateVersionId();
            }
            else
            {
                // Adds the working definition itself; the reset that follows replaces
                // _WorkDefinition, so the object now in the library is no longer edited here.
                _Library.Add(_WorkDefinition, true);

                // update current editor
                UpdateCurrentBar(reset: true);
            }
            // For a new definition, clearing the depths through the setters marks a change again
            // and refreshes the editor after applying.
            if (IsNewMode)
            {
                RotationPointDepth_W = null;
                RotationPointDepth_R = null;
            }

            // Marks the library as changed in both modes.
            _Library.IsChanged = true;
            return true;
        }

        /// <summary>
        /// Closes the editor after the base completion has run.
        /// </summary>
        protected override void OnComplete()
        {
            base.OnComplete();

            _Editor?.Close();
        }

        #endregion
    }
    #endregion
}
