using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using Model.Impl.Inventor.Topology;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.NetMath;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.CommandVMs.Bars;
using PRIBEREN.ViewModels.CommandVMs.EditChooser;
using PRIBEREN.ViewModels.CommandVMs.Elements;
using PRIBEREN.ViewModels.CommandVMs.LogiKal;
using PRIBEREN.ViewModels.CommandVMs.BarEdit;
using PRIBEREN.ViewModels.CommandVMs.SplitBar;
using PRIBEREN.ViewModels.CommandVMs.VisibilityFilter;
using Model.Impl.Inventor.Bar.WorkTools;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Views.CommandViews;
using PRIBEREN.Views.CommandViews.LogiKal;
using PRIBEREN.Views.Extensions;
using PRIBEREN.Model.Bar.WorkTools;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.CommandVMs.FastenerVM;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.CommandVMs.NormProfileVMs;
using PRIBEREN.ViewModels.CommandVMs.ParametricProfiles;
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

        /// <summary>What a window hands on to the command it runs: the next picking takes it in place of the user's picks.</summary>
        internal static List<ContextDependentInstance> HandedOn;

        /// <summary>The bars, panels and fasteners of the element whose occurrences were picked.</summary>
        internal static List<ContextDependentInstance> PickInstances(InvAddinApplication app, IElementRef element, string prompt)
        {
            var handedOn = HandedOn;
            HandedOn = null;
            if (handedOn != null)
                return handedOn;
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
        /// The framework edges the user picked, made into axes as the framework makes its axes, as
        /// the window's mode says: each into the long axis along it (LongEdge), into an axis of that
        /// edge alone (Edge), or all into one axis (AdjacentEdges); the axis gets its id when the
        /// element takes it. Without checkCollisions an edge under a bar gives its axis too.
        /// </summary>
        internal static List<Axis> PickAxes(InvAddinApplication app, IElementRef element, string prompt, AxisSelectionMode mode = AxisSelectionMode.LongEdge, bool checkCollisions = true)
        {
            var framework = element?.Source.Framework as ElementFrameworkImpl;
            var axes = new List<Axis>();
            var adjacent = new List<EdgeProxy>();
            while (app.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kPartEdgeFilter, prompt) is EdgeProxy edge)
            {
                if (mode == AxisSelectionMode.AdjacentEdges)
                {
                    adjacent.Add(edge);
                    continue;
                }
                var axis = framework != null && framework.CheckEdge(edge, checkCollisions) ? Topology.AxisFactory.Create(framework, edge, mode != AxisSelectionMode.Edge, checkCollisions) : null;
                if (axis != null)
                    axes.Add(axis);
            }
            if (Topology.AxisFactory.Create(framework, adjacent) is Axis joined)
                axes.Add(joined);
            return axes;
        }

        /// <summary>The points (vertices, work points) picked one after another, each a position with the element's axes.</summary>
        internal static List<Matrix3D> PickPositions(InvAddinApplication app, string prompt)
        {
            var positions = new List<Matrix3D>();
            while (InvGeometryEditor.PickPoint(app, prompt) is Point point)
                positions.Add(Position(point));
            return positions;
        }

        /// <summary>A position at the point with the element's axes.</summary>
        internal static Matrix3D Position(Point point) => new Matrix3D(GeometryFactory.Create(point), Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis);

        /// <summary>The bars of the element whose occurrences were picked.</summary>
        internal static List<ContextDependentInstance<IBar>> PickBars(InvAddinApplication app, IElementRef element, string prompt)
            => PickInstances(app, element, prompt).OfType<ContextDependentInstance<IBar>>().ToList();

        /// <summary>The panels of the element whose occurrences were picked.</summary>
        internal static List<IPanel> PickPanels(InvAddinApplication app, IElementRef element, string prompt)
            => PickInstances(app, element, prompt).Select(i => i.Reference).OfType<IPanel>().ToList();
    }

    /// <summary>
    /// What the element connecting windows do in the host: the temporary restriction marks of an
    /// element are dropped while it is turned and its restriction laid on again after (the surface
    /// it occupies stays, as the turning reads it); the preview of the second axis is a
    /// construction work axis in the facade; element, faces and first edge are picked in the host.
    /// </summary>
    sealed class InvConnectSupport
    {
        readonly InvAddinApplication _App;
        IReadOnlyCollection<IPlanarSurface> _Restricted;
        WorkAxis _Preview;

        internal InvConnectSupport(InvAddinApplication app) => _App = app;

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

        internal void PickElement(IFacadeRef facade, Action<IElementRef> select)
        {
            var element = InvPicking.PickElements(_App, facade, Text.DB["PLT_LogiElementConnect_005", "Element auswählen"]).FirstOrDefault();
            if (element != null)
                select(element);
        }

        /// <summary>The facade framework gets its axes along the picked faces' edges, as an element made on them gets its own.</summary>
        internal void PickSurfaces(IFacadeRef facade, Action<List<IPlanarSurface>> update)
        {
            var surfaces = InvPicking.PickSurfaces(_App, Text.DB["PLT_LogiElementConnect_006", "Fläche auswählen"]);
            foreach (SurfaceInv surface in surfaces)
                ((FacadeImpl)facade.Source).CreateAxes(facade.Source, surface.GetEdges());
            if (surfaces.Count > 0)
                update(surfaces);
        }

        internal void PickAxes(IFacadeRef facade, Action<List<Axis>> update)
        {
            var axes = InvPicking.PickAxes(_App, facade, Text.DB["PLT_CreateElement_015", "1. Kante wählen"], AxisSelectionMode.Edge, false);
            if (axes.Count > 0)
                update(axes);
        }
    }

    /// <summary>The element, the faces it goes on and the first edge there are picked in the host, one after another.</summary>
    class InvConnectElementVM : ConnectElementVM
    {
        readonly InvConnectSupport _Support;

        internal InvConnectElementVM(InvAddinApplication app, IFacadeRef facade) : base(facade) => _Support = new InvConnectSupport(app);

        protected override void RemoveRestrictedFaces(IElementRef elementRef) => _Support.RemoveRestrictedFaces(elementRef);
        protected override void AddRestrictedFaces(IElementRef elementRef) => _Support.AddRestrictedFaces(elementRef);
        protected override void CreatePreview(Axis axis) => _Support.CreatePreview(Facade, axis);
        protected override void StartElementSelection() => _Support.PickElement(Facade, element => SelectedElement = element);

        protected override void StartSurfaceSelection(IReadOnlyCollection<IPlanarSurface> preselection = null)
        {
            base.StartSurfaceSelection(preselection);
            _Support.PickSurfaces(Facade, UpdateSelectedSurfaces);
        }

        protected override void StartAxisSelection()
        {
            base.StartAxisSelection();
            _Support.PickAxes(Facade, UpdateSelectedAxis);
        }
    }

    /// <summary>The element, the faces it goes on and the first edge there are picked in the host, one after another.</summary>
    class InvLogiElementConnectVM : LogiElementConnectVM
    {
        readonly InvConnectSupport _Support;

        internal InvLogiElementConnectVM(InvAddinApplication app, IFacadeRef facade) : base(facade) => _Support = new InvConnectSupport(app);

        protected override void RemoveRestrictedFaces(IElementRef elementRef) => _Support.RemoveRestrictedFaces(elementRef);
        protected override void AddRestrictedFaces(IElementRef elementRef) => _Support.AddRestrictedFaces(elementRef);
        protected override void CreatePreview(Axis axis) => _Support.CreatePreview(Facade, axis);
        protected override void StartElementSelection() => _Support.PickElement(Facade, element => SelectedElement = element);

        protected override void StartSurfaceSelection(IReadOnlyCollection<IPlanarSurface> preselection = null)
        {
            base.StartSurfaceSelection(preselection);
            _Support.PickSurfaces(Facade, UpdateSelectedSurfaces);
        }

        protected override void StartAxisSelection()
        {
            base.StartAxisSelection();
            _Support.PickAxes(Facade, UpdateSelectedAxis);
        }
    }

    /// <summary>The element to replace is picked in the host.</summary>
    class InvReplaceWithElementCopyVM : ReplaceWithElementCopyVM
    {
        readonly InvAddinApplication _App;

        internal InvReplaceWithElementCopyVM(InvAddinApplication app, IFacadeRef facade) : base(facade) => _App = app;

        protected override void StartSelection()
        {
            SelectedElementRef = InvPicking.PickElements(_App, Facade, Text.DB["PLT_ReplaceDefinitionByCopy_003", "Element auswählen"]).FirstOrDefault() ?? SelectedElementRef;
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

        /// <summary>A part is visible when its occurrence (or proxy) in the element is; runs before this constructor's body.</summary>
        protected override bool IsVisible(IElementRef elementRef, IInstanceRef instanceRef) => elementRef.GetNativeObjectOrProxy(instanceRef)?.Visible ?? false;

        protected override bool ContainsInvisibleParts(IEnumerable<IElementRef> elements)
            => elements.Any(e => e.Source.Bars.Cast<IInstanceRef>().Concat(e.Source.Panels).Any(i => !IsVisible(e, i)));

        /// <summary>The warning window, unless the user asked not to see it again.</summary>
        protected override bool ConfirmInvisibleParts(string message)
        {
            if (!_App.Settings.ShowLogiKalExportWarning)
                return true;
            var warning = new LogiExportWarningVM(message);
            ShowWarning(warning, WindowHandle);
            if (warning.Confirmed && warning.DoNotShowAgain)
                _App.Settings.ShowLogiKalExportWarning = false;
            return warning.Confirmed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowWarning(CommandVM vm, System.IntPtr parent) => new LogiExportWarningDlg().ShowWindow(vm, parent);

        protected override void StartInstanceSelection()
        {
            SelectedInstances = InvPicking.PickInstances(_App, Elevation, Text.DB["PLT_LogikalExport_026", "Teile auswählen"]);
            Changed = true;
            NotifyPropertyChanged(nameof(InstancesText));
        }

        protected override void ClearInstanceSelection()
        {
            SelectedInstances = new List<ContextDependentInstance>();
            Changed = true;
            NotifyPropertyChanged(nameof(InstancesText));
        }

        protected override void StartElementSelection()
        {
            SelectedElements = InvPicking.PickElements(_App, Elevation, Text.DB["PLT_LogikalExport_027", "Elemente auswählen"]);
            Changed = true;
            NotifyPropertyChanged(nameof(ElementsText));
        }

        protected override void ClearElementSelection()
        {
            SelectedElements = new List<IElementRef>();
            Changed = true;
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
        readonly InvAddinApplication _App;

        internal InvCreateBarVM(InvAddinApplication app, IElementRef workElement) : base(app, workElement, PRIBEREN.Model.Theme.Light) => _App = app;

        /// <summary>The framework edges picked in the host are added to the axes.</summary>
        protected override void StartAxisSelection()
        {
            foreach (var axis in InvPicking.PickAxes(_App, _WorkElement, SelectionText))
                SelectedAxes.Add(axis);
        }

        public override void ClearSelection() => SelectedAxes.Clear();

        public override bool CallFolderSelectionCommand(CommandVM vm) => new LibraryFolderSelectionView().ShowWindow(vm, WindowHandle) > 0;

        public override bool CallSealingGapsCommand(CommandVM vm) => new SealingGapsView().ShowWindow(vm, WindowHandle) > 0;

        public override bool CallBarDefinitionCommand(PRIBEREN.Model.Libraries.BarDefLibrary library, PRIBEREN.Model.Definitions.IBarDefinition definition)
            => new PRIBEREN.Views.CommandViews.Bars.CreateBarDefinitionView().ShowWindow(new InvCreateBarDefinitionVM(library, definition), WindowHandle) > 0;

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

        /// <summary>The command opens on the objects picked for the chooser.</summary>
        void Run(string command)
        {
            CompleteAction?.Invoke(0);
            InvPicking.HandedOn = _SelectedObjects.ToList();
            try { _App.GetCommandByName(command)?.Show(); }
            finally { InvPicking.HandedOn = null; }
        }

        // Bars have no edit window in the program; EditBar is not registered, so its button only
        // closes the chooser.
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
                SplitSource = _WorkElement.Source.CreateSplitTool(_WorkPlane);
            else
                _CutPlaneTool = _WorkElement.Source.CreateCutPlaneTool(_WorkPlane);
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

        /// <summary>
        /// A cut plane cuts the cut classes to be cut on each changed bar and is taken off the bars
        /// that no longer have any; the window then shows all bars the plane cuts. A split goes as
        /// the base makes it.
        /// </summary>
        protected override bool OnApply()
        {
            if (_CurrentFeature == Feature.Split)
                return base.OnApply();
            _BarCutPlaneDeleter.Update(Bars);
            _WorkElement.BeginUpdate();
            if (_CutPlaneTool != null)
                foreach (var barData in Bars.Where(barData => barData.HasChanges()))
                    barData.Bar.SetCutPlane(_CutPlaneTool, barData.SplitCutClassData.Where(cutClass => cutClass.DoSplit)
                        .Select(cutClass => new BarCutPlaneData(cutClass.CutClassData, cutClass.Offset, barData.OnEndOrStart)).ToList());
            _Bar0Deleted = _BarCutPlaneDeleter.Delete();
            _WorkElement.EndUpdate();
            if (_Bar0Deleted)
                ClearSelection();
            else
                Reload();
            return true;
        }

        protected override PRIBEREN.NetMath.Plane CalcPlaneForBarCutPlane() => _CutPlaneTool.Geometry;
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

        /// <summary>The result window of the last export (its project, order, status and failing items).</summary>
        internal ERplusExportedDataVM ExportedData { get; private set; }

        /// <summary>
        /// Shows the result of the export; once the user has seen it the project list is fetched
        /// anew, so the next export starts a new order.
        /// </summary>
        protected override bool ExcecuteSendCommand(CommandVM vm, object contextParams)
        {
            ExportedData = (ERplusExportedDataVM)vm;
            ShowResult(vm, WindowHandle);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowResult(CommandVM vm, System.IntPtr parent) => new PRIBEREN.Views.CommandViews.ERPlus.ERplusExportedDataView().ShowWindow(vm, parent);
    }

    class InvCreateManufacturingDrawingVM : CreateManufacturingDrawingVM
    {
        internal InvCreateManufacturingDrawingVM(InvAddinApplication app, IElementRef elementRef, ModelRequester requester)
            : base(elementRef, InstanceHelper.PlatformFactory, requester, app.Settings.DataFolder) { }

        /// <summary>The template folder is chosen in the folder dialog.</summary>
        protected override string TryGetFolder(string currentFolder) => ChooseFolder(currentFolder);

        [MethodImpl(MethodImplOptions.NoInlining)]
        static string ChooseFolder(string currentFolder)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = currentFolder })
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
        }
    }

    /// <summary>Updates the drawing open in the host, for the element its sheets show.</summary>
    class InvDwgUpdateVM : DwgUpdateVM
    {
        /// <summary>None when the active document is no drawing of an element.</summary>
        internal static InvDwgUpdateVM Create(InvAddinApplication app, ModelRequester requester)
        {
            var drawing = new ManufacturingDrawing(app.InventorApplication.ActiveDocument, app, null);
            return drawing.Element == null ? null : new InvDwgUpdateVM(drawing, requester);
        }

        InvDwgUpdateVM(ManufacturingDrawing drawing, ModelRequester requester) : base(drawing, drawing.Element, requester, null) { }
    }

    /// <summary>
    /// The start screen on the host: new documents from the host's templates, opening and
    /// importing files, the host's open documents and its recent files. A document opened or
    /// made here becomes the active one and closes the start screen.
    /// </summary>
    class InvHomeScreenVM : HomeScreenVM
    {
        readonly Application _Inventor;

        internal InvHomeScreenVM(InvAddinApplication app) : base(app)
        {
            _Inventor = app.InventorApplication;
            CmdPart = new RelayCommand(o => NewDocument(DocumentTypeEnum.kPartDocumentObject));
            CmdAssembly = new RelayCommand(o => NewDocument(DocumentTypeEnum.kAssemblyDocumentObject));
            CmdDrawing = new RelayCommand(o => NewDocument(DocumentTypeEnum.kDrawingDocumentObject));
            CmdPresentation = new RelayCommand(o => NewDocument(DocumentTypeEnum.kPresentationDocumentObject));
            CmdOpenDocument = new RelayCommand(o => OpenFile(ChooseFile("Inventor|*.ipt;*.iam;*.idw;*.dwg")));
            CmdImportCADFile = new RelayCommand(o => OpenFile(ChooseFile("CAD|*.stp;*.step;*.igs;*.iges;*.sat")));
            NewCommands = new List<System.Tuple<ICommand, string>>
            {
                System.Tuple.Create(CmdPart, DocumentTypeText(".ipt")),
                System.Tuple.Create(CmdAssembly, DocumentTypeText(".iam")),
                System.Tuple.Create(CmdDrawing, DocumentTypeText(".idw")),
                System.Tuple.Create(CmdPresentation, DocumentTypeText(".ipn")),
            };
            OpenCommands = new List<System.Tuple<ICommand, string>>
            {
                System.Tuple.Create(CmdOpenDocument, Text.DB["PLT_HomeScreen_004", "Öffnen..."]),
                System.Tuple.Create(CmdImportCADFile, Text.DB["PLT_HomeScreen_005", "CAD-Datei importieren..."]),
            };
            OpenDocuments = _Inventor.Documents.VisibleDocuments.Cast<_Document>()
                .Select(doc => CreateDocument(doc, doc.FullFileName, doc.DisplayName, new RelayCommand(o => Activate(doc)))).ToList();
            Documents = _Inventor.Documents.RecentFiles
                .Select(file => CreateDocument(file, file, System.IO.Path.GetFileName(file), new RelayCommand(o => OpenFile(file)))).ToList();
        }

        public override ICommand CmdPart { get; }
        public override ICommand CmdAssembly { get; }
        public override ICommand CmdDrawing { get; }
        public override ICommand CmdPresentation { get; }
        public override ICommand CmdOpenDocument { get; }
        public override ICommand CmdImportCADFile { get; }

        static string DocumentTypeText(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".ipt": return Text.DB["PLT_HomeScreen_001", "Bauteil"];
                case ".iam": return Text.DB["PLT_HomeScreen_002", "Baugruppe"];
                case ".idw":
                case ".dwg": return Text.DB["PLT_HomeScreen_003", "Zeichnung"];
                case ".ipn": return Text.DB["PLT_HomeScreen_006", "Präsentation"];
                default: return extension;
            }
        }

        /// <summary>A list entry for a document or file; date and size come from the file when it exists.</summary>
        static Document CreateDocument(object item, string file, string displayName, ICommand open)
        {
            var info = string.IsNullOrEmpty(file) ? null : new System.IO.FileInfo(file);
            var exists = info?.Exists == true;
            return new Document(item, DocumentTypeText(System.IO.Path.GetExtension(file ?? "")), displayName,
                exists ? info.LastWriteTime : System.DateTime.MinValue, exists ? info.Length : 0, null, open);
        }

        void Activate(_Document document)
        {
            document.Activate();
            CompleteAction?.Invoke(0);
        }

        void NewDocument(DocumentTypeEnum type) => Activate(_Inventor.Documents.Add(type, _Inventor.FileManager.GetTemplateFile(type)));

        void OpenFile(string file)
        {
            if (!string.IsNullOrEmpty(file))
                Activate(_Inventor.Documents.Open(file));
        }

        /// <summary>The file chosen in the open dialog; null when cancelled.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string ChooseFile(string filter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }

    /// <summary>
    /// Finds where the bars of the element cross and splits each bar that runs through a crossing
    /// there, at a work plane across the bar, through the model's split as the split window does;
    /// all crossings at once or the current one.
    /// </summary>
    class InvSplitIntersectionsVM : SplitIntersectionsVM
    {
        readonly IElementRef _Element;
        readonly List<(Point3D Point, List<PRIBEREN.Model.IBar> Bars)> _Intersections = new List<(Point3D, List<PRIBEREN.Model.IBar>)>();

        internal InvSplitIntersectionsVM(IElementRef element) => _Element = element;

        /// <summary>The bar runs through the point: the point is not one of its ends, and the bar is not split there yet.</summary>
        bool RunsThrough(PRIBEREN.Model.IBar bar, Point3D point)
        {
            var route = bar.Route;
            var offset = route.Start.DistanceTo(point) * 10;
            return !route.Start.Equals(point, Axis._TolerancePointOnAxis) && !route.End.Equals(point, Axis._TolerancePointOnAxis)
                && !_Element.Source.GetPlaneSplits(bar).Any(split => System.Math.Abs(split.OffsetFromStart.Value - offset) < Axis._TolerancePointOnAxis * 10);
        }

        protected override bool AnalyzeIntersections()
        {
            _Intersections.Clear();
            var bars = _Element?.Source.Bars.Where(bar => bar.Route != null).ToList() ?? new List<PRIBEREN.Model.IBar>();
            for (int i = 0; i < bars.Count; i++)
                for (int j = i + 1; j < bars.Count; j++)
                {
                    var point = bars[i].Route.IntersectWith(bars[j].Route);
                    var through = point.IsNull() ? null : new[] { bars[i], bars[j] }.Where(bar => RunsThrough(bar, point)).ToList();
                    if (through?.Count > 0)
                        _Intersections.Add((point, through));
                }
            UpdateNrIntersections(_Intersections.Count);
            return true;
        }

        protected override bool FixAll() => AnalyzeIntersections() && Split(_Intersections.ToList());

        protected override bool FixCurrentIntersection()
            => _IntersectionIdx >= 0 && _IntersectionIdx < _Intersections.Count && Split(new[] { _Intersections[_IntersectionIdx] });

        bool Split(IEnumerable<(Point3D Point, List<PRIBEREN.Model.IBar> Bars)> intersections)
        {
            var element = _Element.Source;
            element.BeginUpdate();
            foreach (var (point, bars) in intersections)
                foreach (var bar in bars)
                    SplitAt(bar, point);
            element.EndUpdate();
            AnalyzeIntersections();
            ResetCurrentIntersectionIdx(-1);
            return true;
        }

        /// <summary>A construction work plane across the bar through the point is the split's source.</summary>
        void SplitAt(PRIBEREN.Model.IBar bar, Point3D point)
        {
            var route = bar.Route;
            var across = route.Direction.VectorProduct(route.Normal.AsVector());
            var workPlane = ComponentHelper.NativeDefinition(_Element.Source).WorkPlanes.AddFixed(GeometryFactory.Create(point),
                GeometryFactory.Create(route.Normal), GeometryFactory.Create(across), true);
            var tool = _Element.Source.CreateSplitTool(workPlane);
            var plane = GeometryFactory.Create(workPlane);
            var split = BarPlaneSplit.Create(tool.Id, plane, route, new BarEditData(bar, null).GetActiveCutClassOffsets());
            _Element.Source.SplitBar(bar, plane, split);
        }

        protected override bool ShowNextIntersection() => Show(_IntersectionIdx + 1);
        protected override bool ShowPrevIntersection() => Show((_IntersectionIdx < 0 ? _Intersections.Count : _IntersectionIdx) - 1);

        bool Show(int index)
        {
            if (_Intersections.Count == 0)
                return false;
            _IntersectionIdx = (index + _Intersections.Count) % _Intersections.Count;
            _CurrentIntersectionNr = (_IntersectionIdx + 1).ToString();
            NotifyPropertyChanged(nameof(CurrentIntersectionNr));
            return true;
        }

        protected override void ResetCurrentIntersectionIdx(int oldIntersectionIdx)
        {
            base.ResetCurrentIntersectionIdx(oldIntersectionIdx);
            _CurrentIntersectionNr = _CurrentIntersectionNone;
            CmdShowNextIntersectionEnabled = CmdShowPrevIntersectionEnabled = CurrentIntersectionNrEnabled = _Intersections.Count > 0;
            NotifyPropertyChanged(nameof(CurrentIntersectionNr));
            NotifyPropertyChanged(nameof(CurrentIntersectionNrEnabled));
        }

        /// <summary>A typed number of a found crossing makes it the current one.</summary>
        protected override void TrySetCurrentIntersectionInput(string value)
        {
            if (int.TryParse(value, out var number) && number >= 1 && number <= _Intersections.Count)
                _IntersectionIdx = number - 1;
        }
    }

    /// <summary>
    /// The bar and the framework edge of its new axis are picked in the host; the axis is picked
    /// once the bar is chosen, and again when the user chooses another mode.
    /// </summary>
    class InvChangeBarAxisVM : ChangeBarAxisVM
    {
        readonly InvAddinApplication _App;

        internal InvChangeBarAxisVM(InvAddinApplication app, IElementRef element) : base(element)
        {
            _App = app;
            SelectedAxes = new List<Axis>();
        }

        protected override void StartBarSelection()
        {
            var bar = InvPicking.PickBars(_App, _WorkElement, Text.DB["PLT_ChangeBarAxis_004", "Stab auswählen"]).FirstOrDefault();
            if (bar != null)
                SelectedBar = bar;
            base.StartBarSelection();
            if (SelectedBar != null && SelectionMode != AxisSelectionMode.None)
                StartAxisSelection(SelectionMode);
        }

        protected override void StartAxisSelection(AxisSelectionMode selectionMode)
        {
            SelectedAxes = InvPicking.PickAxes(_App, _WorkElement, Text.DB["PLT_ChangeBarAxis_005", "Neue Achse auswählen"], selectionMode);
            SelectedAxis = SelectedAxes.FirstOrDefault();
            base.StartAxisSelection(selectionMode);
        }

        protected override void ClearBarSelection()
        {
            SelectedBar = null;
            base.ClearBarSelection();
        }

        protected override void ClearAxisSelection()
        {
            SelectedAxes = new List<Axis>();
            SelectedAxis = null;
            base.ClearAxisSelection();
        }
    }

    /// <summary>The bars to join are picked in the host; a pick ends the picking.</summary>
    class InvConnectBarsVM : ConnectBarsVM
    {
        readonly InvAddinApplication _App;
        readonly IElementRef _Element;

        internal InvConnectBarsVM(InvAddinApplication app, IElementRef element) : base(element?.Source)
        {
            _App = app;
            _Element = element;
        }

        protected override void StartSelection(IReadOnlyCollection<ContextDependentInstance<PRIBEREN.Model.IBar>> preselectedBars)
        {
            _SelectedBars = InvPicking.PickBars(_App, _Element, Text.DB["PLT_CreateBar_039", "Stäbe auswählen"]);
            UpdateSelection();
        }

        protected override void ClearSelection()
        {
            _SelectedBars = null;
            UpdateSelection();
        }
    }

    /// <summary>The cut class window of the program: what it stages is written to the cut class library at once.</summary>
    class InvCreateOrEditCutClassVM : PRIBEREN.ViewModels.ControlVMs.CreateOrEditCutClassVM
    {
        readonly PRIBEREN.Model.Application.ICutClassLibManager _Manager;

        internal InvCreateOrEditCutClassVM(InvAddinApplication app) : base(app.CutClassesManager, null) => _Manager = app.CutClassesManager;

        protected override bool OnApply()
        {
            if (!base.OnApply())
                return false;
            _Manager.ApplyChanges();
            return true;
        }
    }

    /// <summary>
    /// The bar definition window; the variants, panel thicknesses and library folders of its parts
    /// are chosen in windows of their own.
    /// </summary>
    class InvCreateBarDefinitionVM : PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition.CreateBarDefinitionVM
    {
        internal InvCreateBarDefinitionVM(PRIBEREN.Model.Libraries.BarDefLibrary library, PRIBEREN.Model.Definitions.IBarDefinition definition)
            : base(library, definition, null, PRIBEREN.Model.Theme.Light) { }

        public override bool CallVariantsCommand(CommandVM vm)
        {
            System.Windows.Controls.UserControl view = vm is PRIBEREN.ViewModels.ControlVMs.PanelThicknessSelectionVM ? new PRIBEREN.Views.CommandViews.Panels.PanelThicknessSelectionView()
                : vm is PRIBEREN.ViewModels.ControlVMs.VariantSelectionVM ? new VariantSelectionView()
                : vm is PRIBEREN.ViewModels.ControlVMs.LibraryFolderSelectionVM ? new LibraryFolderSelectionView() : (System.Windows.Controls.UserControl)null;
            return view != null && view.ShowWindow(vm, WindowHandle) > 0;
        }
    }

    /// <summary>
    /// Cuts bars picked in the host: in pair mode the bar and then its border, one pick each; in
    /// multiple mode the bars until the user ends the picking. The notches open in a window of their own.
    /// </summary>
    class InvCutBarsVM : PRIBEREN.ViewModels.CommandVMs.CutBar.CutBarsVM
    {
        readonly InvAddinApplication _App;

        internal InvCutBarsVM(InvAddinApplication app, IElementRef element) : base(element, null) => _App = app;

        PRIBEREN.Model.IBar PickBar(string prompt)
        {
            var occurrence = InvPicking.PickOccurrences(_App, prompt).FirstOrDefault();
            return occurrence == null ? null : ModelRequester.GetBars(_Element).Select(i => i.Reference).OfType<PRIBEREN.Model.IBar>()
                .FirstOrDefault(bar => bar.PlatformObject.Occurrence() == occurrence);
        }

        protected override void SelectBar()
        {
            base.SelectBar();
            if (SelectedMode == SelectionMode.Multiple)
            {
                foreach (var bar in InvPicking.PickInstances(_App, _Element, Text.DB["PLT_SplitBar_012", "Stäbe auswählen"]).Select(i => i.Reference).OfType<PRIBEREN.Model.IBar>())
                    if (!_SelectedBars.Contains(bar))
                        _SelectedBars.Add(bar);
                return;
            }
            if (Bar == null)
                Bar = PickBar(Text.DB["PLT_CutBars_014", "Bitte einen Stab für den Zuschnitt auswählen"]);
            if (Bar != null && Border == null)
                Border = PickBar(Text.DB["PLT_CutBars_015", "Bitte ein Grenzobjekt auswählen"]);
        }

        protected override void OpenNotch(PRIBEREN.ViewModels.CommandVMs.CutBar.NotchesVM notchesVM) => new NotchView().ShowWindow(notchesVM, WindowHandle);
    }

    /// <summary>
    /// Norm-profile bars along the framework edges picked in the host: the picking starts as the
    /// window opens and again in each other selection mode; in the border-face mode a work plane
    /// picked after the edges cuts the bar.
    /// </summary>
    class InvCreateNormBarVM : CreateNormBarVM
    {
        readonly InvAddinApplication _App;
        readonly IElementRef _Element;
        WorkPlane _BorderPlane;

        internal InvCreateNormBarVM(InvAddinApplication app, IElementRef element) : base(app, new InvGeometryEditor(app), element?.Source)
        {
            _App = app;
            _Element = element;
            StartSelection(SelectionMode);
        }

        protected override bool StartSelection(AxisSelectionMode selectionMode, IReadOnlyCollection<Axis> preselection = null)
        {
            // The mode's setter comes back here to pick in the new mode; a mode from the saved
            // settings is set while the base class is made, before the picking can start.
            if (selectionMode != SelectionMode || _App == null)
                return base.StartSelection(selectionMode, preselection);
            SelectedAxes = preselection ?? InvPicking.PickAxes(_App, _Element, SelectionText, selectionMode);
            if (selectionMode == AxisSelectionMode.BorderFace && preselection == null)
                _BorderPlane = _App.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kWorkPlaneFilter, SelectionText) as WorkPlane;
            UpdateSelection();
            return true;
        }

        public override void ClearSelection()
        {
            SelectedAxes = new List<Axis>();
            base.ClearSelection();
            NotifyPropertyChanged(nameof(SelectionText));
        }

        public override ICutPlaneTool GetLastSelectedCutTool() => _BorderPlane == null ? null : _Element.Source.CreateCutPlaneTool(_BorderPlane);
    }

    /// <summary>
    /// Parametric-profile bars along the framework edges picked in the host, picked as for norm
    /// bars; the profile database opens in a window of its own.
    /// </summary>
    class InvCreateParametricProfileVM : CreateParametricProfileVM
    {
        readonly InvAddinApplication _App;
        WorkPlane _BorderPlane;

        internal InvCreateParametricProfileVM(InvAddinApplication app, IElementRef element)
            : base(app, element, new InvGeometryEditor(app), app.CurrentParametricProfileLib)
        {
            _App = app;
            StartSelection(SelectionMode);
        }

        protected override bool StartSelection(AxisSelectionMode selectionMode, IReadOnlyCollection<Axis> preselection = null)
        {
            base.StartSelection(selectionMode, preselection);
            // a mode from the saved settings is set while the base class is made
            if (_App == null)
                return true;
            _SelectedAxes = preselection ?? InvPicking.PickAxes(_App, _WorkElement, SelectionText, selectionMode);
            if (selectionMode == AxisSelectionMode.BorderFace && preselection == null)
                _BorderPlane = _App.InventorApplication.CommandManager.Pick(SelectionFilterEnum.kWorkPlaneFilter, SelectionText) as WorkPlane;
            UpdateSelection();
            return true;
        }

        public override void ClearSelection()
        {
            _SelectedAxes = new List<Axis>();
            base.ClearSelection();
            NotifyPropertyChanged(nameof(SelectionText));
        }

        public override ICutPlaneTool GetLastSelectedCutTool() => _BorderPlane == null ? null : _WorkElement.Source.CreateCutPlaneTool(_BorderPlane);

        protected override void OpenDatabase(CommandVM databaseVM) => new ParametricProfileDatabaseView().ShowWindow(databaseVM, WindowHandle);
    }

    /// <summary>Edits the parametric-profile bars picked before the window opens.</summary>
    class InvEditParametricProfileVM : EditParametricProfileVM
    {
        internal InvEditParametricProfileVM(InvAddinApplication app, IElementRef element, IReadOnlyCollection<ContextDependentInstance<IBar>> bars)
            : base(app, element, bars, app.CurrentParametricProfileLib) { }

        protected override void OpenDatabase(CommandVM databaseVM) => new ParametricProfileDatabaseView().ShowWindow(databaseVM, WindowHandle);
    }

    /// <summary>
    /// Fasteners from the norm catalogue: placed at the points (vertices, work points) picked in
    /// the host as the window opens, or the picked fasteners edited.
    /// </summary>
    class InvFastenersMainVM : FastenersMainVM
    {
        readonly InvAddinApplication _App;

        internal InvFastenersMainVM(InvAddinApplication app, IElementRef element, ICollection<IFastener> selection)
            : base(app, element, selection, new InvGeometryEditor(app), app.ERPSystem)
        {
            _App = app;
            if (!EditMode)
            {
                Restoreselection();
                StartSelection(PositionSelectionMode.Face);
            }
            else if (selection.Count > 0)
                SetSelectedProperties();
        }

        protected override FastenerDataTree GetDefinitionsTree(IApplication app) => NormPartsLibrary.GetFastenerDefinitions(app.Settings.CurrentLanguage.ConvertToString());

        protected override bool StartSelection(PositionSelectionMode selectionMode)
        {
            _SelectedPositions = InvPicking.PickPositions(_App, Text.DB["PLT_FastenersMain_012", "Positionen wählen"]);
            UpdateSelection();
            return true;
        }

        protected override void ClearSelection() => _SelectedPositions = new List<Matrix3D>();
    }

    /// <summary>The elements to detach from their surface are picked in the host as the window opens.</summary>
    class InvDetachFromSurfaceVM : DetachFromSurfaceVM
    {
        internal InvDetachFromSurfaceVM(InvAddinApplication app, IFacadeRef facade) : base(facade)
            => SelectedElements = InvPicking.PickElements(app, facade, Text.DB["PLT_LogikalExport_027", "Elemente auswählen"]);

        protected override void ClearSelection() => SelectedElements = new List<IElementRef>();
    }

    /// <summary>
    /// The elevation chosen in the window program is imported into a new element of the facade; the
    /// user picks points in the host where its copies are placed, as many as the elevation counts.
    /// </summary>
    class InvLogiElementImportVM : LogiElementImportVM
    {
        readonly InvAddinApplication _App;
        ICommand _CmdSelectPositions;

        InvLogiElementImportVM(InvAddinApplication app, IElement element, int count, IFacadeRef facade) : base(element, count, facade) => _App = app;

        /// <summary>Null when there is no facade, no link or no elevation chosen: the command then opens no window.</summary>
        internal static InvLogiElementImportVM Create(InvAddinApplication app, IFacadeRef facade)
        {
            var logi = app.LogiKal;
            if (facade == null || logi == null || !(logi.IsLoggedIn || logi.LogIn()) || !logi.SelectElevation(out var projectId, out var elevationId))
                return null;
            var element = facade.Source.CreateElement(Text.DB["PLT_LogiElementImport_001", "LogiKal-Element"], null, new ElementID(elevationId),
                new LogiElementDefinitionData(new LogiProjectID(projectId), 0, "", false, DateTime.MinValue, null, null));
            var count = logi.ImportElevation(element, projectId, elevationId, app.LogiKalLibrary.GetAllParts());
            AddPartsToLibrary(app.LogiKalLibrary, element);
            return new InvLogiElementImportVM(app, element, count, facade);
        }

        public string PositionsText => $"{SelectedElements.Count + AppliedElementCount} / {ElementCount}";

        public ICommand CmdSelectPositions => _CmdSelectPositions ?? (_CmdSelectPositions = new RelayCommand(o => SelectPositions()));

        void SelectPositions()
        {
            var positions = SelectedElements.ToList();
            while (positions.Count + AppliedElementCount < ElementCount
                && InvGeometryEditor.PickPoint(_App, Text.DB["PLT_LogiElementImport_002", "Position wählen"]) is Point point)
                positions.Add(InvPicking.Position(point));
            SelectedElements = positions;
            NotifyPropertyChanged(nameof(PositionsText));
        }
    }

    /// <summary>
    /// Bars picked in the host as the window opens are moved, turned and reoriented; each bar's
    /// values start from the transformation the model holds for it and the apply writes them.
    /// </summary>
    class InvBarTransformationVM : BarTransformationVM
    {
        readonly InvAddinApplication _App;
        readonly Dictionary<ContextDependentInstance<IBar>, (AxisTransformOrientation Orientation, Millimeter X, Millimeter Y, Radian Rotation)> _Values
            = new Dictionary<ContextDependentInstance<IBar>, (AxisTransformOrientation, Millimeter, Millimeter, Radian)>();
        List<ContextDependentInstance<IBar>> _SelectedBars = new List<ContextDependentInstance<IBar>>();

        internal InvBarTransformationVM(InvAddinApplication app, IElementRef elevation) : base(elevation)
        {
            _App = app;
            StartSelection();
        }

        protected override IReadOnlyCollection<ContextDependentInstance<IBar>> SelectedBars => _SelectedBars;

        protected override void StartSelection(IReadOnlyCollection<ContextDependentInstance<IBar>> preSelection = null)
        {
            AllowUpdates = false;
            _SelectedBars = preSelection?.ToList() ?? InvPicking.PickBars(_App, _Elevation, Text.DB["PLT_SplitBar_012", "Stäbe auswählen"]);
            foreach (var bar in _SelectedBars)
            {
                // a bar read afresh has a route rebuilt without its sides until the element's next update: its axis gives them
                bar.Reference.UpdateRoute(false);
                var transformation = bar.Reference.GetTransformation();
                _Values[bar] = (transformation == null ? AxisTransformOrientation.Normal : ModelRequester.GetTransformOrientation(bar.Reference, transformation), Millimeter.Null, Millimeter.Null, Radian.R0);
                if (transformation != null)
                    SetTransformationFor(bar, transformation.PlanarOffset, transformation.NormalOffset, transformation.Rotation);
            }
            AvailableOrientations = new HashSet<AxisTransformOrientation> { AxisTransformOrientation.Normal, AxisTransformOrientation.Surface1, AxisTransformOrientation.Surface2, GetOrientation() };
            AllowUpdates = true;
            foreach (var name in new[] { nameof(HasSelection), nameof(ActiveOrientation), nameof(ActiveXTranslation), nameof(ActiveYTranslation), nameof(ActiveRotation) })
                NotifyPropertyChanged(name);
        }

        // Picking ends with the user's last pick, so no picking is left running to stop.
        protected override void StopSelection() { }

        protected override AxisTransformOrientation GetOrientationForImpl(ContextDependentInstance<IBar> bar) => _Values[bar].Orientation;
        protected override Millimeter GetXTranslationForImpl(ContextDependentInstance<IBar> bar) => _Values[bar].X;
        protected override Millimeter GetYTranslationForImpl(ContextDependentInstance<IBar> bar) => _Values[bar].Y;
        protected override Radian GetRotationForImpl(ContextDependentInstance<IBar> bar) => _Values[bar].Rotation;
        protected override void SetOrientationForImpl(ContextDependentInstance<IBar> bar, AxisTransformOrientation value) => _Values[bar] = (value, _Values[bar].X, _Values[bar].Y, _Values[bar].Rotation);
        protected override void SetXTranslationForImpl(ContextDependentInstance<IBar> bar, Millimeter value) => _Values[bar] = (_Values[bar].Orientation, value, _Values[bar].Y, _Values[bar].Rotation);
        protected override void SetYTranslationForImpl(ContextDependentInstance<IBar> bar, Millimeter value) => _Values[bar] = (_Values[bar].Orientation, _Values[bar].X, value, _Values[bar].Rotation);
        protected override void SetRotationForImpl(ContextDependentInstance<IBar> bar, Radian value) => _Values[bar] = (_Values[bar].Orientation, _Values[bar].X, _Values[bar].Y, value);
    }

    /// <summary>
    /// The parts picked in the host as the window opens are shown or hidden there: a part is
    /// visible as its occurrence is, and the apply sets the occurrences as the filter gives them.
    /// </summary>
    class InvVisibilityFilterVM : VisibilityFilterVM
    {
        readonly InvAddinApplication _App;
        readonly IElementRef _Elevation;

        internal InvVisibilityFilterVM(InvAddinApplication app, IElementRef elevation) : base(elevation)
        {
            _App = app;
            _Elevation = elevation;
            StartSelection(null);
        }

        protected override void StartSelection(IReadOnlyCollection<ContextDependentInstance> preSelection)
        {
            SelectedInstances = preSelection ?? InvPicking.PickInstances(_App, _Elevation, Text.DB["PLT_EditChooser_006", "Objekte auswählen"]);
            OnSelectionChanged();
        }

        protected override void SelectAll() => SelectedInstances = AllInstances;

        protected override void ClearSelection()
        {
            SelectedInstances = new List<ContextDependentInstance>();
            OnSelectionChanged();
        }

        protected override IEnumerable<Tuple<ContextDependentInstance, bool>> AssignVisibilityToInstances(IEnumerable<ContextDependentInstance> instances)
            => instances.Select(i => Tuple.Create(i, i.Context.GetNativeObjectOrProxy(i.Reference)?.Visible == true));

        protected override bool OnApply()
        {
            foreach (var visibility in FindInstancesWithVisibility())
            {
                var occurrence = visibility.Item1.Context.GetNativeObjectOrProxy(visibility.Item1.Reference);
                if (occurrence != null)
                    occurrence.Visible = visibility.Item2;
            }
            return true;
        }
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
            else
                ShowVariantLayers();
        }

        /// <summary>The view model of the database window last opened.</summary>
        internal CommandVM DatabaseVM { get; private set; }

        protected override void OpenDatabase(CommandVM databaseVM)
        {
            DatabaseVM = databaseVM;
            ShowDatabase(databaseVM, WindowHandle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowDatabase(CommandVM databaseVM, System.IntPtr parent)
            => new PRIBEREN.Views.CommandViews.Panels.PanelDefinitionDatabaseView().ShowWindow(databaseVM, parent);

        protected override void StartSelection_Surface()
        {
            var surfaces = new List<IPlanarSurface>();
            // with "Nur Nachbarflächen" a face is taken only when it shares an edge with one taken before it
            foreach (var surface in InvPicking.PickSurfaces(_App, Text.DB["PLT_CreatePanel_011", "Fläche selektieren"],
                SelectedMode == PRIBEREN.ViewModels.CommandVMs.Interaction.SurfaceSelectionMode.CombinedNeighbors))
                if (!IsOnlyNeighborSelectionAllowed || surfaces.Count == 0 || surfaces.Any(surface.IsNeighbour))
                    surfaces.Add(surface);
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
