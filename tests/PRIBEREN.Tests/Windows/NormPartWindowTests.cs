using System;
using System.Linq;
using Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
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
        static global::Inventor.Application Host(ElementTests t) => ((global::Model.Impl.Inventor.InvAddinApplication)t._App).InventorApplication;

        static object CreateViewModel(ElementTests t, string command) => ((InvCommand)t._App.GetCommandByName(command)).CreateViewModel();

        /// <summary>
        /// Under Mono, where WPF does not run, the command stops while it makes its view model, at
        /// the first WPF type the view model touches; the test then drives the model calls of its
        /// apply.
        /// </summary>
        static void StopsAtWpf(ElementTests t, string command)
        {
            var cmd = (InvCommand)t._App.GetCommandByName(command);
            var e = Assert.ThrowsAny<Exception>(() => cmd.CreateViewModel());
            Assert.Contains("System.Windows", e.Message + e.StackTrace);
            Assert.Equal("creating the view model", cmd.Step);
        }

        /// <summary>The edge of the framework's top face (see ElementTests.AddFrameworkSurface) along x at y = 0, as the host hands it out.</summary>
        static EdgeProxy FrameworkEdge(ElementTests t)
        {
            t.AddFrameworkSurface();
            var framework = ((AssemblyDocument)Host(t).ActiveDocument).ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().Last();
            var top = framework.SurfaceBodies[1].Faces.Cast<Face>().First(f => ((global::Inventor.Plane)f.Geometry).Normal.Z > 0.9);
            return top.Edges.Cast<EdgeProxy>().First(e => Math.Abs(e.StartVertex.Point.Y) < 1e-9 && Math.Abs(e.StopVertex.Point.Y) < 1e-9);
        }

        [Fact]
        public void CreateParametricProfilePutsABarOnThePickedFrameworkEdge()
        {
            using (var t = new ElementTests())
            {
                Host(t).CommandManager.PendingPicks().Enqueue(FrameworkEdge(t));
                StopsAtWpf(t, "CreateParametricProfile");

                // what its selection picks, then what its apply makes of the default profile
                var axes = InvPicking.PickAxes((global::Model.Impl.Inventor.InvAddinApplication)t._App, t._App.CurrentObject, "");
                var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
                var definition = new BarVariantDefinition(BarDefinition.Create(profile, InsertPosition.Center, Degree.D0, "Frame", ProfileItemNumber.Empty, PRIBEREN.Model.Definitions.Properties.Material.Alu));
                t._App.CurrentObject.BeginUpdate();
                foreach (var axis in axes)
                    t._App.CurrentObject.Source.AddBar(axis, definition);
                t._App.CurrentObject.EndUpdate(null);

                t._App.ResetCurrentElement();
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
                Host(t).CommandManager.PendingPicks().Enqueue(bar.PlatformObject.NativeObject);

                var vm = (EditParametricProfileVM)CreateViewModel(t, "EditParametricProfile");
                // the profile's width in the dimension table, and its name
                vm.DimensionParameters["width"].Value = new Millimeter(60);
                vm.Name = "Edited";
                CommandVMTests.Apply(vm);

                t._App.ResetCurrentElement();
                var read = t.Element.Bars.Single();
                Assert.Equal("Edited", read.Definition.Name);
                Assert.Equal(60, ParametricProfileVM.TryCreateProfile(read).GetValue("width").Value, 6);
            }
        }
    }
}
