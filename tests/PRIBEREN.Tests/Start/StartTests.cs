/*
 * Starts the add-in through WindowHost and checks what activation leaves behind: one control
 * definition per name in _Commands, each command findable by name on the app, and all of them
 * removed again when the host is disposed. It also checks that the current element resolves to the
 * active assembly's component definition and is cleared when that assembly is closed. The class is
 * in the "ElementTests" collection, so it does not run in parallel with the other tests of that
 * collection.
 */
using System.Linq;
using Model.Impl.Inventor.Helpers;
using PRIBEREN.Model.Helpers;
using PRIBEREN.Tests.Windows;
using Xunit;

namespace PRIBEREN.Tests.Start
{
    /// <summary>The add-in started by the Inventor stand-in, as the host starts it (one host at a time: static state).</summary>
    [Collection("ElementTests")]
    public class StartTests
    {
        /// <summary>
        /// The expected command names, compared as a whole with the host's control definitions, so
        /// a command added to or removed from the add-in has to be added or removed here too.
        /// </summary>
        static readonly string[] _Commands =
        {
            "ChangeBarAxis", "ConnectBars", "CreateBar", "CutBars", "SplitBar", "BarCutPlane", "CreatePanel", "EditPanel", "ChangePanelSurface", "ConnectPanels",
            "SetPanelInsets", "ConnectElement", "ReplaceWithElementCopy", "LogiExport", "LogiElementConnect", "LogiElementUpdate",
            "ERPlusExport", "CreateManufacturingDrawing", "DwgUpdate", "CreateOrEditCutClass", "EditChooser", "SplitIntersections", "HomeScreen",
            "CreateNormBar", "EditNormBar", "CreateParametricProfile", "EditParametricProfile", "CreateFastener", "EditFastener",
            "Tagging", "DetachFromSurface", "LogiElementImport", "BarTransformation", "VisibilityFilter",
        };

        [Fact]
        public void ActivateRegistersEveryCommandWithItsButton()
        {
            var started = new WindowHost();

            // Sorting both sides ignores the order of registration but still fails on a missing,
            // extra or duplicated button.
            Assert.Equal(_Commands.OrderBy(n => n), started.Host.CommandManager.ControlDefinitions.Select(b => b.DisplayName).OrderBy(n => n));
            Assert.All(_Commands, name => Assert.Equal(name, started.App.GetCommandByName(name)?.Name));

            // Disposed by hand rather than with using, because the assertions after it check the
            // deactivated state: no control definitions left and the first command no longer found
            // by name.
            started.Dispose();
            Assert.Empty(started.Host.CommandManager.ControlDefinitions);
            Assert.Null(started.App.GetCommandByName(_Commands[0]));
        }

        [Fact]
        public void CurrentElementIsReadFromTheActiveAssembly()
        {
            using (var started = new WindowHost())
            {
                var element = started.App.CurrentObject;

                Assert.NotNull(element);
                // Assert.Same checks reference identity: the element's source must lead, through
                // ComponentHelper.NativeDefinition, to the assembly's own component definition
                // object.
                Assert.Same(started.Assembly.ComponentDefinition, ComponentHelper.NativeDefinition(element.Source));
            }
        }

        [Fact]
        public void ClosingTheAssemblyDropsTheCurrentElement()
        {
            using (var started = new WindowHost())
            {
                Assert.NotNull(started.App.CurrentObject);

                // Only the document is closed here; the static current object in ModelHelper is
                // then read directly, not through the App.CurrentObject getter.
                started.Assembly.Close();

                Assert.Null(ModelHelper.__CurrentObject_DoNotUseIt);
            }
        }
    }
}
