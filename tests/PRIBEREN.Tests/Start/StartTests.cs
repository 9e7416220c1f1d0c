using System.Linq;
using Inventor;
using Model.Impl.Inventor.AddIn;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model;
using PRIBEREN.Model.Helpers;
using Xunit;

namespace PRIBEREN.Tests.Start
{
    /// <summary>The add-in started by the Inventor stand-in, as the host starts it (one host at a time: static state).</summary>
    [Collection("ElementTests")]
    public class StartTests
    {
        static readonly string[] _Commands =
        {
            "ChangeBarAxis", "ConnectBars", "CreateBar", "CutBars", "SplitBar", "BarCutPlane", "CreatePanel", "EditPanel", "ChangePanelSurface", "ConnectPanels",
            "SetPanelInsets", "ConnectElement", "ReplaceWithElementCopy", "LogiExport", "LogiElementConnect", "LogiElementUpdate",
            "ERPlusExport", "CreateManufacturingDrawing", "DwgUpdate", "CreateOrEditCutClass", "EditChooser", "SplitIntersections", "HomeScreen",
            "CreateNormBar", "EditNormBar", "CreateParametricProfile", "EditParametricProfile", "CreateFastener", "EditFastener",
            "Tagging", "DetachFromSurface", "LogiElementImport", "BarTransformation", "VisibilityFilter",
        };

        static (Application Host, AssemblyDocument Assembly, AddInServer Server, IApplication App) Activate()
        {
            var host = new Application();
            var assembly = (AssemblyDocument)host.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject);
            // an element assembly, marked as the program marks the ones it saves
            assembly.ComponentDefinition.AttributeSets.Add("GEN").Add("ElementComponentType", ValueTypeEnum.kStringType, "Element");
            host.ActiveDocument = assembly;
            var server = new AddInServer();
            server.Activate(new ApplicationAddInSite(host), true);
            return (host, assembly, server, (IApplication)server.AutomationInterface);
        }

        [Fact]
        public void ActivateRegistersEveryCommandWithItsButton()
        {
            var (host, _, server, app) = Activate();

            Assert.Equal(_Commands.OrderBy(n => n), host.CommandManager.ControlDefinitions.Select(b => b.DisplayName).OrderBy(n => n));
            Assert.All(_Commands, name => Assert.Equal(name, app.GetCommandByName(name)?.Name));

            server.Deactivate();
            Assert.Empty(host.CommandManager.ControlDefinitions);
            Assert.Null(app.GetCommandByName(_Commands[0]));
        }

        [Fact]
        public void CurrentElementIsReadFromTheActiveAssembly()
        {
            var (_, assembly, server, app) = Activate();

            var element = app.CurrentObject;

            Assert.NotNull(element);
            Assert.Same(assembly.ComponentDefinition, ComponentHelper.NativeDefinition(element.Source));
            server.Deactivate();
        }

        [Fact]
        public void ClosingTheAssemblyDropsTheCurrentElement()
        {
            var (_, assembly, server, app) = Activate();
            Assert.NotNull(app.CurrentObject);

            assembly.Close();

            Assert.Null(ModelHelper.__CurrentObject_DoNotUseIt);
            server.Deactivate();
        }
    }
}
