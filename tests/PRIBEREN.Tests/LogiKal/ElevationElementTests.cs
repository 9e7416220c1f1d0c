/*
 * Tests that import elevations from the window program's data folder into the host's element and
 * export the element's bars back, checking the bars, cuts, notches, panels and origin ids that
 * result. Each test points the application's LogiKalPath setting at the starter that
 * PriviTiaV3Tests builds, then logs in through the application's own link. The constructor saves
 * the previous setting, and Dispose writes it back before disposing the host, so later tests in
 * the shared collection see the original path. One test switches LogiApi's static version field to
 * the simulation and restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using PRIBEREN.LogiKal;
using PRIBEREN.LogiKal.ApiV3;
using PRIBEREN.LogiKal.Utils;
using PRIBEREN.Model;
using PRIBEREN.Model.Data;
using PRIBEREN.Model.Machinings;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.Tests.Inventor;
using Xunit;

namespace PRIBEREN.Tests.LogiKal
{
    /// <summary>
    /// The link to the window program joined to the program's element (the add-in activated in the
    /// host stand-in): the link is the application's, for the starter of PriviTiaV3Tests' data
    /// folder named in the settings, so it reads the model through the host.
    /// </summary>
    [Collection(nameof(ElementTests))]
    public sealed class ElevationElementTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own host and
        /// element.
        /// </summary>
        readonly ElementTests _Host = new ElementTests();
        readonly string _LogiKalPath;

        public ElevationElementTests()
        {
            _LogiKalPath = App.Settings.LogiKalPath;
        }

        public void Dispose()
        {
            App.Settings.LogiKalPath = _LogiKalPath;
            _Host.Dispose();
        }

        IApplication App => _Host.App;

        /// <summary>
        /// Reading the starter's Value creates the temporary data folder on first use.
        /// LogiKalData.xml and export.xml are read from this folder.
        /// </summary>
        string DataFolder => Path.GetDirectoryName(PriviTiaV3Tests._Starter.Value);

        PriviTiaV3 LogIn()
        {
            // The setting must name the starter before App.LogiKal is read, so that the link
            // belongs to that data folder. The cast throws if the link is not a PriviTiaV3.
            App.Settings.LogiKalPath = PriviTiaV3Tests._Starter.Value;
            var logi = (PriviTiaV3)App.LogiKal;
            // Because || short-circuits, LogIn is only called when the link is not already logged
            // in.
            Assert.True(logi.IsLoggedIn || logi.LogIn());
            return logi;
        }

        [Fact]
        public void ImportedElevationPutsItsBarsWithTheirCutsAndItsPanelIntoTheElement()
        {
            var logi = LogIn();
            var element = _Host.Element;
            // The element is given definition data for the office project before the import.
            element.ExternalData = new LogiElementDefinitionData(new LogiProjectID(PriviTiaV3Tests._Office), 0, "", false, DateTime.MinValue, null, null);

            // The office elevation carries Amount 2 in LogiKalData.xml, and that is the count
            // expected back.
            int amount = logi.ImportElevation(element, PriviTiaV3Tests._Office, PriviTiaV3Tests._Elevation);

            Assert.Equal(2, amount);
            Assert.Equal(new[] { "Mullion", "Transom" }, element.Bars.Select(b => b.Definition.Name));
            // Each Bar in the test data has a STARTCUT, an ENDCUT and one MACHINING. They are
            // expected as two plane cuts and one notch on the bar's single segment.
            foreach (var segment in element.Bars.Select(b => b.PartChains.Single().Segments.Single()))
            {
                Assert.Equal(2, segment.GetMachinings<IPartPlaneCut>().Count());
                Assert.Single(segment.GetMachinings<INotch>());
            }
            Assert.Equal("Glass", element.Panels.Single().Definition.Name);
            var data = (LogiElementDefinitionData)element.ExternalData;
            // One origin id is kept per imported bar and per imported panel.
            Assert.Equal(2, data.BarOriginIds.Count);
            Assert.Single(data.PanelOriginIds);
        }

        [Fact]
        public void AProfileThatStandsTwiceInTheElevationKeepsItsItemNumberOnBothBars()
        {
            var logi = LogIn();
            _Host.Element.ExternalData = new LogiElementDefinitionData(new LogiProjectID(PriviTiaV3Tests._Office), 0, "", false, DateTime.MinValue, null, null);

            // The _Twice elevation holds two Mullion bars with the same item number, 20001.
            logi.ImportElevation(_Host.Element, PriviTiaV3Tests._Office, PriviTiaV3Tests._Twice);

            App.ResetCurrentElement();
            // The ?. yields null when a segment has no item number, and a null fails the
            // comparison.
            Assert.Equal(new[] { "20001", "20001" }, _Host.Element.Bars.Select(b => b.PartChains.Single().Segments.Single().Definition.ProfileItemNumber?.Value));
        }

        [Fact]
        public void LogiExportByVisibilityListsTheBarsThatCameFromLogiKal()
        {
            var logi = LogIn();
            _Host.Element.ExternalData = new LogiElementDefinitionData(new LogiProjectID(PriviTiaV3Tests._Office), 0, "", false, DateTime.MinValue, null, null);
            logi.ImportElevation(_Host.Element, PriviTiaV3Tests._Office, PriviTiaV3Tests._Elevation);
            // This bar did not come from the import, so the export list must leave it out.
            _Host.AddBar();

            App.ResetCurrentElement();
            var export = _Host.ViewModel<PRIBEREN.ViewModels.CommandVMs.LogiKal.LogiExportVM>("LogiExport");

            var listed = export.VisibleInstances.Select(i => i.Reference).ToList();
            Assert.Equal(new[] { "Mullion", "Transom" }, listed.OfType<IBar>().Select(b => b.Definition.Name));
            Assert.Single(listed.OfType<IPanel>());
        }

        [Fact]
        public void ExportedBarsAreANewElevationOfTheProjectReadBackWithTheirProfiles()
        {
            var logi = LogIn();
            _Host.AddBar();
            _Host.AddBar(new PRIBEREN.NetMath.Point3D(0, 100, 0));
            // The position is fetched before the export, because the new Elevation entry is then
            // found under this name.
            var position = logi.GetNextFreePosition(PriviTiaV3Tests._Office);

            // Guid.Empty is the id of the office's Phase element in LogiKalData.xml. The
            // description and the amount 4 are checked against the written entry below.
            Assert.True(logi.ExportGroupProfile(_Host.Element.Bars, _Host.Element.Panels, PriviTiaV3Tests._Office, Guid.Empty, "from the model", 4));

            var created = XDocument.Load(Path.Combine(DataFolder, "LogiKalData.xml")).Descendants("Elevation")
                .Single(e => (string)e.Attribute("Name") == position);
            var elevationId = Guid.Parse((string)created.Attribute("Guid"));
            Assert.Equal("from the model", (string)created.Attribute("UserDescription"));
            Assert.Equal(4, logi.GetElevationAmount(PriviTiaV3Tests._Office, elevationId));
            // The new elevation is read back by its id. The point given to the second bar is
            // expected as the end of its axis.
            var read = logi.ImportElevation(PriviTiaV3Tests._Office, elevationId, null, Path.Combine(DataFolder, "export.xml"));
            Assert.Equal(new[] { "Frame", "Frame" }, read.Bars.Select(b => b.BarDefinition.Name));
            Assert.Equal(new PRIBEREN.NetMath.Point3D(0, 100, 0), read.Bars[1].Axis.End);
            // Each read bar must have exactly one part, and that part is cast to LogiBarPart to
            // reach its item number.
            Assert.All(read.Bars, b => Assert.Equal("4711", ((LogiBarPart)b.BarParts.Single()).BarPartDefinition.ProfileItemNumber.Value));
        }

        [Fact]
        public void SimulationImportsItsSquareWithACutAndNotchesIntoTheElement()
        {
            // LogiApi keeps its version in a private static field. Reflection sets the simulation
            // only while the link is created. The finally block restores V3 even if GetLogiApi
            // throws, because other tests share this static state.
            var mode = typeof(LogiApi).GetField("_LogiApi", BindingFlags.NonPublic | BindingFlags.Static);
            mode.SetValue(null, LogiApiVersion.V3Simulation);
            IPriviTia simulation;
            try
            {
                simulation = new PriviTiaV3Tests.HostLogiApi().GetLogiApi(0, "simulation");
            }
            finally
            {
                mode.SetValue(null, LogiApiVersion.V3);
            }
            var element = _Host.Element;

            // The simulation reports an amount of 3 and puts four bars and one panel into the
            // element.
            Assert.Equal(3, simulation.ImportElevation(element, Guid.NewGuid(), Guid.NewGuid()));

            Assert.Equal(4, element.Bars.Count());
            Assert.Single(element.Panels);
            var first = element.Bars.First().PartChains.Single().Segments.Single();
            Assert.Single(first.GetMachinings<IPartPlaneCut>());
            Assert.Equal(2, first.GetMachinings<INotch>().Count());
        }
    }
}
