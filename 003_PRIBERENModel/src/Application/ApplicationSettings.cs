/*
 * Gathers application-wide settings from an application description and the registry: the
 * constructor reads stored values with description-based defaults, loads block colors and queries
 * a remote release list for a newer version. Path and flag properties write through
 * ApplicationRegistry only when their value changes, while some flags and dates stay fixed for the
 * object's lifetime and others read the registry on every access. Setting CurrentLanguage rebuilds
 * the help link, so the constructor must assign CompanyWebsite and WebHelpFolder first. Window and
 * edit-view geometry is stored per window under a CommandView subkey.
 */
using Microsoft.Win32;
using PRIBEREN.Model.Enums;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Xml;

namespace PRIBEREN.Model.Application
{

    /// <summary>
    /// Carries the newest matching release found by VersionLookup, together with its change-log and
    /// download addresses.
    /// </summary>
    public class UpdateInfo
    {
        public Version Version;
        public Uri ChangeLog;
        public Uri DownloadLink;
    }

    public class ApplicationSettings
    {
        private readonly ApplicationRegistry _Registry;
        private readonly ApplicationDescription _Desc;
        private readonly BlockColors _BlockColorsXml;
        private string _BarDefLibPath;
        private string _ParametricProfileLibPath;
        private string _PanelDefinitionLibPath;
        private string _LogiKalPath;
        private bool _UseOnlineHelp;
        private Language _CurrentLanguage;
        private string _HelpLink = "";
        /// <summary>
        /// Registry-overridable data folder, given a trailing separator at construction; block
        /// colors are read from it and written to it.
        /// </summary>
        private string _DataFolder;

        public ApplicationSettings(ApplicationDescription desc)
        {
            _Desc = desc;
            _Registry = new ApplicationRegistry(desc.RegKey);
            // The library path defaults below are built from the description's folder, not from
            // this possibly overridden one.
            _DataFolder = PathUtils.AddBackslash(_Registry.ReadString("DataFolder", _Desc.DataFolder));
            _ParametricProfileLibPath = _Registry.ReadString("ParametricProfileLibPath", PathUtils.AddBackslash(desc.DataFolder + "Database") + "User.ppdl");
            _PanelDefinitionLibPath = _Registry.ReadString("PanelDefinitionLibPath", PathUtils.AddBackslash(desc.DataFolder + "Database") + "infills.pddl");
            _LogiKalPath = _Registry.ReadString("LogiKalPath", string.Empty);
            UseLogikal2DMode = _Registry.ReadBool("UseLogikal2DMode", false);
            _UseOnlineHelp = _Registry.ReadBool("UseOnlineHelp", true);
            WebHelpFolder = _Registry.ReadString("WebHelpFolder", "help");
            CompanyWebsite = _Registry.ReadString("CompanyWebsite", "www.vendor.example");
            // Must come after the WebHelpFolder and CompanyWebsite reads, because the setter
            // builds the help link from them; the bar library default below also depends on this
            // language.
            CurrentLanguage = desc.InitialLanguage;
            var barLibFile = PathUtils.AddBackslash(_Desc.DataFolder + "Database");
            // German selects the German-named sample library, and every other language selects the
            // English-named one.
            if (CurrentLanguage == Language.De)
            {
                barLibFile += "Datenbank Beispiel.pdlx";
            }
            else
            {
                barLibFile += "Database Example.pdlx";
            }
            _BarDefLibPath = _Registry.ReadString("BarDefLibPath", barLibFile);
            _BlockColorsXml = BlockColors.ReadFrom(_DataFolder, _Registry);

            string defaultEMSAddr = "https://licensing.vendor.example/ems/v79/ws/activation/target.ws";
            // A stored value that cannot be parsed as a URI makes the Uri constructor throw, so
            // the default address is used instead.
            try
            {
                EMSAddress = new Uri(_Registry.ReadString("EMSAddress", defaultEMSAddr));
            }
            catch
            {
                EMSAddress = new Uri(defaultEMSAddr);
            }
            // DateTime.MinValue marks a check that was never recorded; the Reset methods below do
            // not refresh these properties.
            LastLicenceCheck = _Registry.ReadDateTime("LastLicenceCheck", DateTime.MinValue);
            LastUpdateReport = _Registry.ReadDateTime("LastUpdateReport", DateTime.MinValue);
            // Runs after CurrentLanguage is set because release matching compares against it; the
            // constructor blocks while the release list is fetched.
            VersionLookup();
            UseNewCalculationStrategy = _Registry.ReadBool("UseNewCalculationStrategy", true);
        }

        public void WriteBlockColors()
        {
            // Writes to the current DataFolder, which differs from the folder the colors were read
            // from if DataFolder has been changed since construction.
            _BlockColorsXml.WriteXml(DataFolder);
        }

        /// <summary>
        /// Read from the registry on every access, falling back to the description's value.
        /// </summary>
        public string UpdateVersionUser { get { return _Registry.ReadString("UpdateVersionsUser", _Desc.UpdateVersionUser); } }

        public string UpdateVersionPasswd { get { return _Registry.ReadString("UpdateVersionsPasswd", _Desc.UpdateVersionPasswd); } }

        /// <summary>
        /// Read once in the constructor and never written back, since there is no setter.
        /// </summary>
        public bool UseNewCalculationStrategy { get; }

        private void VersionLookup()
        {
            try
            {
                var xmlDoc = new XmlDocument();
                try
                {
                    var url = _Registry.ReadString("UpdateVersionsAddress", _Desc.UpdateVersionAddress);
                    var userName = UpdateVersionUser;
                    // External resolution is disabled on the document itself; the resolver on the
                    // reader settings below is what fetches the URL.
                    xmlDoc.XmlResolver = null;
                    var resolver = new XmlUrlResolver();
                    // Credentials are attached only when a user name is configured, and only then
                    // is the password read.
                    if (!string.IsNullOrEmpty(userName))
                        resolver.Credentials = new NetworkCredential(userName, UpdateVersionPasswd);

                    var xs = new XmlReaderSettings();
                    // A DOCTYPE is skipped rather than processed or rejected.
                    xs.DtdProcessing = DtdProcessing.Ignore;
                    xs.XmlResolver = resolver;
                    using (var reader = XmlReader.Create(url, xs))
                    {
                        xmlDoc.Load(reader);
                    }
                }
                catch (Exception exception)
                {
                    // A fetch or parse error ends the lookup quietly with only a console message,
                    // leaving UpdateInfo null.
                    Console.WriteLine(exception.Message);
                    return; //just accept retrieve fail
                }
                var releases = xmlDoc.GetElementsByTagName("RELEASE");
                // Starts from the running version, so only strictly newer releases can replace it.
                var updateInfo = new UpdateInfo() { Version = Version };
                for (int i = 0; i < releases.Count; i++)
                {
                    var majorVersionAttribute = releases[i].Attributes["MAINVERSION"];
                    var languageAttribute = releases[i].Attributes["LANGUAGE"];
                    var majorVersion = majorVersionAttribute.InnerText;
                    // A release without a LANGUAGE attribute counts as German.
                    var language = languageAttribute == null ? Language.De : EnumsExtensions.StringToLanguage(languageAttribute.InnerText);

                    if (majorVersion == Version.Major.ToString() && language == _CurrentLanguage)
                    {
                        var minorVersion = releases[i].Attributes["RELEASEVERSION"].InnerText;
                        var updateVersion = Version.Parse(majorVersion + "." + minorVersion);
                        if (updateVersion > updateInfo.Version)
                        {
                            updateInfo.Version = updateVersion;
                            updateInfo.ChangeLog = new Uri(releases[i].Attributes["CHANGELOG"].InnerText);
                            updateInfo.DownloadLink = new Uri(releases[i].Attributes["DOWNLOAD"].InnerText);
                        }
                    }
                }

                if (updateInfo.Version > Version)
                {
                    this.UpdateInfo = updateInfo;
                }
            }
            catch (Exception exception)
            {
                // Any failure while reading the release entries is handed to the exception logger
                // instead of escaping the constructor; examples are a RELEASE element missing
                // MAINVERSION or an invalid URI.
                DalreLor.ExceptionLogger.logException(exception);
            }
        }

        public DateTime LastLicenceCheck { get; private set; }

        public DateTime LastUpdateReport { get; private set; }

        public bool ShowLogiKalExportWarning
        {
            get
            {
                // Not cached: each get reads the registry, defaulting to true, and each set writes
                // immediately.
                return _Registry.ReadBool("ShowLogiKalExportWarning", true);
            }
            set
            {
                _Registry.WriteBool("ShowLogiKalExportWarning", value);
            }
        }
        public void ResetLicenceCheckDate()
        {
            // Only the stored value changes; LastLicenceCheck keeps the value read at
            // construction.
            _Registry.WriteDateTime("LastLicenceCheck", DateTime.Now);
        }

        public void ResetUpdateCheckDate()
        {
            _Registry.WriteDateTime("LastUpdateReport", DateTime.Now);
        }

        public string LicenceFilename
        {
            get
            {
                // Example: an alias Foo gives AppFolder followed by License\Foo-License_ plus the
                // language string and .pdf.
                return _Desc.AppFolder + "License\\" + _Desc.AppAlias + "-License_" + CurrentLanguage.ConvertToString() + ".pdf";
            }
        }

        public string HASP_SRM_Filename
        {
            get
            {
                return _Desc.DataFolder + _Desc.AppAlias + "_HASP_SRM.xml";
            }
        }

        public Uri EMSAddress { get; }

        public string BarDefLibPath
        {
            get => _BarDefLibPath; set
            {
                // The registry is written only when the path actually changes.
                if (_BarDefLibPath != value)
                {
                    _BarDefLibPath = value;
                    _Registry.WriteString("BarDefLibPath", _BarDefLibPath);
                }
            }
        }
        public string ParametricProfileLibPath
        {
            get => _ParametricProfileLibPath; set
            {
                if (_ParametricProfileLibPath != value)
                {
                    _ParametricProfileLibPath = value;
                    _Registry.WriteString("ParametricProfileLibPath", _ParametricProfileLibPath);
                }
            }
        }

        public string PanelDefinitionLibPath
        {
            get => _PanelDefinitionLibPath; set
            {
                if (_PanelDefinitionLibPath != value)
                {
                    _PanelDefinitionLibPath = value;
                    _Registry.WriteString("PanelDefinitionLibPath", _PanelDefinitionLibPath);
                }
            }
        }
        public string LogiKalPath
        {
            get => _LogiKalPath; set
            {
                if (_LogiKalPath != value)
                {
                    // Null is stored as an empty string, which matches the constructor's default.
                    _LogiKalPath = value ?? "";
                    _Registry.WriteString("LogiKalPath", _LogiKalPath);
                }
            }
        }
        public bool UseLogikal2DMode { get; }

        public bool UseOnlineHelp
        {
            get => _UseOnlineHelp; set
            {
                if (_UseOnlineHelp != value)
                {
                    _UseOnlineHelp = value;
                    _Registry.WriteBool("UseOnlineHelp", _UseOnlineHelp);
                }
            }
        }

        public Language CurrentLanguage
        {
            get => _CurrentLanguage;
            set
            {
                // The help link is rebuilt on every assignment, even when the language is
                // unchanged.
                _CurrentLanguage = value;
                GenerateHelpLink();
            }
        }

        public Theme ActiveTheme { get; set; }

        public string WebHelpFolder { get; private set; }

        public string CompanyWebsite { get; private set; }

        public string HelpLink
        {
            get
            {
                return _HelpLink;
            }
        }

        private void GenerateHelpLink()
        {
            // The format can be overridden in the registry. Placeholders are replaced
            // case-sensitively, so a custom format must spell them exactly as below, and
            // {CommandName} is left in place.
            _HelpLink = _Registry.ReadString("HelpLinkFormat", @"https://{CompanyWebsite}/{webHelpFolder}/{majorVer}.{minorVer}/{appAlias}/{Language}/index.html#page/Content/{CommandName}.html");
            _HelpLink = _HelpLink.Replace("{CompanyWebsite}", CompanyWebsite);
            _HelpLink = _HelpLink.Replace("{appAlias}", _Desc.AppAlias);
            _HelpLink = _HelpLink.Replace("{majorVer}", _Desc.Version.Major.ToString());
            _HelpLink = _HelpLink.Replace("{minorVer}", _Desc.Version.Minor.ToString());
            _HelpLink = _HelpLink.Replace("{webHelpFolder}", WebHelpFolder);
            _HelpLink = _HelpLink.Replace("{Language}", _CurrentLanguage.ConvertToString());
        }

        public string PersistentPropertiesFolder
        {
            get
            {
                // Built on LocalSettingsFolder, which is the description's data folder and not the
                // registry-overridable DataFolder.
                return LocalSettingsFolder + @"Persistence\";
            }
        }

        public string ViewSettingsFileName
        {
            get
            {
                return LocalSettingsFolder + @"ViewSettings.xml";
            }
        }

        public UpdateInfo UpdateInfo { get; private set; }

        /// <summary>
        /// Updates the in-memory colors only if at least one of them differs, and reports whether
        /// anything changed; nothing is persisted until WriteBlockColors is called.
        /// </summary>
        public bool SetContourColors(Color cut, Color notch, Color help)
        {
            var isDirty = _BlockColorsXml.CutContourColor != cut ||
                          _BlockColorsXml.NotchContourColor != notch ||
                          _BlockColorsXml.HelpContourColor != help;

            if (isDirty)
            {
                _BlockColorsXml.CutContourColor = cut;
                _BlockColorsXml.NotchContourColor = notch;
                _BlockColorsXml.HelpContourColor = help;
            }

            return isDirty;
        }

        public Color CutContourColor
        {
            get { return _BlockColorsXml.CutContourColor; }
        }

        public Color NotchContourColor
        {
            get { return _BlockColorsXml.NotchContourColor; }
        }
        public Color HelpContourColor
        {
            get { return _BlockColorsXml.HelpContourColor; }
        }
        /// <summary>
        /// Any ContourType other than Cut, Help or Notch throws NotSupportedException.
        /// </summary>
        public Color GetCountourColor(ContourType contourType) =>
            contourType switch
            {
                ContourType.Cut => CutContourColor,
                ContourType.Help => HelpContourColor,
                ContourType.Notch => NotchContourColor,
                _ => throw new NotSupportedException($"{contourType} is not supported."),
            };


        public string CompanyName
        {
            get { return _Desc.CompanyName; }
        }

        public string AppShortname
        {
            get { return _Desc.AppShortname; }
        }

        public string AppFullname
        {
            get { return _Desc.AppFullname; }
        }

        public string AppAlias
        {
            get { return _Desc.AppAlias; }
        }

        public Version Version
        {
            get { return _Desc.Version; }
        }

        public string AppFolder
        {
            get { return _Desc.AppFolder; }
        }

        public string DataFolder
        {
            get => _DataFolder;
            internal set
            {
                // Writes the registry before the field; unlike the constructor, this setter adds
                // no trailing separator to the new value.
                if (DataFolder != value)
                {
                    _Registry.WriteString("DataFolder", value);
                    _DataFolder = value;
                }
            }
        }

        public string LocalSettingsFolder
        {
            get
            {
                return _Desc.DataFolder;
            }
        }

        public string RegKey
        {
            get { return _Desc.RegKey; }
        }

        public RegistryKey UninstallRegkey
        {
            get { return _Desc.UninstallRegkey; }
        }

        /// <summary>
        /// Position and size of a window; null means no parsable value was found in either hive.
        /// </summary>
        public class WindowSettings
        {
            public WindowSettings(int? l, int? t, int? w, int? h)
            {
                Left = l;
                Top = t;
                Width = w;
                Height = h;

            }

            public int? Left { get; }
            public int? Top { get; }
            public int? Width { get; }
            public int? Height { get; }
        }

        /// <summary>
        /// Adds the two column widths that edit views store under GdxW and PropsW.
        /// </summary>
        public class EditViewSettings : WindowSettings
        {
            public EditViewSettings(int? l, int? t, int? w, int? h, int? gdxW, int? propsW) : base(l, t, w, h)
            {
                GDXColumnWidth = gdxW;
                PropsColumnWidth = propsW;
            }

            public int? GDXColumnWidth { get; }
            public int? PropsColumnWidth { get; }
        }

        public EditViewSettings ReadEditViewSettings(string windowKey)
        {
            // Each value lives under CommandView\windowKey below the application key and is read
            // from the current-user hive first, then the machine hive.
            var keyMain = @"CommandView\" + windowKey;
            return new EditViewSettings(
                _Registry.ReadInt(keyMain, "Left", null),
                _Registry.ReadInt(keyMain, "Top", null),
                _Registry.ReadInt(keyMain, "Width", null),
                _Registry.ReadInt(keyMain, "Height", null),
                _Registry.ReadInt(keyMain, "GdxW", null),
                _Registry.ReadInt(keyMain, "PropsW", null));

        }
        public WindowSettings ReadWindowSettings(string windowKey)
        {
            var keyMain = @"CommandView\" + windowKey;

            return new WindowSettings(
                    _Registry.ReadInt(keyMain, "Left", null),
                    _Registry.ReadInt(keyMain, "Top", null),
                    _Registry.ReadInt(keyMain, "Width", null),
                    _Registry.ReadInt(keyMain, "Height", null));
        }
        /// <summary>
        /// Every value must be non-null, because .Value throws InvalidOperationException otherwise;
        /// writes go only to the current-user hive.
        /// </summary>
        public void WriteWindowSettings(string windowKey, WindowSettings windowSettings)
        {
            var keyMain = @"CommandView\" + windowKey;
            _Registry.WriteInt(keyMain, "Left", windowSettings.Left.Value);
            _Registry.WriteInt(keyMain, "Top", windowSettings.Top.Value);
            _Registry.WriteInt(keyMain, "Width", windowSettings.Width.Value);
            _Registry.WriteInt(keyMain, "Height", windowSettings.Height.Value);
            // Column widths are written only when the argument is an EditViewSettings.
            var editViewSettings = windowSettings as EditViewSettings;
            if (editViewSettings != null)
            {
                _Registry.WriteInt(keyMain, "GdxW", editViewSettings.GDXColumnWidth.Value);
                _Registry.WriteInt(keyMain, "PropsW", editViewSettings.PropsColumnWidth.Value);
            }
        }
    }
}
