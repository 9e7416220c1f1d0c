/*
 * Tests that settings persist across ApplicationSettings instances built from the same
 * description, that applying another data folder brings in that folder's material library, and
 * that the update check picks a release from an XML list. The list is found either at an address
 * stored in the registry or at the description's default file.
 */
using System;
using System.IO;
using System.Linq;
using PRIBEREN.Model.Application;
using Xunit;

namespace PRIBEREN.Tests.Model
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsWrittenAreReadBackByANewInstance()
        {
            var description = ModelTestApp.NewDescription();
            var settings = new ApplicationSettings(description);

            // The values are read through a fresh instance, so they must be stored, not merely
            // held in memory.
            settings.LogiKalPath = "/opt/logikal";
            settings.UseOnlineHelp = false;

            var again = new ApplicationSettings(description);
            Assert.Equal("/opt/logikal", again.LogiKalPath);
            Assert.False(again.UseOnlineHelp);
        }

        [Fact]
        public void ChangedDataFolderBringsTheMaterialsOfThatFolder()
        {
            var other = ModelTestApp.NewDescription();
            // The material library of a separate data folder is changed and saved first, so the
            // switch below can only find the name in that folder.
            var otherMaterials = new ModelTestApp(other).CurrentMaterialLib;
            var family = otherMaterials.Families.First();
            otherMaterials.SetPlatformName(family, "Other folder's name");
            Assert.True(otherMaterials.Save());

            var app = new ModelTestApp(ModelTestApp.NewDescription());
            // ApplySettings with the other folder's path makes the application load the material
            // library of that folder.
            Assert.True(app.ApplySettings(other.DataFolder));

            Assert.Equal("Other folder's name", app.CurrentMaterialLib.FindFamily(family.InternalName).PlatformName);
        }

        [Fact]
        public void UpdateCheckTakesNewestReleaseOfRunningVersionAndLanguageFromRegistryAddress()
        {
            var description = ModelTestApp.NewDescription();
            var versions = Path.Combine(description.DataFolder, "releases.xml");
            // The running version is 5.2.0 in English. Of the four releases, 5.1.0 is older, 5.4.0
            // is German, and 6.0.0 is another main version, which leaves 5.3.1 as the update.
            File.WriteAllText(versions,
                "<RELEASES>" +
                Release("5", "1.0", "en") + Release("5", "3.1", "en") + Release("5", "4.0", "de") + Release("6", "0.0", "en") +
                "</RELEASES>");
            // The registry value points the check at releases.xml instead of the description's
            // versions.xml, which does not exist in this test.
            new ApplicationRegistry(description.RegKey).WriteString("UpdateVersionsAddress", versions);

            var settings = new ApplicationSettings(description);

            Assert.Equal(new Version(5, 3, 1), settings.UpdateInfo.Version);
            Assert.Equal(new Uri("file:///dl/5.3.1"), settings.UpdateInfo.DownloadLink);
        }

        [Fact]
        public void UpdateCheckWithoutNewerReleaseLeavesNoUpdate()
        {
            var description = ModelTestApp.NewDescription();
            // The only release is 5.2.0, which equals the running version, so no update is found.
            File.WriteAllText(description.UpdateVersionAddress, "<RELEASES>" + Release("5", "2.0", "en") + "</RELEASES>");

            Assert.Null(new ApplicationSettings(description).UpdateInfo);
        }

        private static string Release(string major, string release, string language) =>
            $"<RELEASE MAINVERSION=\"{major}\" RELEASEVERSION=\"{release}\" LANGUAGE=\"{language}\" " +
            $"CHANGELOG=\"file:///log/{major}.{release}\" DOWNLOAD=\"file:///dl/{major}.{release}\" />";
    }
}
