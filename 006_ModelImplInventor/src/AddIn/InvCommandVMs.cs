using System.Collections.Generic;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Topology;
using PRIBEREN.Model;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.CommandVMs.Bars;
using PRIBEREN.ViewModels.CommandVMs.EditChooser;
using PRIBEREN.ViewModels.CommandVMs.Elements;
using PRIBEREN.ViewModels.CommandVMs.LogiKal;
using PRIBEREN.ViewModels.CommandVMs.BarEdit;
using PRIBEREN.ViewModels.CommandVMs.SplitBar;
using Model.Impl.Inventor.Bar.WorkTools;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Views.CommandViews;
using PRIBEREN.Views.Extensions;
using Axis = PRIBEREN.Model.Axis;

namespace Model.Impl.Inventor.AddIn
{
    /// <summary>
    /// Picking in the host: the user picks occurrences one after another until they end the
    /// picking, and each pick is found among the model's instances.
    /// </summary>
    static class InvPicking
    {
        internal static IEnumerable<ComponentOccurrence> PickOccurrences(InvAddinApplication app, string prompt)
        {
            while (app.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kAssemblyOccurrenceFilter, prompt) is ComponentOccurrence picked)
                yield return (picked as ComponentOccurrenceProxy)?.NativeObject ?? picked;
        }

        /// <summary>The bars, panels and fasteners of the element whose occurrences were picked.</summary>
        internal static List<ContextDependentInstance> PickInstances(InvAddinApplication app, IElementRef element, string prompt)
        {
            var instances = element == null ? new List<ContextDependentInstance>()
                : ModelRequester.GetBars(element).Cast<ContextDependentInstance>()
                    .Concat(ModelRequester.GetPanels(element)).Concat(ModelRequester.GetFasteners(element)).ToList();
            return PickOccurrences(app, prompt)
                .Select(occ => instances.FirstOrDefault(i => i.Reference.PlatformObject.Occurrence() == occ))
                .Where(i => i != null).Distinct().ToList();
        }

        /// <summary>The elements of the facade whose occurrences were picked.</summary>
        internal static List<IElementRef> PickElements(InvAddinApplication app, IElementRef element, string prompt)
        {
            var elements = (element?.Source as IFacade)?.Elements.ToList() ?? new List<IElementRef>();
            return PickOccurrences(app, prompt)
                .Select(occ => elements.FirstOrDefault(e => e.PlatformObject.Occurrence() == occ))
                .Where(e => e != null).Distinct().ToList();
        }

        /// <summary>The faces the user picks, one after another until they end the picking.</summary>
        internal static IEnumerable<FaceProxy> PickFaces(InvAddinApplication app, string prompt)
        {
            while (app.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kPartFaceFilter, prompt) is FaceProxy picked)
                yield return picked;
        }

        /// <summary>The picked faces as the model's surfaces: one per face, or one of all faces when combined.</summary>
        internal static List<IPlanarSurface> PickSurfaces(InvAddinApplication app, string prompt, bool combined = false)
        {
            var faces = PickFaces(app, prompt).ToList();
            if (combined)
                return faces.Count == 0 ? new List<IPlanarSurface>() : new List<IPlanarSurface> { SurfaceInv.Create(faces) };
            return faces.Select(face => (IPlanarSurface)SurfaceInv.Create(face)).Where(s => s != null).ToList();
        }

        /// <summary>
        /// The framework edges picked in the host as the model's axes, made by the element's
        /// framework as it makes its own.
        /// </summary>
        internal static List<Axis> PickAxes(InvAddinApplication app, IElementRef element, string prompt)
        {
            var axes = new List<Axis>();
            while (app.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kPartEdgeFilter, prompt) is EdgeProxy edge)
            {
                if (element?.Source.Framework is ElementFrameworkImpl framework && AxisFactory.Create(framework, edge, true, true) is Axis axis)
                    axes.Add(axis);
            }
            return axes;
        }

        /// <summary>The panels of the element whose occurrences were picked.</summary>
        internal static List<IPanel> PickPanels(InvAddinApplication app, IElementRef element, string prompt)
            => PickInstances(app, element, prompt).Select(i => i.Reference).OfType<IPanel>().ToList();
    }

    /// <summary>
    /// What the element connecting windows do in the host: the temporary restriction marks of an
    /// element are dropped while it is turned and its restriction laid on again after (the surface
    /// it occupies stays, as the turning reads it); the preview of the second axis is a
    /// construction work axis in the facade.
    /// </summary>
    sealed class InvConnectSupport
    {
        IReadOnlyCollection<IPlanarSurface> _Restricted;
        WorkAxis _Preview;

        internal void RemoveRestrictedFaces(IElementRef elementRef)
        {
            var framework = elementRef?.Source.Framework;
            _Restricted = framework != null && framework.IsRestricted ? framework.GetOccupiedSurface()?.PlanarSurfaces.Select(s => s.Item1).ToList() : null;
            framework?.ClearRestriction(true);
        }

        internal void AddRestrictedFaces(IElementRef elementRef)
        {
            if (_Restricted != null)
                elementRef.Source.Framework.SetRestriction(_Restricted, true);
            _Restricted = null;
        }

        /// <summary>Null removes the preview.</summary>
        internal void CreatePreview(IFacadeRef facade, Axis axis)
        {
            _Preview?.Delete();
            _Preview = null;
            if (axis != null && ComponentHelper.NativeDefinition(facade.Source) is AssemblyComponentDefinition definition)
                _Preview = definition.WorkAxes.AddFixed(GeometryFactory.Create(axis.Start), GeometryFactory.Create(axis.Direction), true);
        }
    }

    /// <summary>The element, the faces it goes on and the first edge there are picked in the host, one after another.</summary>
    class InvConnectElementVM : ConnectElementVM
    {
        readonly InvConnectSupport _Support = new InvConnectSupport();
        readonly InvAddinApplication _App;

        internal InvConnectElementVM(InvAddinApplication app, IFacadeRef facade) : base(facade) => _App = app;

        protected override void RemoveRestrictedFaces(IElementRef elementRef) => _Support.RemoveRestrictedFaces(elementRef);
        protected override void AddRestrictedFaces(IElementRef elementRef) => _Support.AddRestrictedFaces(elementRef);
        protected override void CreatePreview(Axis axis) => _Support.CreatePreview(Facade, axis);

        protected override void StartElementSelection()
        {
            var element = InvPicking.PickElements(_App, Facade, Text.DB["PLT_LogiElementConnect_002", "Kein Basiselement verfügbar"]).FirstOrDefault();
            if (element != null)
                SelectedElement = element;
        }

        protected override void StartSurfaceSelection(IReadOnlyCollection<IPlanarSurface> preselection = null)
        {
            base.StartSurfaceSelection(preselection);
            var surfaces = InvPicking.PickSurfaces(_App, Text.DB["PLT_LogiElementConnect_001", "Fläche nicht selektiert"]);
            if (surfaces.Count > 0)
                UpdateSelectedSurfaces(surfaces);
        }

        protected override void StartAxisSelection()
        {
            base.StartAxisSelection();
            var axes = InvPicking.PickAxes(_App, Facade, Text.DB["PLT_CreateElement_015", "1. Kante wählen"]);
            if (axes.Count > 0)
                UpdateSelectedAxis(axes);
        }
    }

    /// <summary>The element, the faces it goes on and the first edge there are picked in the host, one after another.</summary>
    class InvLogiElementConnectVM : LogiElementConnectVM
    {
        readonly InvConnectSupport _Support = new InvConnectSupport();
        readonly InvAddinApplication _App;

        internal InvLogiElementConnectVM(InvAddinApplication app, IFacadeRef facade) : base(facade) => _App = app;

        protected override void RemoveRestrictedFaces(IElementRef elementRef) => _Support.RemoveRestrictedFaces(elementRef);
        protected override void AddRestrictedFaces(IElementRef elementRef) => _Support.AddRestrictedFaces(elementRef);
        protected override void CreatePreview(Axis axis) => _Support.CreatePreview(Facade, axis);

        protected override void StartElementSelection()
        {
            var element = InvPicking.PickElements(_App, Facade, Text.DB["PLT_LogiElementConnect_002", "Kein Basiselement verfügbar"]).FirstOrDefault();
            if (element != null)
                SelectedElement = element;
        }

        protected override void StartSurfaceSelection(IReadOnlyCollection<IPlanarSurface> preselection = null)
        {
            base.StartSurfaceSelection(preselection);
            var surfaces = InvPicking.PickSurfaces(_App, Text.DB["PLT_LogiElementConnect_001", "Fläche nicht selektiert"]);
            if (surfaces.Count > 0)
                UpdateSelectedSurfaces(surfaces);
        }

        protected override void StartAxisSelection()
        {
            base.StartAxisSelection();
            var axes = InvPicking.PickAxes(_App, Facade, Text.DB["PLT_CreateElement_015", "1. Kante wählen"]);
            if (axes.Count > 0)
                UpdateSelectedAxis(axes);
        }
    }

    /// <summary>The element to replace is picked in the host.</summary>
    class InvReplaceWithElementCopyVM : ReplaceWithElementCopyVM
    {
        readonly InvAddinApplication _App;

        internal InvReplaceWithElementCopyVM(InvAddinApplication app, IFacadeRef facade) : base(facade) => _App = app;

        protected override void StartSelection()
        {
            SelectedElementRef = InvPicking.PickElements(_App, Facade, Text.DB["PLT_ReplaceDefinitionByCopy_001", "Keine Element-Referenz ausgewählt."]).FirstOrDefault() ?? SelectedElementRef;
            ElementName = SelectedElementRef?.DisplayName ?? string.Empty;
        }

        protected override void ClearSelection()
        {
            SelectedElementRef = null;
            base.ClearSelection();
        }
    }

    /// <summary>Parts and elements for the export are picked in the host; a pick ends the picking.</summary>
    class InvLogiExportVM : LogiExportVM
    {
        readonly InvAddinApplication _App;

        internal InvLogiExportVM(InvAddinApplication app, IElementRef elevation) : base(app.LogiKal, elevation) => _App = app;

        protected override bool Authenticate(IPriviTia logiApi, PRIBEREN.Model.Theme theme) => logiApi != null && (logiApi.IsLoggedIn || logiApi.LogIn());

        protected override void StartInstanceSelection()
        {
            SelectedInstances = InvPicking.PickInstances(_App, Elevation, Text.DB["PLT_LogikalExport_026", "Teile auswählen"]);
            NotifyPropertyChanged(nameof(InstancesText));
        }

        protected override void ClearInstanceSelection()
        {
            SelectedInstances = new List<ContextDependentInstance>();
            NotifyPropertyChanged(nameof(InstancesText));
        }

        protected override void StartElementSelection()
        {
            SelectedElements = InvPicking.PickElements(_App, Elevation, Text.DB["PLT_LogikalExport_027", "Elemente auswählen"]);
            NotifyPropertyChanged(nameof(ElementsText));
        }

        protected override void ClearElementSelection()
        {
            SelectedElements = new List<IElementRef>();
            NotifyPropertyChanged(nameof(ElementsText));
        }

        // Picking ends with the user's last pick, so no picking is left running to stop.
        protected override void StopInstanceSelection() { }
        protected override void StopElementSelection() { }
        protected override void StopSelection() { }
    }

    /// <summary>Bars along axes; the sub-dialogs of the definition choice open as windows of their own.</summary>
    class InvCreateBarVM : CreateBarVM
    {
        internal InvCreateBarVM(InvAddinApplication app, IElementRef workElement) : base(app, workElement, PRIBEREN.Model.Theme.Light) { }

        public override void ClearSelection() => SelectedAxes.Clear();

        /// <summary>The program has no window for choosing a library folder, so the folder stays.</summary>
        public override bool CallFolderSelectionCommand(CommandVM vm) => false;

        public override bool CallSealingGapsCommand(CommandVM vm) => new SealingGapsView().ShowWindow(vm, WindowHandle) > 0;

        public override bool Authenticate(IPriviTia logi, PRIBEREN.Model.Theme theme) => logi != null && (logi.IsLoggedIn || logi.LogIn());
    }

    /// <summary>Offers the edits for the objects the user picks; each edit opens its command.</summary>
    class InvEditChooserVM : EditChooserVM
    {
        readonly InvAddinApplication _App;

        internal InvEditChooserVM(InvAddinApplication app, IElementRef element)
            : base(InvPicking.PickInstances(app, element, Text.DB["PLT_EditChooser_006", "Objekte auswählen"]), true) => _App = app;

        /// <summary>The chooser changes nothing itself; its buttons run the edits.</summary>
        protected override bool OnApply() => true;

        void Run(string command)
        {
            CompleteAction?.Invoke(0);
            _App.GetCommandByName(command)?.Show();
        }

        // Bars, norm bars, fasteners and parametric profiles have no edit window in the program;
        // their commands are not registered, so these buttons only close the chooser.
        protected override void EditBar() => Run("EditBar");
        protected override void EditPanel() => Run("EditPanel");
        protected override void EditNormBar() => Run("EditNormBar");
        protected override void EditFastener() => Run("EditFastener");
        protected override void EditParametricProfile() => Run("EditParametricProfile");
        protected override void EditLogiElem() => Run("LogiElementUpdate");
    }

    /// <summary>
    /// Splits bars at, or cuts them with, a work plane picked in the host; the plane carries the
    /// id of the split source or cut plane.
    /// </summary>
    class InvSplitBarVM : SplitBarVM
    {
        readonly InvAddinApplication _App;
        WorkPlane _WorkPlane;

        internal InvSplitBarVM(InvAddinApplication app, IElementRef element, Feature feature) : base(element, feature) => _App = app;

        IEnumerable<WorkPlane> ElementPlanes => (ComponentHelper.NativeDefinition(_WorkElement.Source)?.WorkPlanes).OfType<WorkPlane>();

        List<PRIBEREN.Model.IBar> PickBars() => InvPicking.PickInstances(_App, _WorkElement, Text.DB["PLT_SplitBar_012", "Stäbe auswählen"])
            .Select(i => i.Reference).OfType<PRIBEREN.Model.IBar>().ToList();

        protected override void StartBarSelection()
        {
            var bar = PickBars().FirstOrDefault();
            if (bar != null)
                Bar0 = bar;
        }

        protected override void StartBarsSelection() => PickBars().ForEach(Add);

        protected override void StartFaceAndPlaneSelection()
        {
            if (_App.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kWorkPlaneFilter, Text.DB["PLT_SplitBar_002", "Trennebene auswählen"]) is WorkPlane plane)
            {
                _WorkPlane = plane;
                SplitPlane = GeometryFactory.Create(plane);
            }
        }

        // Picking ends with the user's last pick, so no picking is left running to stop.
        protected override void StopSelection() { }

        protected override void UpdateSplitTool()
        {
            if (SplitPlane == null || _WorkPlane == null)
                return;
            if (_CurrentFeature == Feature.Split)
                SplitSource = InvSplitTool.Create(_WorkPlane);
            else
                _CutPlaneTool = InvCutPlaneTool.Create(_WorkPlane);
        }

        /// <summary>The bars can be split once a plane and a bar are chosen.</summary>
        protected override void CreateOrUpdateSplitPreview() => ReportSplit(SplitPlane != null && Bars.Count > 0);
        protected override void UpdateSplitGraphics() => CreateOrUpdateSplitPreview();
        protected override void RemoveSplitPreview(BarEditData bar) => CreateOrUpdateSplitPreview();
        protected override void OnStartOrEndChanged() => CreateOrUpdateSplitPreview();

        /// <summary>The cut planes of the element: its work planes that carry a cut plane id.</summary>
        protected override IList<CutPlaneID> GetAllCutPlaneIds()
            => ElementPlanes.Select(plane => InvCutPlaneTool.GetId(plane)).Where(id => id != null).ToList();

        /// <summary>The work planes that already split or cut the first bar.</summary>
        IEnumerable<WorkPlane> UsedPlanes()
        {
            if (_CurrentFeature == Feature.Split)
                return ElementPlanes.Where(plane => _SplitsOfFirstBar?.Any(split => split.SourceId.Equals(InvSplitTool.GetId(plane))) == true);
            return ElementPlanes.Where(plane => _BarCutPlanesOfFirstBar.Any(id => id.Equals(InvCutPlaneTool.GetId(plane))));
        }

        /// <summary>A first bar already split or cut by one plane takes that plane as the tool.</summary>
        protected override void CheckBar0WithEditTool()
        {
            var used = UsedPlanes().ToList();
            if (used.Count == 1 && SplitPlane == null)
            {
                _WorkPlane = used[0];
                SplitPlane = GeometryFactory.Create(_WorkPlane);
            }
        }

        /// <summary>The planes in use are shown in the host.</summary>
        protected override void HighlightUsedEditTools()
        {
            foreach (var plane in UsedPlanes())
                plane.Visible = true;
        }

        protected override string GetSelectionTextPlane() => _WorkPlane?.Name ?? Text.DB["PLT_SplitBar_002", "Trennebene auswählen"];

        /// <summary>The picked plane is read again from the host, where it may have moved.</summary>
        protected override void ReloadPlaneAtClicktPoint()
        {
            if (_WorkPlane != null)
                SplitPlane = GeometryFactory.Create(_WorkPlane);
        }
    }

    /// <summary>
    /// The parts of the element that the export sends: all of them, or those the host shows; bar
    /// segments ask the model requester, panels and single fasteners their occurrence.
    /// </summary>
    class InvERPlusExportVM : ERPlusExportVM
    {
        readonly ModelRequester _Requester;

        internal InvERPlusExportVM(InvAddinApplication app, IElementRef elevation, ModelRequester requester)
            : base(app.ERPSystem, elevation, requester, app.ItemNumbersManager)
        {
            _Requester = requester;
            RefreshComponents(SelectionMode);
        }

        protected override void RefreshComponents(SelectionModeERP selectionMode)
        {
            var all = selectionMode == SelectionModeERP.All;
            Components.Clear();
            if (selectionMode == SelectionModeERP.None)
                return;
            foreach (var bar in Bars)
                foreach (var segment in bar.Reference.Segments().Where(s => all || _Requester.IsVisible(s, bar.Context)))
                    Components.Add(segment);
            foreach (var item in Panels.Cast<ContextDependentInstance>().Concat(Fasteners)
                .Where(i => i.Reference is IPart && (all || i.Context.GetNativeObjectOrProxy(i.Reference)?.Visible == true)))
                Components.Add((IPart)item.Reference);
        }
    }

    class InvCreateManufacturingDrawingVM : CreateManufacturingDrawingVM
    {
        internal InvCreateManufacturingDrawingVM(InvAddinApplication app, IElementRef elementRef, ModelRequester requester)
            : base(elementRef, InstanceHelper.PlatformFactory, requester, app.Settings.DataFolder) { }
    }

    /// <summary>Updates the drawing open in the host.</summary>
    class InvDwgUpdateVM : DwgUpdateVM
    {
        internal InvDwgUpdateVM(InvAddinApplication app, IElementRef elementRef, ModelRequester requester)
            : base(new ManufacturingDrawing(app.InventorApplication.ActiveDocument, app, null), elementRef, requester, null) { }
    }

    /// <summary>
    /// Panels on faces picked in the host, or, in edit mode, the picked panels changed; the
    /// database of panel definitions opens as a window of its own.
    /// </summary>
    class InvCreatePanelVM : PRIBEREN.ViewModels.CommandVMs.Panels.CreatePanelVM
    {
        readonly InvAddinApplication _App;

        internal InvCreatePanelVM(InvAddinApplication app, IElementRef element, ICollection<IPanel> selectedPanels, bool isEditMode)
            : base(element, app.CurrentMaterialLib, app.CurrentPanelDefinitionLib, app.Settings.PanelDefinitionLibPath, selectedPanels, isEditMode, app.ERPSystem)
        {
            _App = app;
            var imperial = ComponentHelper.IsImperial(ComponentHelper.CurrentUnitsType);
            DefaultThicknesses = imperial ? DefaultThicknessesImperial : DefaultThicknessesMetric;
            DefaultTrims = imperial ? DefaultTrimsImperial : DefaultTrimsMetric;
            if (IsEditMode)
                UpdatePanelSelectionParamter();
        }

        /// <summary>The view model of the database window last opened.</summary>
        internal CommandVM DatabaseVM { get; private set; }

        protected override void OpenDatabase(CommandVM databaseVM)
        {
            DatabaseVM = databaseVM;
            ShowDatabase(databaseVM, WindowHandle);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void ShowDatabase(CommandVM databaseVM, System.IntPtr parent)
            => new PRIBEREN.Views.CommandViews.Panels.PanelDefinitionDatabaseView().ShowWindow(databaseVM, parent);

        protected override void StartSelection_Surface()
        {
            var surfaces = InvPicking.PickSurfaces(_App, Text.DB["PLT_CreatePanel_011", "Fläche selektieren"],
                SelectedMode == PRIBEREN.ViewModels.CommandVMs.Interaction.SurfaceSelectionMode.CombinedNeighbors);
            _SelectedSurfaces = SelectedMode == PRIBEREN.ViewModels.CommandVMs.Interaction.SurfaceSelectionMode.Single ? surfaces.Take(1).ToList() : surfaces;
            UpdateSelection_Surface();
        }

        protected override void ClearSelection_Surface()
        {
            _SelectedSurfaces = new List<IPlanarSurface>();
            base.ClearSelection_Surface();
        }

        protected override void StartSelection_Instance(ICollection<IPanel> preselection = null)
        {
            foreach (var panel in InvPicking.PickPanels(_App, _WorkElement, Text.DB["PLT_CreatePanel_009", "Füllung selektieren"]))
                _SelectedPanels.Add(panel);
            UpdatePanelSelectionParamter();
        }

        protected override void ClearSelection_Instance()
        {
            _SelectedPanels.Clear();
            UpdatePanelSelectionParamter();
        }

        /// <summary>A panel picked in the host lends its definition to the window.</summary>
        protected override void ActivateClickMode()
        {
            var panel = InvPicking.PickPanels(_App, _WorkElement, Text.DB["PLT_CreatePanel_009", "Füllung selektieren"]).FirstOrDefault();
            if (panel != null)
                ApplyDefinitionToUI(panel.Definition);
            DeactivateClickMode();
        }
    }

    /// <summary>A panel picked in the host is moved to a face picked there.</summary>
    class InvChangePanelSurfaceVM : PRIBEREN.ViewModels.CommandVMs.Panels.ChangePanelSurfaceVM
    {
        readonly InvAddinApplication _App;

        internal InvChangePanelSurfaceVM(InvAddinApplication app, IElementRef element) : base(element) => _App = app;

        protected override void StartPanelSelection()
        {
            SelectedPanel = InvPicking.PickPanels(_App, _WorkElement, Text.DB["PLT_CreatePanel_009", "Füllung selektieren"]).FirstOrDefault() ?? SelectedPanel;
            UpdateSelection();
        }

        protected override void StartSurfaceSelection()
        {
            SelectedSurface = InvPicking.PickSurfaces(_App, Text.DB["PLT_CreatePanel_011", "Fläche selektieren"]).FirstOrDefault() ?? SelectedSurface;
            UpdateSelection();
        }

        protected override void ClearSurfaceSelection()
        {
            SelectedSurface = null;
            base.ClearSurfaceSelection();
        }
    }

    /// <summary>The panels to join are picked in the host.</summary>
    class InvConnectPanelsVM : PRIBEREN.ViewModels.CommandVMs.Panels.ConnectPanelsVM
    {
        readonly InvAddinApplication _App;

        internal InvConnectPanelsVM(InvAddinApplication app, IElementRef element) : base(element) => _App = app;

        protected override void StartSelection()
        {
            _SelectedPanels = InvPicking.PickPanels(_App, _WorkElement, Text.DB["PLT_CreatePanel_009", "Füllung selektieren"]);
            UpdateSelection();
        }
    }

    /// <summary>The panel sides are picked in the host as side faces of the panels' layer parts.</summary>
    class InvSetPanelInsetsVM : PRIBEREN.ViewModels.CommandVMs.Panels.SetPanelInsetsVM
    {
        readonly InvAddinApplication _App;

        internal InvSetPanelInsetsVM(InvAddinApplication app, IElementRef element) : base(element)
        {
            _App = app;
            DefaultTrims = ComponentHelper.IsImperial(ComponentHelper.CurrentUnitsType) ? DefaultTrimsImperial : DefaultTrimsMetric;
        }

        protected override void StartSelection()
        {
            var panels = WorkElement == null ? new List<IPanel>() : ModelRequester.GetPanels(WorkElement).Select(p => p.Reference).OfType<IPanel>().ToList();
            SelectedPanelFaces = InvPicking.PickFaces(_App, Text.DB["PLT_SetPanelInsets_003", "Füllungsseiten auswählen"])
                .Select(face => new PRIBEREN.ViewModels.CommandVMs.Panels.PanelFaceSelection
                {
                    Panel = panels.FirstOrDefault(p => p.GetInstances().Any(part => part.PlatformObject.Occurrence() == ((face.ContainingOccurrence as ComponentOccurrenceProxy)?.NativeObject ?? face.ContainingOccurrence))),
                    FaceId = ModelRequesterInv.GetPanelEdgeId(face),
                })
                .Where(selection => selection.Panel != null && selection.FaceId != null).ToList();
            UpdateSelection();
        }

        protected override void ClearSelection()
        {
            SelectedPanelFaces = new List<PRIBEREN.ViewModels.CommandVMs.Panels.PanelFaceSelection>();
            base.ClearSelection();
        }
    }
}
