using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.NetMath;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>The element windows on a facade of the stand-in host: the user's picks queued, what the view binds set, applied, read back.</summary>
    [Collection("ElementTests")]
    public sealed class ElementWindowTests : IDisposable
    {
        readonly WindowHost _Host = new WindowHost("Facade");

        public void Dispose() => _Host.Dispose();

        IFacade Facade => (IFacade)_Host.Element;

        /// <summary>The facade's framework: one part of sheets of 100 x 100 cm at the given x; their faces.</summary>
        List<FaceProxy> AddFramework(params double[] xs)
        {
            var geometry = _Host.Host.TransientGeometry;
            var framework = ((PartDocument)_Host.Host.Documents.Add(DocumentTypeEnum.kPartDocumentObject)).ComponentDefinition;
            framework.AttributeSets.Add("GEN").Add("ElementComponentType", ValueTypeEnum.kStringType, "Framework");
            foreach (var x in xs)
            {
                var sketch = framework.Sketches.Add(framework.WorkPlanes[3]);
                sketch.SketchLines.AddAsTwoPointRectangle(geometry.CreatePoint2d(x, 0), geometry.CreatePoint2d(x + 100, 100));
                framework.Features.ExtrudeFeatures.AddByDistanceExtent(sketch.Profiles.AddForSolid(), 0.0, PartFeatureExtentDirectionEnum.kPositiveExtentDirection, PartFeatureOperationEnum.kNewBodyOperation);
            }
            var occurrence = _Host.Assembly.ComponentDefinition.Occurrences.AddByComponentDefinition(framework, geometry.CreateMatrix());
            _Host.App.ResetCurrentElement();
            return occurrence.SurfaceBodies.Cast<SurfaceBody>().Select(b => (FaceProxy)b.Faces[1]).ToList();
        }

        /// <summary>An element of the facade on the face, with a bar along each of its framework axes and a panel.</summary>
        IElementRef AddElement(FaceProxy face)
        {
            var definition = PRIBEREN.Tests.Inventor.ElementTests.NewBarDefinition();
            var element = Facade.CreateElement("E", new[] { global::Model.Impl.Inventor.Topology.SurfaceInv.Create(face) }, new ElementID());
            element.BeginUpdate();
            foreach (var axis in ((global::Model.Impl.Inventor.ElementFrameworkImpl)element.Framework).Axes)
                element.AddBar(axis, new BarVariantDefinition(definition));
            element.AddPanel(element.Framework.GetOccupiedSurface().PlanarSurfaces.Single().surface, PanelDefinition.DefaultSingleGlass);
            element.EndUpdate(null);
            return Facade.AddElement(element, Matrix3D.Identity);
        }

        static ComponentOccurrence Occurrence(IElementRef element) => (ComponentOccurrence)element.PlatformObject.NativeObject;

        /// <summary>
        /// The facade of two framework sheets at x 0 and 200, its element on the first; the
        /// facade's framework has its axes along the second, as its elements and bars give it.
        /// </summary>
        (IElementRef Element, FaceProxy Target) AddElementAndTarget()
        {
            var faces = AddFramework(0, 200);
            var element = AddElement(faces[0]);
            var frame = (global::Model.Impl.Inventor.ElementFrameworkImpl)Facade.Framework;
            foreach (EdgeProxy edge in faces[1].Edges)
                frame.AddAxis(global::Model.Impl.Inventor.Topology.AxisFactory.Create(frame, edge, true, true));
            return (element, faces[1]);
        }

        /// <summary>The ends of the bars of the facade's one element as they lie in the facade, read back from it.</summary>
        IEnumerable<double> BarXs()
        {
            _Host.App.ResetCurrentElement();
            var element = Facade.Elements.Single();
            return element.Source.Bars.SelectMany(bar => new[] { bar.Route.Transformed(element.Transformation).Start.X, bar.Route.Transformed(element.Transformation).End.X });
        }

        [Fact]
        public void ElementMadeOnTheFacadesFrameworkKeepsItsAxesAndOccupiedSurfaceWhenReadBack()
        {
            AddElement(AddFramework(0, 200)[0]);

            _Host.App.ResetCurrentElement();
            var framework = Facade.Elements.Single().Source.Framework;

            Assert.Equal(4, ((global::Model.Impl.Inventor.ElementFrameworkImpl)framework).Axes.Count);
            var occupied = framework.GetOccupiedSurface().PlanarSurfaces.Single().surface;
            Assert.Equal(new[] { 0.0, 100 }, occupied.Geometry.OuterLoop.Select(segment => segment.StartPoint.X).Distinct().OrderBy(x => x));
        }

        [Theory]
        [InlineData("ConnectElement")]
        [InlineData("LogiElementConnect")]
        public void ConnectingWindowPutsThePickedElementOnThePickedFace(string command)
        {
            var (element, target) = AddElementAndTarget();
            var vm = _Host.ViewModel<global::PRIBEREN.ViewModels.Core.CommandVM>(command);
            Exception failure = null;
            vm.ExceptionAction = e => failure = e;

            // the element, then the face it goes on, then the edge there for its first bar; each picking ended by the user
            _Host.Pick(Occurrence(element), null, target, null, target.Edges[1], null);
            ((vm as global::PRIBEREN.ViewModels.CommandVMs.Elements.ConnectElementVM)?.CmdSelectElement
                ?? ((global::PRIBEREN.ViewModels.CommandVMs.LogiKal.LogiElementConnectVM)vm).CmdSelectElement).Execute(null);
            Assert.True(vm.CmdApply.CanExecute(null), vm.ApplyTooltip);
            vm.CmdApply.Execute(null);

            Assert.Null(failure);
            Assert.All(BarXs(), x => Assert.InRange(x, 200 - 1e-6, 300 + 1e-6));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReplaceWithElementCopyPutsANewElementOfTheNameInThePickedOnesPlace(bool connected)
        {
            if (!connected)
                AddElement(AddFramework(0, 200)[0]);
            else
            {
                var (placed, target) = AddElementAndTarget();
                var connect = _Host.ViewModel<global::PRIBEREN.ViewModels.CommandVMs.Elements.ConnectElementVM>("ConnectElement");
                _Host.Pick(Occurrence(placed), null, target, null, target.Edges[1], null);
                connect.CmdSelectElement.Execute(null);
                connect.CmdApply.Execute(null);
            }
            // the facade as the window finds it: read from its assembly
            _Host.App.ResetCurrentElement();
            var element = Facade.Elements.Single();
            var vm = _Host.ViewModel<global::PRIBEREN.ViewModels.CommandVMs.Elements.ReplaceWithElementCopyVM>("ReplaceWithElementCopy");

            _Host.Pick(Occurrence(element));
            vm.CmdSelectElement.Execute(null);
            vm.NewName = "Copy";
            Assert.True(vm.CmdApply.CanExecute(null), vm.ApplyTooltip);
            Exception failure = null;
            vm.ExceptionAction = e => failure = e;
            vm.CmdApply.Execute(null);
            Assert.Null(failure);

            _Host.App.ResetCurrentElement();
            var copy = Facade.Elements.Single();
            Assert.StartsWith("Copy", copy.DisplayName);
            Assert.NotEqual(element.Source.Id, copy.Source.Id);
            Assert.Equal(4, copy.Source.Bars.Count);
            Assert.NotNull(Assert.Single(copy.Source.Panels).Surface);
            Assert.Single(_Host.Assembly.ComponentDefinition.Occurrences.Cast<ComponentOccurrence>(), o => o.Definition is AssemblyComponentDefinition);
        }
    }
}
