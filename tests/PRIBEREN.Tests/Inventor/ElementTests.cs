using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Bar;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Machinings;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Windows;
using Xunit;

namespace PRIBEREN.Tests.Inventor
{
    /// <summary>The add-in keeps its host in static state (platform factory, current application): one host at a time.</summary>
    [CollectionDefinition(nameof(ElementTests), DisableParallelization = true)]
    public sealed class InventorHostCollection { }

    /// <summary>
    /// The Inventor implementation (006) driven through the host stand-in: the add-in is activated on
    /// an element assembly, which the model reads as its current element.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class ElementTests : WindowHost
    {
        /// <summary>A bar definition of aluminium with a hollow rectangle profile unless another is given.</summary>
        internal static BarDefinition NewBarDefinition(string name = "Frame", string itemNumber = "4711", ParametricProfileType type = ParametricProfileType.RectangleHollow)
        {
            var profile = ParametricProfileGenerator.CreateDefaultProfile(type, ParametricProfileSubType.Sharp);
            return BarDefinition.Create(profile, InsertPosition.Center, Degree.D0, name, new ProfileItemNumber(itemNumber), PRIBEREN.Model.Definitions.Properties.Material.Alu);
        }

        /// <summary>A bar from the origin with a hollow rectangle profile, 100 cm along x unless another end is given.</summary>
        internal IBar AddBar(Point3D? end = null)
        {
            var axis = new Axis(new Point3D(0, 0, 0), end ?? new Point3D(100, 0, 0), new UnitVector3D(0, 0, 1));
            return Element.AddBar(axis, new BarVariantDefinition(NewBarDefinition()));
        }

        static PartComponentDefinition PartOf(IBarPartSegment segment)
            => (PartComponentDefinition)((ComponentOccurrence)segment.PlatformObject.NativeObject).Definition;

        static IBarPartSegment SegmentOf(IBar bar) => bar.PartChains.Single().Segments.Single();

        [Fact]
        public void AddedBarIsAPartWithTheProfileSketchExtrudedToItsLength()
        {
            var bar = AddBar();

            var barOccurrence = (ComponentOccurrence)bar.PlatformObject.NativeObject;
            Assert.Same(Assembly.ComponentDefinition, barOccurrence.Parent);
            var part = PartOf(SegmentOf(bar));
            var sketch = part.Sketches.Cast<PlanarSketch>().Single();
            Assert.NotEmpty(sketch.SketchLines.Cast<SketchLine>());
            var extrusion = part.Features.ExtrudeFeatures.Cast<ExtrudeFeature>().Single();
            Assert.Same(sketch, extrusion.Profile.Parent);
            // the body is as long as the bar (cm), its other sides are the profile's
            var box = part.SurfaceBodies[1].RangeBox;
            var sides = new[] { box.MaxPoint.X - box.MinPoint.X, box.MaxPoint.Y - box.MinPoint.Y, box.MaxPoint.Z - box.MinPoint.Z };
            Assert.Equal(100, sides.Max(), 6);
            Assert.Equal(1000, SegmentOf(bar).CutLength.Value, 6);
        }

        [Fact]
        public void ElementReadBackFromItsAssemblyHasTheBarWithItsDefinitionRouteAndAttributes()
        {
            var bar = AddBar();
            bar.OccurrenceGenData.Set("Note", "checked");

            App.ResetCurrentElement();
            var read = Element.Bars.Single();

            Assert.NotSame(bar, read);
            Assert.Equal(bar.Id, read.Id);
            Assert.Equal("Frame", read.Definition.Name);
            Assert.Equal("Frame", read.Variant.BarDefinition.Name);
            Assert.Equal(100, read.Route.Length, 6);
            Assert.Equal("checked", read.OccurrenceGenData.Get("Note", ""));
            Assert.Equal(1000, SegmentOf(read).CutLength.Value, 6);
        }

        [Fact]
        public void CutPlaneIsRecordedOnTheBarAndCutInItsPart()
        {
            var bar = AddBar();
            var part = PartOf(SegmentOf(bar));
            int features = part.Features.Count;
            var geometry = Host.TransientGeometry;
            var plane = Assembly.ComponentDefinition.WorkPlanes.AddFixed(geometry.CreatePoint(90, 0, 0), geometry.CreateUnitVector(0, 1, 0), geometry.CreateUnitVector(0, 0, 1));

            var tool = Element.CreateCutPlaneTool(plane);
            var cutClass = bar.PartChains.Single().CutClass;
            bar.SetCutPlane(tool, new List<BarCutPlaneData> { new BarCutPlaneData(cutClass, Millimeter.Null, true) });
            Element.EndUpdate(null);

            Assert.Equal(cutClass, bar.GetCutPlane(tool.Id).Single().CutClass);
            Assert.Single(SegmentOf(bar).GetMachinings<IPartPlaneCut>());
            Assert.True(part.Features.Count > features);
        }

        [Fact]
        public void NotchIsRecordedOnTheSegmentAndCutInItsPart()
        {
            var bar = AddBar();
            var part = PartOf(SegmentOf(bar));
            int features = part.Features.Count;
            var cutClass = bar.PartChains.Single().CutClass;
            // a drill of 2 cm across, 10 cm deep, at the middle of the bar
            var drill = MaterialRegion.ToMaterialRegion(new List<ISegment2D> { new Arc2D(new Point2D(-1, 0), new Point2D(1, 0), 1), new Arc2D(new Point2D(-1, 0), new Point2D(1, 0), -1) });
            var position = new Matrix3D(new Point3D(50, 0, 0), Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis);
            var notch = new CutClassNotchSimpleParameters(cutClass, position, drill, new Millimeter(100));

            bar.SetNotch(new BarNotchSimpleParameters(new Dictionary<CutClassData, CutClassNotchSimpleParameters> { { cutClass, notch } }));
            Element.EndUpdate(null);

            Assert.Single(SegmentOf(bar).GetMachinings<INotch>());
            Assert.True(part.Features.Count > features);
        }

        /// <summary>The top face of a framework in the element: a part of one thin plate, 100 x 100 cm.</summary>
        internal IPlanarSurface AddFrameworkSurface() => global::Model.Impl.Inventor.Topology.SurfaceInv.Create(AddFrameworkFace(0));

        /// <summary>A glass of one layer, 8 mm thick.</summary>
        static IPanelDefinition Glass8(string itemNumber) => PanelDefinition.Create("Glass 8", InfillType.Glass,
            new List<PanelLayer> { new PanelLayer(PanelLayerType.Glazing, PRIBEREN.Model.Definitions.Properties.Material.Generic, new Millimeter(8)) }, new PlanarItemNumber(itemNumber));

        /// <summary>A glass panel on a rectangle of the element's plane (a static surface, as from LogiKal), 50 x 90 cm from x0.</summary>
        internal IPanel AddStaticPanel(double x0, string itemNumber = "30002")
        {
            var corners = new List<Point3D> { new Point3D(x0, 0, 0), new Point3D(x0 + 50, 0, 0), new Point3D(x0 + 50, 90, 0), new Point3D(x0, 90, 0) };
            var surface = new PlanarSurface(PRIBEREN.Model.Geometry.Region3D.TryCreate(new[] { Loop3D.Create(corners, PRIBEREN.Model.Orientation.Undefined) }, new UnitVector3D(0, 0, 1)));
            return Element.AddPanel(surface, Glass8(itemNumber));
        }

        [Fact]
        public void PanelOnAFrameworkSurfaceGetsAPartPerLayer()
        {
            var panel = Element.AddPanel(AddFrameworkSurface(), Glass8("P1"));

            var part = (IPanelPart)panel.GetInstances().Single();
            Assert.Equal(8, part.Thickness.Value, 6);
            var panelAssembly = (AssemblyComponentDefinition)((ComponentOccurrence)panel.PlatformObject.NativeObject).Definition;
            var partOccurrence = (ComponentOccurrence)part.PlatformObject.NativeObject;
            Assert.Same(panelAssembly, partOccurrence.Parent);
            // the layer's body: the surface's outline, as thick as the layer (cm)
            var box = ((PartComponentDefinition)partOccurrence.Definition).SurfaceBodies[1].RangeBox;
            Assert.Equal(new[] { 0.8, 100, 100 }, new[] { box.MaxPoint.X - box.MinPoint.X, box.MaxPoint.Y - box.MinPoint.Y, box.MaxPoint.Z - box.MinPoint.Z }.Select(d => Math.Round(d, 6)).OrderBy(d => d));
        }

        [Fact]
        public void PanelOnAStaticSurfaceKeepsItsIdWhenReadBackFromItsAssembly()
        {
            // a surface outside the framework (as from LogiKal) lends the panel no id: the panel makes its own
            var panel = AddStaticPanel(0);

            App.ResetCurrentElement();

            Assert.Equal(panel.Id, Element.Panels.Single().Id);
        }

        [Fact]
        public void PanelReadBackFromAnOccurrenceWithoutAFaceIdIsLeftAsItIsOnUpdate()
        {
            // an occurrence that keeps neither a face id nor a panel id: the panel read from it has no surface and no id
            var stored = (PRIBEREN.Model.PlatformObjects.IPanelPlatformObject)Element.AddPanel(AddFrameworkSurface(), Glass8("P1")).PlatformObject;
            stored.SurfaceId = null;
            stored.PanelId = null;

            App.ResetCurrentElement();
            Element.Update();

            Assert.Null(Element.Panels.Single().Surface);
        }

        [Fact]
        public void ElementEditedInPlaceInsideASubassemblyLeavesNoTransactionOpen()
        {
            // the element sits in a subassembly of the open top assembly, and is edited in place there
            var middle = (AssemblyDocument)Host.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject);
            middle.ComponentDefinition.Occurrences.AddByComponentDefinition(Assembly.ComponentDefinition, Host.TransientGeometry.CreateMatrix());
            var top = (AssemblyDocument)Host.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject);
            top.ComponentDefinition.Occurrences.AddByComponentDefinition(middle.ComponentDefinition, Host.TransientGeometry.CreateMatrix());
            Host.ActiveDocument = top;
            Host.ActiveEditDocument = Assembly;

            _ = App.CurrentObject;

            Assert.Null(Host.TransactionManager.CurrentTransaction);
        }
    }
}
