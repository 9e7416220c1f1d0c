/*
 * Drives the tagging, edit chooser, LogiKal import, bar transformation and visibility filter
 * windows through their command view models, then checks what each apply stored. Each test builds
 * geometry through the ElementTests instance in _Start, queues picks in the host, gets the view
 * model by command name, sets the properties its view would bind and executes CmdApply. Most
 * asserts follow a call to ResetCurrentElement, so results come from the element read back rather
 * than from objects held in memory. The visibility test instead reads the host occurrences
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using Model.Impl.Inventor;
using Model.Impl.Inventor.AddIn;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.LogiKal;
using PRIBEREN.ViewModels.CommandVMs;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>
    /// Tagging, visibility filter, bar transformation, LogiKal element import and the edit
    /// chooser, each through its command as the add-in's start makes it on the stand-in host.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class ElementToolWindowTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own host
        /// and element, released in Dispose.
        /// </summary>
        readonly ElementTests _Start = new ElementTests();

        public void Dispose() => _Start.Dispose();

        IApplication App => _Start.App;

        /// <summary>
        /// ElementTests.Pick takes native host objects, so each model reference is unwrapped
        /// through PlatformObject.NativeObject.
        /// </summary>
        void Pick(params IInstanceRef[] picked) => _Start.Pick(picked.Select(i => i.PlatformObject.NativeObject).ToArray());

        /// <summary>
        /// A glass panel of one 8 mm plate layer, item number P1, on the surface that
        /// AddFrameworkSurface returns.
        /// </summary>
        IPanel AddPanel() => _Start.Element.AddPanel(_Start.AddFrameworkSurface(), PanelDefinition.Create("Glass 8", InfillType.Glass,
            new List<PanelLayer> { new PanelLayer(PanelLayerType.Plate, PRIBEREN.Model.Definitions.Properties.Material.Generic, new Millimeter(8)) }, new PlanarItemNumber("P1")));

        /// <summary>The current element made a facade, as the program marks the facades it saves.</summary>
        IFacadeRef Facade()
        {
            ((AssemblyDocument)_Start.Host.ActiveDocument).ComponentDefinition.AttributeSets["GEN"]["ElementComponentType"].Value = "Facade";
            // The attribute is written before the reset, so CurrentObject is read again with the
            // new component type and the cast to IFacadeRef holds.
            App.ResetCurrentElement();
            return (IFacadeRef)App.CurrentObject;
        }

        [Fact]
        public void TaggingGivesEqualBarsOneTag()
        {
            _Start.AddBar();
            _Start.AddBar();
            var tagging = _Start.ViewModel<TaggingVM>("Tagging");

            // One prefix for all categories; the two bars added above share a definition, so they
            // share the number 001.
            tagging.AllCategoriesSelectedTag = "T-";
            tagging.CmdApply.Execute(null);

            App.ResetCurrentElement();
            // Tags are gathered from every segment of every part chain of every bar, in the
            // element's order.
            var tags = _Start.Element.Bars.SelectMany(b => b.PartChains).SelectMany(c => c.Segments).Select(s => s.Tag.Value).ToList();
            Assert.Equal(new[] { "T-001", "T-001" }, tags);

            // by "Artikelnummer" in a second window, with a row for the bar added since the first: the tags typed in the rows of 4711 and 4720
            _Start.Element.AddBar(new Axis(new Point3D(0, 50, 0), new Point3D(100, 50, 0), new UnitVector3D(0, 0, 1)), new BarVariantDefinition(ElementTests.NewBarDefinition("Transom", "4720", ParametricProfileType.RectangleFilled)));
            // A fresh view model, so its rows include the third bar added after the first window
            // was made.
            tagging = _Start.ViewModel<TaggingVM>("Tagging");
            tagging.SelectedFilter = PRIBEREN.ViewModels.CommandVMs.VisibilityFilter.FilterCategory.ItemNumber;
            // Single also checks there is exactly one row for each item number.
            tagging.ItemNumbers.Single(row => row.DisplayName == "4711").Tag = "A-";
            tagging.ItemNumbers.Single(row => row.DisplayName == "4720").Tag = "B-";
            tagging.CmdApply.Execute(null);

            App.ResetCurrentElement();
            tags = _Start.Element.Bars.SelectMany(b => b.PartChains).SelectMany(c => c.Segments).Select(s => s.Tag.Value).ToList();
            // The two equal bars still share one tag under the new prefix A-, and the 4720 bar
            // starts its own count under B-.
            Assert.Equal(new[] { "A-001", "A-001", "B-001" }, tags);
        }

        [Fact]
        public void TaggingOpensOnABarWithoutMaterial()
        {
            var profile = ParametricProfileGenerator.CreateDefaultProfile(ParametricProfileType.RectangleHollow, ParametricProfileSubType.Sharp);
            // The last argument leaves the bar without a material; its category is Frame and its
            // item number 4711.
            _Start.Element.AddBar(new Axis(new Point3D(0, 0, 0), new Point3D(100, 0, 0), new UnitVector3D(0, 0, 1)),
                new BarVariantDefinition(BarDefinition.Create(profile, InsertPosition.Center, Degree.D0, "Frame", new ProfileItemNumber("4711"), null)));
            App.ResetCurrentElement();
            var tagging = _Start.ViewModel<TaggingVM>("Tagging");

            // a row for the bar's category and its item number, none for a material
            Assert.Single(tagging.CategoryItemTagVMs);
            // The asserts below check one row each for the category and the item number, and no
            // material row.
            Assert.Single(tagging.ItemNumbers);
            Assert.Empty(tagging.Materials);
        }

        [Fact]
        public void EditChooserOpensThePanelEditOnItsPicks()
        {
            var panel = AddPanel();
            Pick(panel);
            var chooser = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.EditChooser.EditChooserVM>("EditChooser");
            // The command is fetched before the chooser runs so that the view model it makes can
            // be read afterwards.
            var editPanel = (InvCommand)App.GetCommandByName("EditPanel");

            // under Mono the edit window stops where its view first needs WPF, after its view model is made
            Record.Exception(() => chooser.CmdPanel.Execute(null));

            // The cast holds only if CmdPanel opened the panel edit for the picked panel.
            var edit = (PRIBEREN.ViewModels.CommandVMs.Panels.CreatePanelVM)editPanel.ViewModel;
            Assert.True(edit.IsEditMode);
            edit.DisplayName = "Glass edited";
            edit.CmdApply.Execute(null);
            App.ResetCurrentElement();
            // The new name is read from the panel definition stored in the element.
            Assert.Equal("Glass edited", _Start.Element.Panels.Single().Definition.Name);
        }

        [Fact]
        public void LogiKalElementImportPlacesTheChosenElevationAtThePickedPoints()
        {
            // the user marks the office elevation (counted twice) in the window program
            PriviTiaV3Tests.OnMarkedElevation(_Start, PriviTiaV3Tests._Elevation, () =>
            {
                // The work points are added to the facade's native definition and each one is
                // picked in turn.
                var facade = Facade();
                var points = ComponentHelper.NativeDefinition(facade.Source).WorkPoints;
                _Start.Pick(points.AddFixed(_Start.Host.TransientGeometry.CreatePoint(0, 0, 0)));
                _Start.Pick(points.AddFixed(_Start.Host.TransientGeometry.CreatePoint(300, 0, 0)));
                // CmdSelectPositions takes the two queued picks before CmdApply places the
                // elevation.
                var import = _Start.ViewModel<InvLogiElementImportVM>("LogiElementImport");

                import.CmdSelectPositions.Execute(null);
                import.CmdApply.Execute(null);

                App.ResetCurrentElement();
                var elements = ((IFacadeRef)App.CurrentObject).Source.Elements.ToList();
                // One element is placed for each picked point, each with the mullion and transom
                // of the marked elevation.
                Assert.Equal(2, elements.Count);
                Assert.All(elements, e => Assert.Equal(new[] { "Mullion", "Transom" }, e.Source.Bars.Select(b => b.Definition.Name)));
                // The origins lie 300 apart, the distance between the two work points, to six
                // decimals.
                Assert.Equal(300, elements[0].Transformation.Origin.DistanceTo(elements[1].Transformation.Origin), 6);
            });
        }

        [Fact]
        public void BarTransformationMovesAndTurnsThePickedBar()
        {
            // a bar along an edge of a framework face, with a side on the face and one on the plate's edge
            var edge = (EdgeProxy)_Start.AddFrameworkFace(0).Edges[1];
            // The axis follows edge 1 of framework face 0; the flags false and true are passed to
            // AxisFactory.Create as they stand.
            Pick(_Start.Element.AddBar(global::Model.Impl.Inventor.Topology.AxisFactory.Create((ElementFrameworkImpl)_Start.Element.Framework, edge, false, true), new BarVariantDefinition(ElementTests.NewBarDefinition())));
            var transformation = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.Bars.BarTransformationVM>("BarTransformation");

            // Orientation Surface1, 10 mm along X, 4 mm along Y and a turn of 90 degrees given in
            // radians.
            transformation.ActiveOrientation = AxisTransformOrientation.Surface1;
            transformation.ActiveXTranslation = new Millimeter(10);
            transformation.ActiveYTranslation = new Millimeter(4);
            transformation.ActiveRotation = Degree.D90.ToRadian();
            transformation.CmdApply.Execute(null);

            // opened again on the bar read afresh: the window shows what is stored, and X alone changes
            App.ResetCurrentElement();
            Pick(_Start.Element.Bars.Single());
            transformation = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.Bars.BarTransformationVM>("BarTransformation");
            // Orientation and both offsets are compared as one tuple, so a mismatch in any of them
            // fails the assert.
            Assert.Equal((AxisTransformOrientation.Surface1, 10.0, 4.0), (transformation.ActiveOrientation, transformation.ActiveXTranslation.Value, transformation.ActiveYTranslation.Value));
            transformation.ActiveXTranslation = new Millimeter(20);
            transformation.CmdApply.Execute(null);

            App.ResetCurrentElement();
            var read = _Start.Element.Bars.Single().GetTransformation();
            // Surface1 is stored as GlassAlignment.LEFT.
            Assert.Equal(GlassAlignment.LEFT, read.Alignment);
            // Expected values: planar offset 20 (changed), normal offset 4 (kept) and rotation
            // pi/2, which is 1.570796 once both sides are rounded to six places.
            Assert.Equal(new[] { 20.0, 4.0, Math.Round(Math.PI / 2, 6) }, new[] { read.PlanarOffset.Value, read.NormalOffset.Value, read.Rotation.Value }.Select(v => Math.Round(v, 6)));
        }

        [Fact]
        public void VisibilityFilterShowsAndHidesThePickedPartsInTheHost()
        {
            var panel = AddPanel();
            var bar = _Start.AddBar();
            // the bar's part, hidden in the element (its occurrence as the element's assembly holds it)
            var segment = App.CurrentObject.GetNativeObjectOrProxy(bar.PartChains.Single().Segments.Single());
            // The occurrence is hidden before the window opens, so the bars' row starts invisible.
            segment.Visible = false;
            Pick(bar, panel);
            var filter = _Start.ViewModel<PRIBEREN.ViewModels.CommandVMs.VisibilityFilter.VisibilityFilterVM>("VisibilityFilter");
            // Exactly one CutClassItem row is expected, the one for the bars.
            var bars = filter.Parts.OfType<PRIBEREN.ViewModels.CommandVMs.VisibilityFilter.CutClassItem>().Single();
            Assert.False(bars.IsVisible);

            bars.IsVisible = true;
            // The panel row is hidden while the bar row is shown, so one apply has to change both
            // ways.
            filter.Parts.Single(p => p.PartType == PRIBEREN.ViewModels.CommandVMs.VisibilityFilter.PartType.Panel).IsVisible = false;
            filter.CmdApply.Execute(null);

            // The apply writes visibility straight onto the host occurrences, so these are read
            // without a reset.
            Assert.True(segment.Visible);
            Assert.False(((ComponentOccurrence)panel.PlatformObject.NativeObject).Visible);
        }
    }
}
