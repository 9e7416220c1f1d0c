/*
 * Checks that a property set in one CreateBarDefinitionVM, and applied there, is read back by the
 * next view model of the same command through the registry key that PersistentPropertyVM is
 * pointed at. The key is unique to the run and lies under the current user. The finally block
 * resets the key setting to null and deletes the key, even when an assertion fails.
 */
using System;
using Microsoft.Win32;
using PRIBEREN.Model;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Tests.Model;
using PRIBEREN.ViewModels.CommandVMs.CreateBarDefinition;
using PRIBEREN.ViewModels.ControlVMs;
using Xunit;

namespace PRIBEREN.Tests.ViewModels
{
    /// <summary>Runs alone (the host's collection): the command windows of other tests would share the registry key.</summary>
    [Collection("ElementTests")]
    public class PersistentPropertyTests
    {
        [Fact]
        public void AppliedSettingsAreReadBackFromTheRegistryByTheNextWindowOfTheCommand()
        {
            var library = new BarDefLibrary();
            library.Reset(ModelTestApp.NewDescription().DataFolder);
            // Each view model gets a new bar definition and the same valid panel thickness range,
            // so apply is allowed.
            CreateBarDefinitionVM NewVM() => new CreateBarDefinitionVM(library, PRIBEREN.Tests.Inventor.ElementTests.NewBarDefinition(""), null, Theme.Light)
                { PanelThicknessMin = new Millimeter(20), PanelThicknessMax = new Millimeter(40), DefaultPanelThickness = new Millimeter(24) };
            // A GUID in the key keeps this run's stored values apart from those of any other run.
            var key = @"Software\PRIBEREN.Tests\" + Guid.NewGuid().ToString("N");
            PersistentPropertyVM.SetRegistryKey(key);
            try
            {
                var first = NewVM();
                first.UseSubFolders = true;
                CommandVMTests.Apply(first);

                var next = NewVM();
                // The second view model is built after the first one's apply, so the true it shows
                // comes from what that apply stored.
                Assert.True(next.UseSubFolders);
            }
            finally
            {
                PersistentPropertyVM.SetRegistryKey(null);
                // The false argument keeps the delete from throwing if the key was never written.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }
    }
}
