/*
 * Drives a dialog that either adds new three-layer panels to selected surfaces or edits the layers
 * of selected existing panels, chosen once by the constructor's edit flag. In edit mode the
 * constructor copies the selected panels and fills the three materials and three thicknesses from
 * their shared single-part definition, using Multi or Different markers where panels disagree.
 * Thickness setters also raise PanelThickness, the sum that CanApply tests against the
 * neighbouring bars gathered by InitNeighbourBars. OnApply brackets every model change in
 * BeginUpdate and EndUpdate, counts progress per item, then clears the selection. StartSelection,
 * UpdateSelectionGraphic and UpdateProgressBar are virtual and either empty or only raise
 * SelectionText here.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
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
  public class CreatePanelVM : CommandVM
  {
    /// <summary>
    /// Assigned only in edit mode, as a new list copied from the constructor argument, so clearing
    /// it leaves the caller's collection alone; in create mode it stays null, which is why readers
    /// check IsEditMode before touching it.
    /// </summary>
    protected readonly ICollection<IPanel> _SelectedPanels;

    /// <summary>
    /// Element that receives new or updated panels, and whose Framework and GetBar supply the bars
    /// next to each selected surface.
    /// </summary>
    protected readonly IElement _WorkElement;

    private readonly MaterialLib _MaterialLib;

    private Visibility _ProgressBarVisibility = Visibility.Collapsed;

    private Material _SelectedInnerGlassMaterial;

    private Material _SelectedInsulationLayer;

    private Material _SelectedOuterGlassMaterial;

    private SurfaceSelectionMode _SelectedMode;

    private PanelVariant _SelectedPanelVariant;

    private System.Windows.Input.ICommand _CmdSelectEntities;

    private System.Windows.Input.ICommand _CmdRemovePanels;

    /// <summary>
    /// Starts as an empty list; this class only reads it, counting it for text, validation and
    /// progress and iterating it when creating panels.
    /// </summary>
    protected IReadOnlyCollection<ISurface> _SelectedSurfaces = new List<ISurface>();

    public Visibility ProgressBarVisibility
    {
      get => this._ProgressBarVisibility;
      set
      {
        if (this._ProgressBarVisibility == value)
          return;
        this._ProgressBarVisibility = value;
        this.NotifyPropertyChanged(nameof (ProgressBarVisibility));
      }
    }

    /// <summary>
    /// Neither progress property raises change on its own; OnApply raises CurrentProgress and
    /// TargetProgress by name after setting them.
    /// </summary>
    public int TargetProgress { get; set; }

    public int CurrentProgress { get; set; }

    /// <summary>
    /// Pairs of material and display name for the combo boxes, filled in the constructor;
    /// ComparePanelPartDefinitions may add or remove the shared _DifferentMaterial entry.
    /// </summary>
    public ObservableCollection<Tuple<Material, string>> InsulationLayers { get; } = new ObservableCollection<Tuple<Material, string>>();

    public ObservableCollection<Tuple<Material, string>> GlassMaterials { get; } = new ObservableCollection<Tuple<Material, string>>();

    /// <summary>
    /// With these defaults a new panel is 6 + 14 + 10 = 30 mm thick in PanelThickness.
    /// </summary>
    private Millimeter _InnerGlassThickness = new Millimeter(6.0);

    private Millimeter _InsulationLayerThickness = new Millimeter(14.0);

    private Millimeter _OuterGlassThickness = new Millimeter(10.0);

    /// <summary>
    /// A set, so a bar that borders several selected surfaces is held once.
    /// </summary>
    protected readonly ICollection<IBar> _NeighbourBars = new HashSet<IBar>();

    /// <summary>
    /// Static items are built once for the type and shared by every instance; labels come from
    /// Text.DB by key, with the German text given alongside.
    /// </summary>
    private static ListGridItemVM _Single = new ListGridItemVM((Enum) SurfaceSelectionMode.Single, "../Resources/Selection/SingleSelection.ico", Text.DB["PLT_CreatePanel_001", "Einzelauswahl"]);

    private static ListGridItemVM _Multiple = new ListGridItemVM((Enum) SurfaceSelectionMode.Multiple, "../Resources/Selection/MultiSelection.ico", Text.DB["PLT_CreatePanel_002", "Mehrfachauswahl"]);

    private static ListGridItemVM _Variant1 = new ListGridItemVM((Enum) PanelVariant.Variant1, "../Resources/Panels/PanelVariant1.ico", Text.DB["PLT_CreatePanel_003", "Isolierglas [2fach]"]);

    private static ListGridItemVM _Variant2 = new ListGridItemVM((Enum) PanelVariant.Variant2, "../Resources/Panels/PanelVariant2.ico", Text.DB["PLT_CreatePanel_004", "Isolierglas [3fach]"]);

    private static ListGridItemVM _Variant3 = new ListGridItemVM((Enum) PanelVariant.Variant3, "../Resources/Panels/PanelVariant3.ico", Text.DB["PLT_CreatePanel_005", "Blechpaneel"]);

    private static ListGridItemVM _Variant4 = new ListGridItemVM((Enum) PanelVariant.Variant4, "../Resources/Panels/PanelVariant4.ico", Text.DB["PLT_CreatePanel_006", "Freier Aufbau"]);

    public static ObservableCollection<ListGridItemVM> SelectionModes { get; private set; } = new ObservableCollection<ListGridItemVM>()
    {
      _Single,
      _Multiple
    };

    public static ObservableCollection<ListGridItemVM> PanelVariants { get; private set; } = new ObservableCollection<ListGridItemVM>()
    {
      _Variant1,
      _Variant2,
      _Variant3,
      _Variant4
    };

    /// <summary>
    /// Eleven presets from 5 mm to 15 mm in 1 mm steps.
    /// </summary>
    public static List<Millimeter> DefaultThicknesses { get; } = new List<Millimeter>()
    {
      new Millimeter( 5.0),
      new Millimeter( 6.0),
      new Millimeter( 7.0),
      new Millimeter( 8.0),
      new Millimeter( 9.0),
      new Millimeter(10.0),
      new Millimeter(11.0),
      new Millimeter(12.0),
      new Millimeter(13.0),
      new Millimeter(14.0),
      new Millimeter(15.0)
    };

    /// <summary>
    /// One shared tuple with no material, shown as Text.Different; because the same instance is
    /// added each time, Contains and Remove in ComparePanelPartDefinitions find it.
    /// </summary>
    private static readonly Tuple<Material, string> _DifferentMaterial = new Tuple<Material, string>((Material) null, Text.Different);

    public CreatePanelVM(IElement model, MaterialLib materialLib, ICollection<IPanel> selectedPanels, bool isEditMode)
    {
      this._WorkElement = model;
      this.IsEditMode = isEditMode;
      this._MaterialLib = materialLib;
      // First throws if the library has no insulation or no glass materials, so both lists must be
      // non-empty before this view model is built.
      this._SelectedInsulationLayer = this._MaterialLib.InsulationMaterials.First<Material>();
      this._SelectedInnerGlassMaterial = this._MaterialLib.GlassMaterials.First<Material>();
      this._SelectedOuterGlassMaterial = this._MaterialLib.GlassMaterials.First<Material>();
      foreach (Material insulationMaterial in this._MaterialLib.InsulationMaterials)
        this.InsulationLayers.Add(Tuple.Create<Material, string>(insulationMaterial, insulationMaterial.DisplayName));
      foreach (Material glassMaterial in this._MaterialLib.GlassMaterials)
        this.GlassMaterials.Add(Tuple.Create<Material, string>(glassMaterial, glassMaterial.DisplayName));
      // Values go through the property setters, so change notifications fire and the thickness
      // setters call UpdateSelectionGraphic; if the panels share no single double-layer part, all
      // six become null.
      if (this.IsEditMode)
      {
        this._SelectedPanels = selectedPanels == null ? (ICollection<IPanel>) new List<IPanel>() : (ICollection<IPanel>) new List<IPanel>((IEnumerable<IPanel>) selectedPanels);
        DoubleLayerPanelDefinitionParams commonDefinitionParams = this.GetCommonDefinitionParams(this._SelectedPanels);
        this.SelectedOuterGlassMaterial = commonDefinitionParams != null ? commonDefinitionParams.OuterMaterial : (Material) null;
        this.SelectedInsulationLayer = commonDefinitionParams != null ? commonDefinitionParams.InsulationMaterial : (Material) null;
        this.SelectedInnerGlassMaterial = commonDefinitionParams != null ? commonDefinitionParams.InnerMaterial : (Material) null;
        this.OuterGlassThickness = commonDefinitionParams != null ? commonDefinitionParams.OuterThickness : (Millimeter) null;
        this.InsulationLayerThickness = commonDefinitionParams != null ? commonDefinitionParams.InsulationThickness : (Millimeter) null;
        this.InnerGlassThickness = commonDefinitionParams != null ? commonDefinitionParams.InnerThickness : (Millimeter) null;
      }
      // Runs after _SelectedPanels is set; in create mode the surface list is still empty here, so
      // the neighbour set stays empty until UpdateSelection runs.
      this.InitNeighbourBars();
    }

    /// <summary>
    /// Returns null for no panels, or as soon as any panel lacks a definition with exactly one part
    /// of type DoubleLayerDummyPanelPartDefinition. Otherwise it seeds all six values from the
    /// first panel, then compares every panel, including the first again, and replaces each value
    /// that differs with Materials.Multi or Millimeter.Different. Example: inner thicknesses 6 and
    /// 8 start at 6, match the first panel, differ at the second and end as Different; once a value
    /// is a marker it keeps differing, so it stays that marker.
    /// </summary>
    private CreatePanelVM.DoubleLayerPanelDefinitionParams GetCommonDefinitionParams(
      ICollection<IPanel> selectedPanels)
    {
      if (selectedPanels == null || selectedPanels.Count == 0)
        return (CreatePanelVM.DoubleLayerPanelDefinitionParams) null;
      IPanelDefinition definition = selectedPanels.First<IPanel>()?.Definition;
      if (definition == null || definition.Parts?.Count != 1)
        return (CreatePanelVM.DoubleLayerPanelDefinitionParams) null;
      DoubleLayerDummyPanelPartDefinition partDefinition = definition.Parts.First<IPanelPartDefinition>() as DoubleLayerDummyPanelPartDefinition;
      if (partDefinition == null)
        return (CreatePanelVM.DoubleLayerPanelDefinitionParams) null;
      CreatePanelVM.DoubleLayerPanelDefinitionParams layerPanelDefinitionParams = new CreatePanelVM.DoubleLayerPanelDefinitionParams();
      layerPanelDefinitionParams.InnerMaterial = partDefinition.InnerMaterial;
      layerPanelDefinitionParams.OuterMaterial = partDefinition.OuterMaterial;
      layerPanelDefinitionParams.InsulationMaterial = partDefinition.InsulationMaterial;
      layerPanelDefinitionParams.InnerThickness = partDefinition.InnerThickness;
      layerPanelDefinitionParams.OuterThickness = partDefinition.OuterThickness;
      layerPanelDefinitionParams.InsulationThickness = partDefinition.InsulationThickness;
      foreach (IPanel selectedPanel in (IEnumerable<IPanel>) selectedPanels)
      {
        definition = selectedPanel?.Definition;
        DoubleLayerDummyPanelPartDefinition partDefinition2 = definition != null && definition.Parts?.Count == 1 ? definition.Parts.First<IPanelPartDefinition>() as DoubleLayerDummyPanelPartDefinition : (DoubleLayerDummyPanelPartDefinition) null;
        if (partDefinition2 == null)
          return (CreatePanelVM.DoubleLayerPanelDefinitionParams) null;
        if (layerPanelDefinitionParams.InnerMaterial != partDefinition2.InnerMaterial)
          layerPanelDefinitionParams.InnerMaterial = Materials.Multi;
        if (layerPanelDefinitionParams.OuterMaterial != partDefinition2.OuterMaterial)
          layerPanelDefinitionParams.OuterMaterial = Materials.Multi;
        if (layerPanelDefinitionParams.InsulationMaterial != partDefinition2.InsulationMaterial)
          layerPanelDefinitionParams.InsulationMaterial = Materials.Multi;
        if (layerPanelDefinitionParams.InnerThickness != partDefinition2.InnerThickness)
          layerPanelDefinitionParams.InnerThickness = Millimeter.Different;
        if (layerPanelDefinitionParams.OuterThickness != partDefinition2.OuterThickness)
          layerPanelDefinitionParams.OuterThickness = Millimeter.Different;
        if (layerPanelDefinitionParams.InsulationThickness != partDefinition2.InsulationThickness)
          layerPanelDefinitionParams.InsulationThickness = Millimeter.Different;
      }
      return layerPanelDefinitionParams;
    }

    public bool IsEditMode { get; }

    /// <summary>
    /// The two visibilities are complementary and fixed for the instance's life, since IsEditMode
    /// is get-only.
    /// </summary>
    public Visibility CreatePanelVisibility => !this.IsEditMode ? Visibility.Visible : Visibility.Collapsed;

    public Visibility EditPanelVisibility => !this.IsEditMode ? Visibility.Collapsed : Visibility.Visible;

    public Millimeter InnerGlassThickness
    {
      get
      {
        return this._InnerGlassThickness;
      }
      set
      {
        // PanelThickness is derived from all three layer thicknesses, so each thickness setter
        // raises it along with its own name.
        if (!(this._InnerGlassThickness != value))
          return;
        this._InnerGlassThickness = value;
        this.NotifyPropertyChanged(nameof (InnerGlassThickness));
        this.NotifyPropertyChanged("PanelThickness");
        this.UpdateSelectionGraphic();
      }
    }

    public Millimeter InsulationLayerThickness
    {
      get
      {
        return this._InsulationLayerThickness;
      }
      set
      {
        if (this.InsulationLayerThickness == value)
          return;
        this._InsulationLayerThickness = value;
        this.NotifyPropertyChanged(nameof (InsulationLayerThickness));
        this.NotifyPropertyChanged("PanelThickness");
        this.UpdateSelectionGraphic();
      }
    }

    public Millimeter OuterGlassThickness
    {
      get
      {
        return this._OuterGlassThickness;
      }
      set
      {
        if (this.OuterGlassThickness == value)
          return;
        this._OuterGlassThickness = value;
        this.NotifyPropertyChanged(nameof (OuterGlassThickness));
        this.NotifyPropertyChanged("PanelThickness");
        this.UpdateSelectionGraphic();
      }
    }

    /// <summary>
    /// Uses the Millimeter + operator on the fields; with 10, 14 and 6 mm the result is 30 mm.
    /// </summary>
    public Millimeter PanelThickness => this._InnerGlassThickness + this._InsulationLayerThickness + this._OuterGlassThickness;

    public Material SelectedInnerGlassMaterial
    {
      get => this._SelectedInnerGlassMaterial;
      set
      {
        if (this._SelectedInnerGlassMaterial == value)
          return;
        this._SelectedInnerGlassMaterial = value;
        this.NotifyPropertyChanged(nameof (SelectedInnerGlassMaterial));
      }
    }

    public Material SelectedInsulationLayer
    {
      get => this._SelectedInsulationLayer;
      set
      {
        if (this._SelectedInsulationLayer == value)
          return;
        this._SelectedInsulationLayer = value;
        this.NotifyPropertyChanged(nameof (SelectedInsulationLayer));
      }
    }

    public Material SelectedOuterGlassMaterial
    {
      get => this._SelectedOuterGlassMaterial;
      set
      {
        if (this._SelectedOuterGlassMaterial == value)
          return;
        this._SelectedOuterGlassMaterial = value;
        this.NotifyPropertyChanged(nameof (SelectedOuterGlassMaterial));
      }
    }

    public SurfaceSelectionMode SelectedMode
    {
      get => this._SelectedMode;
      set
      {
        if (this._SelectedMode == value)
          return;
        this._SelectedMode = value;
        // StartSelection runs before SelectedMode is raised, so a derived selection step sees the
        // new mode first.
        this.StartSelection();
        this.NotifyPropertyChanged(nameof (SelectedMode));
      }
    }

    public PanelVariant SelectedPanelVariant
    {
      get => this._SelectedPanelVariant;
      set
      {
        if (this._SelectedPanelVariant == value)
          return;
        this._SelectedPanelVariant = value;
        this.NotifyPropertyChanged(nameof (SelectedPanelVariant));
      }
    }

    /// <summary>
    /// Counts panels in edit mode and surfaces otherwise: one gives the singular text, more than
    /// one fills the count into the plural format, and zero or null gives the prompt to select.
    /// Example: three surfaces give the "{0} Flächen ausgewählt" text with 3.
    /// </summary>
    public string SelectionText
    {
      get
      {
        if (this.IsEditMode)
        {
          // Read without a null check; in edit mode the constructor has always assigned a list.
          if (this._SelectedPanels.Count == 1)
            return Text.DB["PLT_CreatePanel_008", "1 Füllung ausgewählt"];
          int? count = this._SelectedPanels?.Count;
          int num = 1;
          return count.GetValueOrDefault() > num & count.HasValue ? string.Format(Text.DB["PLT_CreatePanel_025", "{0} Füllungen ausgewählt"], (object) this._SelectedPanels?.Count) : Text.DB["PLT_CreatePanel_009", "Füllung selektieren"];
        }
        int? count1 = this._SelectedSurfaces?.Count;
        int num1 = 1;
        if (count1.GetValueOrDefault() == num1 & count1.HasValue)
          return Text.DB["PLT_CreatePanel_010", "1 Fläche ausgewählt"];
        int? count2 = this._SelectedSurfaces?.Count;
        int num2 = 1;
        return count2.GetValueOrDefault() > num2 & count2.HasValue ? string.Format(Text.DB["PLT_CreatePanel_026", "{0} Flächen ausgewählt"], (object) this._SelectedSurfaces?.Count) : Text.DB["PLT_CreatePanel_011", "Fläche selektieren"];
      }
    }

    private Millimeter _MaxFaceCurvature = new Millimeter(0.1);

    public System.Windows.Input.ICommand CmdSelectEntities
    {
      get
      {
        // Created lazily on first read and always executable; it only calls StartSelection.
        if (this._CmdSelectEntities == null)
          this._CmdSelectEntities = new RelayCommand((Action<object>) ((param) => this.StartSelection()), (Predicate<object>) ((param) => true));
        return this._CmdSelectEntities;
      }
    }

    public System.Windows.Input.ICommand CmdRemovePanels
    {
      get
      {
        // Enabled only while the current mode's selection is non-empty, and runs ClearSelection.
        if (this._CmdRemovePanels == null)
          this._CmdRemovePanels = new RelayCommand((Action<object>) ((param) => this.ClearSelection()), (Predicate<object>) ((param) => this.IsEditMode ? this._SelectedPanels.Count > 0 : this._SelectedSurfaces.Count > 0));
        return this._CmdRemovePanels;
      }
    }

    public Millimeter MaxFaceCurvature
    {
      get => this._MaxFaceCurvature;
      set
      {
        if (this._MaxFaceCurvature == value)
          return;
        this._MaxFaceCurvature = value;
        this.NotifyPropertyChanged(nameof (MaxFaceCurvature));
      }
    }

    /// <summary>
    /// The base only refreshes SelectionText; an override can begin the actual picking.
    /// </summary>
    protected virtual void StartSelection() => this.NotifyPropertyChanged("SelectionText");

    /// <summary>
    /// Rebuilds the neighbour set from scratch: for each selected surface, or each selected panel's
    /// Surface in edit mode, it asks the framework for neighbouring axes and maps each axis Id to a
    /// bar, skipping null results. An empty set makes CanApply skip the thickness check.
    /// </summary>
    private void InitNeighbourBars()
    {
      this._NeighbourBars.Clear();
      IEnumerable<ISurface> surfaces;
      if (!this.IsEditMode)
      {
        surfaces = (IEnumerable<ISurface>) this._SelectedSurfaces;
      }
      else
      {
        surfaces = ((IEnumerable<IPanel>) this._SelectedPanels).Select<IPanel, ISurface>((Func<IPanel, ISurface>) ((p) => p.Surface));
      }
      foreach (ISurface surface in surfaces)
      {
        ICollection<Axis> neighbours = this._WorkElement.Framework.GetNeighbours(surface, false);
        if (neighbours != null)
        {
          foreach (Axis axis in (IEnumerable<Axis>) neighbours)
          {
            IBar bar = this._WorkElement.GetBar(axis.Id);
            if (bar != null)
              this._NeighbourBars.Add(bar);
          }
        }
      }
    }

    /// <summary>
    /// Call after the selection changes so CanApply tests against bars next to the current
    /// selection.
    /// </summary>
    protected virtual void UpdateSelection() => this.InitNeighbourBars();

    /// <summary>
    /// Only the edit-mode panel list is emptied here; the surface list and the neighbour set are
    /// left as they are.
    /// </summary>
    protected virtual void ClearSelection()
    {
      if (this.IsEditMode)
        this._SelectedPanels.Clear();
      this.NotifyPropertyChanged("SelectionText");
    }

    /// <summary>
    /// Skips null or empty selections; panels are compared in list order because the first panel
    /// seeds the values the others are checked against.
    /// </summary>
    protected void UpdatePanelSelectionParamter()
    {
      if (!(this._SelectedPanels?.Count > 0))
        return;
      foreach (IPanel selectedPanel in (IEnumerable<IPanel>) this._SelectedPanels)
        this.ComparePanelPartDefinitions(selectedPanel);
      this.NotifyPropertyChanged("SelectionText");
      this.RefreshWindow();
    }

    protected virtual void UpdateSelectionGraphic()
    {
    }

    /// <summary>
    /// Adds the Different entry to both lists first so a null selection has an item to show. For
    /// each instance of the panel with a double-layer part, the first selected panel copies its six
    /// values in; any value that then differs sets a material to null or a thickness to Different.
    /// Example: first panel inner glass A and second B leave inner glass null, so the Different
    /// entry stays in GlassMaterials. The glass entry is removed only when both outer and inner
    /// glass are non-null.
    /// </summary>
    private void ComparePanelPartDefinitions(IPanel panel)
    {
      if (!this.GlassMaterials.Contains(CreatePanelVM._DifferentMaterial))
        this.GlassMaterials.Add(CreatePanelVM._DifferentMaterial);
      if (!this.InsulationLayers.Contains(CreatePanelVM._DifferentMaterial))
        this.InsulationLayers.Add(CreatePanelVM._DifferentMaterial);
      foreach (IInstance instance in panel.Instances)
      {
        if (instance.Definition is DoubleLayerDummyPanelPartDefinition partDefinition)
        {
          if (this._SelectedPanels.First<IPanel>().Equals((object) panel))
          {
            this.SelectedInnerGlassMaterial = partDefinition.InnerMaterial;
            this.SelectedInsulationLayer = partDefinition.InsulationMaterial;
            this.SelectedOuterGlassMaterial = partDefinition.OuterMaterial;
            this.OuterGlassThickness = partDefinition.OuterThickness;
            this.InsulationLayerThickness = partDefinition.InsulationThickness;
            this.InnerGlassThickness = partDefinition.InnerThickness;
          }
          if (partDefinition.InnerMaterial != this.SelectedInnerGlassMaterial)
            this.SelectedInnerGlassMaterial = (Material) null;
          if (partDefinition.InsulationMaterial != this.SelectedInsulationLayer)
            this.SelectedInsulationLayer = (Material) null;
          if (partDefinition.OuterMaterial != this.SelectedOuterGlassMaterial)
            this.SelectedOuterGlassMaterial = (Material) null;
          if (partDefinition.OuterThickness != this.OuterGlassThickness)
            this.OuterGlassThickness = Millimeter.Different;
          if (partDefinition.InsulationThickness != this.InsulationLayerThickness)
            this.InsulationLayerThickness = Millimeter.Different;
          if (partDefinition.InnerThickness != this.InnerGlassThickness)
            this.InnerGlassThickness = Millimeter.Different;
        }
      }
      if (this.GlassMaterials.Contains(CreatePanelVM._DifferentMaterial) && this.SelectedOuterGlassMaterial != (Material) null && this.SelectedInnerGlassMaterial != (Material) null)
        this.GlassMaterials.Remove(CreatePanelVM._DifferentMaterial);
      if (!this.InsulationLayers.Contains(CreatePanelVM._DifferentMaterial) || !(this.SelectedInsulationLayer != (Material) null))
        return;
      this.InsulationLayers.Remove(CreatePanelVM._DifferentMaterial);
    }

    /// <summary>
    /// Checks run in order and the first failure sets the message: validation errors, missing
    /// element, empty selection for the current mode, then thickness.
    /// </summary>
    protected override bool CanApply(out string errorMessage)
    {
      errorMessage = "";
      if (this.HasValidationErrors)
      {
        errorMessage = Text.DB["PLT_CreatePanel_027", "Einige Parameter sind ungültig."];
        return false;
      }
      if (this._WorkElement == null)
      {
        errorMessage = Text.DB["PLT_CreatePanel_028", "Element ist nicht initialisiert."];
        return false;
      }
      if (this.IsEditMode)
      {
        if (this._SelectedPanels.Count == 0)
        {
          errorMessage = Text.DB["PLT_CreatePanel_029", "Kein Paneel selektiert."];
          return false;
        }
      }
      else if (this._SelectedSurfaces.Count == 0)
      {
        errorMessage = Text.DB["PLT_CreatePanel_030", "Keine Fläche selektiert."];
        return false;
      }
      // With no neighbouring bars there is nothing to fit, so the check passes.
      if (this._NeighbourBars.Count <= 0)
        return true;
      // Passes as soon as any bar's inclusive range holds PanelThickness. Example: 30 mm fails a
      // 20–28 mm bar but passes a 24–32 mm bar, so the whole check passes.
      foreach (IBar neighbourBar in (IEnumerable<IBar>) this._NeighbourBars)
      {
        if (this.PanelThickness >= neighbourBar.Definition.PanelThicknessMin && this.PanelThickness <= neighbourBar.Definition.PanelThicknessMax)
          return true;
      }
      errorMessage = Text.DB["PLT_CreatePanel_031", "Bei einer der Füllungen passt die Gesamtdicke zu keinem der benachbarten Stäbe."];
      return false;
    }

    /// <summary>
    /// Model changes happen between BeginUpdate and EndUpdate; progress counts one step per panel
    /// or surface, then the selection is cleared and the progress bar hidden.
    /// </summary>
    protected override bool OnApply()
    {
      this._WorkElement.BeginUpdate();
      this.CurrentProgress = 0;
      this.TargetProgress = this.IsEditMode ? this._SelectedPanels?.Count ?? 0 : this._SelectedSurfaces.Count;
      this.ProgressBarVisibility = Visibility.Visible;
      this.NotifyPropertyChanged("CurrentProgress");
      this.NotifyPropertyChanged("TargetProgress");
      if (this.IsEditMode)
      {
        if (this._SelectedPanels != null)
        {
          foreach (IPanel selectedPanel in (IEnumerable<IPanel>) this._SelectedPanels)
          {
            // A null definition from UpdateDefinition leaves the panel unchanged, but progress
            // still advances for it.
            IPanelDefinition definition = this.UpdateDefinition(selectedPanel.Definition);
            if (definition != null)
              this._WorkElement.UpdatePanel(selectedPanel, definition);
            ++this.CurrentProgress;
            this.NotifyPropertyChanged("CurrentProgress");
            this.UpdateProgressBar();
          }
        }
      }
      else
      {
        // One definition is built from the dialog values, layers ordered outer, insulation, inner,
        // and the same instance is passed to every AddPanel call.
        PanelDefinition panelDefinition = PanelDefinition.Create((IList<PanelDefinitionLayer>) new List<PanelDefinitionLayer>()
        {
          new PanelDefinitionLayer(this.SelectedOuterGlassMaterial, this.OuterGlassThickness),
          new PanelDefinitionLayer(this.SelectedInsulationLayer, this.InsulationLayerThickness),
          new PanelDefinitionLayer(this.SelectedInnerGlassMaterial, this.InnerGlassThickness)
        }, this._WorkElement.FrameFaceSide);
        foreach (ISurface selectedSurface in (IEnumerable<ISurface>) this._SelectedSurfaces)
        {
          this._WorkElement.AddPanel(selectedSurface, (IPanelDefinition) panelDefinition);
          ++this.CurrentProgress;
          this.NotifyPropertyChanged("CurrentProgress");
          this.UpdateProgressBar();
        }
      }
      this._WorkElement.EndUpdate();
      this.ClearSelection();
      this.ProgressBarVisibility = Visibility.Collapsed;
      return true;
    }

    protected virtual void UpdateProgressBar()
    {
    }

    /// <summary>
    /// Returns null unless the definition has exactly one part of type
    /// DoubleLayerDummyPanelPartDefinition. Each layer takes the dialog value unless it is a marker
    /// (Multi or null for materials, Different for thicknesses), in which case the panel keeps its
    /// own value. Example: panels with inner 6 and 8 mm show Different; changing only the outer
    /// glass keeps 6 and 8 respectively. Layers keep the create path's outer, insulation, inner
    /// order.
    /// </summary>
    private IPanelDefinition UpdateDefinition(IPanelDefinition definition)
    {
      if (definition != null)
      {
        if (definition.Parts?.Count == 1)
        {
          List<IPanelPartDefinition> parts2 = definition.Parts;
          if ((parts2 != null ? parts2.First<IPanelPartDefinition>() : (IPanelPartDefinition) null) is DoubleLayerDummyPanelPartDefinition partDefinition)
          {
            Material key = this.SelectedOuterGlassMaterial == Materials.Multi || this.SelectedOuterGlassMaterial == (Material) null ? partDefinition.OuterMaterial : this.SelectedOuterGlassMaterial;
            Millimeter thickness1 = this.OuterGlassThickness == Millimeter.Different ? partDefinition.OuterThickness : this.OuterGlassThickness;
            Material key1 = this.SelectedInsulationLayer == Materials.Multi || this.SelectedInsulationLayer == (Material) null ? partDefinition.InsulationMaterial : this.SelectedInsulationLayer;
            Millimeter thickness2 = this.InsulationLayerThickness == Millimeter.Different ? partDefinition.InsulationThickness : this.InsulationLayerThickness;
            Material key2 = this.SelectedInnerGlassMaterial == Materials.Multi || this.SelectedInnerGlassMaterial == (Material) null ? partDefinition.InnerMaterial : this.SelectedInnerGlassMaterial;
            Millimeter thickness3 = this.InnerGlassThickness == Millimeter.Different ? partDefinition.InnerThickness : this.InnerGlassThickness;
            return (IPanelDefinition) PanelDefinition.Create((IList<PanelDefinitionLayer>) new List<PanelDefinitionLayer>()
            {
              new PanelDefinitionLayer(key, thickness1),
              new PanelDefinitionLayer(key1, thickness2),
              new PanelDefinitionLayer(key2, thickness3)
            }, this._WorkElement.FrameFaceSide);
          }
        }
      }
      return (IPanelDefinition) null;
    }

    /// <summary>
    /// Values match the four items in PanelVariants.
    /// </summary>
    public enum PanelVariant
    {
      Variant1,
      Variant2,
      Variant3,
      Variant4,
    }

    /// <summary>
    /// Holds the six values GetCommonDefinitionParams collects; each may be Materials.Multi or
    /// Millimeter.Different where panels disagree.
    /// </summary>
    private class DoubleLayerPanelDefinitionParams
    {
      internal Material InnerMaterial;
      internal Material InsulationMaterial;
      internal Material OuterMaterial;
      internal Millimeter InnerThickness;
      internal Millimeter OuterThickness;
      internal Millimeter InsulationThickness;
    }
  }
}
