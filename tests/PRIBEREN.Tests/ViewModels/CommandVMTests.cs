/*
 * Drives command view models as their windows drive them, by setting bound properties and running
 * CmdApply, and then checks the library, element or ERP output. The shared Apply helper asserts
 * that apply is allowed and that no exception reached ExceptionAction; other test classes reuse
 * it. The ERPlus test connects the ERP side, adds a bar through ElementTests, fetches the project
 * list, applies, and reads the written order XML from the ERP folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Tests.Model;
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition;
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
        /// <summary>
        /// Replaces ExceptionAction so that a failure during apply is caught in a local. CanExecute
        /// is asserted first, with CurrentApplyMessage as the failure text, so a refused apply
        /// shows its reason in the test output.
        /// </summary>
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
            // The library is reset onto the data folder of a new test description before a folder
            // is created in it.
            library.Reset(ModelTestApp.NewDescription().DataFolder);
            var folder = library.CreateFolder(library.MainFolder, "Frames");
            library.SetCurrentFolder(folder);
            var bar = PRIBEREN.Tests.Inventor.ElementTests.NewBarDefinition("");

            var vm = new CreateBarDefinitionVM(library, bar, null, Theme.Light);
            // The default panel thickness of 24 mm lies inside the range of 20 to 40 mm set here.
            vm.PanelThicknessMin = new Millimeter(20);
            vm.PanelThicknessMax = new Millimeter(40);
            vm.DefaultPanelThickness = new Millimeter(24);
            Apply(vm);

            Assert.Contains(bar, folder.Bars);
            // The bar was made with an empty name. After apply it carries the localized default
            // name with the suffix " 1", read through Text.DB with its German fallback.
            Assert.Equal(Text.DB["PLT_CreateBarDefinition_021", "Neue Stabdefinition"] + " 1", bar.Name);
            Assert.True(library.IsChanged);
        }

        [Fact]
        public void EditedBarDefinitionKeepsItsRotationDepthOverASecondApply()
        {
            var library = new BarDefLibrary();
            library.Reset(ModelTestApp.NewDescription().DataFolder);
            var bar = PRIBEREN.Tests.Inventor.ElementTests.NewBarDefinition("");
            var vm = new CreateBarDefinitionVM(library, bar, null, Theme.Light);
            vm.PanelThicknessMin = new Millimeter(20);
            vm.PanelThicknessMax = new Millimeter(40);
            vm.DefaultPanelThickness = new Millimeter(24);
            Apply(vm);

            // the library's definition opened again, its depth set, applied, changed once more and applied
            var edit = new CreateBarDefinitionVM(library, bar, null, Theme.Light);
            // The depth is applied first. Then only the default thickness changes and the same
            // view model applies again, so the second apply must keep 30 for the depth alongside
            // the new 26.
            edit.RotationPointDepth_W = new Millimeter(30);
            Apply(edit);
            edit.DefaultPanelThickness = new Millimeter(26);
            Apply(edit);

            Assert.Equal(new Millimeter(26), bar.DefaultPanelThickness);
            Assert.Equal(new Millimeter(30), bar.RotationPointDepth_W);
        }

        [Fact]
        public void ParametricProfileWithoutNameIsRefusedWithItsMessage()
        {
            var app = new ModelTestApp(ModelTestApp.NewDescription());
            // The bar list is empty, so a valid name alone cannot make apply possible.
            var vm = new EditParametricProfileVM(app, null, new List<ContextDependentInstance<IBar>>(), app.CurrentParametricProfileLib);

            vm.Name = " ";
            // A name of only whitespace counts as no name; this refusal comes before the check for
            // selected bars.
            Assert.False(vm.CmdApply.CanExecute(null));
            Assert.Equal(Text.DB["PLT_ParametricProfile_039", "Keine Bezeichnung eingetragen"], vm.CurrentApplyMessage);

            vm.Name = "Frame 50";
            // With a name given, the next reason for refusal is the empty bar selection.
            Assert.False(vm.CmdApply.CanExecute(null));
            Assert.Equal(Text.DB["PLT_EditParametricProfile_003", "Keine Stäbe zum Bearbeiten ausgewählt"], vm.CurrentApplyMessage);
        }

        [Fact]
        public void ParametricProfileOfAUsedNameWithAnotherMaterialCanBeSaved()
        {
            var app = new ModelTestApp(ModelTestApp.NewDescription());
            var lib = app.CurrentParametricProfileLib;
            var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
            // The same profile is stored twice: as Frame 50 in aluminium and as Frame 60 in steel.
            // The view model then asks for Frame 50 in steel, a name that is in use, but not with
            // that material.
            lib.Add(profile, PRIBEREN.Model.Definitions.Properties.Material.Alu, "Frame 50");
            lib.Add(profile, PRIBEREN.Model.Definitions.Properties.Material.Steel, "Frame 60");
            var vm = new EditParametricProfileVM(app, null, new List<ContextDependentInstance<IBar>>(), lib);
            vm.CurrentProfile = profile;
            vm.Name = "Frame 50";
            vm.SelectedMaterial = PRIBEREN.Model.Definitions.Properties.Material.Steel;

            // DatabaseTooltip serves as the failure message if saving is refused.
            Assert.True(vm.CanAddToDatabase, vm.DatabaseTooltip);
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
        /// <summary>The add-in's command on its element; the host and ERP collections each run alone, so neither overlaps.</summary>
        [Fact]
        public void ExportCommandSendsTheShownBarsOfTheElement()
        {
            // The ERP connection is set up before the add-in host is started.
            PRIBEREN.Tests.ERPSystems.ERPlusTests.Connect();
            using (var host = new PRIBEREN.Tests.Inventor.ElementTests())
            {
                host.AddBar();
                var vm = host.ViewModel<ERPlusExportVM>("ERPlusExport");
                vm.CmdGetErpProjectNames.Execute(null);
                // Single asserts that the ERP returned exactly one project. It is selected and
                // also kept, because its OrderID names the order file.
                var project = vm.SelectedProject = vm.ERPProjectNames.Single();
                // the order is sent before the result window, where Mono's missing WPF stops the apply
                vm.CmdApply.Execute(null);

                // The order file is <OrderID>.xml in the ERP folder's orders directory. Its
                // PROJECT element must hold exactly one PROFILE, whose length of 1000 comes from
                // the one bar added above.
                var order = XDocument.Load(Path.Combine(PRIBEREN.Tests.ERPSystems.ERPlusTests.ErpFolder.Value, "orders", project.OrderID + ".xml")).Root.Element("PROJECT");
                Assert.Equal("1000", (string)order.Elements("PROFILE").Single().Attribute("length"));
            }
        }
    }
}
