using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ComponentOccurrence = Inventor.ComponentOccurrence;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.Tests.LogiKal;
using PRIBEREN.Tests.ViewModels;
using PRIBEREN.ViewModels.CommandVMs.LogiKal;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>The LogiKal export window as the add-in's button makes it, on the LogiKal data folder of the LogiKal tests.</summary>
    [Collection(nameof(ElementTests))]
    public class LogiExportWindowTests
    {
        [Fact]
        public void ExportSendsTheShownPanelsToAProjectListedAfterLogin()
        {
            using (var host = new ElementTests())
            {
                host.App.Settings.LogiKalPath = PriviTiaV3Tests._Starter.Value;
                try
                {
                    host.AddStaticPanel(0);
                    var hidden = host.AddStaticPanel(60);
                    host.App.ResetCurrentElement();
                    ((ComponentOccurrence)host.Element.Panels.Single(p => p.Id == hidden.Id).PlatformObject.NativeObject).Visible = false;

                    // the link as a new session finds it: not logged in
                    host.App.LogiKal.LogOut();
                    var vm = host.ViewModel<LogiExportVM>("LogiExport");
                    Assert.Single(vm.VisibleInstances);
                    vm.SelectedProjectName = vm.LogiProjectNames.Single(p => p.ProjGuid == PriviTiaV3Tests._Office);
                    vm.PositionLabel = "East wall";
                    CommandVMTests.Apply(vm);
                    // the same export again under a new position label alone
                    vm.PositionLabel = "West wall";
                    CommandVMTests.Apply(vm);

                    var folder = Path.GetDirectoryName(PriviTiaV3Tests._Starter.Value);
                    var elevations = XDocument.Load(Path.Combine(folder, "LogiKalData.xml")).Descendants("Elevation").ToList();
                    Assert.Single(elevations, e => (string)e.Attribute("UserDescription") == "West wall");
                    var elevation = elevations.Single(e => (string)e.Attribute("UserDescription") == "East wall");
                    var data = XDocument.Load(Path.Combine(folder, (string)elevation.Attribute("File") ?? "elevations/" + (string)elevation.Attribute("Guid") + ".xml"));
                    Assert.Single(data.Descendants("PANEL"));
                }
                finally
                {
                    host.App.Settings.LogiKalPath = "";
                }
            }
        }

        [Fact]
        public void UpdateOpensNoWindowWithoutALink()
        {
            using (var host = new WindowHost("Facade"))
                Assert.Null(host.ViewModel<object>("LogiElementUpdate"));
        }
    }

    /// <summary>The ERP export window as the add-in's button makes it; runs in the ERP collection (one export at a time).</summary>
    [Collection(nameof(ERPlusExportVMTests))]
    public class ERPlusExportWindowTests
    {
        /// <summary>The export of the host's element (read afresh) to the ERP's one project, applied.</summary>
        static InvERPlusExportVM Export(WindowHost host)
        {
            host.App.ResetCurrentElement();
            var vm = host.ViewModel<InvERPlusExportVM>("ERPlusExport");
            vm.CmdGetErpProjectNames.Execute(null);
            vm.SelectedProject = vm.ERPProjectNames.Single();
            // the result window is made where Mono's missing WPF stops the apply
            vm.CmdApply.Execute(null);
            return vm;
        }

        [Fact]
        public void UnknownArticleIsShownInTheResultWindowAndNotSent()
        {
            PRIBEREN.Tests.ERPSystems.ERPlusTests.Connect();
            using (var host = new ElementTests())
            {
                // an article the ERP does not know, on a panel read back from its assembly
                host.AddStaticPanel(0, "99999");

                var result = Export(host).ExportedData;
                Assert.False(result.IsExportSuccess);
                Assert.True(result.HasError);
                Assert.Equal(ResultStatus.ItemNumberNotValid, result.ExportedItemsCombined.Single().Status);
                Assert.Equal(0, result.OrderID);
            }
            // bars that LogiElementImport, then LogiElementUpdate brought from LogiKal go with their own articles
            using (var host = new WindowHost("Facade"))
            {
                // an elevation of the same project with the same mullion profile, imported before
                PriviTiaV3Tests.OnMarkedElevation(host, PriviTiaV3Tests._Twice, () => PriviTiaV3Tests.Import(host));
                PriviTiaV3Tests.OnMarkedElevation(host, PriviTiaV3Tests._Elevation, () =>
                {
                    PriviTiaV3Tests.Import(host);
                    var order = XDocument.Load(Path.Combine(PRIBEREN.Tests.ERPSystems.ERPlusTests.ErpFolder.Value, "orders", Export(host).ExportedData.OrderID + ".xml"));
                    Assert.Equal(new[] { "20001", "20001", "20001", "20002" }, order.Descendants("PROFILE").Select(p => (string)p.Attribute("item")));
                });
                PriviTiaV3Tests.OnMarkedElevation(host, PriviTiaV3Tests._Elevation, () =>
                {
                    CommandVMTests.Apply(host.ViewModel<LogiElementUpdateVM>("LogiElementUpdate"));
                    var vm = Export(host);
                    Assert.True(vm.HasInvalidItemNumbers);
                    Assert.Equal(ResultStatus.ItemNumberNotValid, vm.ExportedData.ExportedItemsCombined.Single(i => i.Status != ResultStatus.OK).Status);
                }, PriviTiaV3Tests.Bar("Mullion", "20001", 0, 0, 0, 2000, 45), PriviTiaV3Tests.Bar("Head", "20003", 0, 2000, 1500, 2000, 90));
            }
        }

        [Fact]
        public void FastenersGoToTheOrderCountedInPieces()
        {
            PRIBEREN.Tests.ERPSystems.ERPlusTests.Connect();
            using (var host = new ElementTests())
            {
                // two screws of one definition from the norm catalogue
                FastenerDataTree Find(FastenerDataTree node) => node.DefinitionFamily?.Stack == @"PIECE\DIN933\DIN933" ? node : node.Nodes?.Select(Find).FirstOrDefault(n => n != null);
                var screw = FastenerDefinition.Create(Find(NormPartsLibrary.GetFastenerDefinitions()).DefinitionFamily, "M8", "ZN", new Millimeter(40), Millimeter.Null, Material.Steel, PieceItemNumber.Empty);
                host.Element.AddFastener(screw, Matrix3D.Identity);
                host.Element.AddFastener(screw, Matrix3D.CreateTranslation(new Vector3D(100, 0, 0)));

                var order = XDocument.Load(Path.Combine(PRIBEREN.Tests.ERPSystems.ERPlusTests.ErpFolder.Value, "orders", Export(host).ExportedData.OrderID + ".xml"));
                var piece = order.Descendants("PIECE").Single();
                Assert.Equal("2", (string)piece.Attribute("amount"));
                Assert.Equal("piece", (string)piece.Attribute("unit"));
            }
        }
    }
}
