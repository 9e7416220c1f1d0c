/*
 * Builds the program's named commands and opens each one's window on request. CreateAll pairs each
 * name with two factories: one for the view model, called with the application, the current
 * element and a model requester, and one for the view. Show first makes the view model through
 * CreateViewModel. If that gives null, Show returns before any view is made. Otherwise it builds
 * the view and shows it parented to the host's main window. Step records how far Show got, and
 * _ViewModel keeps the last view model made so that ViewModel and Hide can reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Helpers;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Views.CommandViews;
using PRIBEREN.Views.Extensions;
using VM = PRIBEREN.ViewModels.CommandVMs;
using V = PRIBEREN.Views.CommandViews;

namespace Model.Impl.Inventor.AddIn
{
    /// <summary>
    /// A command of the program: Show makes its view model from the application, the current
    /// element and a model requester, and shows it in its view, parented to the host's window.
    /// </summary>
    public sealed class InvCommand : IApplicationCommand
    {
        /// <summary>
        /// Supplies both the current object read before each view model is made and the main window
        /// handle that parents every window.
        /// </summary>
        readonly InvAddinApplication _App;
        /// <summary>
        /// May return null, as the LogiExport, LogiElementUpdate and ERPlusExport entries do when
        /// their link is missing. Show treats null as "open nothing".
        /// </summary>
        readonly Func<InvAddinApplication, IElementRef, ModelRequester, object> _CreateViewModel;
        /// <summary>
        /// The view comes back as plain object and is cast to CommandView only inside ShowWindow,
        /// so this class's own code never names a view type.
        /// </summary>
        readonly Func<object> _CreateView;
        /// <summary>
        /// Overwritten by every CreateViewModel call, null included. After a Show that made
        /// nothing, Hide therefore finds no view model and does nothing.
        /// </summary>
        object _ViewModel;

        /// <summary>
        /// Private, so every command comes from CreateAll with the application bound by its local
        /// helper.
        /// </summary>
        InvCommand(InvAddinApplication app, string name, Func<InvAddinApplication, IElementRef, ModelRequester, object> createViewModel, Func<object> createView)
        {
            _App = app;
            Name = name;
            _CreateViewModel = createViewModel;
            _CreateView = createView;
        }

        /// <summary>
        /// Both the key of the command and the value handed to CommandView._ObjType just before its
        /// window is shown.
        /// </summary>
        public string Name { get; }

        /// <summary>The step the last Show reached: where it stopped when it failed.</summary>
        public string Step { get; private set; }

        /// <summary>
        /// The view model and its view are made and touched each in their own step, so a runtime
        /// without WPF stops at the step that first needs it.
        /// </summary>
        public void Show()
        {
            // A view model not made (the user chose nothing to work on, no LogiKal link or ERP) opens no window.
            if (CreateViewModel() == null)
                return;
            // From here on, a failure leaves Step naming the view or window stage rather than the
            // view model stage.
            Step = "creating the view";
            var view = _CreateView();
            Step = "showing the window";
            // The host's window handle is wrapped as an IntPtr so the view can parent its window
            // to the host.
            ShowWindow(Name, view, _ViewModel, new IntPtr(_App.MainWindowHandle));
            // Reached only after ShowWindow returns. An exception there leaves Step at "showing
            // the window".
            Step = "closed";
        }

        /// <summary>The view model of the window, made from the current element as Show makes it.</summary>
        internal object CreateViewModel()
        {
            // If reading CurrentObject throws, Step points at this stage. The element may be null,
            // and each factory decides what that means.
            Step = "reading the current element";
            var element = _App.CurrentObject;
            Step = "creating the view model";
            // Each call builds a fresh ModelRequesterInv. The result is stored and returned in one
            // expression, so Show's null check and the ViewModel property see the same object.
            return _ViewModel = _CreateViewModel(_App, element, new ModelRequesterInv());
        }

        /// <summary>The view model the last Show made.</summary>
        internal object ViewModel => _ViewModel;

        /// <summary>
        /// Acts only on the view model the last CreateViewModel stored.
        /// </summary>
        public void Hide() => HideWindow(_ViewModel);

        /// <summary>
        /// With NoInlining, the JIT resolves CommandView and CommandVM when this method is first
        /// compiled, not when Show is. A runtime without WPF therefore fails after Step already
        /// says "showing the window".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowWindow(string name, object view, object viewModel, IntPtr parent)
        {
            // A static field shared by every view, so it holds the name of the command shown most
            // recently. The casts below throw InvalidCastException if a factory's view or view
            // model is not of the expected type.
            CommandView._ObjType = name;
            ((CommandView)view).ShowWindow((CommandVM)viewModel, parent);
        }

        /// <summary>
        /// A view model that is null, is not a CommandVM, or has no HideWindowAction makes this a
        /// no-op. Like ShowWindow, it is kept out of line so the view model type is resolved only
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void HideWindow(object viewModel) => (viewModel as CommandVM)?.HideWindowAction?.Invoke();

        /// <summary>The picked bars of the element whose definition is of the kind the edit takes.</summary>
        static List<ContextDependentInstance<IBar>> PickBars(InvAddinApplication app, IElementRef element, Func<IBarDefinition, bool> isOfKind)
            => InvPicking.PickBars(app, element, Text.DB["PLT_EditParametricProfile_001", "Stäbe auswählen"])
                .Where(b => isOfKind(b.Reference.Definition)).ToList();

        /// <summary>The commands of the program, one per window.</summary>
        internal static IEnumerable<InvCommand> CreateAll(InvAddinApplication app)
        {
            // Local helper that binds app, so each entry below lists only the name and its two
            // factories.
            InvCommand C(string name, Func<InvAddinApplication, IElementRef, ModelRequester, object> vm, Func<object> view) => new InvCommand(app, name, vm, view);

            // The factories run only inside Show, so entries such as EditPanel or EditNormBar
            // start their picking when the command opens, not here. Some entries share one view
            // type and differ in their view model arguments. SplitBar and BarCutPlane use
            // different Feature values. CreatePanel and EditPanel differ in the edit flag and the
            // picked panels.
            return new[]
            {
                C("ChangeBarAxis", (a, e, r) => new InvChangeBarAxisVM(a, e), () => new V.Bars.ChangeBarAxisView()),
                C("ConnectBars", (a, e, r) => new InvConnectBarsVM(a, e), () => new V.Bars.ConnectBarsView()),
                C("CreateBar", (a, e, r) => new InvCreateBarVM(a, e), () => new V.Bars.CreateBarView()),
                C("CutBars", (a, e, r) => new InvCutBarsVM(a, e), () => new V.Bars.CutBarsView()),
                C("SplitBar", (a, e, r) => new InvSplitBarVM(a, e, VM.SplitBar.SplitBarVM.Feature.Split), () => new V.Bars.SplitBarView()),
                C("BarCutPlane", (a, e, r) => new InvSplitBarVM(a, e, VM.SplitBar.SplitBarVM.Feature.BarCutPlane), () => new V.Bars.SplitBarView()),
                C("CreatePanel", (a, e, r) => new InvCreatePanelVM(a, e, new List<IPanel>(), false), () => new V.Panels.CreatePanelView()),
                C("EditPanel", (a, e, r) => new InvCreatePanelVM(a, e, InvPicking.PickPanels(a, e, Text.DB["PLT_EditChooser_006", "Objekte auswählen"]), true), () => new V.Panels.CreatePanelView()),
                C("ChangePanelSurface", (a, e, r) => new InvChangePanelSurfaceVM(a, e), () => new V.Panels.ChangePanelSurfaceView()),
                C("ConnectPanels", (a, e, r) => new InvConnectPanelsVM(a, e), () => new V.Panels.ConnectPanelsView()),
                C("SetPanelInsets", (a, e, r) => new InvSetPanelInsetsVM(a, e), () => new V.Panels.SetPanelInsetsView()),
                C("ConnectElement", (a, e, r) => new InvConnectElementVM(a, e as IFacadeRef), () => new V.Elements.ConnectElementView()),
                C("ReplaceWithElementCopy", (a, e, r) => new InvReplaceWithElementCopyVM(a, e as IFacadeRef), () => new V.Elements.ReplaceWithElementCopyView()),
                C("LogiExport", (a, e, r) => a.LogiKal == null ? null : new InvLogiExportVM(a, e), () => new V.LogiKal.LogiExportView()),
                C("LogiElementConnect", (a, e, r) => new InvLogiElementConnectVM(a, e as IFacadeRef), () => new V.LogiKal.LogiElementConnectView()),
                C("LogiElementUpdate", (a, e, r) => a.LogiKal == null ? null : new VM.LogiKal.LogiElementUpdateVM(a.LogiKal, e, a.LogiKalLibrary), () => new V.LogiKal.LogiElementUpdateView()),
                C("ERPlusExport", (a, e, r) => a.ERPSystem == null ? null : new InvERPlusExportVM(a, e, r), () => new V.ERPlus.ERPlusExportView()),
                C("CreateManufacturingDrawing", (a, e, r) => new InvCreateManufacturingDrawingVM(a, e, r), () => new V.CreateManufacturingDrawingView()),
                C("DwgUpdate", (a, e, r) => InvDwgUpdateVM.Create(a, r), () => new V.DwgUpdateView()),
                C("CreateOrEditCutClass", (a, e, r) => new InvCreateOrEditCutClassVM(a), () => new V.CreateOrEditCutClassView()),
                C("EditChooser", (a, e, r) => new InvEditChooserVM(a, e), () => new V.EditChooserView()),
                C("SplitIntersections", (a, e, r) => new InvSplitIntersectionsVM(e), () => new V.SplitIntersectionsView()),
                C("HomeScreen", (a, e, r) => new InvHomeScreenVM(a), () => new V.HomeScreenView()),
                C("CreateNormBar", (a, e, r) => new InvCreateNormBarVM(a, e), () => new V.NormBarView()),
                C("EditNormBar", (a, e, r) => new VM.NormProfileVMs.EditNormBarVM(a, e, PickBars(a, e, BarDefinition.IsNormBar)), () => new V.NormBarView()),
                C("CreateParametricProfile", (a, e, r) => new InvCreateParametricProfileVM(a, e), () => new V.ParametricProfileView()),
                C("EditParametricProfile", (a, e, r) => new InvEditParametricProfileVM(a, e, PickBars(a, e, BarDefinition.IsParametricProfile)), () => new V.ParametricProfileView()),
                C("CreateFastener", (a, e, r) => new InvFastenersMainVM(a, e, null), () => new V.FastenersView()),
                C("EditFastener", (a, e, r) => new InvFastenersMainVM(a, e,
                    InvPicking.PickInstances(a, e, Text.DB["PLT_EditChooser_006", "Objekte auswählen"]).Select(i => i.Reference).OfType<IFastener>().ToList()), () => new V.FastenersView()),
                C("DetachFromSurface", (a, e, r) => new InvDetachFromSurfaceVM(a, e as IFacadeRef), () => new V.Elements.DetachFromSurfaceView()),
                C("LogiElementImport", (a, e, r) => InvLogiElementImportVM.Create(a, e as IFacadeRef), () => new V.LogiKal.LogiElementImportView()),
                C("BarTransformation", (a, e, r) => new InvBarTransformationVM(a, e), () => new V.Bars.BarTransformationView()),
                C("VisibilityFilter", (a, e, r) => new InvVisibilityFilterVM(a, e), () => new V.VisibilityFilterView()),
                C("Tagging", (a, e, r) => new VM.TaggingVM(new Tagging.PartComparer(), e.Source.Bars.ToList(), e.Source.Panels.ToList()), () => new V.TaggingView()),
            };
        }
    }
}
