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
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;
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

        /// <summary>A bar of one cut class on the given route, as the platform hands it to the cut window.</summary>
        private static Fake<IBar> Bar(IElement parent, Point3D start, Point3D end)
        {
            var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
            var part = BarDefinition.Create(profile, InsertPosition.Center, Degree.D0, "Frame", new ProfileItemNumber("4711"), Material.Alu).PartReferences.Single();
            var segment = new Fake<IBarPartSegment>().Returns(nameof(IBarPartSegment.Definition), part.PartDefinition).Object;
            var chain = new Fake<IBarPartChain>()
                .Returns(nameof(IBarPartChain.CutClass), new CutClassData(PanelSide.Inside, CutClass.Base))
                .Returns(nameof(IBarPartChain.Sector), PanelSide.Inside)
                .Returns(nameof(IBarPartChain.Definition), part)
                .Returns(nameof(IBarPartChain.Segments), new List<IBarPartSegment> { segment }.AsReadOnly());
            return new Fake<IBar>()
                .Returns(nameof(IBar.Route), new Axis(start, end, new UnitVector3D(0, 0, 1)))
                .Returns(nameof(IBar.Parent), parent)
                .Returns(nameof(IBar.PartChains), new List<IBarPartChain> { chain.Object }.AsReadOnly())
                .Returns(nameof(IBar.GetInstances), new List<IInstanceRef> { segment })
                .Returns(nameof(IBar.GetSegmentTransformation), Matrix2D.Identity);
        }

        [Fact]
        public void MutualCutIsSetOnBothBarsOfTheJoint()
        {
            var element = new Fake<IElement>();
            var elementRef = new Fake<IElementRef>().Returns(nameof(IElementRef.Source), element.Object);
            var bar = Bar(element.Object, new Point3D(0, 0, 0), new Point3D(100, 0, 0));
            var border = Bar(element.Object, new Point3D(100, 0, 0), new Point3D(100, 100, 0));

            var vm = new CutBarsVM(elementRef.Object, bar.Object) { Border = border.Object };
            // What the cut class editor writes (its selection handler runs through
            // Dispatcher.InvokeAsync, which Mono's WindowsBase lacks).
            vm.CutParams.GetParams(vm.CutClasses.Single().CutClassData).IsMutual = true;
            Apply(vm);

            var cut = element.Calls.Single(c => c.Name == nameof(IElement.SetCut)).Args;
            Assert.Same(bar.Object, cut[0]);
            Assert.Same(border.Object, cut[1]);
            var barKind = ((BarCutParams)cut[2]).GetParams(new CutClassData(PanelSide.Inside, CutClass.Base)).Kind;
            var borderCut = border.Calls.Single(c => c.Name == nameof(IBar.SetCut)).Args;
            Assert.Same(bar.Object, borderCut[0]);
            Assert.Equal(barKind.Invert(), ((BarCutParams)borderCut[1]).GetParams(new CutClassData(PanelSide.Inside, CutClass.Base)).Kind);
        }

        /// <summary>The create-panel window of the host program hands its picked surfaces over this way.</summary>
        private sealed class CreatePanelOnSurfaces : CreatePanelVM
        {
            internal CreatePanelOnSurfaces(IElementRef element, ModelTestApp app, params IPlanarSurface[] surfaces)
                : base(element, app.CurrentMaterialLib, app.CurrentPanelDefinitionLib, Path.Combine(app.Settings.DataFolder, "panels.xml"), null, false, null)
            {
                _SelectedSurfaces = surfaces;
            }
        }

        [Fact]
        public void CreatedPanelIsAddedToTheElementOnTheSelectedSurface()
        {
            var app = new ModelTestApp(ModelTestApp.NewDescription());
            var element = new Fake<IElement>();
            var elementRef = new Fake<IElementRef>().Returns(nameof(IElementRef.Source), element.Object);
            var surface = new Fake<IPlanarSurface>().Object;

            var vm = new CreatePanelOnSurfaces(elementRef.Object, app, surface);
            vm.SelectedPanelVariant = PanelVariant.DoubleGlass;
            vm.DisplayName = "Double glazing";
            Apply(vm);

            var added = element.Calls.Single(c => c.Name == nameof(IElement.AddPanel)).Args;
            Assert.Same(surface, added[0]);
            var definition = (IPanelDefinition)added[1];
            Assert.Equal("Double glazing", definition.Name);
            Assert.Equal(vm.PanelLayers.Count, definition.Parts.Count);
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

        private sealed class FixedWeights : ModelRequester
        {
            protected override PRIBEREN.NetMath.Plane GetCutPlane(IMachining machining) => null;
            public override Kilogramm GetWeight(IInstance instance) => new Kilogramm(20);
            public override bool IsVisible(IBarPartSegment segment, IElementRef context) => true;
        }

        [Fact]
        public void ExportWritesTheOrderOfTheChosenProjectToTheErp()
        {
            var erp = ConnectErp();
            var app = new ModelTestApp(ModelTestApp.NewDescription());
            var corners = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(50, 0, 0), new Point3D(50, 90, 0), new Point3D(0, 90, 0) };
            var surface = new PlanarSurface(PRIBEREN.Model.Geometry.Region3D.TryCreate(new[] { Loop3D.Create(corners, Orientation.Undefined) }, new UnitVector3D(0, 0, 1)));
            var definition = PanelDefinition.Create("Glass 24", InfillType.Glass, new List<PanelLayer> { new PanelLayer(PanelLayerType.Plate, Material.Float, new Millimeter(24), null) }, new PlanarItemNumber("30002"));
            var panel = new Fake<IPanel>().Returns(nameof(IPanel.Definition), definition).Returns(nameof(IPanel.Surface), surface).Object;
            var elevation = new Fake<IElementRef>()
                .Returns(nameof(IElementRef.Bars), new List<IBar>().AsReadOnly())
                .Returns(nameof(IElementRef.Panels), new List<IPanel> { panel }.AsReadOnly())
                .Returns(nameof(IElementRef.Fasteners), new List<IFastener>().AsReadOnly());

            var vm = new ERPlusExportVM(erp, elevation.Object, new FixedWeights(), app.ItemNumbersManager);
            vm.Components.Add(panel);
            vm.CmdGetErpProjectNames.Execute(null);
            var project = vm.ERPProjectNames.Single();
            vm.SelectedProject = project;
            CommandVMTests.Apply(vm);

            Assert.Equal(ResultStatus.OK, project.ERPValidationResult.Status);
            var erpFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "ERPlusNET.Api").Location);
            var order = XDocument.Load(Path.Combine(erpFolder, "orders", project.OrderID + ".xml")).Root.Element("PROJECT");
            Assert.Equal(project.Name, (string)order.Attribute("label"));
            Assert.Equal("30002", (string)order.Element("PLATE").Attribute("item"));
        }
    }
}
