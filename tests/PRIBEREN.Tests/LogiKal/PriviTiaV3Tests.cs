using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIBEREN.LogiKal;
using PRIBEREN.LogiKal.ApiV3;
using Xunit;

namespace PRIBEREN.Tests.LogiKal
{
    /// <summary>
    /// The link to the window program as the host's LogiApi hands it out (API V3, version check
    /// included), over a data folder made here: the starter stand-in and LogiKalData.xml with an
    /// office project (one elevation whose 3D data has two bars and a glass panel) in the top
    /// project centre and a school project in a nested centre. LogiApi keeps one link in static
    /// state, so the LogiKal tests share the non-parallel collection of the host tests.
    /// </summary>
    [Collection(nameof(PRIBEREN.Tests.Inventor.ElementTests))]
    public class PriviTiaV3Tests
    {
        internal static readonly Guid _Office = Guid.NewGuid(), _School = Guid.NewGuid(), _Elevation = Guid.NewGuid(), _Twice = Guid.NewGuid();

        internal sealed class HostLogiApi : LogiApi
        {
            internal HostLogiApi() : base(null) { }
        }

        internal static readonly Lazy<string> _Starter = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "pribtest-logikal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "elevations"));
            var starter = Path.Combine(folder, "LogiKalStarter.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogiKalStarter.exe"), starter);

            new XElement("LogiKal",
                new XElement("ProjectCenter", new XAttribute("Guid", Guid.NewGuid()), new XAttribute("Name", "Projects"),
                    new XElement("Project", new XAttribute("Guid", _Office), new XAttribute("Name", "Office"), new XAttribute("JobNumber", "J-1"),
                        // the export goes to the phase with the empty id
                        new XElement("Phase", new XAttribute("Guid", Guid.Empty), new XAttribute("Name", "Phase 1"),
                            new XElement("Elevation", new XAttribute("Guid", _Elevation), new XAttribute("Name", "1"), new XAttribute("Amount", 2)),
                            new XElement("Elevation", new XAttribute("Guid", _Twice), new XAttribute("Name", "2"), new XAttribute("Amount", 1)))),
                    new XElement("ProjectCenter", new XAttribute("Guid", Guid.NewGuid()), new XAttribute("Name", "Archive"),
                        new XElement("Project", new XAttribute("Guid", _School), new XAttribute("Name", "School"), new XAttribute("JobNumber", "J-2"),
                            new XElement("Phase", new XAttribute("Guid", Guid.NewGuid()), new XAttribute("Name", "Phase 1"))))))
                .Save(Path.Combine(folder, "LogiKalData.xml"));

            new XElement("ELEVATION", new XAttribute("guid", _Elevation),
                    Bar("Mullion", "20001", 0, 0, 0, 2000, 45),
                    Bar("Transom", "20002", 0, 1000, 1500, 1000, 90),
                    new XElement("PANEL", new XAttribute("guid", Guid.NewGuid()), new XAttribute("name", "Glass"), new XAttribute("thickness", 24),
                        new XAttribute("material", "GLASS"), new XAttribute("item", "30002"), Point("NORMAL", 0, 0, 1),
                        Line(0, 0, 1500, 0), Line(1500, 0, 1500, 1000), Line(1500, 1000, 0, 1000), Line(0, 1000, 0, 0)))
                .Save(Path.Combine(folder, "elevations", _Elevation + ".xml"));
            // one profile standing twice
            new XElement("ELEVATION", new XAttribute("guid", _Twice), Bar("Mullion", "20001", 0, 0, 0, 2000, 90), Bar("Mullion", "20001", 1500, 0, 1500, 2000, 90))
                .Save(Path.Combine(folder, "elevations", _Twice + ".xml"));
            return starter;
        });

        static XElement Point(string name, double x, double y, double z) =>
            new XElement(name, new XAttribute("x", x), new XAttribute("y", y), new XAttribute("z", z));

        static XElement Line(double x1, double y1, double x2, double y2) =>
            new XElement("LINE3D", new XAttribute("x1", x1), new XAttribute("y1", y1), new XAttribute("z1", 0),
                                   new XAttribute("x2", x2), new XAttribute("y2", y2), new XAttribute("z2", 0));

        internal static XElement Bar(string name, string item, double x1, double y1, double x2, double y2, double startAngle)
        {
            var contour = new XElement("CONTOUR", new XAttribute("material", "ALUMINUM"),
                new XElement("LINE", new XAttribute("x1", 0), new XAttribute("y1", 0), new XAttribute("x2", 50), new XAttribute("y2", 0)),
                new XElement("LINE", new XAttribute("x1", 50), new XAttribute("y1", 0), new XAttribute("x2", 50), new XAttribute("y2", 120)),
                new XElement("LINE", new XAttribute("x1", 50), new XAttribute("y1", 120), new XAttribute("x2", 0), new XAttribute("y2", 120)),
                new XElement("LINE", new XAttribute("x1", 0), new XAttribute("y1", 120), new XAttribute("x2", 0), new XAttribute("y2", 0)));
            return new XElement("BAR", new XAttribute("guid", Guid.NewGuid()), new XAttribute("supplier", "Alu Systems"),
                new XElement("AXIS", Point("START", x1, y1, 0), Point("END", x2, y2, 0), Point("NORMAL", 0, 0, 1)),
                new XElement("PART", new XAttribute("guid", Guid.NewGuid()), new XAttribute("name", name), new XAttribute("item", item), new XAttribute("main", true),
                    contour,
                    new XElement("STARTCUT", new XAttribute("angle1", startAngle), new XAttribute("angle2", 90), Line(x1, y1, x1 + 50, y1), Line(x1 + 50, y1, x1 + 50, y1 + 1), Line(x1 + 50, y1 + 1, x1, y1)),
                    new XElement("ENDCUT", Line(x2, y2, x2 + 50, y2), Line(x2 + 50, y2, x2 + 50, y2 + 1), Line(x2 + 50, y2 + 1, x2, y2)),
                    new XElement("MACHINING", new XAttribute("id", 1), new XAttribute("type", "C"), new XAttribute("diameter", 8),
                        Point("POINT", x1, y1 + 100, 0), Point("POINT", x1, y1 + 100, 60))));
        }

        /// <summary>
        /// The work runs while the office's elevation that is named (of the given bars, if any) is the
        /// one the user marked in the window program, in a new version, for the link named in the
        /// host's settings and not yet logged in; the data folder and the setting are restored after.
        /// </summary>
        internal static void OnMarkedElevation(PRIBEREN.Tests.Windows.WindowHost host, Guid marked, Action work, params XElement[] bars)
        {
            var folder = Path.GetDirectoryName(_Starter.Value);
            var data = Path.Combine(folder, "LogiKalData.xml");
            var elevation = Path.Combine(folder, "elevations", marked + ".xml");
            var (savedData, savedElevation, logiKalPath) = (XDocument.Load(data), XDocument.Load(elevation), host.App.Settings.LogiKalPath);
            try
            {
                if (bars.Length > 0)
                    new XElement("ELEVATION", new XAttribute("guid", marked), bars).Save(elevation);
                var changed = new XDocument(savedData);
                var entry = changed.Descendants("Elevation").Single(e => (Guid)e.Attribute("Guid") == marked);
                entry.SetAttributeValue("Selected", "true");
                entry.SetAttributeValue("VersionGuid", Guid.NewGuid());
                changed.Save(data);
                host.App.Settings.LogiKalPath = _Starter.Value;
                host.App.LogiKal.LogOut();
                work();
            }
            finally
            {
                savedData.Save(data);
                savedElevation.Save(elevation);
                host.App.Settings.LogiKalPath = logiKalPath;
            }
        }

        /// <summary>LogiElementImport of the marked elevation into the host's facade, placed once at the point the user picks.</summary>
        internal static void Import(PRIBEREN.Tests.Windows.WindowHost host)
        {
            host.Pick(host.Assembly.ComponentDefinition.WorkPoints.AddFixed(host.Host.TransientGeometry.CreatePoint(0, 300, 0)));
            var import = host.ViewModel<global::Model.Impl.Inventor.AddIn.InvLogiElementImportVM>("LogiElementImport");
            import.CmdSelectPositions.Execute(null);
            import.CmdApply.Execute(null);
        }

        static PriviTiaV3 LogIn()
        {
            var logi = new HostLogiApi().GetLogiApi(0, _Starter.Value) as PriviTiaV3;
            Assert.NotNull(logi);
            Assert.True(logi.IsCompatibleLogiKalVersion);
            Assert.True(logi.IsLoggedIn || logi.LogIn());
            return logi;
        }

        [Fact]
        public void LogInListsTheProjectsOfAllProjectCentres()
        {
            var logi = LogIn();

            var projects = logi.GetProjectsList();

            Assert.Equal(new[] { _Office, _School }, projects.Select(p => p.ProjGuid).OrderBy(g => g == _School));
            Assert.Equal("J-2", projects.Single(p => p.ProjGuid == _School).OrderNumber);
        }
    }
}
