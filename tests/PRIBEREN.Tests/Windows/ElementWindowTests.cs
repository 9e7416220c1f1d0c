using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.LogiKal;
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

        /// <summary>The facade of framework sheets at x 0, 200 and 300, its element on the first, read afresh; the second's face and the first's.</summary>
        (IElementRef Element, FaceProxy Target, FaceProxy First) AddElementAndTarget()
        {
            var faces = AddFramework(0, 200, 300);
            AddElement(faces[0]);
            _Host.App.ResetCurrentElement();
            return (Facade.Elements.Single(), faces[1], faces[0]);
        }

        /// <summary>
        /// The connecting window's picks: the element, then the face it goes on, then the edge there
        /// for its first bar, each picking ended by the user; applied.
        /// </summary>
        void Connect(string command, IElementRef element, FaceProxy target)
        {
            var vm = _Host.ViewModel<global::PRIBEREN.ViewModels.Core.CommandVM>(command);
            Exception failure = null;
            vm.ExceptionAction = e => failure = e;

            _Host.Pick(WindowHost.Occurrence(element), null, target, null, target.Edges[1], null);
            ((vm as global::PRIBEREN.ViewModels.CommandVMs.Elements.ConnectElementVM)?.CmdSelectElement
                ?? ((global::PRIBEREN.ViewModels.CommandVMs.LogiKal.LogiElementConnectVM)vm).CmdSelectElement).Execute(null);
            Assert.True(vm.CmdApply.CanExecute(null), vm.ApplyTooltip);
            vm.CmdApply.Execute(null);
            Assert.Null(failure);
        }

        /// <summary>The ends of the bars of the facade's one element as they lie in the facade, read back from it.</summary>
        IEnumerable<double> BarXs()
        {
            _Host.App.ResetCurrentElement();
            var element = Facade.Elements.Single();
            return element.Source.Bars.SelectMany(bar => new[] { bar.Route.Transformed(element.Transformation).Start.X, bar.Route.Transformed(element.Transformation).End.X });
        }

        int HostOccurrences => _Host.Assembly.ComponentDefinition.Occurrences.Count;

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

        [Fact]
        public void ConnectElementPutsThePickedElementOnThePickedFace()
        {
            var target = AddElementAndTarget().Target;
            // a bar of the facade lies under the edge the user picks
            var frame = (global::Model.Impl.Inventor.ElementFrameworkImpl)Facade.Framework;
            Facade.AddBar(global::Model.Impl.Inventor.Topology.AxisFactory.Create(frame, (EdgeProxy)target.Edges[1], true, true), new BarVariantDefinition(PRIBEREN.Tests.Inventor.ElementTests.NewBarDefinition()));
            _Host.App.ResetCurrentElement();
            var occurrences = HostOccurrences;

            Connect("ConnectElement", Facade.Elements.Single(), target);

            // its first bar along the bottom edge, in line with the next sheet's
            Assert.All(BarXs(), x => Assert.InRange(x, 200 - 1e-6, 300 + 1e-6));
            Assert.Equal(4, Facade.Elements.Single().Source.Bars.Count);
            Assert.Equal(occurrences, HostOccurrences);
        }

        /// <summary>The office elevation imported as a frame of 1 x 1 m into the facade, read afresh.</summary>
        void ImportOfficeFrame()
        {
            PriviTiaV3Tests.OnMarkedElevation(_Host, PriviTiaV3Tests._Elevation, () => PriviTiaV3Tests.Import(_Host),
                PriviTiaV3Tests.Bar("Mullion", "20001", 0, 0, 0, 1000, 90),
                PriviTiaV3Tests.Bar("Head", "20003", 0, 1000, 1000, 1000, 90),
                PriviTiaV3Tests.Bar("Jamb", "20004", 1000, 1000, 1000, 0, 90),
                PriviTiaV3Tests.Bar("Sill", "20005", 1000, 0, 0, 0, 90));
            _Host.App.ResetCurrentElement();
        }

        [Fact]
        public void LogiElementConnectPutsAnImportedElementOnThePickedFace()
        {
            var target = AddFramework(0, 200)[1];
            ImportOfficeFrame();
            var occurrences = HostOccurrences;

            Connect("LogiElementConnect", Facade.Elements.Single(), target);

            Assert.All(BarXs(), x => Assert.InRange(x, 200 - 1e-6, 300 + 1e-6));
            Assert.Equal(occurrences, HostOccurrences);
        }

        [Fact]
        public void LogiElementConnectAsksForTheNextElementFirstAfterApply()
        {
            var target = AddFramework(0, 200)[1];
            ImportOfficeFrame();
            var occurrence = WindowHost.Occurrence(Facade.Elements.Single());
            var vm = _Host.ViewModel<global::PRIBEREN.ViewModels.CommandVMs.LogiKal.LogiElementConnectVM>("LogiElementConnect");

            // after the apply the user picks the element once more, as the window's first field asks
            _Host.Pick(occurrence, null, target, null, target.Edges[1], null, occurrence, null);
            vm.CmdSelectElement.Execute(null);
            vm.CmdApply.Execute(null);

            Assert.Same(occurrence, vm.SelectedElement == null ? null : WindowHost.Occurrence(vm.SelectedElement));
        }

        [Fact]
        public void DetachFromSurfaceDropsTheLinkOfAnElementConnectElementConnected()
        {
            var (element, target, _) = AddElementAndTarget();
            Connect("ConnectElement", element, target);
            _Host.App.ResetCurrentElement();
            var connected = (ElementRef)Facade.Elements.Single();
            Assert.NotNull(connected.GetUsedAxisIds());

            _Host.Pick(WindowHost.Occurrence(connected), null);
            _Host.ViewModel<global::PRIBEREN.ViewModels.Core.CommandVM>("DetachFromSurface").CmdApply.Execute(null);

            _Host.App.ResetCurrentElement();
            Assert.Null(((ElementRef)Facade.Elements.Single()).GetUsedAxisIds());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReplaceWithElementCopyPutsANewElementOfTheNameInThePickedOnesPlace(bool connected)
        {
            FaceProxy first = null;
            if (!connected)
                AddElement(AddFramework(0, 200)[0]);
            else
            {
                (var placed, var target, first) = AddElementAndTarget();
                Connect("ConnectElement", placed, target);
            }
            // the facade as the window finds it: read from its assembly
            _Host.App.ResetCurrentElement();
            var element = Facade.Elements.Single();
            var vm = _Host.ViewModel<global::PRIBEREN.ViewModels.CommandVMs.Elements.ReplaceWithElementCopyVM>("ReplaceWithElementCopy");

            _Host.Pick(WindowHost.Occurrence(element));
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
            if (connected)
            {
                // the copy is connected onto another face
                Connect("ConnectElement", copy, first);
                Assert.All(BarXs(), x => Assert.InRange(x, -1e-6, 100 + 1e-6));
            }
        }
    }
}
