using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using PRIBEREN.ERPSystems;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.Model;
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition;
using PRIBEREN.ViewModels.CommandVMs.CutBar;
using PRIBEREN.ViewModels.CommandVMs.Panels;
using PRIBEREN.ViewModels.CommandVMs.ParametricProfiles;
using PRIBEREN.ViewModels.Core;
using Xunit;

namespace PRIBEREN.Tests.ViewModels
{
    /// <summary>
    /// The command view models driven as their window drives them, through CmdApply, without a window.
    /// </summary>
    public class CommandVMTests
    {
        internal static void Apply(CommandVM vm)
        {
            Exception failure = null;
            vm.ExceptionAction = e => failure = e;
            Assert.True(vm.CmdApply.CanExecute(null), vm.CurrentApplyMessage);
            vm.CmdApply.Execute(null);
            Assert.Null(failure);
        }

        [Fact]
        public void CreatedBarDefinitionIsAddedToTheLibraryFolder()
        {
            var library = new BarDefLibrary();
            library.Reset(ModelTestApp.NewDescription().DataFolder);
            var folder = library.CreateFolder(library.MainFolder, "Frames");
            library.SetCurrentFolder(folder);
            var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
            var bar = BarDefinition.Create(profile, InsertPosition.Center, Degree.D0, "", new ProfileItemNumber("4711"), Material.Alu);

            var vm = new CreateBarDefinitionVM(library, bar, null, Theme.Light);
            vm.PanelThicknessMin = new Millimeter(20);
            vm.PanelThicknessMax = new Millimeter(40);
            vm.DefaultPanelThickness = new Millimeter(24);
            Apply(vm);

            Assert.Contains(bar, folder.Bars);
            Assert.Equal(Text.DB["PLT_CreateBarDefinition_021", "Neue Stabdefinition"] + " 1", bar.Name);
            Assert.True(library.IsChanged);
        }

        [Fact]
        public void ParametricProfileWithoutNameIsRefusedWithItsMessage()
        {
            var app = new ModelTestApp(ModelTestApp.NewDescription());
            var vm = new EditParametricProfileVM(app, null, new List<ContextDependentInstance<IBar>>(), app.CurrentParametricProfileLib);

            vm.Name = " ";
            Assert.False(vm.CmdApply.CanExecute(null));
            Assert.Equal(Text.DB["PLT_ParametricProfile_039", "Keine Bezeichnung eingetragen"], vm.CurrentApplyMessage);

            vm.Name = "Frame 50";
            Assert.False(vm.CmdApply.CanExecute(null));
            Assert.Equal(Text.DB["PLT_EditParametricProfile_003", "Keine Stäbe zum Bearbeiten ausgewählt"], vm.CurrentApplyMessage);
        }
    }

    /// <summary>
    /// The commands that change an element, run on the program's element (the add-in activated in
    /// the host stand-in), as the add-in's commands make them.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class ElementCommandVMTests : IDisposable
    {
        // the panel window reads the application's ERP system: the ERP folder is set up before ERPFactory first looks
        readonly string _ErpFolder = PRIBEREN.Tests.ERPSystems.ERPlusTests.ErpFolder.Value;
        readonly ElementTests _Host = new ElementTests();

        public void Dispose() => _Host.Dispose();

        IApplication App => _Host._App;

        [Fact]
        public void MutualCutIsSetOnBothBarsOfTheJoint()
        {
            var bar = _Host.AddBar();
            var border = _Host.AddBar(new Point3D(0, 100, 0));

            var vm = new CutBarsVM(App.CurrentObject, null) { Bar = bar, Border = border };
            var cutClass = vm.CutClasses.Single().CutClassData;
            // What the cut class editor writes (its selection handler runs through
            // Dispatcher.InvokeAsync, which Mono's WindowsBase lacks).
            vm.CutParams.GetParams(cutClass).Kind = BarCutKind.PLAIN_BUTT;
            vm.CutParams.GetParams(cutClass).IsMutual = true;
            CommandVMTests.Apply(vm);

            // read back from the element assembly
            App.ResetCurrentElement();
            var element = App.CurrentObject.Source;
            bar = element.GetBar(bar.Id);
            border = element.GetBar(border.Id);
            Assert.Equal(BarCutKind.PLAIN_BUTT, BarHelper.GetCutParams(bar, border).GetParams(cutClass).Kind);
            Assert.Equal(BarCutKind.CONTINUOUS_PLAIN, BarHelper.GetCutParams(border, bar).GetParams(cutClass).Kind);
        }

        /// <summary>The create-panel window of the host program hands its picked surfaces over this way.</summary>
        private sealed class CreatePanelOnSurfaces : CreatePanelVM
        {
            internal CreatePanelOnSurfaces(IApplication app, params IPlanarSurface[] surfaces)
                : base(app.CurrentObject, app.CurrentMaterialLib, app.CurrentPanelDefinitionLib, app.Settings.PanelDefinitionLibPath, new List<IPanel>(), false, app.ERPSystem)
            {
                _SelectedSurfaces = surfaces;
                UpdateSelection_Surface();
            }
        }

        [Fact]
        public void CreatedPanelIsAddedToTheElementOnTheSelectedSurface()
        {
            var surface = _Host.AddFrameworkSurface();

            var vm = new CreatePanelOnSurfaces(App, surface);
            vm.SelectedPanelVariant = PanelVariant.DoubleGlass;
            vm.DisplayName = "Double glazing";
            CommandVMTests.Apply(vm);

            // read back from the element assembly
            App.ResetCurrentElement();
            var panel = App.CurrentObject.Source.Panels.Single();
            Assert.Equal(surface.Id, panel.Surface.Id);
            Assert.Equal("Double glazing", panel.Definition.Name);
            Assert.Equal(vm.PanelLayers.Count, panel.GetInstances().Count);
        }
    }

    /// <summary>
    /// Runs alone: the ERP writes each order through one temporary file, so exports may not overlap
    /// with the ERP tests.
    /// </summary>
    [CollectionDefinition(nameof(ERPlusExportVMTests), DisableParallelization = true)]
    [Collection(nameof(ERPlusExportVMTests))]
    public class ERPlusExportVMTests
    {
        /// <summary>
        /// The ERP of the ERP tests (ERPlus found through the registry, with article 30002 and one
        /// project): the API stand-in keeps its data beside the dll it was first loaded from, so one
        /// ERP folder serves the whole run.
        /// </summary>
        private static IERPSystem ConnectErp() =>
            PRIBEREN.Tests.ERPSystems.ERPlusTests.Connect();

        /// <summary>The add-in's command on its element; the host and ERP collections each run alone, so neither overlaps.</summary>
        [Fact]
        public void ExportCommandSendsTheShownBarsOfTheElement()
        {
            ConnectErp();
            using (var host = new PRIBEREN.Tests.Inventor.ElementTests())
            {
                host.AddBar();
                var command = host._App.GetCommandByName("ERPlusExport");
                // the view model is made before the window, where Mono's missing WPF stops the command
                Record.Exception(() => command.Show());
                var vm = (ERPlusExportVM)command.GetType().GetField("_ViewModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
                vm.CmdGetErpProjectNames.Execute(null);
                var project = vm.SelectedProject = vm.ERPProjectNames.Single();
                // the order is sent before the result window, where Mono's missing WPF stops the apply
                vm.CmdApply.Execute(null);

                var order = XDocument.Load(Path.Combine(PRIBEREN.Tests.ERPSystems.ERPlusTests.ErpFolder.Value, "orders", project.OrderID + ".xml")).Root.Element("PROJECT");
                Assert.Equal("1000", (string)order.Elements("PROFILE").Single().Attribute("length"));
            }
        }
    }
}
