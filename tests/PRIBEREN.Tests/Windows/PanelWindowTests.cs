/*
 * Drives the add-in's panel windows through their view models, as the user would use them on a
 * `WindowHost`. Each test adds framework faces and queues picks in the host before running a
 * select command, which takes them. It then sets what the view binds, executes `CmdApply`, and
 * reads the element again to check the panels that were written. Each test gets its own host,
 * which `Dispose` deactivates. The xUnit collection attribute keeps these tests from running in
 * parallel with the other tests in "ElementTests".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.ViewModels.CommandVMs.Interaction;
using PRIBEREN.ViewModels.CommandVMs.Panels;
using PRIBEREN.ViewModels.ControlVMs;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>The panel windows on the stand-in host: the user's picks queued, what the view binds set, applied, read back.</summary>
    [Collection("ElementTests")]
    public sealed class PanelWindowTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test activates the
        /// add-in on its own assembly.
        /// </summary>
        readonly WindowHost _Host = new WindowHost();

        public void Dispose() => _Host.Dispose();

        /// <summary>
        /// Counts the panel's layer parts; `SingleGlass` gives 1, `DoubleGlass` 3 and `TripleGlass`
        /// 5 in these tests.
        /// </summary>
        static readonly Func<IPanel, int> LayerCount = panel => panel.GetInstances().Count;

        IList<IPanel> ReadPanels()
        {
            // The current element is reset first, so the panels come from an element read again
            // rather than from the one the window just changed.
            _Host.App.ResetCurrentElement();
            return _Host.Element.Panels.ToList();
        }

        /// <summary>
        /// Two panels of double glass on two framework faces side by side, made through the window
        /// with "Nur Nachbarflächen" ticked: a face picked between them, apart from both, is not taken.
        /// </summary>
        List<IPanel> AddTwoPanels()
        {
            // Each face is 100 wide, so the faces at 0 and 100 touch while the one at 300 stands
            // apart; it is picked second, between the two neighbours.
            var faces = new[] { _Host.AddFrameworkFace(0), _Host.AddFrameworkFace(300), _Host.AddFrameworkFace(100) };
            var vm = _Host.ViewModel<CreatePanelVM>("CreatePanel");
            // Both settings are needed for the neighbour filter: several faces may be picked, but
            // only adjoining ones are kept, hence 2 of the 3 picks.
            vm.SelectedMode = SurfaceSelectionMode.Multiple;
            vm.IsOnlyNeighborSelectionAllowed = true;
            // Picks are queued before the select command runs, because the command takes them from
            // the queue.
            _Host.Pick(faces);
            vm.CmdSelectEntities.Execute(null);
            Assert.Equal("2 Flächen ausgewählt", vm.SelectionText);
            vm.SelectedPanelVariant = PanelVariant.DoubleGlass;
            // The tooltip is passed as the assertion message, so a failure shows why apply is
            // disabled.
            Assert.True(vm.CmdApply.CanExecute(null), vm.ApplyTooltip);
            vm.CmdApply.Execute(null);
            // Returns the panels of the element as the window left it, without a reset.
            return _Host.Element.Panels.ToList();
        }

        [Fact]
        public void CreatePanelPutsAPanelOfTheChosenLayersOnEachPickedFace()
        {
            AddTwoPanels();

            var panels = ReadPanels();
            Assert.Equal(2, panels.Count);
            Assert.All(panels, panel => Assert.Equal(3, LayerCount(panel)));
            // The smallest start X of each outer loop, rounded: 0 and 100 show that the face at
            // 300 got no panel.
            Assert.Equal(new[] { 0.0, 100.0 }, panels.Select(p => Math.Round(p.Surface.Geometry.OuterLoop.Min(s => s.StartPoint.X))).OrderBy(x => x));
        }

        [Fact]
        public void CreatePanelOpensWithTheLayersOfTheVariantItShows()
        {
            var face = _Host.AddFrameworkFace(0);
            var vm = _Host.ViewModel<CreatePanelVM>("CreatePanel");
            _Host.Pick(face);
            vm.CmdSelectEntities.Execute(null);

            // With no variant chosen, the window shows `SingleGlass`, and applying it gives a
            // single layer part in the host.
            Assert.Equal(PanelVariant.SingleGlass, vm.SelectedPanelVariant);
            Assert.True(vm.CmdApply.CanExecute(null), vm.ApplyTooltip);
            vm.CmdApply.Execute(null);

            var panel = ReadPanels().Single();
            Assert.Equal(1, WindowHost.Occurrence(panel).SubOccurrences.Count);
        }

        [Fact]
        public void CreatePanelKeepsASheetMetalPanelWithAnAddedLayerSheetMetal()
        {
            var face = _Host.AddFrameworkFace(0);
            var vm = _Host.ViewModel<CreatePanelVM>("CreatePanel");
            _Host.Pick(face);
            vm.CmdSelectEntities.Execute(null);
            vm.SelectedPanelVariant = PanelVariant.SheetMetal;
            // "Blech" from the add-layer menu: the variant becomes the user-defined sheet metal one
            vm.AddLayerCommands.First().Item1.Execute(null);
            Assert.Equal(PanelVariant.UserDefinedSheetMetal, vm.SelectedPanelVariant);
            vm.CmdApply.Execute(null);

            var panel = ReadPanels().Single();
            Assert.Equal(InfillType.SheetMetal, panel.Definition.InfillType);
            // Besides the variant, the definition's infill type and part count record the added
            // layer.
            Assert.Equal(4, panel.Definition.Parts.Count);
        }

        [Fact]
        public void CreatePanelTakesTheDefinitionChosenInTheDatabase()
        {
            var face = _Host.AddFrameworkFace(0);
            var layers = new List<PanelLayer>
            {
                new PanelLayer(PanelLayerType.Plate, PRIBEREN.Model.Definitions.Properties.Material.Float, new Millimeter(8), new Millimeter(0)),
                new PanelLayer(PanelLayerType.Spacer, PRIBEREN.Model.Definitions.Properties.Material.Ins_Thermix_TX_Pro, new Millimeter(16), new Millimeter(0)),
                new PanelLayer(PanelLayerType.Plate, PRIBEREN.Model.Definitions.Properties.Material.Float, new Millimeter(10), new Millimeter(0)),
            };
            // The library is reached through the concrete application, and the entry is added
            // before the window's view model is made.
            var lib = ((global::Model.Impl.Inventor.InvAddinApplication)_Host.App).CurrentPanelDefinitionLib;
            lib.Add("Glass 8-16-10", InfillType.Glass, layers, new PRIBEREN.Model.Definitions.Properties.PlanarItemNumber("G81610"));
            var vm = _Host.ViewModel<InvCreatePanelVM>("CreatePanel");
            _Host.Pick(face);
            vm.CmdSelectEntities.Execute(null);

            // the database window itself needs WPF, which Mono lacks: its view model is driven as the window would
            try { vm.CmdOpenDatabase.Execute(null); } catch (Exception) { }
            // The catch lets the test go on only if `DatabaseVM` was set before `Execute` threw.
            var database = (PanelDefinitionDatabaseVM)vm.DatabaseVM;
            // `Single` fails the test if no entry, or more than one, bears this name.
            database.SelectedEntry = database.PanelDefinitionCategories.SelectMany(c => c.LibraryEntries).Single(e => e.Name == "Glass 8-16-10");
            database.CmdOk.Execute(null);
            vm.CmdApply.Execute(null);

            var panel = ReadPanels().Single();
            Assert.Equal("Glass 8-16-10", panel.Definition.Name);
            // Thicknesses follow the layer order of the library entry: 8, 16, 10.
            Assert.Equal(new[] { 8.0, 16, 10 }, panel.GetInstances().Cast<IPanelPart>().Select(p => p.Thickness.Value));
        }

        [Fact]
        public void PanelDatabaseNamesTheCategoryOfAWoodEntry()
        {
            var layers = new List<PanelLayer> { new PanelLayer(PanelLayerType.Plate, PRIBEREN.Model.Definitions.Properties.Material.Ins_Wood, new Millimeter(20), new Millimeter(0)) };
            var lib = ((global::Model.Impl.Inventor.InvAddinApplication)_Host.App).CurrentPanelDefinitionLib;
            lib.Add("Wood 20", InfillType.Wood, layers, new PRIBEREN.Model.Definitions.Properties.PlanarItemNumber("W20"));
            var vm = _Host.ViewModel<InvCreatePanelVM>("CreatePanel");

            try { vm.CmdOpenDatabase.Execute(null); } catch (Exception) { }
            var database = (PanelDefinitionDatabaseVM)vm.DatabaseVM;
            // The wood category must exist exactly once, and its display name is what is checked.
            Assert.Equal("Default", database.PanelDefinitionCategories.Single(c => c.InfillType == InfillType.Wood).DisplayName);
        }

        [Fact]
        public void EditPanelGivesThePickedPanelsTheChosenLayers()
        {
            AddTwoPanels();
            // two windows one after the other, each on the element read afresh (as when the document is opened again)
            foreach (var (variant, layers) in new[] { (PanelVariant.TripleGlass, 5), (PanelVariant.SingleGlass, 1) })
            {
                var panels = ReadPanels();
                // The picks are queued before the view model is made, so the window opens on them,
                // and its layers match the first panel's parts.
                _Host.Pick(panels.Select(WindowHost.Occurrence).ToArray());
                var vm = _Host.ViewModel<CreatePanelVM>("EditPanel");
                Assert.Equal(panels[0].Definition.Parts.Count, vm.PanelLayers.Count);
                // removed and picked again in the window
                vm.CmdRemovePanels.Execute(null);
                Assert.Equal("Füllung selektieren", vm.SelectionText);
                _Host.Pick(panels.Select(WindowHost.Occurrence).ToArray());
                vm.CmdSelectEntities.Execute(null);
                Assert.Equal("2 Füllungen ausgewählt", vm.SelectionText);

                vm.SelectedPanelVariant = variant;
                vm.CmdApply.Execute(null);

                var read = ReadPanels();
                Assert.Equal(2, read.Count);
                Assert.All(read, panel => Assert.Equal(layers, LayerCount(panel)));
                Assert.All(read, panel => Assert.Equal(layers, panel.Definition.Parts.Count));
                // the host holds the new layer parts only
                Assert.All(read, panel => Assert.Equal(layers, WindowHost.Occurrence(panel).SubOccurrences.Count));
            }
        }

        [Fact]
        public void ChangePanelSurfaceMovesThePickedPanelToThePickedFace()
        {
            var panel = AddTwoPanels().First();
            // A face at 400 lies apart from the panels at 0 and 100.
            var other = _Host.AddFrameworkFace(400);
            var vm = _Host.ViewModel<ChangePanelSurfaceVM>("ChangePanelSurface");

            _Host.Pick(WindowHost.Occurrence(panel));
            vm.CmdSelectPanel.Execute(null);
            _Host.Pick(other);
            vm.CmdSelectSurface.Execute(null);
            Assert.True(vm.CmdApply.CanExecute(null), vm.ApplyTooltip);
            vm.CmdApply.Execute(null);

            // The moved panel is found by its id, so the check does not rest on the order of the
            // panels.
            var moved = ReadPanels().Single(p => p.Id.Equals(panel.Id));
            // The moved panel's left edge must now be at 400, to 6 decimal places.
            Assert.Equal(400, moved.Surface.Geometry.OuterLoop.Min(s => s.StartPoint.X), 6);
        }

        [Fact]
        public void ConnectPanelsJoinsThePickedPanels()
        {
            var panels = AddTwoPanels();
            var vm = _Host.ViewModel<ConnectPanelsVM>("ConnectPanels");

            _Host.Pick(panels.Select(WindowHost.Occurrence).ToArray());
            vm.CmdSelectEntities.Execute(null);
            Assert.True(vm.CmdApply.CanExecute(null), vm.ApplyTooltip);
            vm.CmdApply.Execute(null);

            var joined = ReadPanels().Single();
            // The joined panel spans the faces 0–100 and 100–200, so its largest start X is 200.
            Assert.Equal(200, joined.Surface.Geometry.OuterLoop.Max(s => s.StartPoint.X), 6);
        }

        [Fact]
        public void SetPanelInsetsSetsTheTrimOfEveryLayerOnThePickedSide()
        {
            var panel = AddTwoPanels().First();
            // Inventor collections start at 1, so this is the first layer part, and
            // `SurfaceBodies[1]` below is its first body.
            var part = WindowHost.Occurrence(panel).SubOccurrences[1];
            // a side face of the layer part: one across the panel's plane
            var side = part.SurfaceBodies[1].Faces.Cast<Face>().First(f => f.Geometry is global::Inventor.Plane plane && Math.Abs(plane.Normal.Z) < 0.1);
            var vm = _Host.ViewModel<SetPanelInsetsVM>("SetPanelInsets");

            // Only the side face is picked, so the selection text reports one panel side.
            _Host.Pick(side);
            vm.CmdSelectPanelFaces.Execute(null);
            Assert.Equal("1 Füllungsseite", vm.SelectionText);
            // Every layer shown gets a 5 mm trim on that side.
            foreach (var layer in vm.PanelLayers)
                layer.SelectedTrim = new Millimeter(5);
            vm.CmdApply.Execute(null);

            var read = ReadPanels().Single(p => p.Id.Equals(panel.Id)).GetInstances().Cast<IPanelPart>().ToList();
            // The edge id comes from the picked face, and each layer's inset is read for that
            // edge.
            var edge = global::Model.Impl.Inventor.Helpers.ModelRequesterInv.GetPanelEdgeId((FaceProxy)side);
            // Double glass gives 3 layers, and each must report the 5 mm inset.
            Assert.Equal(3, read.Count);
            Assert.All(read, layer => Assert.Equal(5, layer.GetInset(edge).Value, 6));
        }
    }
}
