/*
 * Builds a WindowHost for each test and adds a framework part to its assembly, then drives the bar
 * command view models as their buttons open them. Picks are queued on the host, the view model's
 * select commands consume them, and CmdApply changes the element. After each apply the current
 * element is reset and its bars are read again; routes are compared by their end coordinates
 * rounded to six places. Edges are found by their end points on the framework's top face, and test
 * bars are placed on an axis that AxisFactory builds from a single edge.
 */
using System;
using System.Linq;
using Inventor;
using Model.Impl.Inventor;
using Model.Impl.Inventor.Topology;
using PRIBEREN.Model;
using PRIBEREN.Model.Definitions;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>
    /// The bar windows as the add-in's buttons make them on the Inventor stand-in: the user's picks
    /// are queued in the host (null ends a picking), the window's bound commands are run.
    /// </summary>
    [Collection("ElementTests")]
    public sealed class BarWindowTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts its own host, and Dispose
        /// ends it.
        /// </summary>
        readonly WindowHost _Start = new WindowHost();
        readonly ComponentOccurrence _Framework;

        /// <summary>
        /// An element whose framework is a plate 100 x 100 cm, 1 cm thick; its front edge is split
        /// at x = 50 into two edges.
        /// </summary>
        public BarWindowTests()
        {
            var geometry = _Start.Host.TransientGeometry;
            // A new part document becomes the framework, marked by a GEN attribute set whose
            // ElementComponentType is Framework.
            var framework = ((PartDocument)_Start.Host.Documents.Add(DocumentTypeEnum.kPartDocumentObject)).ComponentDefinition;
            framework.AttributeSets.Add("GEN").Add("ElementComponentType", ValueTypeEnum.kStringType, "Framework");
            var sketch = framework.Sketches.Add(framework.WorkPlanes[3]);
            // Five corners, with (50, 0) lying between (0, 0) and (100, 0), so the front side is
            // drawn as two lines and the solid gets two front edges, 0 to 50 and 50 to 100.
            var corners = new[] { (0, 0), (50, 0), (100, 0), (100, 100), (0, 100) }.Select(c => geometry.CreatePoint2d(c.Item1, c.Item2)).ToList();
            // The modulo closes the outline: for i = 4 the line runs from (0, 100) back to (0, 0).
            for (int i = 0; i < corners.Count; i++)
                sketch.SketchLines.AddByTwoPoints(corners[i], corners[(i + 1) % corners.Count]);
            // The profile is extruded 1 cm in the positive direction as a new body, so the top
            // edges that Edge looks for lie at z = 1.
            framework.Features.ExtrudeFeatures.AddByDistanceExtent(sketch.Profiles.AddForSolid(), 1, PartFeatureExtentDirectionEnum.kPositiveExtentDirection, PartFeatureOperationEnum.kNewBodyOperation);
            // The framework is placed with a new matrix from CreateMatrix, the identity, so
            // occurrence coordinates equal the part's own coordinates.
            _Framework = _Start.Assembly.ComponentDefinition.Occurrences.AddByComponentDefinition(framework, geometry.CreateMatrix());
            // The element is read again so that it includes the framework just added.
            _Start.App.ResetCurrentElement();
        }

        public void Dispose() => _Start.Dispose();

        IElement Element => _Start.Element;

        /// <summary>The framework's top edge from one point to another (z = 1 cm).</summary>
        EdgeProxy Edge(double x0, double y0, double x1, double y1)
            => _Framework.SurfaceBodies[1].Edges.Cast<EdgeProxy>().Single(e =>
            {
                // The cast expects a straight edge; the extruded polygon has only straight edges.
                var line = (LineSegment)e.Geometry;
                // At compares with a tolerance of 1e-6 and requires z = 1, so only edges of the
                // top face can match.
                bool At(Point p, double x, double y) => Math.Abs(p.X - x) < 1e-6 && Math.Abs(p.Y - y) < 1e-6 && Math.Abs(p.Z - 1) < 1e-6;
                // Both directions are accepted, so Edge(0, 0, 50, 0) and Edge(50, 0, 0, 0) find
                // the same edge. Single throws if no edge or more than one edge matches.
                return At(line.StartPoint, x0, y0) && At(line.EndPoint, x1, y1) || At(line.StartPoint, x1, y1) && At(line.EndPoint, x0, y0);
            });

        /// <summary>
        /// Each call wraps a new bar definition from ElementTests.
        /// </summary>
        static IBarVariantDefinition Definition() => new BarVariantDefinition(PRIBEREN.Tests.Inventor.ElementTests.NewBarDefinition());

        /// <summary>A bar along the framework edge, on the axis the framework makes of that edge alone.</summary>
        IBar AddBar(EdgeProxy edge) => Element.AddBar(AxisFactory.Create((ElementFrameworkImpl)Element.Framework, edge, false, true), Definition());

        /// <summary>
        /// Checks a route whatever its direction. The ends are sorted by X, then by Y, so a route
        /// from (100, 0) to (0, 0) is checked as 0, 0, 100, 0.
        /// </summary>
        static void AssertAlong(Axis route, double x0, double y0, double x1, double y1)
        {
            var ends = new[] { route.Start, route.End }.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            // Rounding to six places turns a value such as 99.9999999 into 100 before the exact
            // comparison.
            Assert.Equal(new[] { x0, y0, x1, y1 }, new[] { ends[0].X, ends[0].Y, ends[1].X, ends[1].Y }.Select(d => Math.Round(d, 6)));
        }

        [Fact]
        public void ChangeBarAxisMovesThePickedBarOntoThePickedEdge()
        {
            // The bar starts on the back edge, at y = 100.
            var bar = AddBar(Edge(0, 100, 100, 100));
            var vm = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.Bars.ChangeBarAxisVM>("ChangeBarAxis");

            _Start.Pick(bar.PlatformObject.NativeObject, null, null);
            vm.CmdSelectBar.Execute(null);
            // Only the left front edge, 0 to 50, is picked. In the default selection mode the
            // result still spans the whole front from x = 0 to 100, while the Edge mode in the
            // next test keeps 0 to 50.
            _Start.Pick(Edge(0, 0, 50, 0), null);
            vm.CmdSelectAxes.Execute(null);
            // "Achsen umkehren" unticked after the pick
            vm.InvertAxes = false;
            Assert.True(vm.CmdApply.CanExecute(null));
            vm.CmdApply.Execute(null);

            _Start.App.ResetCurrentElement();
            // Unlike AssertAlong, Ends keeps the order of start and end, so these assertions also
            // check direction.
            double[] Ends(Axis route) => new[] { route.Start.X, route.Start.Y, route.End.X, route.End.Y }.Select(d => Math.Round(d, 6)).ToArray();
            // With InvertAxes false the route starts at x = 0 and ends at x = 100.
            Assert.Equal(new[] { 0.0, 0, 100, 0 }, Ends(Element.Bars.Single().Route));

            // onto the right edge, picked as soon as the bar is, the box unticked before the pick and ticked after it: reversed
            vm = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.Bars.ChangeBarAxisVM>("ChangeBarAxis");
            vm.InvertAxes = false;
            _Start.Pick(Element.Bars.Single().PlatformObject.NativeObject, null, Edge(100, 0, 100, 100), null);
            vm.CmdSelectBar.Execute(null);
            vm.InvertAxes = true;
            vm.CmdApply.Execute(null);

            _Start.App.ResetCurrentElement();
            // The edge was picked as running from (100, 0) to (100, 100); the stored route runs
            // the other way, from (100, 100) to (100, 0).
            Assert.Equal(new[] { 100.0, 100, 100, 0 }, Ends(Element.Bars.Single().Route));
        }

        [Fact]
        public void ChangeBarAxisInShortEdgeModeTakesThePickedEdgeAlone()
        {
            var bar = AddBar(Edge(0, 100, 100, 100));
            var vm = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.Bars.ChangeBarAxisVM>("ChangeBarAxis");

            _Start.Pick(bar.PlatformObject.NativeObject, null, null);
            vm.CmdSelectBar.Execute(null);
            _Start.Pick(Edge(0, 0, 50, 0), null);
            // The mode is switched after the edge is queued, and CmdSelectAxes is not run; the
            // apply still puts the bar on the picked 0 to 50 edge.
            vm.SelectionMode = PRIBEREN.ViewModels.CommandVMs.AxisSelectionMode.Edge;
            vm.CmdApply.Execute(null);

            _Start.App.ResetCurrentElement();
            // The bar is found by its Id, and AssertAlong ignores direction, so only the end
            // points (0, 0) and (50, 0) are checked.
            AssertAlong(Element.Bars.Single(b => b.Id == bar.Id).Route, 0, 0, 50, 0);
        }

        [Fact]
        public void ConnectBarsJoinsThePickedBarsIntoOne()
        {
            var first = AddBar(Edge(0, 0, 50, 0));
            var second = AddBar(Edge(50, 0, 100, 0));
            var vm = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.Bars.ConnectBarsVM>("ConnectBars");

            // Both bars go into one picking, which the null ends.
            _Start.Pick(first.PlatformObject.NativeObject, second.PlatformObject.NativeObject, null);
            vm.CmdSelectBars.Execute(null);
            vm.CmdApply.Execute(null);

            _Start.App.ResetCurrentElement();
            // The halves 0 to 50 and 50 to 100 become one bar from 0 to 100; Single fails if two
            // bars remain.
            AssertAlong(Element.Bars.Single().Route, 0, 0, 100, 0);
        }

        [Fact]
        public void CreateBarPutsABarOfTheChosenDefinitionOnEachPickedEdge()
        {
            var library = _Start.App.CurrentBarDefLibrary;
            var definition = Definition().BarDefinition;
            // Both the bar definition and the part definition it references go into the app's
            // library before the window is opened.
            library.Add(definition);
            library.Add(definition.PartReferences.Single().PartDefinition);
            var vm = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.Bars.CreateBarVM>("CreateBar");

            vm.BarDefinitionSelector.SelectedDefinitionID = definition.Id;
            // Two edges in one picking: the right side and the back.
            _Start.Pick(Edge(100, 0, 100, 100), Edge(0, 100, 100, 100), null);
            vm.CmdSelectAxes.Execute(null);
            vm.CmdApply.Execute(null);

            _Start.App.ResetCurrentElement();
            // Ordering by the sum of the end Y values puts the right edge first (0 + 100 = 100)
            // and the back edge second (100 + 100 = 200).
            var bars = Element.Bars.OrderBy(b => b.Route.Start.Y + b.Route.End.Y).ToList();
            Assert.Equal(2, bars.Count);
            Assert.All(bars, b => Assert.Equal("Frame", b.Definition.Name));
            AssertAlong(bars[0].Route, 100, 0, 100, 100);
            AssertAlong(bars[1].Route, 0, 100, 100, 100);
        }
    }
}
