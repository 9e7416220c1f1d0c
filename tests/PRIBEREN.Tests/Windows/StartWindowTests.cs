/*
 * Checks what the add-in does when it starts and through its home screen. One test points the
 * registry's update address at a temporary release list and records message boxes through a
 * compiled callback. It then starts the add-in twice and expects a single message and today's date
 * stored, and afterwards it restores the registry value, deletes the file and resets the callback.
 * The other test leaves a closed assembly with a file name in the temp folder. It makes part and
 * presentation documents from the home screen, then reopens that assembly from a second home
 * screen's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model.Application;
using PRIBEREN.Tests.Inventor;
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.Core;
using Xunit;

namespace PRIBEREN.Tests.Windows
{
    /// <summary>What the add-in shows at its start on the Inventor stand-in.</summary>
    [Collection(nameof(ElementTests))]
    public class StartWindowTests
    {
        /// <summary>
        /// Static, so the compiled callback can reach it through the static Record; it is cleared
        /// before the test that reads it.
        /// </summary>
        static readonly List<string> _Messages = new List<string>();

        static void Record(string message) => _Messages.Add(message);

        /// <summary>
        /// The view models' message boxes answer with their first choice and are recorded; built
        /// through expressions, as the message-box types are WPF's, which the tests do not reference.
        /// </summary>
        static void RecordMessageBoxes()
        {
            // The delegate type comes from InitMessageBox's first parameter, and its Invoke
            // signature gives the lambda's parameters, so the built lambda matches that delegate
            // exactly.
            var init = typeof(CommandVM).GetMethod(nameof(CommandVM.InitMessageBox));
            var callback = init.GetParameters()[0].ParameterType;
            var parameters = callback.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToList();
            // Only the first parameter is passed to Record, so it must be assignable to string or
            // building the call throws; the default of Invoke's return type is the block's last
            // value and so the lambda's result.
            var body = Expression.Block(Expression.Call(typeof(StartWindowTests).GetMethod(nameof(Record), BindingFlags.NonPublic | BindingFlags.Static), parameters[0]),
                Expression.Default(callback.GetMethod("Invoke").ReturnType));
            init.Invoke(null, new object[] { Expression.Lambda(callback, body, parameters).Compile() });
        }

        [Fact]
        public void NewerReleaseIsShownOnceAtStart()
        {
            var description = new AddInDescription();
            var registry = new ApplicationRegistry(description.RegKey);
            // A new file name for each run, so no earlier run's file is read.
            var versions = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pribtest-versions-" + Guid.NewGuid().ToString("N") + ".xml");
            // One release entry with the add-in's own major version and release 99.0; the message
            // is later expected to contain major.99.0.
            System.IO.File.WriteAllText(versions, $"<RELEASES><RELEASE MAINVERSION=\"{description.Version.Major}\" RELEASEVERSION=\"99.0\" LANGUAGE=\"en\" " +
                "CHANGELOG=\"file:///log/99\" DOWNLOAD=\"file:///dl/99\" /></RELEASES>");
            // The earlier value is kept so the finally block can put it back, or delete the value
            // if there was none.
            var address = registry.ReadString("UpdateVersionsAddress", null);
            registry.WriteString("UpdateVersionsAddress", versions);
            // Set to yesterday; after the two starts it must read today.
            registry.WriteDateTime("LastUpdateReport", DateTime.Today.AddDays(-1));
            _Messages.Clear();
            RecordMessageBoxes();
            try
            {
                // Two starts and stops of the add-in, yet exactly one message is expected, so the
                // second start must not report the release again.
                new ElementTests().Dispose();
                new ElementTests().Dispose();

                var message = Assert.Single(_Messages);
                Assert.Contains(description.Version.Major + ".99.0", message);
                Assert.Equal(DateTime.Today, registry.ReadDateTime("LastUpdateReport", DateTime.MinValue).Date);
            }
            finally
            {
                // as found: with no value the start reads the data folder's versions.xml
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(description.RegKey, true))
                    if (address == null)
                        key.DeleteValue("UpdateVersionsAddress");
                    else
                        key.SetValue("UpdateVersionsAddress", address);
                System.IO.File.Delete(versions);
                // InitMessageBox is called with null, so the recording callback set above is
                // replaced for the tests that follow.
                typeof(CommandVM).GetMethod(nameof(CommandVM.InitMessageBox)).Invoke(null, new object[] { null });
            }
        }

        [Fact]
        public void HomeScreenMakesNewDocumentsAndOpensARecentDocument()
        {
            using (var host = new ElementTests())
            {
                var inventor = (Application)host.App.PlatformApplication;
                // The document gets a file name in the temp folder and is closed, so it is no
                // longer open when the second home screen lists it below.
                var recent = inventor.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject);
                recent.FullFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Facade.iam");
                recent.Close();

                var home = host.ViewModel<HomeScreenVM>("HomeScreen");
                // Each home command creates a new document of its kind and makes it the active
                // one.
                home.CmdPart.Execute(null);

                Assert.Equal(DocumentTypeEnum.kPartDocumentObject, inventor.ActiveDocument.DocumentType);
                home.CmdPresentation.Execute(null);
                Assert.Equal(DocumentTypeEnum.kPresentationDocumentObject, inventor.ActiveDocument.DocumentType);
                // the element assembly open before
                Assert.Single(home.OpenDocuments, d => d.Item is AssemblyDocument);

                // A second view model is made, and its list is searched for the closed document by
                // its display name; opening it must make that same document object active again.
                var again = host.ViewModel<HomeScreenVM>("HomeScreen");
                again.Documents.Single(d => d.DisplayName == "Facade.iam").OpenDocumentCmd.Execute(null);

                Assert.Same(recent, inventor.ActiveDocument);
            }
        }
    }
}
