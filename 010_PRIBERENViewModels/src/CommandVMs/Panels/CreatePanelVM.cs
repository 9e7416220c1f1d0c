/*
 * Drives a window that creates panels on selected planar surfaces of a work element, or edits
 * existing panels, as a stack of layers. The user picks a panel variant or loads a stored
 * definition, and that choice builds PanelLayerVM rows through CreateDefaultLayers or
 * CreateLayers. Adding or removing a row switches the variant to its user-defined form so the rows
 * are kept. Thickness, preview and database state are derived on each read from PanelLayers, so
 * every change to it has to raise the matching notifications. CanApply then checks the selection
 * and the total thickness against neighbouring bars, and OnApply writes one definition to every
 * surface or panel between BeginUpdate and EndUpdate. Panel definitions added to the library stay
 * in memory until OnComplete writes the library back to its path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.ControlVMs;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Extensions;
using PRIBEREN.ViewModels.Persistence;

namespace PRIBEREN.ViewModels.CommandVMs.Panels
{
    public partial class CreatePanelVM : CommandVM
    {
        /// <summary>
        /// Fixed lists of add-layer commands, built once in the constructor and handed out by
        /// GetLayerCommands as the same instances. Glass variants get the glass list and sheet
        /// metal variants get the sheet metal list.
        /// </summary>
        private readonly ICollection<Tuple<ICommand, string>> _GlassCommands;
        private readonly ICollection<Tuple<ICommand, string>> _SheetMetalCommands;
        protected readonly IElementRef _WorkElement;
        protected readonly ICollection<IPanel> _SelectedPanels;
        private readonly IERPSystem _ErplusSystem;
        private readonly MaterialLib _MaterialLib;
        private readonly PanelDefinitionLib _PanelDefinitionLib;
        private readonly string _PanelDefinitionLibPath;
        /// <summary>
        /// Starts as an empty list rather than null, so the Count checks in create mode work before
        /// any surface has been picked.
        /// </summary>
        protected IReadOnlyCollection<IPlanarSurface> _SelectedSurfaces = new List<IPlanarSurface>();
        /// <summary>
        /// A set, so a bar that borders several selected surfaces is stored once; CanApply checks
        /// the total panel thickness against these bars.
        /// </summary>
        protected readonly ICollection<IBar> _NeighbourBars = new HashSet<IBar>();
        protected SelectionCache SelectionCache = new SelectionCache();
        private string _DisplayName = Text.DB["PLT_CreatePanel_033", "Füllung"];
        private PlanarItemNumber _ItemNumber = PlanarItemNumber.Empty;
        /// <summary>
        /// The three static items below are used in this instance initializer; static fields are
        /// set before any instance is built, so they are not null here even though they are
        /// declared later.
        /// </summary>
        public ICollection<ListGridItemVM> SelectionModes { get; private set; }= new List<ListGridItemVM>
        {
            _Single,
            _Multiple,
            _CombinedNeighbours
        };
        private static readonly ListGridItemVM _Single = new ListGridItemVM(SurfaceSelectionMode.Single, "../Resources/Selection/SingleSelection.ico", Text.DB["PLT_CreatePanel_001", "Einzelauswahl"], false, true);
        private static readonly ListGridItemVM _Multiple = new ListGridItemVM(SurfaceSelectionMode.Multiple, "../Resources/Selection/MultiSelection.ico", Text.DB["PLT_CreatePanel_002", "Mehrfachauswahl"], false, true);
        private static readonly ListGridItemVM _CombinedNeighbours = new ListGridItemVM(SurfaceSelectionMode.CombinedNeighbors, "../Resources/Selection/Verlegemethode_Fuellung.ico", Text.DB["PLT_CreatePanel_032", "Verbundene Fläche"], false, true);
        /// <summary>
        /// Display list of every variant with its label. Different stands for a selection whose
        /// panels do not share one variant.
        /// </summary>
        public ICollection<Tuple<PanelVariant, string>> PanelVariants { get; private set; } = new List<Tuple<PanelVariant, string>>
        {
            Tuple.Create(PanelVariant.SingleGlass, Text.DB["PLT_CreatePanel_050", "1-fach Verglasung"]),
            Tuple.Create(PanelVariant.DoubleGlass, Text.DB["PLT_CreatePanel_051", "2-fach Verglasung"]),
            Tuple.Create(PanelVariant.TripleGlass, Text.DB["PLT_CreatePanel_052", "3-fach Verglasung"]),
            Tuple.Create(PanelVariant.SheetMetal, Text.DB["PLT_CreatePanel_053", "Blechpaneel"]),
            Tuple.Create(PanelVariant.UserDefinedGlass, Text.DB["PLT_CreatePanel_054", "Benutzerdefinierte Verglasung"]),
            Tuple.Create(PanelVariant.UserDefinedSheetMetal, Text.DB["PLT_CreatePanel_055", "Benutzerdefiniertes Blechpaneel"]),
            Tuple.Create(PanelVariant.Different, PRIBEREN.ViewModels.Core.Text.Different)
        };
        /// <summary>
        /// Whole-millimetre thickness choices from 1 to 15 mm, fifteen entries in all.
        /// </summary>
        protected ICollection<Millimeter> DefaultThicknessesMetric { get; } = new List<Millimeter>
        {
            new Millimeter(1),
            new Millimeter(2),
            new Millimeter(3),
            new Millimeter(4),
            new Millimeter(5),
            new Millimeter(6),
            new Millimeter(7),
            new Millimeter(8),
            new Millimeter(9),
            new Millimeter(10),
            new Millimeter(11),
            new Millimeter(12),
            new Millimeter(13),
            new Millimeter(14),
            new Millimeter(15)
        };
        /// <summary>
        /// Imperial thickness choices in sixteenth-inch steps from 1/16 in to 5/8 in, ten entries,
        /// each converted to millimetres so both systems share the Millimeter type.
        /// </summary>
        protected ICollection<Millimeter> DefaultThicknessesImperial { get; } = new List<Millimeter>
        {
            Inch.ToMillimeter(0.0625),
            Inch.ToMillimeter(0.125),
            Inch.ToMillimeter(0.1875),
            Inch.ToMillimeter(0.25),
            Inch.ToMillimeter(0.3125),
            Inch.ToMillimeter(0.375),
            Inch.ToMillimeter(0.4375),
            Inch.ToMillimeter(0.5),
            Inch.ToMillimeter(0.5625),
            Inch.ToMillimeter(0.625)
        };
        /// <summary>
        /// The active thickness list passed to every new PanelLayerVM; it is one of the metric or
        /// imperial lists above.
        /// </summary>
        protected ICollection<Millimeter> DefaultThicknesses { get; set; }
        protected ICollection<Millimeter> DefaultTrimsMetric { get; } = new List<Millimeter>
        {
            new Millimeter(0),
            new Millimeter(1),
            new Millimeter(2),
            new Millimeter(3),
            new Millimeter(4),
            new Millimeter(5),
            new Millimeter(6),
            new Millimeter(7),
            new Millimeter(8),
            new Millimeter(9),
            new Millimeter(10)
        };
        /// <summary>
        /// Imperial trims start at zero and rise in sixteenth-inch steps to 5/8 in, eleven entries,
        /// matching the 0 to 10 mm metric range in count.
        /// </summary>
        protected ICollection<Millimeter> DefaultTrimsImperial { get; } = new List<Millimeter>
        {
            Inch.ToMillimeter(0),
            Inch.ToMillimeter(0.0625),
            Inch.ToMillimeter(0.125),
            Inch.ToMillimeter(0.1875),
            Inch.ToMillimeter(0.25),
            Inch.ToMillimeter(0.3125),
            Inch.ToMillimeter(0.375),
            Inch.ToMillimeter(0.4375),
            Inch.ToMillimeter(0.5),
            Inch.ToMillimeter(0.5625),
            Inch.ToMillimeter(0.625)
        };
        protected ICollection<Millimeter> DefaultTrims { get; set; }
        /// <summary>
        /// Material choices paired with their display names, filled once in the constructor from
        /// the material library. CreateLayers and the add-layer commands pick one of these four
        /// lists by layer type and infill type.
        /// </summary>
        private ICollection<Tuple<Material, string>> GlassMaterials { get; } = new List<Tuple<Material, string>>();
        private ICollection<Tuple<Material, string>> GlassSpacerMaterials { get; } = new List<Tuple<Material, string>>();
        private ICollection<Tuple<Material, string>> MetalMaterials { get; } = new List<Tuple<Material, string>>();
        private ICollection<Tuple<Material, string>> MetalSpacerMaterials { get; } = new List<Tuple<Material, string>>();
        public ICollection<Tuple<ICommand, string>> AddLayerCommands { get; private set; } = new List<Tuple<ICommand, string>>();
        private ObservableCollection<PanelLayerVM> _PanelLayers = new ObservableCollection<PanelLayerVM>();
        private Visibility _ProgressBarVisibility = Visibility.Collapsed;
        /// <summary>
        /// All fields that the commands and InitNeighbourBars read are set here before first use.
        /// In create mode _SelectedPanels is never assigned and stays null, so edit-only paths must
        /// check IsEditMode first.
        /// </summary>
        public CreatePanelVM(IElementRef model, MaterialLib materialLib, PanelDefinitionLib panelDefinitionLib, string panelDefinitionLibPath, ICollection<IPanel> selectedPanels, bool isEditMode, IERPSystem ERPSystem)
        {
            _WorkElement = model;
            _MaterialLib = materialLib;
            _PanelDefinitionLib = panelDefinitionLib;
            _PanelDefinitionLibPath = panelDefinitionLibPath;

            IsEditMode = isEditMode;

            // Each library material is copied into a (material, display name) pair so the layer
            // rows can bind to the name directly.
            foreach (var material in _MaterialLib.GlassSpacerMaterials)
            {
                GlassSpacerMaterials.Add(Tuple.Create(material, material.DisplayName));
            }

            foreach (var material in _MaterialLib.GlassMaterials)
            {
                GlassMaterials.Add(Tuple.Create(material, material.DisplayName));
            }

            foreach (var material in _MaterialLib.PanelSpacerMaterials)
            {
                MetalSpacerMaterials.Add(Tuple.Create(material, material.DisplayName));
            }

            foreach (var material in _MaterialLib.PanelMaterials)
            {
                MetalMaterials.Add(Tuple.Create(material, material.DisplayName));
            }

            // Each command adds a row and then moves the variant to its user-defined form. Because
            // user-defined variants do not rebuild PanelLayers in the SelectedPanelVariant setter,
            // the new row survives the switch.
            _GlassCommands = new List<Tuple<ICommand, string>>
            {
                Tuple.Create(
                    (ICommand) new RelayCommand(o =>
                    {
                        AddLayer(PanelLayerType.Plate, GlassMaterials);
                        SelectedPanelVariant = GetUserDefinedVariant(SelectedPanelVariant);
                    }), Text.DB["PLT_CreatePanel_019", "Isolierglas"]),
                Tuple.Create(
                    (ICommand) new RelayCommand(o =>
                    {
                        AddLayer(PanelLayerType.Spacer, GlassSpacerMaterials);
                        SelectedPanelVariant = GetUserDefinedVariant(SelectedPanelVariant);
                    }), Text.DB["PLT_CreatePanel_022", "Zwischenraum"])
            };

            _SheetMetalCommands = new List<Tuple<ICommand, string>>
            {
                Tuple.Create(
                    (ICommand) new RelayCommand(o =>
                    {
                        // Sheet metal layers use the Plate layer type with metal materials,
                        // matching how CreateLayers picks MetalMaterials for a Plate layer of a
                        // sheet metal infill. IsDefaultLayerOrder also expects Plate at even
                        // positions for sheet metal.
                        AddLayer(PanelLayerType.Plate, MetalMaterials);
                        SelectedPanelVariant = GetUserDefinedVariant(SelectedPanelVariant);
                    }), Text.DB["PLT_CreatePanel_038", "Blech"]),
                Tuple.Create(
                    (ICommand) new RelayCommand(o =>
                    {
                        AddLayer(PanelLayerType.SpacerWithInsulation, MetalSpacerMaterials);
                        SelectedPanelVariant = GetUserDefinedVariant(SelectedPanelVariant);
                    }), Text.DB["PLT_CreatePanel_022", "Zwischenraum"])
            };
            // The selection is copied into a new list, so clearing it later through
            // ClearSelection_Surface does not change the caller's collection; a null argument
            // gives an empty list.
            if (IsEditMode)
            {
                _SelectedPanels = selectedPanels == null
                    ? new List<IPanel>()
                    : new List<IPanel>(selectedPanels);
            }

            // Must run after _SelectedPanels is set, because in edit mode it reads each selected
            // panel's surface; in create mode the surface list is still empty and no bars are
            // found.
            InitNeighbourBars();
            _ErplusSystem = ERPSystem;
            // ERPVisibility is derived from _ErplusSystem, so it is raised only after that field
            // is assigned.
            NotifyPropertyChanged(nameof(ERPVisibility));

        }

        public bool IsEditMode { get; }
        public Visibility CreatePanelVisibility => IsEditMode ? Visibility.Collapsed : Visibility.Visible;

        public Visibility EditPanelVisibility => IsEditMode ? Visibility.Visible : Visibility.Collapsed;

        public string DisplayName
        {
            get => _DisplayName;
            set
            {
                if (_DisplayName != value)
                {
                    _DisplayName = value;
                    NotifyPropertyChanged(nameof(DisplayName));
                    // CanAddToDatabase rejects a blank name, so the save button's state is
                    // refreshed with every name change.
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                }
            }
        }

        public PlanarItemNumber ItemNumber
        {
            get => _ItemNumber;
            set
            {
                if (_ItemNumber != value)
                {
                    _ItemNumber = value;
                    NotifyPropertyChanged(nameof(ItemNumber));
                    // Both the validity flag and the save rule depend on the item number, so both
                    // are re-raised together.
                    NotifyPropertyChanged(nameof(IsItemNumberValid));
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                }
            }
        }
        private ICommand _CmdGetItemNumber;
        /// <summary>
        /// Built lazily on first read and then reused. Running it asks the ERP system for an item
        /// number by the current display name.
        /// </summary>
        public ICommand CmdGetItemNumber
        {
            get
            {
                if (_CmdGetItemNumber == null)
                {
                    _CmdGetItemNumber = new RelayCommand(o =>
                    {
                        ReadItemNumberFromERP();
                    });
                }
                return _CmdGetItemNumber;
            }
        }
        /// <summary>
        /// Only a real number counts: null, Empty and Different (the mixed value of a multi-panel
        /// selection) are all rejected.
        /// </summary>
        public bool IsItemNumberValid
        {
            get
            {
                if (ItemNumber == null)
                    return false;

                if (ItemNumber == PlanarItemNumber.Empty)
                    return false;

                if (ItemNumber == PlanarItemNumber.Different)
                    return false;

                return true;
            }
        }

        private bool _IsSelectPanelClickModeActive;
        public bool IsSelectPanelClickModeActive
        {
            get => _IsSelectPanelClickModeActive;
            set
            {
                if (_IsSelectPanelClickModeActive != value)
                {
                    _IsSelectPanelClickModeActive = value;
                    // Turning the mode on is refused when AnyExistingPanel finds nothing to pick.
                    // The field is then reset to false, but the notification below still fires, so
                    // a bound toggle button flips back off.
                    if (_IsSelectPanelClickModeActive)
                    {
                        if (AnyExistingPanel(_WorkElement))
                        {
                            ActivateClickMode();
                        }
                        else
                        {
                            _IsSelectPanelClickModeActive = false;
                        }
                    }
                    else
                    {
                        // DeactivateClickMode sees the field already false here, so it does not
                        // call this setter again.
                        DeactivateClickMode();
                    }
                    NotifyPropertyChanged(nameof(IsSelectPanelClickModeActive));
                }
            }
        }

        /// <summary>
        /// In create mode the answer is whether the element holds any panel. In edit mode the only
        /// refusal is one panel in the element with one panel selected, where that panel is the one
        /// being edited. Example: 3 panels and 1 selected gives true; 1 and 1 gives false. A
        /// refusal also shows a warning box.
        /// </summary>
        protected virtual bool AnyExistingPanel(IElementRef element)
        {

            var panels = ModelRequester.GetPanels(element);
            var any = panels.Count > 0;
            if (IsEditMode)
                any = !(panels.Count == 1 && _SelectedPanels.Count == 1);
            if (!any)
            {
                var message = Text.DB["PLT_CreatePanel_048", "Keine bestehenden Füllungen zum Wählen gefunden"];
                MessageBox(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            return any;
        }

        protected virtual void ActivateClickMode()
        {
            
        }
        /// <summary>
        /// The guard keeps this safe to call from the setter's off branch, where the field is
        /// already false and no second change is raised.
        /// </summary>
        protected virtual void DeactivateClickMode()
        {
            if (IsSelectPanelClickModeActive)
            {
                IsSelectPanelClickModeActive = false;
            }
        }

        #region PanelParameter
        /// <summary>
        /// Replacing the whole collection changes every value derived from it, so all of them are
        /// re-raised and the selection graphic is redrawn. Changes made inside the collection do
        /// not go through this setter and must raise these themselves, as AddLayer and RemoveLayer
        /// do.
        /// </summary>
        public ObservableCollection<PanelLayerVM> PanelLayers
        {
            get => _PanelLayers;
            private set
            {
                if (_PanelLayers != value)
                {
                    _PanelLayers = value;
                    NotifyPropertyChanged(nameof(PanelLayers));
                    NotifyPropertyChanged(nameof(PreviewLayers));
                    NotifyPropertyChanged(nameof(PanelThickness));
                    NotifyPropertyChanged(nameof(MaterialsVisibility));
                    NotifyPropertyChanged(nameof(PreviewVisibility));

                    UpdateSelectionGraphic();
                }
            }
        }

        /// <summary>
        /// Yields a tuple per layer only when every layer has a real thickness and trim and no
        /// layer is of type Pane or Infill; any one failing row makes the sequence empty. It is an
        /// iterator, so the checks run again each time a binding enumerates it.
        /// </summary>
        public IEnumerable<(double thickness, double trim, PanelLayerType type, Color color)> PreviewLayers
        {
            get
            {
                if (PanelLayers != null)
                {
                    if (!PanelLayers.Any())
                        yield break;

                    if (PanelLayers.Any(item => item.SelectedThickness == null || item.SelectedThickness == Millimeter.Different))
                        yield break;

                    if (PanelLayers.Any(item => item.SelectedTrim == null || item.SelectedTrim == Millimeter.Different))
                        yield break;

                    if (PanelLayers.Any(item => item.LayerType == PanelLayerType.Pane || item.LayerType == PanelLayerType.Infill))
                        yield break;

                    foreach (var layer in PanelLayers)
                    {
                        yield return (layer.SelectedThickness.Value, layer.SelectedTrim.Value, layer.LayerType, layer.MaterialColor);
                    }
                }
            }
        }

        /// <summary>
        /// The sum of every layer's selected thickness. Example: layers of 4, 16 and 4 mm give 24
        /// mm. An empty or null collection gives 0 mm.
        /// </summary>
        public Millimeter PanelThickness
        {
            get
            {
                if (PanelLayers == null || PanelLayers.Count == 0)
                {
                    return new Millimeter(0);
                }

                var result = 0.0;
                foreach (var item in PanelLayers)
                {
                    result += item.SelectedThickness.Value;
                }

                return new Millimeter(result);
            }
        }

        private SurfaceSelectionMode _SelectedMode;

        [Persistent]
        public SurfaceSelectionMode SelectedMode
        {
            get => _SelectedMode;
            set
            {
                if (_SelectedMode != value)
                {
                    _SelectedMode = value;
                    // Changing the mode ends click-picking first, then drops the cached and
                    // current surfaces and starts a new selection in the new mode. This order
                    // keeps surfaces picked under the old mode from carrying over.
                    if (IsSelectPanelClickModeActive)
                    {
                        IsSelectPanelClickModeActive = false;
                    }
                    SelectionCache.CleanCache_Surface();
                    ClearSelection_Surface();
                    StartSelection_Surface();
                    NotifyPropertyChanged(nameof(SelectedMode));
                }
            }
        }

 
        private PanelVariant _SelectedPanelVariant;

        [Persistent]
        public PanelVariant SelectedPanelVariant
        {
            get => _SelectedPanelVariant;
            set
            {
                if (_SelectedPanelVariant != value)
                {
                    _SelectedPanelVariant = value;
                    // The add-layer commands follow every change of variant, including moves to a
                    // user-defined variant.
                    AddLayerCommands = GetLayerCommands(value);

                    // Only the four preset variants replace the rows with their defaults.
                    // User-defined variants and Different leave PanelLayers as it is, which is
                    // what lets the add and remove paths change variant without losing rows.
                    switch (value)
                    {
                        case PanelVariant.SingleGlass:
                        case PanelVariant.DoubleGlass:
                        case PanelVariant.TripleGlass:
                        case PanelVariant.SheetMetal:
                            PanelLayers = CreateDefaultLayers(value);
                            break;
                    }

                    NotifyPropertyChanged(nameof(AddLayerCommands));
                    NotifyPropertyChanged(nameof(SelectedPanelVariant));
                    NotifyPropertyChanged(nameof(CanAddToDatabase));
                }
            }
        }

        /// <summary>
        /// The layers and layer commands of the variant shown, for a window that opens with no
        /// panels to take them from.
        /// </summary>
        protected void ShowVariantLayers()
        {
            AddLayerCommands = GetLayerCommands(SelectedPanelVariant);
            // CreateDefaultLayers throws NotSupportedException for user-defined variants and
            // Different, so this must only be called while a preset variant is selected.
            PanelLayers = CreateDefaultLayers(SelectedPanelVariant);
        }
        #endregion

        /// <summary>
        /// Counts panels in edit mode and surfaces in create mode; a count of zero gives the prompt
        /// text instead of a count.
        /// </summary>
        public string SelectionText
        {
            get
            {
                if (IsEditMode)
                {
                    if (_SelectedPanels.Count == 1)
                    {
                        return Text.DB["PLT_CreatePanel_008", "1 Füllung ausgewählt"];
                    }
                    else if (_SelectedPanels?.Count > 1)
                    {
                        return string.Format(Text.DB["PLT_CreatePanel_025", "{0} Füllungen ausgewählt"], _SelectedPanels?.Count);
                    }
                    return Text.DB["PLT_CreatePanel_009", "Füllung selektieren"];
                }
                else
                {
                    if (_SelectedSurfaces?.Count == 1)
                    {
                        return Text.DB["PLT_CreatePanel_010", "1 Fläche ausgewählt"];
                    }
                    else if (_SelectedSurfaces?.Count > 1)
                    {
                        return string.Format(Text.DB["PLT_CreatePanel_026", "{0} Flächen ausgewählt"], _SelectedSurfaces?.Count);
                    }
                    return Text.DB["PLT_CreatePanel_011", "Fläche selektieren"];
                }

            }
        }

        private string _DatabaseTooltip;
        public string DatabaseTooltip
        {
            get => _DatabaseTooltip;
            set
            {
                if (_DatabaseTooltip != value)
                {
                    _DatabaseTooltip = value;
                    NotifyPropertyChanged(nameof(DatabaseTooltip));
                }
            }
        }

        private ICommand _CmdSelectEntities;
        public ICommand CmdSelectEntities
        {
            get
            {
                if (_CmdSelectEntities == null)
                {
                    _CmdSelectEntities = new RelayCommand((param) =>
                    {
                        if (IsSelectPanelClickModeActive)
                        {
                            IsSelectPanelClickModeActive = false;
                        }

                        if (IsEditMode)
                        {
                            ClearSelection_Instance();

                            StartSelection_Instance();
                        }
                        else
                        {
                            SelectionCache.CleanCache_Surface();
                            ClearSelection_Surface();

                            StartSelection_Surface();
                        }
                        
                    });
                }
                return _CmdSelectEntities;
            }
        }

        private ICommand _CmdRemovePanels;
        public ICommand CmdRemovePanels
        {
            get
            {
                if (_CmdRemovePanels == null)
                {
                    _CmdRemovePanels = new RelayCommand((param) =>
                     {
                         if (IsSelectPanelClickModeActive)
                         {
                             IsSelectPanelClickModeActive = false;
                         }

                         if (IsEditMode)
                         {
                             ClearSelection_Instance();
                         }
                         else
                         {
                             SelectionCache.CleanCache_Surface();
                             ClearSelection_Surface();
                         }

                     },
                        param => IsEditMode ? _SelectedPanels.Count > 0 : _SelectedSurfaces.Count > 0
                        );
                }
                return _CmdRemovePanels;
            }
        }
        private ICommand _CmdOpenDatabase;
        public ICommand CmdOpenDatabase
        {
            get
            {
                if (_CmdOpenDatabase == null)
                {
                    // The read-only flag is taken once, when the command is first built, and is
                    // not refreshed on later runs; a missing file counts as writable.
                    var panelDefinitionLibPathInfo = new FileInfo(_PanelDefinitionLibPath);
                    bool isReadOnly;
                    if (panelDefinitionLibPathInfo.Exists)
                    {
                        isReadOnly = panelDefinitionLibPathInfo.IsReadOnly;
                    }
                    else
                    {
                        isReadOnly = false;
                    }

                    _CmdOpenDatabase = new RelayCommand(
                        o =>
                        {
                            // ApplyDefinitionToUI is handed over as the callback, so a definition
                            // picked in the database window is loaded straight into this window's
                            // fields and layers.
                            var vm = new PanelDefinitionDatabaseVM(_PanelDefinitionLib, ApplyDefinitionToUI,
                                isReadOnly);
                            OpenDatabase(vm);
                        });
                }
                return _CmdOpenDatabase;
            }
        }

        private ICommand _CmdAddToDatabase;
        public ICommand CmdAddToDatabase
        {
            get
            {
                if (_CmdAddToDatabase == null)
                {
                    _CmdAddToDatabase = new RelayCommand(o =>
                    {
                        AddToDatabase();
                    },
                        o =>
                        {
                            // Delegates to CanAddToDatabase, so every re-check of the button also
                            // reruns the file and library checks.
                            return CanAddToDatabase;
                        });
                }
                return _CmdAddToDatabase;
            }
        }

        /// <summary>
        /// Besides the answer, each read sets DatabaseTooltip to the reason for the first failing
        /// check, in this order: read-only file, no library, invalid layers, blank name, invalid
        /// item number, item number already stored. Example: a blank name with a duplicate number
        /// shows only the name message.
        /// </summary>
        public bool CanAddToDatabase
        {
            get
            {
                // The file system is queried on every read, so a file made read-only while the
                // window is open is noticed on the next check.
                var panelDefinitionLibPathInfo = new FileInfo(_PanelDefinitionLibPath);
                if (panelDefinitionLibPathInfo.Exists)
                {
                    if (panelDefinitionLibPathInfo.IsReadOnly)
                    {
                        DatabaseTooltip = Text.DB["PLT_FileIsReadonly", "Die Datei ist schreibgeschützt."];
                        return false;
                    }
                }

                if (_PanelDefinitionLib == null)
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_032", "Keine aktive Datenbank"];
                    return false;
                }

                if (!ValidatePanelLayers(PanelLayers))
                {
                    DatabaseTooltip = Text.DB["PLT_CreatePanel_046", "Ungültige Schichten"];
                    return false;
                }

                if (string.IsNullOrWhiteSpace(DisplayName))
                {
                    DatabaseTooltip = Text.DB["PLT_ParametricProfile_034", "Ungültige Bezeichnung"];
                    return false;
                }
                if (!IsItemNumberValid)
                {
                    DatabaseTooltip = Text.DB["PLT_CreatePanel_043", "Ungültige Artikelnummer"];
                    return false;
                }

                // Item numbers must be unique in the library; the name is not checked for
                // duplicates.
                if (_PanelDefinitionLib.Entries.Any(entry => entry.ItemNumber == ItemNumber))
                {
                    DatabaseTooltip = Text.DB["PLT_CreatePanel_044", "Ein Eintrag mit dieser Artikelnummer ist bereits vorhanden."];
                    return false;
                }

                DatabaseTooltip = Text.DB["PLT_ParametricProfile_037", "In Datenbank speichern"];
                return true;
            }
        }

        private bool _IsOnlyNeighborSelectionAllowed;
        public bool IsOnlyNeighborSelectionAllowed
        {
            get => _IsOnlyNeighborSelectionAllowed;
            set
            {
                if (_IsOnlyNeighborSelectionAllowed != value)
                {
                    _IsOnlyNeighborSelectionAllowed = value;
                    NotifyPropertyChanged(nameof(IsOnlyNeighborSelectionAllowed));
                }
            }
        }

        /// <summary>
        /// Hides the material section when there are no layer rows.
        /// </summary>
        public Visibility MaterialsVisibility => PanelLayers.Count != 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Unlike PreviewLayers, this also hides the preview for the Different variant and does not
        /// look at layer types, so the two can disagree for Pane or Infill rows.
        /// </summary>
        public Visibility PreviewVisibility
        {
            get
            {
                if (SelectedPanelVariant == PanelVariant.Different)
                {
                    return Visibility.Collapsed;
                }
                if (!PanelLayers.Any())
                {
                    return Visibility.Collapsed;
                }
                if (PanelLayers.Any(item => item.SelectedThickness == null || item.SelectedThickness == Millimeter.Different))
                {
                    return Visibility.Collapsed;
                }
                if (PanelLayers.Any(item => item.SelectedTrim == null || item.SelectedTrim == Millimeter.Different))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility ERPVisibility => _ErplusSystem == null ? Visibility.Collapsed : Visibility.Visible;

        public Visibility ProgressBarVisibility
        {
            get => _ProgressBarVisibility;
            set
            {
                if (_ProgressBarVisibility != value)
                {
                    _ProgressBarVisibility = value;
                    NotifyPropertyChanged(nameof(ProgressBarVisibility));
                }
            }
        }

        public int TargetProgress { get; set; }
        public int CurrentProgress { get; set; }

        /// <summary>
        /// Only the four preset variants have default definitions; any other value throws.
        /// </summary>
        private ObservableCollection<PanelLayerVM> CreateDefaultLayers(PanelVariant variant)
        {
            switch (variant)
            {
                case PanelVariant.SingleGlass:
                    return CreateLayers(PanelDefinition.DefaultSingleGlass);
                case PanelVariant.DoubleGlass:
                    return CreateLayers(PanelDefinition.DefaultDoubleGlass);
                case PanelVariant.TripleGlass:
                    return CreateLayers(PanelDefinition.DefaultTripleGlass);
                case PanelVariant.SheetMetal:
                    return CreateLayers(PanelDefinition.DefaultSheetMetalInfill);
                default:
                    throw new NotSupportedException($"The variant {variant} ist not supported.");
            }
        }

        /// <summary>
        /// Builds one row per part of the definition, in the definition's order, each with a
        /// material list chosen by layer type and wired to this window's callbacks so that row
        /// edits update thickness, preview and graphic.
        /// </summary>
        private ObservableCollection<PanelLayerVM> CreateLayers(IPanelDefinition panel)
        {
            var layers = new ObservableCollection<PanelLayerVM>();

            foreach (var part in panel.Parts)
            {
                ICollection<Tuple<Material, string>> materials = null;

                switch (part.LayerType)
                {
                    // Any layer type other than Plate, Spacer and SpacerWithInsulation reaches the
                    // default branch and throws, so definitions with Pane or Infill parts cannot
                    // be loaded here.
                    case PanelLayerType.Plate:
                        // For the Plate layer type, the material list depends on the infill type
                        // of the whole definition, not on the layer itself.
                        materials = panel.InfillType == InfillType.Glass ? GlassMaterials : MetalMaterials;
                        break;
                    case PanelLayerType.Spacer:
                        materials = GlassSpacerMaterials;
                        break;
                    case PanelLayerType.SpacerWithInsulation:
                        materials = MetalSpacerMaterials;
                        break;
                    default:
                        throw new NotSupportedException($"The layer type {part.LayerType} is not supported.");
                }

                // Material.Multi marks a layer whose material differs across merged panels; it is
                // passed as null so the row starts with no material chosen.
                var layer = new PanelLayerVM(part.LayerType, materials,
                    part.Material != Material.Multi ? part.Material : null,

                    DefaultThicknesses, DefaultTrims, part.Thickness, part.Trim)
                {
                    GetMaterialColor = GetMaterialColor,
                    UpdateThickness = () =>
                    {
                        NotifyPropertyChanged(nameof(PanelThickness));
                    },
                    UpdatePreview = UpdatePreview,
                    UpdateGraphic = UpdateSelectionGraphic,
                    RemoveLayer = RemoveLayer
                };

                layers.Add(layer);
            }

            return layers;
        }

        private void AddLayer(PanelLayerType layerType, ICollection<Tuple<Material, string>> materials)
        {
            // New rows take the first material of the list, 10 mm thickness and 0 mm trim. The
            // list must not be empty, since First throws InvalidOperationException on an empty
            // sequence.
            var layer = new PanelLayerVM(layerType, materials, materials.First().Item1, DefaultThicknesses,
                DefaultTrims, new Millimeter(10), new Millimeter(0))
            {
                GetMaterialColor = GetMaterialColor,
                UpdateThickness = () =>
                {
                    NotifyPropertyChanged(nameof(PanelThickness));
                },
                UpdatePreview = UpdatePreview,
                UpdateGraphic = UpdateSelectionGraphic,
                RemoveLayer = RemoveLayer
            };

            // The row is added to the existing collection, not through the PanelLayers setter, so
            // thickness, preview and graphic are refreshed by hand below.
            PanelLayers.Add(layer);
            NotifyPropertyChanged(nameof(PanelThickness));
            UpdatePreview();
            UpdateSelectionGraphic();
        }

        /// <summary>
        /// Used as the callback of each row's remove action. The variant is moved to its
        /// user-defined form afterwards, which keeps the remaining rows in place.
        /// </summary>
        private void RemoveLayer(PanelLayerVM layer)
        {
            PanelLayers.Remove(layer);
            SelectedPanelVariant = GetUserDefinedVariant(SelectedPanelVariant);
            NotifyPropertyChanged(nameof(PanelThickness));
            UpdatePreview();
            UpdateSelectionGraphic();
        }

        protected virtual Color GetMaterialColor(Material material) => Colors.Black;

        /// <summary>
        /// A layer set is valid only if it has at least one row and every row has a real material
        /// (not Multi), thickness and trim (not Different). Null values fail as well.
        /// </summary>
        private bool ValidatePanelLayers(IEnumerable<PanelLayerVM> panelLayers)
        {
            if (panelLayers == null || !panelLayers.Any())
            {
                return false;
            }

            foreach (var item in panelLayers)
            {
                if (item.SelectedMaterial == null || item.SelectedMaterial == Material.Multi)
                {
                    return false;
                }
                if (item.SelectedThickness == null || item.SelectedThickness == Millimeter.Different)
                {
                    return false;
                }
                if (item.SelectedTrim == null || item.SelectedTrim == Millimeter.Different)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Loads a definition into the variant, item number, name and rows. A null definition
        /// resets the window to a double glass panel with no item number or name.
        /// </summary>
        protected void ApplyDefinitionToUI(IPanelDefinition definition)
        {
            if (definition == null)
            {
                // If the variant is already DoubleGlass the setter returns early, so the current
                // rows are kept rather than replaced with the default double glass rows.
                SelectedPanelVariant = PanelVariant.DoubleGlass;
                ItemNumber = PlanarItemNumber.Empty;
                DisplayName = "";
                return;
            }

            // Setting a preset variant first builds its default rows; those are replaced below by
            // the definition's own rows, so the definition's materials and sizes win.
            SelectedPanelVariant = DeterminePanelVariant(definition.InfillType, definition.Parts);
            ItemNumber = definition.PlanarItemNumber;
            DisplayName = definition.Name;

            // A mixed definition cannot be shown as rows, so the existing collection is emptied in
            // place.
            if (SelectedPanelVariant == PanelVariant.Different)
            {
                PanelLayers.Clear();
                return;
            }

            PanelLayers = CreateLayers(definition);
        }

        /// <summary>
        /// Chooses a preset only when the part order is the default one and the part count matches
        /// a preset; anything else becomes the user-defined variant of the same infill type.
        /// Examples: glass with Plate, Spacer, Plate gives DoubleGlass; glass with 7 parts in
        /// default order gives UserDefinedGlass; sheet metal with 3 parts in default order gives
        /// SheetMetal.
        /// </summary>
        private PanelVariant DeterminePanelVariant(InfillType infillType, IList<IPanelPartDefinition> parts)
        {
            var partCount = parts.Count;

            switch (infillType)
            {
                case InfillType.Glass:
                    if (!IsDefaultLayerOrder(infillType, parts))
                    {
                        return PanelVariant.UserDefinedGlass; 
                    }
                    // Part counts of 1, 3 and 5 are the only glass counts with a preset: one pane,
                    // then one more pane and spacer for each step. An empty glass list passes the
                    // order check but matches no count, so it becomes UserDefinedGlass.
                    if (partCount == 1)
                    {
                        return PanelVariant.SingleGlass;
                    }
                    if (partCount == 3)
                    {
                        return PanelVariant.DoubleGlass;
                    }
                    if (partCount == 5)
                    {
                        return PanelVariant.TripleGlass;
                    }
                    return PanelVariant.UserDefinedGlass;
                case InfillType.SheetMetal:
                    if (!IsDefaultLayerOrder(infillType, parts))
                    {
                        return PanelVariant.UserDefinedSheetMetal;
                    }
                    if (partCount == 3)
                    {
                        return PanelVariant.SheetMetal;
                    }
                    return PanelVariant.UserDefinedSheetMetal;
                // Mixed is the infill type of a merged definition whose panels differ, shown as
                // Different.
                case InfillType.Mixed:
                    return PanelVariant.Different;
                default:
                    throw new NotSupportedException($"The infill type {infillType} is not supported.");
            }
        }

        /// <summary>
        /// The default order alternates: even positions (0, 2, 4, ...) must be Plate layers, odd
        /// positions must be spacers. Odd positions need Spacer for glass infills and
        /// SpacerWithInsulation for sheet metal. Example: Plate, Spacer, Plate passes for a glass
        /// infill, while Plate, Plate fails. An empty list passes.
        /// </summary>
        private bool IsDefaultLayerOrder(InfillType infillType, IList<IPanelPartDefinition> parts)
        {
            for (var i = 0; i < parts.Count; i++)
            {
                if ((i % 2) == 0)
                {
                    if (parts[i].LayerType != PanelLayerType.Plate)
                    {
                        return false;
                    }
                }
                else
                {
                    if (infillType == InfillType.Glass)
                    {
                        if (parts[i].LayerType != PanelLayerType.Spacer)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (parts[i].LayerType != PanelLayerType.SpacerWithInsulation)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps each preset to the user-defined variant of its infill type and leaves user-defined
        /// variants and Different unchanged, so calling it twice gives the same result as calling
        /// it once.
        /// </summary>
        private PanelVariant GetUserDefinedVariant(PanelVariant variant)
        {
            switch (variant)
            {
                case PanelVariant.SingleGlass:
                    return PanelVariant.UserDefinedGlass;
                case PanelVariant.DoubleGlass:
                    return PanelVariant.UserDefinedGlass;
                case PanelVariant.TripleGlass:
                    return PanelVariant.UserDefinedGlass;
                case PanelVariant.SheetMetal:
                    return PanelVariant.UserDefinedSheetMetal;
                case PanelVariant.UserDefinedGlass:
                    return PanelVariant.UserDefinedGlass;
                case PanelVariant.UserDefinedSheetMetal:
                    return PanelVariant.UserDefinedSheetMetal;
                case PanelVariant.Different:
                    return PanelVariant.Different;
                default:
                    throw new NotSupportedException($"The variant {variant} ist not supported.");
            }
        }

        private ICollection<Tuple<ICommand, string>> GetLayerCommands(PanelVariant variant)
        {
            // Different gets a new empty list each time, so a mixed selection shows no add-layer
            // commands.
            if (variant == PanelVariant.Different)
                return new List<Tuple<ICommand, string>>();

            switch (variant)
            {
                case PanelVariant.SingleGlass:
                    return _GlassCommands;
                case PanelVariant.DoubleGlass:
                    return _GlassCommands;
                case PanelVariant.TripleGlass:
                    return _GlassCommands;
                case PanelVariant.UserDefinedGlass:
                    return _GlassCommands;
                case PanelVariant.SheetMetal:
                    return _SheetMetalCommands;
                case PanelVariant.UserDefinedSheetMetal:
                    return _SheetMetalCommands;
                default:
                    throw new NotSupportedException($"The variant {variant} ist not supported.");
            }
        }

        /// <summary>
        /// Does nothing when no ERP system was given. A failed connection is reported with its
        /// message from Connect.
        /// </summary>
        private void ReadItemNumberFromERP()
        {
            if (_ErplusSystem == null)
                return;

            string message;
            if (!_ErplusSystem.Connect(out message))
            {
                MessageBox(message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The search key is the current display name, with an empty string as the second
            // argument.
            var partNumber = _ErplusSystem.FindItem(DisplayName, string.Empty);
            if (partNumber != PRIBEREN.Model.Definitions.Properties.ItemNumber.Empty)
            {
                // Only a planar item number is accepted; any other kind is reported and ItemNumber
                // is left unchanged. An Empty result also leaves it unchanged, with no message.
                if (!(partNumber is PlanarItemNumber planarItemNumber))
                {
                    message = Text.DB["PLT_CreatePanel_049", "Ausgewählte Artikelnummer ist nicht vom PLATE Typ"];
                    MessageBox(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                ItemNumber = planarItemNumber;
            }
        }

        /// <summary>
        /// Adds the current layers as a new library entry. Only the library, name and null item
        /// number are checked here; the other rules of CanAddToDatabase rely on the command's
        /// can-execute check.
        /// </summary>
        protected virtual bool AddToDatabase()
        {
            if (_PanelDefinitionLib == null ||
                string.IsNullOrWhiteSpace(DisplayName) ||
                ItemNumber == null)
            {
                return false;
            }

            // Both sheet metal variants map to a sheet metal infill here. Every other variant is
            // stored as glass.
            var infillType = SelectedPanelVariant == PanelVariant.SheetMetal || SelectedPanelVariant == PanelVariant.UserDefinedSheetMetal ? InfillType.SheetMetal : InfillType.Glass;

            var layers = new List<PanelLayer>();
            foreach (var item in PanelLayers)
            {
                var layer = new PanelLayer(item.LayerType, item.SelectedMaterial, item.SelectedThickness, item.SelectedTrim);
                layers.Add(layer);
            }
            // The entry is added in memory only; the library is written to disk in OnComplete.
            _PanelDefinitionLib.Add(DisplayName, infillType, layers, ItemNumber);

            // The new entry now holds this item number, so the duplicate check turns the save
            // button off.
            NotifyPropertyChanged(nameof(CanAddToDatabase));
            return true;
        }

        /// <summary>
        /// Expands a single-part definition whose part is a DoubleLayerDummyPanelPartDefinition
        /// into three glass layers: outer plate, spacer, inner plate, each with the dummy's
        /// material and thickness and no trim. Null input and every other definition are returned
        /// unchanged.
        /// </summary>
        private static IPanelDefinition ConvertOldDefinition(IPanelDefinition def)
        {
            if (def != null)
            {
                if (def.Parts?.Count == 1)
                {
                    var part1 = def.Parts?.First();
                    if (part1 is DoubleLayerDummyPanelPartDefinition dummyDef)
                    {
                        var layers = new List<PanelLayer>
                        {
                            new PanelLayer(PanelLayerType.Plate, dummyDef.OuterMaterial, dummyDef.OuterThickness, null),
                            new PanelLayer(PanelLayerType.Spacer, dummyDef.InsulationMaterial, dummyDef.InsulationThickness, null),
                            new PanelLayer(PanelLayerType.Plate, dummyDef.InnerMaterial, dummyDef.InnerThickness, null)
                        };
                        return PanelDefinition.Create(def.Name, InfillType.Glass, layers, def.PlanarItemNumber);
                    }
                }
            }

            return def;
        }

        /// <summary>
        /// Returns null for an empty or null selection, which makes ApplyDefinitionToUI reset the
        /// window. Otherwise the first panel's converted definition is merged with the converted
        /// definition of every panel in turn, the first one included.
        /// </summary>
        private IPanelDefinition GetMergedDefinition(ICollection<IPanel> panels)
        {
            if (panels == null || panels.Count == 0)
                return null;

            var result = ConvertOldDefinition(panels.First()?.Definition);

            foreach (var panel in panels)
            {
                result = result.MergeWith(ConvertOldDefinition(panel.Definition));
            }
            return result;
        }
        
        /// <summary>
        /// Rebuilds the neighbour set from scratch: selected surfaces in create mode, the surfaces
        /// of the selected panels in edit mode.
        /// </summary>
        private void InitNeighbourBars()
        {
            _NeighbourBars.Clear();

            IEnumerable<IPlanarSurface> temp;
            if (!IsEditMode)
            {
                temp = _SelectedSurfaces;
            }
            else
            {
                temp = _SelectedPanels.Select(p => p.Surface);
            }
            foreach (var surface in temp)
            {
                // Neighbours are looked up on the element's source model for each surface; the set
                // drops repeats.
                foreach (var bar in ElementHelper.GetNeighbours(_WorkElement.Source, surface))
                {
                    _NeighbourBars.Add(bar);
                }
            }
        }
        
        /// <summary>
        /// The base hooks only refresh the selection text; overrides provide the actual picking.
        /// </summary>
        protected virtual void StartSelection_Surface()
        {
            NotifyPropertyChanged(nameof(SelectionText));
        }
        protected virtual void StopSelection_Surface()
        {
            NotifyPropertyChanged(nameof(SelectionText));
        }

        /// <summary>
        /// Neighbour bars follow the selection, so CanApply always checks thickness against the
        /// bars of the current surfaces.
        /// </summary>
        protected virtual void UpdateSelection_Surface()
        {
            InitNeighbourBars();
            NotifyPropertyChanged(nameof(SelectionText));
        }
        protected virtual void ClearSelection_Surface()
        {
            if (IsEditMode)
            {
                // In edit mode the selected panels are cleared here too, since CmdRemovePanels and
                // OnApply reach this method in both modes.
                _SelectedPanels.Clear();
            }
            NotifyPropertyChanged(nameof(SelectionText));
        }

        /// <summary>
        /// Loads the merged definition of the selected panels into the window, so an edit starts
        /// from what the panels share; differing values arrive as Different or Multi.
        /// </summary>
        protected void UpdatePanelSelectionParamter()
        {
            var panelDef = GetMergedDefinition(_SelectedPanels);
            ApplyDefinitionToUI(panelDef);

            NotifyPropertyChanged(nameof(SelectionText));
            NotifyPropertyChanged(nameof(MaterialsVisibility));
            NotifyPropertyChanged(nameof(PreviewVisibility));

            RefreshWindow();
        }

        /// <summary>
        /// Raised together because both preview values are computed from the same row fields.
        /// </summary>
        private void UpdatePreview()
        {
            NotifyPropertyChanged(nameof(PreviewLayers));
            NotifyPropertyChanged(nameof(PreviewVisibility));
        }

        /// <summary>
        /// Base version draws nothing; called after every change to the rows.
        /// </summary>
        protected virtual void UpdateSelectionGraphic()
        {
            // nothing to do here
        }

        /// <summary>
        /// Instance selection hooks for edit mode; the base versions do nothing.
        /// </summary>
        protected virtual void StartSelection_Instance(ICollection<IPanel> preselection = null)
        {
            // nothing to do here
        }
        protected virtual void StopSelection_Instance()
        {
            // nothing to do here
        }

        protected virtual void UpdateSelection_Instance()
        {
            // nothing to do here
        }
        protected virtual void ClearSelection_Instance()
        {
            // nothing to do here
        }

        /// <summary>
        /// Gibt an, ob die Ausführung des Commando möglich ist.
        /// </summary>
        /// <param name="errorMessage">Die Fehlermeldung</param>
        /// <returns>true, wenn das Commando ausgeführt werden kann, ansonsten false.</returns>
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
                errorMessage = Text.DB["PLT_CreatePanel_028", "Element ist nicht initialisiert."];
                return false;
            }

            if (IsEditMode)
            {
                if (_SelectedPanels.Count == 0)
                {
                    errorMessage = Text.DB["PLT_CreatePanel_029", "Keine Füllung selektiert."];
                    return false;
                }
            }
            else // new panel
            {
                // Surfaces held in the selection cache also count, so a selection kept in the
                // cache is enough to apply.
                if (_SelectedSurfaces.Count == 0 && SelectionCache.SelectedSurfaces.Count == 0)
                {
                    errorMessage = Text.DB["PLT_CreatePanel_030", "Keine Fläche selektiert."];
                    return false;
                }

                if (PanelLayers.Count == 0)
                {
                    errorMessage = Text.DB["PLT_CreatePanel_037", "Keine Schichten definiert."];
                    return false;
                }
            }

            // Passes as soon as one neighbour bar either has no thickness limit or accepts the
            // total thickness within its inclusive range; it fails only when every neighbour
            // rejects it. Example: bars allowing 20 to 30 mm and 40 to 50 mm accept 24 mm but
            // reject 35 mm. No neighbours means no thickness check at all.
            if (_NeighbourBars.Count > 0)
            {
                foreach (var neighbourBar in _NeighbourBars)
                {
                    if (!PRIBEREN.Model.Definitions.BarDefinitionHelper.HasPanelThicknessRestriction(neighbourBar.Definition))
                    {
                        return true;
                    }
                    if (this.PanelThickness >= neighbourBar.Definition.PanelThicknessMin &&
                        this.PanelThickness <= neighbourBar.Definition.PanelThicknessMax)
                    {
                        return true;
                    }
                }
                errorMessage = Text.DB["PLT_CreatePanel_031", "Bei einer der Füllungen passt die Gesamtdicke zu keinem der benachbarten Stäbe."];
                return false;
            }

            return true;
        }

        /// <summary>
        /// Führt das Commando aus.
        /// </summary>
        /// <returns>true, falls das Commando erfolgreich ausgeführt wurde, ansonsten false</returns>
        protected override bool OnApply()
        {
            if (IsSelectPanelClickModeActive)
            {
                IsSelectPanelClickModeActive = false;
            }

            // All panel changes sit between BeginUpdate and EndUpdate on the work element, so they
            // are applied as one update.
            _WorkElement.BeginUpdate();
            CurrentProgress = 0;
            // The progress target is the number of panels in edit mode and of surfaces in create
            // mode, one step per item written below.
            TargetProgress = IsEditMode ? (_SelectedPanels?.Count ?? 0) : _SelectedSurfaces.Count;
            ProgressBarVisibility = Visibility.Visible;
            NotifyPropertyChanged(nameof(CurrentProgress));
            NotifyPropertyChanged(nameof(TargetProgress));

            var layers = new List<PanelLayer>();
            foreach (var item in PanelLayers)
            {
                // A row with no material chosen is stored as Material.Multi, the same marker the
                // rows use for a material that differs across merged panels.
                var layer = new PanelLayer(item.LayerType, item.SelectedMaterial ?? Material.Multi, item.SelectedThickness, item.SelectedTrim);
                layers.Add(layer);
            }

            // Both sheet metal variants give a sheet metal infill; all other variants, Different
            // included, are stored as glass.
            var infillType = SelectedPanelVariant == PanelVariant.SheetMetal || SelectedPanelVariant == PanelVariant.UserDefinedSheetMetal ? InfillType.SheetMetal : InfillType.Glass;
            var definition = PanelDefinition.Create(DisplayName, infillType, layers, ItemNumber);

            if (IsEditMode)
            {
                if (_SelectedPanels != null)
                {
                    foreach (var panel in _SelectedPanels)
                    {
                        // Each panel's own definition, after any old-format conversion, is merged
                        // back with the edited one, so every panel gets its own updated definition
                        // rather than one shared definition.
                        var merged = ConvertOldDefinition(panel.Definition).MergeBack(definition);
                        _WorkElement.Source.UpdatePanel(panel, merged);

                        CurrentProgress++;
                        NotifyPropertyChanged(nameof(CurrentProgress));
                        // Lets the dispatcher handle pending work after each item, so the progress
                        // bar repaints during a long run.
                        DispatcherHelper.DoEvents();
                    }
                }
            }
            else
            {
                foreach (var surface in _SelectedSurfaces)
                {
                    _WorkElement.Source.AddPanel(surface, definition);

                    CurrentProgress++;
                    NotifyPropertyChanged(nameof(CurrentProgress));
                    DispatcherHelper.DoEvents();
                }
            }

            // After the update the cached and current selection is dropped and the progress bar
            // hidden, leaving the window ready for a new selection.
            _WorkElement.EndUpdate(null);
            SelectionCache.CleanCache_Surface();
            ClearSelection_Surface();
            ProgressBarVisibility = Visibility.Collapsed;

            return true;
        }

        protected override void OnComplete()
        {
            base.OnComplete();

            // Entries added by AddToDatabase are written to the library file here, after the base
            // completion; without a library nothing is written.
            _PanelDefinitionLib?.WriteTo(_PanelDefinitionLibPath);
        }
    }
}
