/*
 * Application subclass that a test can start without a platform. NewDescription gives each call
 * its own temporary data folder and its own registry key path, both named by a fresh GUID, so
 * instances made from different descriptions share neither settings nor files. The platform-facing
 * members return null or zero, or do nothing. The update address is a file in the data folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PRIBEREN.Model;
using PRIBEREN.Model.Application;
using PRIBEREN.Model.Definitions;

namespace PRIBEREN.Tests.Model
{
    /// <summary>
    /// The application object as a host starts it, over a data folder and a registry key of its own.
    /// The update check reads a versions file in the data folder, never a remote address.
    /// </summary>
    internal sealed class ModelTestApp : PriberenApplication
    {
        internal ModelTestApp(Description description) : base(description) { }

        internal static Description NewDescription()
        {
            // The folder path is returned with a trailing directory separator.
            var folder = Path.Combine(Path.GetTempPath(), "pribtest-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            // The registry path ends in a new GUID, so settings written through one description
            // never reach another.
            return new Description(folder, @"Software\PRIBEREN.Tests\" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// No platform is present, so there is no current object, no application object, no window
        /// handle, and resetting the element does nothing.
        /// </summary>
        public override IElementRef CurrentObject => null;
        public override IBarPartDefinition CurrentBarPartDefinition { get; set; }
        public override BlockEditMode ActiveBlockEditMode { get; set; }
        public override object PlatformApplication => null;
        public override int MainWindowHandle => 0;
        public override void ResetCurrentElement() { }

        internal sealed class Description : ApplicationDescription
        {
            internal Description(string dataFolder, string regKey)
            {
                DataFolder = dataFolder;
                RegKey = regKey;
            }

            public override string CompanyName => "Test";
            public override string AppShortname => "Test";
            public override string AppFullname => "Test";
            public override string AppAlias => "Test";
            public override Version Version => new Version(5, 2, 0);
            public override string RegKey { get; }
            public override RegistryKey UninstallRegkey => null;
            public override Language InitialLanguage => Language.En;
            /// <summary>
            /// The application folder and the data folder are the same folder.
            /// </summary>
            public override string AppFolder => DataFolder;
            public override string DataFolder { get; }
            /// <summary>
            /// This default names versions.xml in the data folder. A test writes its release list
            /// there, and another test overrides the address through the registry.
            /// </summary>
            public override string UpdateVersionAddress => Path.Combine(DataFolder, "versions.xml");
            public override string UpdateVersionUser => null;
            public override string UpdateVersionPasswd => null;
        }
    }
}
