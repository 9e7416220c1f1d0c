/*
 * Runs the split, cut plane, cut bars and cut class windows on an element that ElementTests
 * starts. Picks are queued on the host, and each view model is applied through
 * CommandVMTests.Apply. Work planes across x are added to the element assembly and picked as split
 * or cut planes. After apply, the current element is reset and bars, plane splits, cut plane
 * tools, cut parameters and notch contours are read back from it by Id; the cut class test reads
 * the written library file instead. Each test gets its own host, which Dispose ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.ViewModels;
using PRIBEREN.ViewModels.CommandVMs.CutBar;
using PRIBEREN.ViewModels.CommandVMs.SplitBar;
using PRIBEREN.ViewModels.ControlVMs;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>
    /// The cut and split windows as the add-in makes them (the add-in activated on the host stand-in),
    /// with the user's picks queued in the host and their result read back from the element assembly.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class CutSplitWindowTests : IDisposable
    {
        /// <summary>
        /// A new ElementTests for each test instance, ended by Dispose.
        /// </summary>
        readonly ElementTests _Host = new ElementTests();

        public void Dispose() => _Host.Dispose();

        IApplication App => _Host.App;

        /// <summary>A work plane of the element across x at the given distance (cm).</summary>
        WorkPlane PlaneAcrossX(double x)
        {
            var geometry = _Host.Host.TransientGeometry;
            // The plane passes through (x, 0, 0) and is spanned by the y and z unit vectors, so it
            // stands across the x axis at that distance.
            return _Host.Assembly.ComponentDefinition.WorkPlanes.AddFixed(geometry.CreatePoint(x, 0, 0), geometry.CreateUnitVector(0, 1, 0), geometry.CreateUnitVector(0, 0, 1));
        }

        [Fact]
        public void SplitBarSplitsThePickedBarAtThePickedPlaneInEachWindow()
        {
            var bar = _Host.AddBar();
            // Each plane is applied in a window of its own, one at 40 cm and one at 70 cm.
            foreach (var x in new[] { 40.0, 70.0 })
            {
                var vm = _Host.ViewModel<SplitBarVM>("SplitBar");
                _Host.Pick(WindowHost.Occurrence(bar));
                vm.CmdSelectBar.Execute(null);
                _Host.Pick(PlaneAcrossX(x));
                vm.CmdSelectPlane.Execute(null);
                CommandVMTests.Apply(vm);
            }

            App.ResetCurrentElement();
            var read = App.CurrentObject.Source.GetBar(bar.Id);
            var splits = App.CurrentObject.Source.GetPlaneSplits(read);
            // Both splits are kept, one from each window.
            Assert.Equal(2, splits.Count);
            // Each split has exactly one offset entry, keyed by the cut class of the bar's only
            // part chain.
            Assert.All(splits, split => Assert.Equal(bar.PartChains.Single().CutClass, split.OffsetsAndGaps.Keys.Single()));
            // Two cuts split the part chain into three segments.
            Assert.Equal(3, read.PartChains.Single().Segments.Count());
        }

        [Fact]
        public void PlaneLookedAtByTheCutPlaneWindowStillSplits()
        {
            var bar = _Host.AddBar();
            var plane = PlaneAcrossX(40);
            // The cut plane window is opened and given the bar but never applied; the split window
            // opened after it must still split at the plane.
            var cutPlane = _Host.ViewModel<SplitBarVM>("BarCutPlane");
            _Host.Pick(WindowHost.Occurrence(bar));
            cutPlane.CmdSelectBar.Execute(null);
            var vm = _Host.ViewModel<SplitBarVM>("SplitBar");

            _Host.Pick(WindowHost.Occurrence(bar));
            vm.CmdSelectBar.Execute(null);
            _Host.Pick(plane);
            vm.CmdSelectPlane.Execute(null);
            CommandVMTests.Apply(vm);

            // Read without resetting the element: exactly one plane split for the bar.
            Assert.Single(App.CurrentObject.Source.GetPlaneSplits(bar));
        }

        /// <summary>
        /// Two cut plane windows on one element; in the second a bar is added after the plane, chosen
        /// in the bar list and given its own offset.
        /// </summary>
        [Fact]
        public void BarCutPlaneCutsThePickedBarsWithThePickedPlaneInEachWindow()
        {
            var bar = _Host.AddBar();
            // A second bar, from the origin to (100, 100, 0). It is picked only in the second
            // window, through CmdSelectBars.
            var added = _Host.AddBar(new Point3D(100, 100, 0));
            var first = _Host.ViewModel<SplitBarVM>("BarCutPlane");
            _Host.Pick(WindowHost.Occurrence(bar));
            first.CmdSelectBar.Execute(null);
            _Host.Pick(PlaneAcrossX(90));
            first.CmdSelectPlane.Execute(null);
            // The offset of 5 entered for the single cut class is read back as -5 below.
            first.CutClasses.Single().OffsetGui = new Millimeter(5);
            CommandVMTests.Apply(first);

            var second = _Host.ViewModel<SplitBarVM>("BarCutPlane");
            _Host.Pick(WindowHost.Occurrence(bar));
            second.CmdSelectBar.Execute(null);
            _Host.Pick(PlaneAcrossX(10));
            second.CmdSelectPlane.Execute(null);
            _Host.Pick(WindowHost.Occurrence(added), null);
            second.CmdSelectBars.Execute(null);
            // The selection is cleared and only the last listed bar is selected before its offset
            // of 7 is set.
            second.SelectedBars.Clear();
            second.SelectedBars.Add(second.Bars.Last());
            second.CutClasses.Single().OffsetGui = new Millimeter(7);
            CommandVMTests.Apply(second);

            App.ResetCurrentElement();
            var element = App.CurrentObject.Source;
            // Each applied window adds its own cut plane tool; the first tool is the one at 90 cm.
            Assert.Equal(2, element.CutPlaneTools.Count);
            var cut = element.GetBar(bar.Id).GetCutPlane(element.CutPlaneTools.First().Id).Single();
            Assert.Equal(bar.PartChains.Single().CutClass, cut.CutClass);
            // The entered offsets come back negated, 5 as -5 and 7 as -7, compared to six decimal
            // places.
            Assert.Equal(-5, cut.Offset.Value, 6);
            Assert.Equal(-7, element.GetBar(added.Id).GetCutPlane(element.CutPlaneTools.Last().Id).Single().Offset.Value, 6);
        }

        [Fact]
        public void CutClassWindowWritesTheNewClassToTheLibraryAndThenRefusesItsName()
        {
            // A GUID in the name keeps it apart from any class already stored in the library file.
            var name = "Sash " + Guid.NewGuid().ToString("N");
            var vm = _Host.ViewModel<CreateOrEditCutClassVM>("CreateOrEditCutClass");

            vm.InternalName = name;
            vm.CutClassLabels.First().UserSpecificName = "Flügel";
            CommandVMTests.Apply(vm);

            // the window stays open after Apply: the same name again is refused
            Assert.False(vm.CmdApply.CanExecute(null));
            Assert.Equal("Der Name ist bereits vorhanden.", vm.CurrentApplyMessage);
            App.ResetCurrentElement();
            // The class is checked in the file itself: cutclasses.lib in the data folder is
            // loaded, and its German display name must be the label entered above.
            var stored = CutClassLib.LoadFrom(App.Settings.DataFolder + "cutclasses.lib").Items.Single(c => c.Name == name);
            Assert.Equal("Flügel", stored.GetDisplayName("de"));
        }

        /// <summary>A bar as ElementTests adds it, from the origin to the given end, whose profile has a notch contour: a drill of 2 cm across.</summary>
        IBar AddBarWithNotchContour(Point3D end)
        {
            var definition = ElementTests.NewBarDefinition("Transom", "4712");
            // Two arcs with the same end points, (-1, 0) and (1, 0), with the radius given as 1
            // and -1, form the drill.
            var drill = MaterialRegion.ToMaterialRegion(new List<ISegment2D> { new Arc2D(new Point2D(-1, 0), new Point2D(1, 0), 1), new Arc2D(new Point2D(-1, 0), new Point2D(1, 0), -1) });
            definition.PartReferences.Single().PartDefinition.NotchContours = new MaterialRegions { drill };
            return App.CurrentObject.Source.AddBar(new Axis(new Point3D(0, 0, 0), end, new UnitVector3D(0, 0, 1)), new BarVariantDefinition(definition));
        }

        [Fact]
        public void CutBarsCutsThePickedBarAtItsBorderWithTheChosenKindMutuallyAndNotch()
        {
            var bar = AddBarWithNotchContour(new Point3D(100, 0, 0));
            var border = _Host.AddBar(new Point3D(0, 100, 0));
            var vm = _Host.ViewModel<CutBarsVM>("CutBars");

            // The picks, in order: the bar to cut, then its border bar. CmdSelectBar is given
            // "Bar" as its parameter.
            _Host.Pick(WindowHost.Occurrence(bar), WindowHost.Occurrence(border));
            vm.CmdSelectBar.Execute("Bar");
            var cutClass = vm.CutClasses.Single();
            vm.SelectedCutClasses.Add(cutClass);
            // A plain butt cut, mutual and with a notch, for the single cut class.
            vm.SelectedCutKind = BarCutKind.PLAIN_BUTT;
            vm.Mutual = true;
            cutClass.IsNotch = true;
            // "Ausklinkung..." selects the cut class in the notch window's view model and opens the
            // window (NotchView), which stops under Mono; its bindings are set here on that view model.
            Record.Exception(() => cutClass.CmdopenNotch.Execute(null));
            var notches = vm.NotchesVM;
            // The latch gap of 3 and the first edge offset of 2 are set on the notch view model,
            // which is applied on its own before the cut view model.
            notches.ActiveCutClassNotches.AxisGapLatch = new Millimeter(3);
            notches.ActiveCutClassNotches.NotchesData.Single().CmdOpenNotch.Execute(null);
            notches.ActiveCutClassNotches.SelectedOffsetNotch.OffsetPerEdge.First().Value = new Millimeter(2);
            CommandVMTests.Apply(notches);
            CommandVMTests.Apply(vm);

            App.ResetCurrentElement();
            var element = App.CurrentObject.Source;
            bar = element.GetBar(bar.Id);
            border = element.GetBar(border.Id);
            // The cut is mutual: the picked bar gets the chosen plain butt cut against the border,
            // and the border gets a continuous plain cut against the bar.
            Assert.Equal(BarCutKind.PLAIN_BUTT, BarHelper.GetCutParams(bar, border).GetParams(cutClass.CutClassData).Kind);
            Assert.Equal(BarCutKind.CONTINUOUS_PLAIN, BarHelper.GetCutParams(border, bar).GetParams(cutClass.CutClassData).Kind);
            var notch = element.GetLNWorkParams(bar, border)[cutClass.CutClassData].Contours.Single();
            Assert.True(notch.IsActive);
            Assert.Equal(3, notch.AxisGapLatch.Value, 6);
            // Only the first edge offset was set, so the offsets read back are 2 and 0.
            Assert.Equal(new[] { 2.0, 0.0 }, notch.EdgesOffsets.Select(o => o.Value));
        }
    }
}
