using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Inventor;
using Model.Impl.Inventor.Helpers;
using Model.Impl.Inventor.PlatformObjects;
using PRIBEREN.Model;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Bar.Split;
using PRIBEREN.NetMath;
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
using PRIBEREN.Views.CommandViews.LogiKal;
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
    }

    /// <summary>
    /// What the element connecting windows do in the host: the restriction on the surface an
    /// element occupies is lifted while it is turned and laid on again after; the preview of the second axis is a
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
            framework?.ClearRestriction(false);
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

    class InvConnectElementVM : ConnectElementVM
    {
        readonly InvConnectSupport _Support = new InvConnectSupport();

        internal InvConnectElementVM(InvAddinApplication app, IFacadeRef facade) : base(facade) { }

        protected override void RemoveRestrictedFaces(IElementRef elementRef) => _Support.RemoveRestrictedFaces(elementRef);
        protected override void AddRestrictedFaces(IElementRef elementRef) => _Support.AddRestrictedFaces(elementRef);
        protected override void CreatePreview(Axis axis) => _Support.CreatePreview(Facade, axis);
    }

    class InvLogiElementConnectVM : LogiElementConnectVM
    {
        readonly InvConnectSupport _Support = new InvConnectSupport();

        internal InvLogiElementConnectVM(InvAddinApplication app, IFacadeRef facade) : base(facade) { }

        protected override void RemoveRestrictedFaces(IElementRef elementRef) => _Support.RemoveRestrictedFaces(elementRef);
        protected override void AddRestrictedFaces(IElementRef elementRef) => _Support.AddRestrictedFaces(elementRef);
        protected override void CreatePreview(Axis axis) => _Support.CreatePreview(Facade, axis);
    }

    class InvReplaceWithElementCopyVM : ReplaceWithElementCopyVM
    {
        internal InvReplaceWithElementCopyVM(IFacadeRef facade) : base(facade) { }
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
        internal InvDwgUpdateVM(InvAddinApplication app, ModelRequester requester)
            : this(new ManufacturingDrawing(app.InventorApplication.ActiveDocument, app, null), requester) { }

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
            CmdOpenDocument = new RelayCommand(o => OpenFile(ChooseFile("Inventor|*.ipt;*.iam;*.idw;*.dwg")));
            CmdImportCADFile = new RelayCommand(o => OpenFile(ChooseFile("CAD|*.stp;*.step;*.igs;*.iges;*.sat")));
            NewCommands = new List<System.Tuple<ICommand, string>>
            {
                System.Tuple.Create(CmdPart, DocumentTypeText(".ipt")),
                System.Tuple.Create(CmdAssembly, DocumentTypeText(".iam")),
                System.Tuple.Create(CmdDrawing, DocumentTypeText(".idw")),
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

        protected override bool FixAll() => Split(_Intersections.ToList());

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
        protected override bool ShowPrevIntersection() => Show(_IntersectionIdx - 1);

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
}
