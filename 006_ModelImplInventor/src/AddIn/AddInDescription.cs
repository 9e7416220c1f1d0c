using System;
using System.IO;
using Microsoft.Win32;
using PRIBEREN.Model.Application;

namespace Model.Impl.Inventor.AddIn
{
    /// <summary>
    /// Names, folders and registry key of the add-in. The data folder lies in the user's
    /// application data; the registry may point it elsewhere (ApplicationSettings reads
    /// "DataFolder" first). The release list is a file in the data folder unless the registry's
    /// "UpdateVersionsAddress" names another.
    /// </summary>
    public sealed class AddInDescription : ApplicationDescription
    {
        public override string CompanyName => "BRAVATEC";
        public override string AppShortname => "PRIBEREN";
        public override string AppFullname => "PRIBEREN";
        public override string AppAlias => "PRIBEREN";
        public override Version Version => typeof(AddInDescription).Assembly.GetName().Version;
        public override string RegKey => @"Software\" + CompanyName + @"\" + AppShortname;
        public override RegistryKey UninstallRegkey => null;
        public override Language InitialLanguage => Language.En;
        public override string AppFolder => PathUtils.AddBackslash(Path.GetDirectoryName(typeof(AddInDescription).Assembly.Location));
        public override string DataFolder => PathUtils.AddBackslash(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyName, AppShortname));
        public override string UpdateVersionAddress => DataFolder + "versions.xml";
        public override string UpdateVersionUser => string.Empty;
        public override string UpdateVersionPasswd => string.Empty;
    }
}
