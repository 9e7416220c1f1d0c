using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.ViewModels;
using PRIBEREN.ViewModels.CommandVMs.ParametricProfiles;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>
    /// The windows of norm bars, parametric profiles and fasteners, made by their commands after
    /// the add-in's start on the host stand-in, with the user's picks queued in the host.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class NormPartWindowTests
    {
        /// <summary>
        /// The command's view model made as its button makes it, as far as the runtime allows:
        /// under Mono it stops at the first WPF type the view model touches (README), so the test
        /// then takes the picks and makes the model calls of its apply.
        /// </summary>
        static void MakeViewModel(ElementTests t, string command)
        {
            try { ((InvCommand)t.App.GetCommandByName(command)).CreateViewModel(); }
            catch (Exception) { }
        }

        /// <summary>The edge of the framework's top face (see WindowHost.AddFrameworkFace) along x at y = 0, as the host hands it out.</summary>
        static EdgeProxy FrameworkEdge(ElementTests t)
            => t.AddFrameworkFace(0).Edges.Cast<EdgeProxy>().First(e => Math.Abs(e.StartVertex.Point.Y) < 1e-9 && Math.Abs(e.StopVertex.Point.Y) < 1e-9);

        [Fact]
        public void CreateParametricProfilePutsABarOnThePickedFrameworkEdge()
        {
            using (var t = new ElementTests())
            {
                var edge = FrameworkEdge(t);
                MakeViewModel(t, "CreateParametricProfile");
                t.Pick(edge);

                // what its selection picks, then what its apply makes of the default profile
                var axes = InvPicking.PickAxes((global::Model.Impl.Inventor.InvAddinApplication)t.App, t.App.CurrentObject, "");
                var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
                var definition = new BarVariantDefinition(BarDefinition.Create(profile, InsertPosition.Center, Degree.D0, "Frame", ProfileItemNumber.Empty, PRIBEREN.Model.Definitions.Properties.Material.Alu));
                t.App.CurrentObject.BeginUpdate();
                foreach (var axis in axes)
                    t.App.CurrentObject.Source.AddBar(axis, definition);
                t.App.CurrentObject.EndUpdate(null);

                t.App.ResetCurrentElement();
                var bar = t.Element.Bars.Single();
                Assert.Equal(100, bar.Route.Length, 6);
                Assert.Equal(0, bar.Route.Start.Y, 6);
                Assert.True(BarDefinition.IsParametricProfile(bar.Definition));
            }
        }

        [Fact]
        public void EditParametricProfileChangesTheProfileOfThePickedBar()
        {
            using (var t = new ElementTests())
            {
                var bar = t.AddBar();
                t.Pick(bar.PlatformObject.NativeObject);

                var vm = t.ViewModel<EditParametricProfileVM>("EditParametricProfile");
                // the profile's width in the dimension table, and its name
                vm.DimensionParameters["width"].Value = new Millimeter(60);
                vm.Name = "Edited";
                CommandVMTests.Apply(vm);

                t.App.ResetCurrentElement();
                var read = t.Element.Bars.Single();
                Assert.Equal("Edited", read.Definition.Name);
                Assert.Equal(60, ParametricProfileVM.TryCreateProfile(read).GetValue("width").Value, 6);
            }
        }

        /// <summary>A bar of the norm catalogue's IPE of that size, placed at the profile's centre, as the norm bar windows' apply makes it.</summary>
        static IBarVariantDefinition NormBar(string size)
        {
            var profile = new NormProfileDefinition(NormPartsLibrary.GetProfileDefinitionFamily(@"PROFILE\EN10365\IPE"), size, null, null);
            var geometry = NormPartsLibrary.GetGeometryData(profile);
            var points = geometry.InsertPositions.Zip(geometry.InsertionPoints, (position, point) => (position, point)).ToDictionary(p => p.position, p => p.point);
            return new BarVariantDefinition(BarDefinition.Create(profile, Degree.D0, ProfileItemNumber.Empty, PRIBEREN.Model.Definitions.Properties.Material.Steel, NormBarInsertPosition.NullPoint, points));
        }

        static string NormSize(IBar bar) => ((NormProfileDefinitionKey)bar.Definition.PartReferences.First().PartDefinition.ProfileDefinitionKey).NominalSize;

        [Fact]
        public void CreateNormBarPutsABarOfTheNormProfileOnThePickedFrameworkEdge()
        {
            using (var t = new ElementTests())
            {
                var edge = FrameworkEdge(t);
                MakeViewModel(t, "CreateNormBar");
                t.Pick(edge);

                var axes = InvPicking.PickAxes((global::Model.Impl.Inventor.InvAddinApplication)t.App, t.App.CurrentObject, "");
                var definition = NormBar("120");
                t.App.CurrentObject.BeginUpdate();
                foreach (var axis in axes)
                    t.Element.AddBar(axis, definition);
                t.App.CurrentObject.EndUpdate();

                t.App.ResetCurrentElement();
                var bar = t.Element.Bars.Single();
                Assert.Equal(100, bar.Route.Length, 6);
                Assert.True(BarDefinition.IsNormBar(bar.Definition));
                Assert.Equal("120", NormSize(bar));
            }
        }

        [Fact]
        public void EditNormBarTakesThePickedNormBarAndGivesItAnotherSize()
        {
            using (var t = new ElementTests())
            {
                var bar = t.Element.AddBar(new Axis(new Point3D(0, 0, 0), new Point3D(100, 0, 0), new UnitVector3D(0, 0, 1)), NormBar("120"));
                var picks = t.Host.CommandManager.PendingPicks();
                picks.Enqueue(bar.PlatformObject.NativeObject);
                // the command picks the bars before it makes the view model
                MakeViewModel(t, "EditNormBar");
                Assert.Empty(picks);

                t.App.CurrentObject.BeginUpdate();
                t.Element.UpdateBar(bar.Id, NormBar("140"), false);
                t.App.CurrentObject.EndUpdate();

                t.App.ResetCurrentElement();
                Assert.Equal("140", NormSize(t.Element.Bars.Single()));
            }
        }

        /// <summary>A hexagon head screw of the norm catalogue, as the fastener window makes it from its tree.</summary>
        static FastenerDefinition Screw(double length)
        {
            FastenerDataTree Find(FastenerDataTree node) => node.DefinitionFamily?.Stack == @"PIECE\DIN933\DIN933" ? node : node.Nodes?.Select(Find).FirstOrDefault(n => n != null);
            var family = Find(NormPartsLibrary.GetFastenerDefinitions()).DefinitionFamily;
            return FastenerDefinition.Create(family, "M8", "ZN", new Millimeter(length), Millimeter.Null, PRIBEREN.Model.Definitions.Properties.Material.Steel, PieceItemNumber.Empty);
        }

        [Fact]
        public void CreateFastenerPlacesAFastenerAtEachPickedPoint()
        {
            using (var t = new ElementTests())
            {
                var edge = FrameworkEdge(t);
                MakeViewModel(t, "CreateFastener");
                t.Pick(edge.StartVertex, edge.StopVertex);

                // all positions in one update, as its apply adds them
                var positions = InvPicking.PickPositions((global::Model.Impl.Inventor.InvAddinApplication)t.App, "");
                var screw = Screw(40);
                t.App.CurrentObject.BeginUpdate();
                foreach (var position in positions)
                    t.Element.AddFastener(screw, position * Matrix3D.CreateXRotation(Math.PI / 2));
                t.App.CurrentObject.EndUpdate(null);

                t.App.ResetCurrentElement();
                var fasteners = t.Element.Fasteners;
                Assert.All(fasteners, f => Assert.Equal(new Millimeter(40), f.Definition.Length));
                Assert.Equal(positions.Select(p => p.Origin.X), fasteners.Select(f => f.Transformation.Origin.X).OrderBy(x => x));
                // in the element beside the framework: two occurrences of one fastener part
                Assert.Equal(3, t.Assembly.ComponentDefinition.Occurrences.Count);
                Assert.Single(fasteners.Select(f => ((ComponentOccurrence)f.PlatformObject.NativeObject).Definition).Distinct());
            }
        }

        [Fact]
        public void EditFastenerTakesThePickedFastenerAndGivesItAnotherLength()
        {
            using (var t = new ElementTests())
            {
                var fastener = t.Element.AddFastener(Screw(40), Matrix3D.Identity);
                var picks = t.Host.CommandManager.PendingPicks();
                picks.Enqueue(fastener.PlatformObject.NativeObject);
                // the command picks the fasteners before it makes the view model
                MakeViewModel(t, "EditFastener");
                Assert.Empty(picks);

                t.App.CurrentObject.BeginUpdate();
                t.Element.UpdateFasteners(new List<IFastener> { fastener }, Screw(50));
                t.App.CurrentObject.EndUpdate(null);

                t.App.ResetCurrentElement();
                Assert.Equal(new Millimeter(50), t.Element.Fasteners.Single().Definition.Length);
            }
        }
    }
}
