/*
 * Runs a dialog that creates a new bar definition or edits one in a bar definition library,
 * working on a separate working definition that is written back only on apply. The constructor
 * splits the working definition's room side and weather side into row view models: four fixed rows
 * (main part and panel connector per side) plus lists of further inside and outside rows. It also
 * records which part occurrences each row produced. Scalar setters write straight into the working
 * definition and reopen an optional preview editor. Row changes go through UpdateCurrentBar, which
 * rebuilds every part from the rows via CreateDefinitionEntries; CanApply validates ranges and
 * parts, and OnApply either copies back onto the edited definition or adds to the library and
 * resets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Editors;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Persistence;
using static PRIBEREN.Model.Definitions.PartDefinitionFactory;

namespace PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition
{
    /// <summary>
    /// Each row view model is built with a reference to this instance and a PanelSide. The internal
    /// methods in the sub-view-model region take such a row as argument, so the working definition,
    /// the row-to-occurrence map and the preview can be kept in step with the rows.
    /// </summary>
    public class CreateBarDefinitionVM : CommandVM
    {
        /// <summary>
        /// Localized via Text.DB with a fallback text, and static, so it is shared by all
        /// instances. New names are this prefix, a space and a number, chosen as the lowest number
        /// whose name the library does not already hold.
        /// </summary>
        private static string _DefaultNamePrefix = Text.DB["PLT_CreateBarDefinition_021", "Neue Stabdefinition"];
        private readonly BarDefLibrary _Library;
        private readonly BarDefFolder _TargetFolder;
        /// <summary>
        /// The definition every setter changes. In edit mode it is a separate copy of the edited
        /// object; in new mode it is the object passed to the constructor. UpdateCurrentBar(true)
        /// replaces it with a fresh instance.
        /// </summary>
        private BarDefinition _WorkDefinition;
        private readonly IBarDefinitionEditor _Editor;
        /// <summary>
        /// Maps each row to the occurrences it produced in the working definition: one entry, or
        /// two for a left/right pair. A row that produced nothing has no key. HighlightDefinition
        /// reads it, and CreateDefinitionEntries clears and refills it on every rebuild.
        /// </summary>
        private readonly Dictionary<BarPartDefinitionVM, ICollection<IBarPartDefinitionVariableReference>> _VM_PartDefinitions = new Dictionary<BarPartDefinitionVM, ICollection<IBarPartDefinitionVariableReference>>();
        /// <summary>
        /// Stays null in new mode; IsEditMode and IsNewMode both test only this field.
        /// </summary>
        private BarDefinition _EditObject;
        private BarDefinitionType _SelectedFacadeOrientation = BarDefinitionType.Left;
        private bool _AddInsidePartEnabled = true;
        private bool _AddOutsidePartEnabled = true;
        /// <summary>
        /// Holds the additional rows beyond the four fixed ones; these are the rows whose parts a
        /// rebuild includes. Being a HashSet, adding a row that is already present has no effect.
        /// </summary>
        private readonly ICollection<BarPartDefinitionVM> _OccurenceVMs = new HashSet<BarPartDefinitionVM>();
        /// <summary>
        /// Re-entrancy guard for UpdateCurrentBar: a call made while a rebuild is running returns
        /// at once without doing anything.
        /// </summary>
        private bool _InUpdate;

        /// <summary>
        /// The target folder is captured here, so OnApply adds a new definition to this folder even
        /// if the library's current folder changes while the dialog is open. Row view models are
        /// created before the command lists and the editor, so the editor opens on a fully built
        /// working definition.
        /// </summary>
        public CreateBarDefinitionVM(BarDefLibrary library, IBarDefinition editObject, IBarDefinitionEditor editor, Theme theme)
        {
            InsideParts = new ObservableCollection<BarPartDefinitionVM>();
            OutsideParts = new ObservableCollection<BarPartDefinitionVM>();
            _Library = library;
            _TargetFolder = library.CurrentFolder;

            // Only an object already listed in the current folder switches to edit mode. If it is
            // listed but is not a BarDefinition, the cast leaves _EditObject null and new mode
            // applies.
            if (_Library.CurrentFolder.Bars.Contains(editObject))
                _EditObject = editObject as BarDefinition;

            PersistentPropertyVM = new ControlVMs.PersistentPropertyVM(this, "CreateBarDefinitionVM");

            if (IsEditMode)
            {
                // Edits go to a fresh BarDefinition with the same type, unit system and library,
                // filled by Copy. The edited object stays untouched until OnApply copies the
                // working definition back onto it.
                _WorkDefinition = new BarDefinition(_EditObject.Type, _EditObject.IsMetric, _Library);
                _EditObject.Copy(_EditObject.Name, false, _WorkDefinition);
            }
            else
            {
                _WorkDefinition = editObject as BarDefinition;
                // Finds the lowest free number: with "prefix 1" and "prefix 2" in the library and
                // "prefix 3" free, the loop ends with fold = 3 and that name is used.
                var fold = 1;
                while (_Library.HasBarDefinition(_DefaultNamePrefix + " " + fold.ToString()))
                    ++fold;

                _WorkDefinition.Name = _DefaultNamePrefix + " " + fold.ToString();
            }

            // Only Left and Right types set the orientation through the property. A standard
            // definition keeps the field default and does not have its Type rewritten. The
            // setter's preview refresh does nothing here, because _Editor is assigned only at the
            // end of the constructor.
            IsStandardDefinition = _WorkDefinition?.Type == BarDefinitionType.Standard;
            ElementFacadeVisibility = IsStandardDefinition ? Visibility.Collapsed : Visibility.Visible;
            StandardFacadeVisibility = IsStandardDefinition ? Visibility.Visible : Visibility.Collapsed;
            if (_WorkDefinition.Type == BarDefinitionType.Left)
                SelectedFacadeOrientation = BarDefinitionType.Left;
            else if (_WorkDefinition.Type == BarDefinitionType.Right)
                SelectedFacadeOrientation = BarDefinitionType.Right;

            // The main part rows are always created, even when a side or its main part is missing
            // or is not a variant occurrence. They are entered in the map only when an occurrence
            // exists.
            var mainPartInO = _WorkDefinition.RoomSide?.MainPart as BarPartDefinitionVariantOccurence;
            _MainPartInsideVM = new CommandVMs.CreateBarDefinition.StaticPartRefVM(this, PanelSide.Inside, Text.DB["PLT_CreateBarDefinition_022", "Hauptteil"], mainPartInO, BarPartType.MainPart, _Library.CurrentFolder);
            if (mainPartInO != null)
                _VM_PartDefinitions.Add(_MainPartInsideVM, new List<IBarPartDefinitionVariableReference>() { mainPartInO });

            var mainPartOutO = _WorkDefinition.WeatherSide?.MainPart as BarPartDefinitionVariantOccurence;
            _MainPartOutsideVM = new CommandVMs.CreateBarDefinition.StaticPartRefVM(this, PanelSide.Outside, Text.DB["PLT_CreateBarDefinition_023", "Hauptteil"], mainPartOutO, BarPartType.MainPart, _Library.CurrentFolder);
            if (mainPartOutO != null)
                _VM_PartDefinitions.Add(_MainPartOutsideVM, new List<IBarPartDefinitionVariableReference>() { mainPartOutO });

            // For a standard definition the connector is a sealing row that holds both the left
            // and the right sealing. Otherwise a single non-centered panel-dependent row is built
            // from the left sealing, or from the right one when there is no left. Without an
            // occurrence, that row gets the sealing label and the Sealing type.
            var leftISealingPartDefinition = _WorkDefinition.RoomSide?.LeftSealing;
            var rightISealingPartDefinition = _WorkDefinition.RoomSide?.RightSealing;
            if (IsStandardDefinition)
                _PanelConnectorInsideVM = CreateSealingVM(PanelSide.Inside, leftISealingPartDefinition, rightISealingPartDefinition);
            else
                _PanelConnectorInsideVM = CreatePanelDependantPartDefinitionVM(PanelSide.Inside, leftISealingPartDefinition ?? rightISealingPartDefinition, false);

            // Records both sealings together when both exist, or just the one that does. When
            // neither exists, the connector row gets no map entry.
            if (leftISealingPartDefinition != null && rightISealingPartDefinition != null)
                _VM_PartDefinitions.Add(_PanelConnectorInsideVM, new List<IBarPartDefinitionVariableReference>() { leftISealingPartDefinition, rightISealingPartDefinition });
            else
            {
                if (leftISealingPartDefinition != null)
                    _VM_PartDefinitions.Add(_PanelConnectorInsideVM, new List<IBarPartDefinitionVariableReference>() { leftISealingPartDefinition });
                if (rightISealingPartDefinition != null)
                    _VM_PartDefinitions.Add(_PanelConnectorInsideVM, new List<IBarPartDefinitionVariableReference>() { rightISealingPartDefinition });
            }

            // The same variables are reused for the weather side, and the same connector logic
            // builds the outside row.
            leftISealingPartDefinition = _WorkDefinition.WeatherSide?.LeftSealing;
            rightISealingPartDefinition = _WorkDefinition.WeatherSide?.RightSealing;
            if (IsStandardDefinition)
                _PanelConnectorOutsideVM = CreateSealingVM(PanelSide.Outside, leftISealingPartDefinition, rightISealingPartDefinition);
            else
                _PanelConnectorOutsideVM = CreatePanelDependantPartDefinitionVM(PanelSide.Outside, leftISealingPartDefinition ?? rightISealingPartDefinition, false);

            if (leftISealingPartDefinition != null && rightISealingPartDefinition != null)
                _VM_PartDefinitions.Add(_PanelConnectorOutsideVM, new List<IBarPartDefinitionVariableReference>() { leftISealingPartDefinition, rightISealingPartDefinition });
            else
            {
                if (leftISealingPartDefinition != null)
                    _VM_PartDefinitions.Add(_PanelConnectorOutsideVM, new List<IBarPartDefinitionVariableReference>() { leftISealingPartDefinition });
                if (rightISealingPartDefinition != null)
                    _VM_PartDefinitions.Add(_PanelConnectorOutsideVM, new List<IBarPartDefinitionVariableReference>() { rightISealingPartDefinition });
            }

            // Collects right-hand partners already absorbed into a left/right row, so they do not
            // get a second row of their own. It is cleared before the weather side because
            // partners are looked up only within the same side.
            var mirroreds = new List<BarPartDefinitionPanelDependantOccurence>();

            _OccurenceVMs.Clear();
            // Each further room-side part becomes one row. A variant occurrence becomes a static
            // row. A left-aligned panel-dependent occurrence with a mirrored partner becomes a
            // left/right row, and one without a partner becomes a single centered dynamic row.
            // Items of any other type get no row.
            foreach (var item in _WorkDefinition.RoomSide.OtherParts)
            {
                var variantOcc = item as BarPartDefinitionVariantOccurence;
                if (variantOcc != null)
                {
                    var occurenceVM = CreateVariantPartDefinitionVM(PanelSide.Inside, variantOcc);
                    _OccurenceVMs.Add(occurenceVM);
                    this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                    continue;
                }

                var penelDependantOcc = item as BarPartDefinitionPanelDependantOccurence;
                if (penelDependantOcc != null)
                {
                    // A non-left occurrence is skipped only when an earlier left occurrence in
                    // this list already claimed it as its partner. For a left/right row, the map
                    // entry holds only the left occurrence until the first rebuild refills the
                    // map.
                    if (penelDependantOcc.Alignment == GlassAlignment.LEFT)
                    {
                        var mirroredOcc = _WorkDefinition.RoomSide.FindMirroredPartner(penelDependantOcc) as BarPartDefinitionPanelDependantOccurence;
                        if (mirroredOcc != null)
                        {
                            mirroreds.Add(mirroredOcc);
                            var occurenceVM = CreateMirroredPartsVM(PanelSide.Inside, penelDependantOcc, mirroredOcc);
                            _OccurenceVMs.Add(occurenceVM);
                            this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                        }
                        else
                        {
                            var occurenceVM = CreatePanelDependantPartDefinitionVM(PanelSide.Inside, penelDependantOcc, true);
                            _OccurenceVMs.Add(occurenceVM);
                            this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                        }
                    }
                    else if (!mirroreds.Contains(penelDependantOcc))
                    {
                        var occurenceVM = CreatePanelDependantPartDefinitionVM(PanelSide.Inside, penelDependantOcc, true);
                        _OccurenceVMs.Add(occurenceVM);
                        this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                    }
                }
            }

            mirroreds.Clear();
            // The same classification is applied to the weather-side parts, producing rows whose
            // sector is Outside.
            foreach (var item in _WorkDefinition.WeatherSide.OtherParts)
            {
                var variantOcc = item as BarPartDefinitionVariantOccurence;
                if (variantOcc != null)
                {
                    var occurenceVM = CreateVariantPartDefinitionVM(PanelSide.Outside, variantOcc);
                    _OccurenceVMs.Add(occurenceVM);
                    this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                    continue;
                }

                var penelDependantOcc = item as BarPartDefinitionPanelDependantOccurence;
                if (penelDependantOcc != null)
                {
                    if (penelDependantOcc.Alignment == GlassAlignment.LEFT)
                    {
                        var mirroredOcc = _WorkDefinition.WeatherSide.FindMirroredPartner(penelDependantOcc) as BarPartDefinitionPanelDependantOccurence;
                        if (mirroredOcc != null)
                        {
                            mirroreds.Add(mirroredOcc);
                            var occurenceVM = CreateMirroredPartsVM(PanelSide.Outside, penelDependantOcc, mirroredOcc);
                            _OccurenceVMs.Add(occurenceVM);
                            this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                        }
                        else
                        {
                            var occurenceVM = CreatePanelDependantPartDefinitionVM(PanelSide.Outside, penelDependantOcc, true);
                            _OccurenceVMs.Add(occurenceVM);
                            this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                        }
                    }
                    else if (!mirroreds.Contains(penelDependantOcc))
                    {
                        var occurenceVM = CreatePanelDependantPartDefinitionVM(PanelSide.Outside, penelDependantOcc, true);
                        _OccurenceVMs.Add(occurenceVM);
                        this._VM_PartDefinitions.Add(occurenceVM, new List<IBarPartDefinitionVariableReference>() { item });
                    }
                }
            }

            // Only the additional rows go into the two observable lists, sorted by their sector.
            // The four fixed rows are exposed through their own properties instead.
            foreach (var occurenceVM in _OccurenceVMs.Where(item => item != null))
            {
                if (occurenceVM.Sector == PanelSide.Inside)
                    this.InsideParts.Add(occurenceVM);
                else if (occurenceVM.Sector == PanelSide.Outside)
                    this.OutsideParts.Add(occurenceVM);
            }

            string iconFacadeOrientationLeft = null;
            string iconFacadeOrientationRight = null;

            // The icon paths are relative resource paths chosen by theme; every theme other than
            // Dark gets the light icons.
            if (theme == Theme.Dark)
            {
                iconFacadeOrientationLeft = "../Resources/PanelGap/Dark/PanelGapLeftActive_Dark.ico";
                iconFacadeOrientationRight = "../Resources/PanelGap/Dark/PanelGapRightActive_Dark.ico";
            }
            else
            {
                iconFacadeOrientationLeft = "../Resources/PanelGap/Light/PanelGapLeftActive_Light.ico";
                iconFacadeOrientationRight = "../Resources/PanelGap/Light/PanelGapRightActive_Light.ico";

            }

            // This property is static, so each new instance replaces the array with icons for its
            // own theme; the values offered are Left and Right.
            FacadeOrientationTypes = new[]
            {
                new ListGridItemVM(BarDefinitionType.Left,  iconFacadeOrientationLeft, Text.DB["PLT_CreateBarDefinition_028", "Links"], false, true),
                new ListGridItemVM(BarDefinitionType.Right,  iconFacadeOrientationRight, Text.DB["PLT_CreateBarDefinition_029", "Rechts"], false, true),
            };

            // Each entry pairs a command with its label. The string passed to AddPart must match
            // one of its cases exactly, or AddPart throws NotSupportedException.
            OutsidePartCommands = new List<Tuple<ICommand, string>>()
            {
                new Tuple<ICommand, string>(new RelayCommand(o => AddPart("OutsideStatic")), Text.DB["PLT_CreateBarDefinition_043", "Statisch"]),
                new Tuple<ICommand,string>(new RelayCommand(o => AddPart("OutsideDynamicCenter")), Text.DB["PLT_CreateBarDefinition_045", "Dynamisch zentriert"]),
                new Tuple<ICommand,string>(new RelayCommand(o => AddPart("OutsideDynamicLeftRight")), Text.DB["PLT_CreateBarDefinition_046", "Dynamisch links/rechts"]),
            };

            InsidePartCommands = new List<Tuple<ICommand, string>>()
            {
                new Tuple<ICommand, string>(new RelayCommand(o => AddPart("InsideStatic")), Text.DB["PLT_CreateBarDefinition_043", "Statisch"]),
                new Tuple<ICommand,string>(new RelayCommand(o => AddPart("InsideDynamicCenter")), Text.DB["PLT_CreateBarDefinition_045", "Dynamisch zentriert"]),
                new Tuple<ICommand,string>(new RelayCommand(o => AddPart("InsideDynamicLeftRight")), Text.DB["PLT_CreateBarDefinition_046", "Dynamisch links/rechts"]),
            };

            // Every editor call in this class is null-conditional, so the dialog also works
            // without a preview.
            _Editor = editor;
            _Editor?.Open(_WorkDefinition, StaticPanelSide, BarPartTransform.None, null);
        }

        /// <summary>
        /// Gets the BarDefinition to edit if in edit mode, otherwise null.
        /// </summary>
        public BarDefinition EditObject => _EditObject;

        /// <summary>
        /// Gets if this CreateBarDefinitionVM is in edit mode.
        /// </summary>
        public bool IsEditMode => _EditObject != null;

        /// <summary>
        /// Gets if this CreateBarDefinitionVM is in new mode.
        /// </summary>
        public bool IsNewMode => _EditObject == null;

        /// <summary>
        /// True when a preview editor was passed to the constructor.
        /// </summary>
        internal bool HasEditor => _Editor != null;

        /// <summary>
        /// Gets or sets if any change should result in an update for Edit mode. We don't use IsChanged for this, because the creation of new barDefinitions can result in an IsChanged, even if nothing has really changed.
        /// </summary>
        bool HasChange { get; set; } = false;


        public static ListGridItemVM[] FacadeOrientationTypes { get; private set; }

        internal BarDefLibrary CurrentLibrary => _Library;

        /// <summary>
        /// The inside panel side is always the static side passed to the editor.
        /// </summary>
        public PanelSide StaticPanelSide => PanelSide.Inside;

        public bool IsStandardDefinition { get; }

        /// <summary>
        /// The folder's full label followed by the library name in brackets, for example
        /// "Folder/Sub [Library]".
        /// </summary>
        public string FolderName => _Library?.GetFolderFullLabel() + " [" + _Library?.Name + "]";

        /// <summary>
        /// Choosing an orientation rewrites the working definition's Type, so a later rebuild
        /// aligns single-sided sealings by the new type. The preview is then reopened.
        /// </summary>
        public BarDefinitionType SelectedFacadeOrientation
        {
            get => _SelectedFacadeOrientation;
            set
            {
                if (_SelectedFacadeOrientation != value)
                {
                    _SelectedFacadeOrientation = value;

                    _WorkDefinition.Type = _SelectedFacadeOrientation;

                    NotifyPropertyChanged(nameof(SelectedFacadeOrientation));

                    this.RefreshEditor();
                }
            }
        }

        internal BarDefinition WorkDefinition => _WorkDefinition;

        /// <summary>
        /// The name of the BarDefinition
        /// </summary>
        public string Name
        {
            get => _WorkDefinition.Name;
            set
            {
                if (_WorkDefinition.Name != value)
                {
                    _WorkDefinition.Name = value;
                    // Every tracked setter sets HasChange. In edit mode CanApply refuses to apply
                    // until it is true.
                    HasChange = true;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// The INITIAL AND DEFAULT bar angle.
        /// </summary>
        public Degree AngleDefault
        {
            // A change also notifies AngleDefaultIsValid, so the range check in the view updates
            // together with the value.
            get => _WorkDefinition.AngleDefault;
            set
            {
                if (_WorkDefinition.AngleDefault != value)
                {
                    _WorkDefinition.AngleDefault = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(AngleDefault));
                    NotifyPropertyChanged(nameof(AngleDefaultIsValid));
                    this.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// The bounds are inclusive: with AngleMin 90 and AngleMax 270, a default of 270 is valid
        /// and 271 is not.
        /// </summary>
        public bool AngleDefaultIsValid => _WorkDefinition.AngleDefault >= _WorkDefinition.AngleMin && _WorkDefinition.AngleDefault <= _WorkDefinition.AngleMax;

        /// <summary>
        /// The NON-INITIAL MINIMUM bar angle.
        /// </summary>
        public Degree AngleMin
        {
            get => _WorkDefinition.AngleMin;
            set
            {
                // Min affects whether the room-side rotation depth is editable and whether the
                // default stays in range, so both of those flags are notified as well.
                if (AngleMin != value)
                {
                    _WorkDefinition.AngleMin = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(AngleMin));
                    NotifyPropertyChanged(nameof(RotationPointDepth_R_Enabled));
                    NotifyPropertyChanged(nameof(AngleDefaultIsValid));
                    this.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// The NON-INITIAL MAXIMUM bar angle.
        /// </summary>
        public Degree AngleMax
        {
            get => _WorkDefinition.AngleMax;
            set
            {
                // Max affects whether the weather-side rotation depth is editable and whether the
                // default stays in range, so both of those flags are notified as well.
                if (AngleMax != value)
                {
                    _WorkDefinition.AngleMax = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(AngleMax));
                    NotifyPropertyChanged(nameof(RotationPointDepth_W_Enabled));
                    NotifyPropertyChanged(nameof(AngleDefaultIsValid));
                    this.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// The panel thickness.
        /// </summary>
        public Millimeter DefaultPanelThickness
        {
            get => _WorkDefinition.DefaultPanelThickness;
            set
            {
                // Panel-dependent rows pick their part by panel thickness during a rebuild, so a
                // full UpdateCurrentBar runs rather than just a preview refresh. The connector and
                // dynamic rows then refresh their display names, which can depend on this value.
                if (this.DefaultPanelThickness != value)
                {
                    _WorkDefinition.DefaultPanelThickness = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(DefaultPanelThickness));
                    NotifyPropertyChanged(nameof(DefaultPanelThicknessIsValid));
                    this.UpdateCurrentBar(false);

                    _PanelConnectorInsideVM.RefreshDisplayName();
                    _PanelConnectorOutsideVM.RefreshDisplayName();
                    foreach (var item in InsideParts.OfType<DynamicPartRefVM>())
                        item.RefreshDisplayName();
                    foreach (var item in OutsideParts.OfType<DynamicPartRefVM>())
                        item.RefreshDisplayName();
                }
            }
        }

        /// <summary>
        /// Inclusive range check: with min 10 and max 30, thicknesses of 10 and 30 are both valid.
        /// </summary>
        public bool DefaultPanelThicknessIsValid => _WorkDefinition.DefaultPanelThickness >= _WorkDefinition.PanelThicknessMin && _WorkDefinition.DefaultPanelThickness <= _WorkDefinition.PanelThicknessMax;

        /// <summary>
        /// The minimum clamping.
        /// </summary>
        public Millimeter PanelThicknessMin
        {
            get => _WorkDefinition.PanelThicknessMin;
            set
            {
                // Changing a limit only updates the validity flag; the preview is not refreshed
                // because the parts do not depend on the limits.
                if (this.PanelThicknessMin != value)
                {
                    _WorkDefinition.PanelThicknessMin = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(PanelThicknessMin));
                    NotifyPropertyChanged(nameof(DefaultPanelThicknessIsValid));
                }
            }
        }

        /// <summary>
        /// The maximum clamping.
        /// </summary>
        public Millimeter PanelThicknessMax
        {
            get => _WorkDefinition.PanelThicknessMax;
            set
            {
                if (this.PanelThicknessMax != value)
                {
                    _WorkDefinition.PanelThicknessMax = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(PanelThicknessMax));
                    NotifyPropertyChanged(nameof(DefaultPanelThicknessIsValid));
                }
            }
        }

        /// <summary>
        /// Sets / gets the panel gap.
        /// </summary>
        public Millimeter PanelGap
        {
            get => _WorkDefinition.PanelGap;
            set
            {
                // The gap needs no rebuild of parts, only a reopened preview.
                if (this.PanelGap != value)
                {
                    _WorkDefinition.PanelGap = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(PanelGap));
                    this.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// The name of the panel gap property.
        /// </summary>
        public string PanelGapName => IsStandardDefinition ? Text.DB["PLT_CreateBarDefinition_020", "Achsabstand (A)"] : Text.DB["PLT_CreateBarDefinition_042", "Glasabstand (A)"];

        /// <summary>
        /// Sets / gets the gap between rotation bar and base frame.
        /// </summary>
        public Millimeter Clearance
        {
            // Exposes the working definition's RotationGap under another name; it is refreshed in
            // the preview like the other scalar values.
            get => _WorkDefinition.RotationGap;
            set
            {
                if (this.Clearance != value)
                {
                    _WorkDefinition.RotationGap = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(Clearance));
                    this.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// Sets / gets the weather sided rotation point depth.
        /// </summary>
        public Millimeter RotationPointDepth_W
        {
            get => _WorkDefinition.RotationPointDepth_W;
            set
            {
                if (this.RotationPointDepth_W != value)
                {
                    _WorkDefinition.RotationPointDepth_W = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(RotationPointDepth_W));
                    this.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// Sets / gets the room sided rotation point depth.
        /// </summary>
        public Millimeter RotationPointDepth_R
        {
            get => _WorkDefinition.RotationPointDepth_R;
            set
            {
                if (this.RotationPointDepth_R != value)
                {
                    _WorkDefinition.RotationPointDepth_R = value;
                    HasChange = true;
                    NotifyPropertyChanged(nameof(RotationPointDepth_R));
                    this.RefreshEditor();
                }
            }
        }

        /// <summary>
        /// The room-side depth is editable only when the minimum angle is below 180 degrees, and
        /// the weather-side depth only when the maximum angle is above 180. With a minimum of
        /// exactly 180, the room-side depth is disabled.
        /// </summary>
        public bool RotationPointDepth_R_Enabled => _WorkDefinition.AngleMin < Degree.D180;

        public bool RotationPointDepth_W_Enabled => _WorkDefinition.AngleMax > Degree.D180;

        /// <summary>
        /// AddPart clears this flag after it adds a row to the inside list. Within this class,
        /// nothing sets it back to true.
        /// </summary>
        public bool AddInsidePartEnabled
        {
            get => _AddInsidePartEnabled;
            set
            {
                if (_AddInsidePartEnabled != value)
                {
                    _AddInsidePartEnabled = value;
                    this.NotifyPropertyChanged(nameof(AddInsidePartEnabled));
                }
            }
        }

        public bool AddOutsidePartEnabled
        {
            get => _AddOutsidePartEnabled;
            set
            {
                if (_AddOutsidePartEnabled != value)
                {
                    _AddOutsidePartEnabled = value;
                    this.NotifyPropertyChanged(nameof(AddOutsidePartEnabled));
                }
            }
        }

        /// <summary>
        /// The four fixed rows are created once in the constructor. A reset clears their content
        /// rather than replacing them.
        /// </summary>
        public BarPartDefinitionVM MainPartInsideVM => _MainPartInsideVM;
        private readonly BarPartDefinitionVM _MainPartInsideVM;

        public BarPartDefinitionVM MainPartOutsideVM => _MainPartOutsideVM;
        private readonly BarPartDefinitionVM _MainPartOutsideVM;

        public DynamicPartRefVM PanelConnectorInsideVM => _PanelConnectorInsideVM;
        private readonly DynamicPartRefVM _PanelConnectorInsideVM;

        public DynamicPartRefVM PanelConnectorOutsideVM => _PanelConnectorOutsideVM;
        private readonly DynamicPartRefVM _PanelConnectorOutsideVM;

        public ObservableCollection<BarPartDefinitionVM> InsideParts { get; }

        public ObservableCollection<BarPartDefinitionVM> OutsideParts { get; }

        public Visibility ElementFacadeVisibility { get; }

        public Visibility StandardFacadeVisibility { get; }

        public ICollection<Tuple<ICommand, string>> OutsidePartCommands { get; }

        public ICollection<Tuple<ICommand, string>> InsidePartCommands { get; }

        #region interaction with subViewModels

        /// <summary>
        /// Checks the inside list first, then the outside list. Only the visible lists change;
        /// _OccurenceVMs and the working definition are left as they are.
        /// </summary>
        internal void DeletePart(BarPartDefinitionVM partDefinition)
        {
            if (this.InsideParts.Contains(partDefinition))
            {
                this.InsideParts.Remove(partDefinition);
                NotifyPropertyChanged(nameof(InsideParts));
            }
            else if (this.OutsideParts.Contains(partDefinition))
            {
                this.OutsideParts.Remove(partDefinition);
                NotifyPropertyChanged(nameof(OutsideParts));
            }
        }

        /// <summary>
        /// Passes the row, which of its two references is being moved, and the transform mode on to
        /// UpdateCurrentBar. The preview then opens in that mode on the matching occurrence.
        /// </summary>
        internal void TransformOccurence(BarPartDefinitionVM occurenceVM, bool rightReference, BarPartTransform transformMode)
        {
            this.UpdateCurrentBar(false, transformationVM: occurenceVM, transfortRightRef: rightReference, transformMode: transformMode);
        }

        /// <summary>
        /// Called after a row's selection changes, with its previous definition. For an element
        /// definition, choosing a main part sets that side's rotation depth to the part's profile
        /// height, or to null if no main part definition is selected. An additional row joins
        /// _OccurenceVMs when it first gets a definition and leaves it when its selection is
        /// cleared. Connector rows are never tracked there. A full rebuild always follows.
        /// </summary>
        internal void UpdateOccurence(BarPartDefinitionVM occurenceVM, IBarPartDefinition prevDefinition)
        {
            if (occurenceVM == _MainPartInsideVM)
            {
                if (!this.IsStandardDefinition)
                    RotationPointDepth_R = (_MainPartInsideVM.SelectedDefinition as IMainPartDefinition)?.ProfileHeight;
            }
            else if (occurenceVM == _MainPartOutsideVM)
            {
                if (this.IsStandardDefinition == false)
                    RotationPointDepth_W = (this._MainPartOutsideVM.SelectedDefinition as IMainPartDefinition)?.ProfileHeight;
            }
            else if (occurenceVM != _PanelConnectorInsideVM && occurenceVM != _PanelConnectorOutsideVM)
            {
                if (prevDefinition == null)
                    this._OccurenceVMs.Add(occurenceVM);
                else if (occurenceVM.SelectedDefinition == null)
                    this._OccurenceVMs.Remove(occurenceVM);
            }
            this.UpdateCurrentBar(false);
        }

        /// <summary>
        /// A new row starts empty and appears only in the visible list. It becomes part of the
        /// working definition once UpdateOccurence sees its first definition and adds it to
        /// _OccurenceVMs. A null parameter is ignored.
        /// </summary>
        private void AddPart(string parameter)
        {
            if (parameter == null)
                return;

            switch (parameter)
            {
                case "InsideStatic":
                    // Static rows are always added with the Extender part type.
                    this.InsideParts.Add(CreateVariantPartDefinitionVM(PanelSide.Inside, BarPartType.Extender));
                    AddInsidePartEnabled = false;
                    break;
                case "InsideDynamicCenter":
                    this.InsideParts.Add(CreatePanelDependantPartDefinitionVM(PanelSide.Inside));
                    AddInsidePartEnabled = false;
                    break;
                case "InsideDynamicLeftRight":
                    // A left/right row starts with no left and no right occurrence.
                    var leftRight = CreateMirroredPartsVM(PanelSide.Inside, null, null);
                    this.InsideParts.Add(leftRight);
                    AddInsidePartEnabled = false;
                    break;
                case "OutsideStatic":
                    this.OutsideParts.Add(CreateVariantPartDefinitionVM(PanelSide.Outside, BarPartType.Extender));
                    AddOutsidePartEnabled = false;
                    break;
                case "OutsideDynamicCenter":
                    this.OutsideParts.Add(CreatePanelDependantPartDefinitionVM(PanelSide.Outside));
                    AddOutsidePartEnabled = false;
                    break;
                case "OutsideDynamicLeftRight":
                    var outsideLeftRight = CreateMirroredPartsVM(PanelSide.Outside, null, null);
                    this.OutsideParts.Add(outsideLeftRight);
                    AddOutsidePartEnabled = false;
                    break;
                default:
                    throw new NotSupportedException("The parameter " + parameter + " is not supported.");
            }
        }

        /// <summary>
        /// Does nothing for a null row, a missing working definition, or a row with no occurrences
        /// yet. LEFT or RIGHT narrows the row's occurrences to that alignment, and any other
        /// alignment highlights all of them. For a left/right row with two occurrences, RIGHT
        /// highlights only the right one. The filter builds a new list, so the map is left
        /// unchanged.
        /// </summary>
        internal void HighlightDefinition(BarPartDefinitionVM barPartDefinitionVM, GlassAlignment alignment)
        {
            if (barPartDefinitionVM == null) return;
            if (_WorkDefinition == null) return;

            if (!_VM_PartDefinitions.ContainsKey(barPartDefinitionVM))
                return;

            ICollection<IBarPartDefinitionVariableReference> bpdr = _VM_PartDefinitions[barPartDefinitionVM];
            if (alignment == GlassAlignment.LEFT)
                bpdr = bpdr.Where(item => item.Alignment == GlassAlignment.LEFT).ToList();
            else if (alignment == GlassAlignment.RIGHT)
                bpdr = bpdr.Where(item => item.Alignment == GlassAlignment.RIGHT).ToList();

            _Editor?.HighLight(_WorkDefinition, bpdr);
        }

        internal void ResetDefinitionHighlight()
        {
            _Editor?.ResetHighLight();
        }

        internal BarDefLibrary Library => _Library;

        internal bool IsMetric => _WorkDefinition.IsMetric;

        /// <summary>
        /// Shows a sub-dialog of a part row (variants, panel thicknesses, library folder) and
        /// tells whether the user confirmed it. The window layer overrides this; without a window
        /// nothing is confirmed.
        /// </summary>
        public virtual bool CallVariantsCommand(CommandVM vm)
        {
            return false;
        }

        /// <summary>
        /// Defaults to the origin. UpdateCurrentBar passes this position to the editor when it
        /// opens, and derived classes can supply another one.
        /// </summary>
        protected virtual NetMath.Point2D GetTransformEditorPosition() => new NetMath.Point2D(0d, 0d);

        #endregion interaction with subViewModels

        /// <summary>
        /// Reopens the preview on the current working definition without rebuilding its parts.
        /// Setters use it when they change only scalar values.
        /// </summary>
        private void RefreshEditor()
        {
            _Editor?.Open(_WorkDefinition, StaticPanelSide, BarPartTransform.None, null);
        }

        /// <summary>
        /// With reset, the working definition is replaced by an empty one carrying the next free
        /// default name, and all rows and lists are cleared. Without reset, every part is rebuilt
        /// from the rows. After the preview opens, a moved occurrence's position is copied back
        /// into its row, and the parts are rebuilt again so that the row data and the definition
        /// agree.
        /// </summary>
        internal void UpdateCurrentBar(bool reset, BarPartDefinitionVM transformationVM = null, bool transfortRightRef = false, BarPartTransform transformMode = BarPartTransform.None)
        {
            if (_InUpdate)
                return;

            _InUpdate = true;

            IBarPartDefinitionVariableReference interactedOcc = null;

            // The fixed rows come first, then the additional rows; parts are added to the
            // definition in this order.
            var allVMs = new List<BarPartDefinitionVM>() { this.MainPartInsideVM, this.MainPartOutsideVM, this.PanelConnectorInsideVM, this.PanelConnectorOutsideVM };
            allVMs.AddRange(this._OccurenceVMs);
            if (reset)
            {
                // OnApply has already added the old instance to the library, so replacing it keeps
                // further dialog edits away from the stored definition.
                _WorkDefinition = new BarDefinition(_WorkDefinition.Type, _WorkDefinition.IsMetric, _Library);

                _VM_PartDefinitions.Clear();

                var fold = 1;
                while (_Library.HasBarDefinition(_DefaultNamePrefix + " " + fold.ToString()))
                    ++fold;

                // Set through the property, so the view sees the new name; this also sets
                // HasChange.
                this.Name = _DefaultNamePrefix + " " + fold.ToString();

                // The fixed rows are cleared too, because they are reused for the next definition
                // instead of being recreated.
                foreach (var item in allVMs)
                    item.Clear();

                this._OccurenceVMs.Clear();
                this.InsideParts.Clear();
                this.OutsideParts.Clear();

                this.NotifyPropertyChanged(nameof(this.InsideParts));
                this.NotifyPropertyChanged(nameof(this.OutsideParts));

                // The scalar properties now read from the new instance, so each one is announced
                // as changed.
                this.NotifyPropertyChanged(nameof(AngleDefault));
                this.NotifyPropertyChanged(nameof(AngleMax));
                this.NotifyPropertyChanged(nameof(AngleMin));
                this.NotifyPropertyChanged(nameof(DefaultPanelThickness));
                this.NotifyPropertyChanged(nameof(PanelThicknessMax));
                this.NotifyPropertyChanged(nameof(PanelThicknessMin));
                this.NotifyPropertyChanged(nameof(Clearance));
                this.NotifyPropertyChanged(nameof(PanelGap));
                this.NotifyPropertyChanged(nameof(RotationPointDepth_W));
                this.NotifyPropertyChanged(nameof(RotationPointDepth_R));
                this.NotifyPropertyChanged(nameof(RotationPointDepth_R_Enabled));
                this.NotifyPropertyChanged(nameof(RotationPointDepth_W_Enabled));
            }
            else
            {
                HasChange = true;

                // Returns the occurrence created for transformationVM, which is null when no row
                // is being transformed.
                interactedOcc = CreateDefinitionEntries(_WorkDefinition, allVMs, _VM_PartDefinitions, transformationVM, transfortRightRef);
            }

            _Editor?.Open(_WorkDefinition, StaticPanelSide, transformMode, interactedOcc, GetTransformEditorPosition());

            // After OnComplete has run, no positions are written back to the rows.
            if (IsCompleted)
                return;

            // A rebuild creates new occurrence objects from the rows' stored positions. The
            // position the occurrence holds after the editor call is therefore saved into the row,
            // or the next rebuild would lose it.
            if (interactedOcc?.Position != null)
            {
                if (transformationVM is DynamicPartRefVM dynamicPartRefVM)
                {
                    // Moving the right reference updates only the row's right position.
                    if (transfortRightRef)
                        dynamicPartRefVM.UserDefinedPositionR = interactedOcc.Position;
                    else
                    {
                        dynamicPartRefVM.UserDefinedPosition = interactedOcc.Position;
                        // A symmetric row has its right position mirrored from the new left one.
                        // The exception is a sealing in a non-standard definition, which is built
                        // as a single occurrence and has no right partner.
                        if ((!((dynamicPartRefVM.SelectedDefinition is ISealingPartDefinition) && _WorkDefinition.Type != BarDefinitionType.Standard)) && dynamicPartRefVM.IsSymetric)
                            dynamicPartRefVM.SetSymetricRightPosition();
                    }
                }
                else
                    transformationVM.UserDefinedPosition = interactedOcc.Position;

                // Builds the parts again from the updated row positions, then reopens the preview
                // without a transform.
                CreateDefinitionEntries(_WorkDefinition, allVMs, _VM_PartDefinitions, null, false);
                _Editor?.Open(_WorkDefinition, StaticPanelSide, BarPartTransform.None, null);
            }

            _InUpdate = false;
        }

        /// <summary>
        /// Static so that it works only on the arguments it is given. It clears all parts and the
        /// map, then creates up to two occurrences per row, adds them and records them. The return
        /// value is the interacted row's right occurrence when transfortRightRef is set, otherwise
        /// its left one; it is null when interactedVM is null or produced no such occurrence.
        /// </summary>
        private static IBarPartDefinitionVariableReference CreateDefinitionEntries(BarDefinition bardefinition, List<BarPartDefinitionVM> vms, Dictionary<BarPartDefinitionVM, ICollection<IBarPartDefinitionVariableReference>> vmPartDefinitions, BarPartDefinitionVM interactedVM = null, bool transfortRightRef = false)
        {
            IBarPartDefinitionVariableReference interactedOcc = null;
            bardefinition.ClearParts();
            vmPartDefinitions.Clear();
            foreach (var vmItem in vms)
            {
                IBarPartDefinitionVariableReference leftPartDefinition = null;
                IBarPartDefinitionVariableReference rightPartDefinition = null;
                if (vmItem is DynamicPartRefVM dynVM)
                {
                    IBarPartDefinition left;
                    IBarPartDefinition right;
                    // Without secondary definitions, the row's selected definition is used. With
                    // them, the left part is the one matching the definition's default panel
                    // thickness, falling back to the first entry when none matches.
                    if (!dynVM.HasSecondaryDefinitions)
                    {
                        right = dynVM.SelectedDefinition;
                        left = right;
                    }
                    else
                    {
                        left = BarPartDefinitionPanelDependantOccurence.GetPartForPanelThickness(dynVM.SecondaryDefinitions, bardefinition.DefaultPanelThickness);
                        if (left == null)
                            left = dynVM.SecondaryDefinitions.First().PartDefinition;
                    }

                    // A centered row yields one occurrence. An extender gets no alignment; a
                    // sealing is aligned by the bar definition's type. Any other non-null part
                    // throws, and a null part yields nothing.
                    if (dynVM.IsCentered)
                    {
                        if (left is IExtenderPartDefinition extenderPartDefinition)
                        {
                            leftPartDefinition = new BarPartDefinitionPanelDependantOccurence(extenderPartDefinition, dynVM.SecondaryDefinitions, vmItem.Sector, vmItem.UserDefinedPosition);
                        }
                        else if (left is ISealingPartDefinition sealingPartDefinition)
                        {
                            leftPartDefinition = new BarPartDefinitionPanelDependantOccurence(sealingPartDefinition, dynVM.SecondaryDefinitions, vmItem.Sector, bardefinition.Type.ToGlassAlignment(), vmItem.UserDefinedPosition);
                        }
                        else if (left != null)
                            throw new Exception("Unknown part");

                    }
                    else
                    {
                        IBarPartDefinition right2;
                        // The right part is chosen in the same way from the right-hand lists. A
                        // symmetric row without its own right part reuses the left one.
                        if (!dynVM.HasSecondaryDefinitionsR)
                        {
                            right = dynVM.SelectedDefinitionRight;
                            right2 = right;
                        }
                        else
                        {
                            right2 = BarPartDefinitionPanelDependantOccurence.GetPartForPanelThickness(dynVM.SecondaryDefinitionsRight, bardefinition.DefaultPanelThickness);
                            if (right2 == null)
                                right2 = dynVM.SecondaryDefinitionsRight?.First().PartDefinition;
                        }

                        if (right2 == null && dynVM.IsSymetric)
                            right2 = left;

                        // For a sealing in a non-standard definition, only one occurrence is made,
                        // aligned by the definition type. Otherwise the left occurrence is aligned
                        // LEFT, and a RIGHT occurrence is added when the right part is also an
                        // injector.
                        if (left is IInjectorPartDefinition injectorPartDefinition)
                        {
                            var bSealing = (left is ISealingPartDefinition && bardefinition.Type != BarDefinitionType.Standard);
                            var align = bSealing ? bardefinition.Type.ToGlassAlignment() : GlassAlignment.LEFT;
                            leftPartDefinition = new BarPartDefinitionPanelDependantOccurence(injectorPartDefinition, dynVM.SecondaryDefinitions, dynVM.Sector, align, dynVM.UserDefinedPosition);

                            if (!bSealing)
                            {
                                if (right2 is IInjectorPartDefinition rightEndClosingPartDefinition)
                                {
                                    // The mirrored right position is set before the right
                                    // occurrence is created, so that occurrence already uses it.
                                    if (dynVM.IsSymetric)
                                        dynVM.SetSymetricRightPosition();
                                    rightPartDefinition = new BarPartDefinitionPanelDependantOccurence(rightEndClosingPartDefinition, dynVM.SecondaryDefinitionsRight, dynVM.Sector, GlassAlignment.RIGHT, dynVM.UserDefinedPositionR);
                                }
                            }
                        }
                    }
                }
                else if (vmItem is StaticPartRefVM staticVM)
                {
                    // Only main part and extender definitions produce an occurrence, carrying the
                    // row's variants. Any other selection, or none, leaves the row without parts.
                    var definition = vmItem.SelectedDefinition;
                    if (definition is IMainPartDefinition mainPartDefinition)
                        leftPartDefinition = new BarPartDefinitionVariantOccurence(mainPartDefinition, vmItem.Sector, staticVM.Variants, vmItem.UserDefinedPosition);
                    else if (definition is IExtenderPartDefinition extenderPartDefinition)
                        leftPartDefinition = new BarPartDefinitionVariantOccurence(extenderPartDefinition, vmItem.Sector, staticVM.Variants, vmItem.UserDefinedPosition);

                }

                if (leftPartDefinition != null)
                    bardefinition.Add(leftPartDefinition);

                if (rightPartDefinition != null)
                    bardefinition.Add(rightPartDefinition);

                // Records the row's occurrences for highlighting; a row that produced nothing gets
                // no key.
                if (leftPartDefinition != null && rightPartDefinition != null)
                    vmPartDefinitions.Add(vmItem, new List<IBarPartDefinitionVariableReference>() { leftPartDefinition, rightPartDefinition });
                else
                {
                    if (leftPartDefinition != null)
                        vmPartDefinitions.Add(vmItem, new List<IBarPartDefinitionVariableReference>() { leftPartDefinition });
                    if (rightPartDefinition != null)
                        vmPartDefinitions.Add(vmItem, new List<IBarPartDefinitionVariableReference>() { rightPartDefinition });
                }
                if (vmItem == interactedVM)
                {
                    if (transfortRightRef)
                        interactedOcc = rightPartDefinition;
                    else
                        interactedOcc = leftPartDefinition;
                }
            }

            return interactedOcc;
        }

        /// <summary>
        /// Creates an empty centered dynamic row of type Extender.
        /// </summary>
        private DynamicPartRefVM CreatePanelDependantPartDefinitionVM(PanelSide panel)
        {
            return new CommandVMs.CreateBarDefinition.DynamicPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_034", "Teil [dynamisch]"], null, BarPartType.Extender, _Library.CurrentFolder);
        }

        private DynamicPartRefVM CreatePanelDependantPartDefinitionVM(PanelSide panel, BarPartDefinitionPanelDependantOccurence occ, bool isCentered)
        {
            var defaultName = isCentered ? Text.DB["PLT_CreateBarDefinition_035", "Teil [dynamisch]"] : Text.DB["PLT_CreateBarDefinition_024", "Dichtung"];
            // With an occurrence, the part type comes from its part definition. Without one,
            // isCentered chooses between Extender and Sealing, just as it chooses the label. The
            // row starts at the occurrence's position.
            var barPartType = occ == null ? (isCentered ? BarPartType.Extender : BarPartType.Sealing) : GetPartType(occ.PartDefinition);
            var result = new CommandVMs.CreateBarDefinition.DynamicPartRefVM(this, panel, defaultName, occ, barPartType, _Library.CurrentFolder)
            {
                UserDefinedPosition = occ?.Position
            };
            return result;
        }

        private DynamicPartRefVM CreateSealingVM(PanelSide panel, BarPartDefinitionPanelDependantOccurence lPart, BarPartDefinitionPanelDependantOccurence rPart)
        {
            // A sealing row built from a left and a right occurrence, either of which may be null.
            return new CommandVMs.CreateBarDefinition.DynamicPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_024", "Dichtung"], lPart, rPart, BarPartType.Sealing, _Library.CurrentFolder);
        }
        private DynamicPartRefVM CreateMirroredPartsVM(PanelSide panel, BarPartDefinitionPanelDependantOccurence lPart, BarPartDefinitionPanelDependantOccurence rPart)
        {
            // The row takes its starting position from the left occurrence. Both occurrences null
            // gives an empty row, as AddPart uses.
            var result = new CommandVMs.CreateBarDefinition.DynamicPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_035", "Teil [dynamisch]"], lPart, rPart, BarPartType.Extender, _Library.CurrentFolder)
            {
                UserDefinedPosition = lPart?.Position
            };
            return result;
        }

        private StaticPartRefVM CreateVariantPartDefinitionVM(PanelSide panel, BarPartType barPartType)
        {
            return new CommandVMs.CreateBarDefinition.StaticPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_036", "Teil [statisch]"], null, barPartType, _Library.CurrentFolder);
        }
        private StaticPartRefVM CreateVariantPartDefinitionVM(PanelSide panel, BarPartDefinitionVariantOccurence occ)
        {
            // occ must not be null, because its PartDefinition is read to find the part type.
            var result = new CommandVMs.CreateBarDefinition.StaticPartRefVM(this, panel, Text.DB["PLT_CreateBarDefinition_037", "Teil [statisch]"], occ, GetPartType(occ.PartDefinition), _Library.CurrentFolder)
            {
                UserDefinedPosition = occ?.Position
            };
            return result;
        }

        /// <summary>
        /// If true, the selection lists show a sub-folder tree, otherwise a list of PartDef.
        /// </summary>
        [Persistent(IsGroupable = false)]
        public bool UseSubFolders { get; set; }

        /// <summary>
        /// Invoked when toggling between list and tree in the block selection lists.
        /// Refreshes the selection list of the active editing view model.
        /// </summary>
        public void SetUseSubFoldersProp(bool value, Object activeEditingVM)
        {
            // Refreshes the selection list only when activeEditingVM is one of the four fixed
            // rows. For any other object, only the flag changes.
            UseSubFolders = value;
            if (activeEditingVM == MainPartOutsideVM)
                MainPartOutsideVM.RefreshSelectionList(value);
            else if (activeEditingVM == PanelConnectorOutsideVM)
                PanelConnectorOutsideVM.RefreshSelectionList(value);
            else if (activeEditingVM == MainPartInsideVM)
                MainPartInsideVM.RefreshSelectionList(value);
            else if (activeEditingVM == PanelConnectorInsideVM)
                PanelConnectorInsideVM.RefreshSelectionList(value);
        }
        #region Validation

        /// <summary>
        /// Checks run in a fixed order and the first failure decides the message. Validation errors
        /// and an unchanged edit both return false with an empty message. Example: min 20, max 10
        /// fails on the limits before the default thickness is ever compared.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";

            if (this.HasValidationErrors)
                return false;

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
            // A definition without any parts cannot be applied; the parts come from the last
            // rebuild.
            if (_WorkDefinition.PartReferences.Count == 0)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_041", "Keine Teile in der Definition."];
                return false;
            }

            if (this.AngleDefault < this.AngleMin)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_047", "Definitionswinkel ist zu klein."];
                return false;
            }
            if (this.AngleDefault > this.AngleMax)
            {
                errorMessage = Text.DB["PLT_CreateBarDefinition_048", "Definitionswinkel ist zu groß."];
                return false;
            }
            if (IsEditMode && !this.HasChange)
                return false;

            return true;
        }
        protected override bool OnApply()
        {
            // In edit mode, the working definition is copied onto the edited object under the
            // working name, and the object's version id is updated. In new mode, the working
            // definition is added to the folder captured at construction, and a reset starts the
            // dialog over on a fresh definition.
            if (IsEditMode)
            {
                _WorkDefinition.Copy(_WorkDefinition.Name, false, _EditObject);
                _EditObject.UpdateVersionId();
            }
            else
            {
                _Library.SetCurrentFolder(_TargetFolder);
                _Library.Add(_WorkDefinition);
                UpdateCurrentBar(true);
            }

            // For a new definition, clearing the rotation depths after apply also sets HasChange
            // and refreshes the preview.
            if (IsNewMode)
            {
                this.RotationPointDepth_W = null;
                this.RotationPointDepth_R = null;
            }

            // The library is marked changed in both modes, and the method always reports success.
            _Library.IsChanged = true;

            return true;
        }


        #endregion Validation

        /// <summary>
        /// Set once by OnComplete and never cleared; UpdateCurrentBar reads it to skip the position
        /// write-back.
        /// </summary>
        public bool IsCompleted { get; private set; } = false;

        protected override void OnComplete()
        {
            // The base completion runs first, then the flag is set and the preview editor is
            // closed.
            base.OnComplete();

            IsCompleted = true;

            _Editor?.Close();
        }

    }
}
