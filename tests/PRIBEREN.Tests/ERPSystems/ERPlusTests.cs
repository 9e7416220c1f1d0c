/*
 * Sets up a throwaway ERPlus installation once per test process, sends one order through the
 * client it yields, and reads the stored order file back. The first read of ErpFolder creates a
 * temp folder with the API assembly copied from the test output and article and project lists
 * beside it, then points the registry value at that folder. Connect forces that setup before
 * asking ERPFactory for a client. Order builds a PROJECTS holding one project whose item numbers
 * match the listed articles and project. The test validates and sends it, then checks the XML
 * written under orders in the bin folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using PRIBEREN.ERPSystems;
using PRIBEREN.ERPSystems.Implementations;
using PRIBEREN.ERPSystems.Implementations.ERPlusData;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using Xunit;

namespace PRIBEREN.Tests.ERPSystems
{
    /// <summary>
    /// The ERP export as 010's export window drives it: ERPFactory finds ERPlus through the registry
    /// value TAProject\ERPlus\AppDir, which points at an ERP folder made here (the API stand-in in
    /// its bin folder, with an article and a project list beside it).
    /// </summary>
    [Collection(nameof(PRIBEREN.Tests.ViewModels.ERPlusExportVMTests))]
    public class ERPlusTests
    {
        /// <summary>
        /// Lazy makes the folder and registry value once, on first use, and every caller shares
        /// them; the random name keeps separate runs from clashing. Writing under HKLM needs write
        /// rights to that hive.
        /// </summary>
        internal static readonly Lazy<string> ErpFolder = new Lazy<string>(() =>
        {
            var appDir = Path.Combine(Path.GetTempPath(), "pribtest-erplus-" + Guid.NewGuid().ToString("N"));
            var bin = Path.Combine(appDir, "bin");
            Directory.CreateDirectory(bin);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ERPlus", "bin", "ERPlusNET.Api.dll"), Path.Combine(bin, "ERPlusNET.Api.dll"));
            File.WriteAllLines(Path.Combine(bin, "articles.txt"), new[] { "20001;2;Mullion", "20002;2;Transom", "30002;3;Glass 24 mm" });
            File.WriteAllLines(Path.Combine(bin, "projects.txt"), new[] { "P-1001;Office;0" });
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TAProject\ERPlus"))
                key.SetValue("AppDir", appDir);
            // The bin folder is returned, not the app folder, because the order files are looked
            // up below it.
            return bin;
        });

        internal static IERPSystem Connect()
        {
            // Forces ErpFolder to exist first, since GetClient locates ERPlus through the registry
            // value that ErpFolder writes.
            _ = ErpFolder.Value;
            string error;
            var erp = ERPFactory.GetClient(out error, true);
            Assert.True(erp != null, error);
            return erp;
        }

        static PROJECTS Order(string plateItem)
        {
            var project = new Project { label = "P-1001" };
            project.Profiles.Add(ERPItemFactory.CreateERPlusProfile(2, new Millimeter(1200), "1", "20001", "Mullion", null, new Kilogramm(3.5), "ALU", null));
            project.Profiles.Add(ERPItemFactory.CreateERPlusProfile(1, new Millimeter(800.5), "2", "20002", "Transom", null, new Kilogramm(2), "ALU", null));
            ERPItemFactory.AddBarCut(project.Profiles[0].Machinings, "CUT_LEFT", new Degree(45));
            project.Plates.Add(ERPItemFactory.CreateERPlusPlate(1, new Millimeter(500), new Millimeter(900), new Millimeter(24), new Kilogramm(20), new Meter2(0.45), "3", plateItem, "Glass", "", "GLASS", null));
            var order = new PROJECTS();
            order.Items.Add(project);
            return order;
        }

        [Fact]
        public void SendOrderIsImportedUnderTheReturnedOrderId()
        {
            var erp = Connect();
            var order = Order("30002");

            Assert.Equal(ResultStatus.OK, erp.Validate(order).Status);
            int orderId;
            Assert.True(erp.SendOrder(order, out orderId));

            var stored = XDocument.Load(Path.Combine(ErpFolder.Value, "orders", orderId + ".xml")).Root.Element("PROJECT");
            Assert.Equal("P-1001", (string)stored.Attribute("label"));
            Assert.Equal(new[] { "20001", "20002" }, stored.Elements("PROFILE").Select(p => (string)p.Attribute("item")));
            // The second profile's 800.5 mm is stored with a decimal comma.
            Assert.Equal("800,5", (string)stored.Elements("PROFILE").Last().Attribute("length"));
            // The 45° bar cut added to the first profile comes back as its machining amount.
            Assert.Equal("45", (string)stored.Element("PROFILE").Element("MACHINING").Attribute("amount"));
            Assert.Equal("30002", (string)stored.Element("PLATE").Attribute("item"));
        }
    }
}
