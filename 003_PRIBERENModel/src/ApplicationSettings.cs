using DalreLor;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Xml;

namespace PRIBEREN.Model
{
	/// <summary>
	/// Registry lesen, sprachübergreifenden Pfad zurückgeben
	/// </summary>
	public class ApplicationRegistry
	{
		private readonly string _RegKey;
		private readonly string _RegKey2;

		/// <summary>
		/// Gewünschter RegKey
		/// </summary>
		/// <param name="subKey"></param>
		public ApplicationRegistry(string subKey)
		{
			// HKLM holds machine-wide defaults; the HKCU key below is read first and is the only
			// one ever written.
			this._RegKey2 = @"HKEY_LOCAL_MACHINE\" + subKey;
			this._RegKey = @"HKEY_CURRENT_USER\" + subKey;
		}
		/// <summary>
		/// String lesen
		/// </summary>
		public string ReadString(string paramName, string defaulValue)
		{
			// Lookup order is user value, then machine value, then default; a value of a
			// non-string type yields null rather than the default.
			var str = Registry.GetValue(this._RegKey, paramName, null) ?? Registry.GetValue(this._RegKey2, paramName, null) ?? defaulValue;
			return str as string;
		}

		/// <summary>
		/// Datum zurückgeben.
		/// </summary>
		public DateTime ReadDateTime(string paramName, DateTime defaulValue)
		{
			// A stored value that is not a string, or does not parse as a date, falls back to the
			// default.
			string str = (Registry.GetValue(this._RegKey, paramName, null) ?? Registry.GetValue(this._RegKey2, paramName, null)) as String;
			if (str == null)
				return defaulValue;

			var date = defaulValue;
			if (DateTime.TryParse(str, out date))
				return date;
			return defaulValue;
		}

		public void WriteDateTime(string paramName, DateTime value)
		{
			// Registry.SetValue stores a DateTime via ToString in the current culture, so
			// ReadDateTime can only parse it back under a compatible culture.
			Registry.SetValue(this._RegKey, paramName, value);
		}

		/// <summary>
		/// Bool lesen
		/// </summary>
		public bool ReadBool(string paramName, bool defaulValue)
		{
			{
				// SetValue writes a bool as the string "True"/"False", so the parse fallback below
				// is what normally reads it back; unparsable text gives the default.
				var n = Registry.GetValue(this._RegKey, paramName, null) ?? Registry.GetValue(this._RegKey2, paramName, null);
				var b = n as bool?;
				if (!b.HasValue && n != null && bool.TryParse(n.ToString(), out var parsed))
					b = parsed;
				// ReSharper disable once ConvertIfStatementToNullCoalescingExpression
				if (!b.HasValue)
					return defaulValue;
				return b.Value;
			}
		}

		public void WriteString(string paramName, string value)
		{
			Registry.SetValue(this._RegKey, paramName, value);
		}

		public void WriteBool(string paramName, bool value)
		{
			Registry.SetValue(this._RegKey, paramName, value);
		}
	}

	public class UpdateInfo
	{
		public Version Version;
		public Uri ChangeLog;
		public Uri DownloadLink;
	}

	public class ApplicationSettings
	{
		#region variables

		/// <summary>
		/// Depends on CompanyWebsite, WebHelpFolder and the language alias; it runs from the
		/// CurrentLanguageAlias setter, so those must be set before that assignment.
		/// </summary>
		private void GenerateHelpLink()
		{
			// The format can be overridden in the registry; {CommandName} is left in place for the
			// caller to fill with the active command.
			this._HelpLink = this._Registry.ReadString("HelpLinkFormat", "https://{CompanyWebsite}/{webHelpFolder}/{majorVer}.{minorVer}/{appAlias}/{Language}/?startPage={CommandName}");
			this._HelpLink = this._HelpLink.Replace("{CompanyWebsite}", this.CompanyWebsite);
			this._HelpLink = this._HelpLink.Replace("{appAlias}", this._Desc.AppAlias);
			this._HelpLink = this._HelpLink.Replace("{majorVer}", this._Desc.Version.Major.ToString());
			this._HelpLink = this._HelpLink.Replace("{minorVer}", this._Desc.Version.Minor.ToString());
			this._HelpLink = this._HelpLink.Replace("{webHelpFolder}", this.WebHelpFolder);
			this._HelpLink = this._HelpLink.Replace("{Language}", this._CurrentLanguageAlias);
		}

		private readonly ApplicationDescription _Desc;
		private readonly ApplicationRegistry _Registry;
		private string _BarDefLibPath;
		private string _HelpLink = "";
		private string _ParametricProfileLibPath;
		private bool _UseOnlineHelp;
		private string _CurrentLanguageAlias;
		private Color _CutContourColor;
		private Color _NotchContourColor;
		private Color _HelpContourColor;
		#endregion

		/// <summary>
		/// Application settings
		/// </summary>
		public ApplicationSettings(ApplicationDescription desc)
		{
			this._Desc = desc;
			this._Registry = new ApplicationRegistry(desc.RegKey);

			/*Parametric Profile Libraries*/
			this._ParametricProfileLibPath = this._Registry.ReadString("ParametricProfileLibPath", PathUtils.AddBackslash(desc.DataFolder + "Database") + "User.ppdl");

			/*Help*/
			this._UseOnlineHelp = this._Registry.ReadBool("UseOnlineHelp", true);
			// These two must be read before CurrentLanguageAlias is assigned below, because that
			// setter builds the help link from them.
			this.WebHelpFolder = this._Registry.ReadString("WebHelpFolder", "help");
			this.CompanyWebsite = this._Registry.ReadString("CompanyWebsite", "www.vendor.example");


			var filename = PathUtils.AddBackslash(this._Desc.DataFolder + "Database");
			// Assigning through the property also regenerates HelpLink.
			this.CurrentLanguageAlias = desc.InitialLanguage;
			// Only "de" selects the German sample database; every other language uses the English
			// one.
			if (this.CurrentLanguageAlias == "de")
				filename += "Datenbank Beispiel.pdl";
			else
				filename += "Database Example.pdl";
			this._BarDefLibPath = this._Registry.ReadString("BarDefLibPath", filename);

			// Colours are stored as HTML strings, e.g. Color.Red as "Red" and custom colours as
			// "#RRGGBB".
			var cutColorStr = this._Registry.ReadString("CutContourColor", ColorTranslator.ToHtml(Color.Red));
			var notchColorStr = this._Registry.ReadString("NotchContourColor", ColorTranslator.ToHtml(Color.Lime));
			var helpColorStr = this._Registry.ReadString("HelpContourColor", ColorTranslator.ToHtml(Color.Magenta));

			this._CutContourColor = ColorTranslator.FromHtml(cutColorStr);
			this._NotchContourColor = ColorTranslator.FromHtml(notchColorStr);
			this._HelpContourColor = ColorTranslator.FromHtml(helpColorStr);

			var defaultVal = "https://vendor.sentinelcloud.example/ems/v79/ws/activation/target.ws";
			// An unparsable registry value falls back to the built-in address instead of failing
			// construction.
			try
			{
				this.EMSAddress = new Uri(this._Registry.ReadString("EMSAddress", defaultVal));
			}
			catch
			{
				this.EMSAddress = new Uri(defaultVal);
			}

			this.LastLicenceCheck = this._Registry.ReadDateTime("LastLicenceCheck", DateTime.MinValue);
			this.LastUpdateReport = this._Registry.ReadDateTime("LastUpdateReport", DateTime.MinValue);

			// Runs a synchronous network request during construction; any failure only leaves
			// UpdateInfo null.
			this.VersionLookup();
		}

		/// <summary>
		/// Registry overrides take precedence over the credentials in the application description.
		/// </summary>
		public string UpdateVersionUser => this._Registry.ReadString("UpdateVersionsUser", this._Desc.UpdateVersionUser);
		public string UpdateVersionPasswd => this._Registry.ReadString("UpdateVersionsPasswd", this._Desc.UpdateVersionPasswd);

		private void VersionLookup()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				try
				{
					string address = this._Registry.ReadString("UpdateVersionsAddress", this._Desc.UpdateVersionAddress);
					string user = this.UpdateVersionUser;
					if (String.IsNullOrEmpty(user))
					{
						// Without a user name the document loads anonymously; with one,
						// credentials go through an XmlUrlResolver.
						doc.Load(address);
					}
					else
					{
						XmlUrlResolver resolver = new XmlUrlResolver();
						resolver.Credentials = new System.Net.NetworkCredential(user, this.UpdateVersionPasswd);
						XmlReaderSettings settings = new XmlReaderSettings();
						settings.XmlResolver = resolver;
						doc.Load(XmlReader.Create(address, settings));
					}
				}
				catch (Exception ex)
				{
					// An unreachable or invalid version file is treated as "no update" and shows
					// no message.
					Console.WriteLine(ex.Message);
					//Kein Zugriff auf versions.xml => Keine meldung
					return;
				}

				XmlNodeList releases = doc.GetElementsByTagName("RELEASE");
				// Starts at the running version so only strictly newer releases are taken.
				UpdateInfo info = new UpdateInfo { Version = this.Version };
				for (int i = 0; i < releases.Count; i++)
				{
					XmlAttribute atMainVersion = releases[i].Attributes["MAINVERSION"];
					XmlAttribute atLanguage = releases[i].Attributes["LANGUAGE"];
					string mainVersion = atMainVersion.InnerText;
					// A release without LANGUAGE counts as German.
					string language = atLanguage != null ? atLanguage.InnerText : "de";
					// Only releases with the same major version and current language are
					// considered, e.g. major 5 with RELEASEVERSION "3.1" parses as 5.3.1.
					if (mainVersion == this.Version.Major.ToString() && language == this._CurrentLanguageAlias)
					{
						string subVersion = releases[i].Attributes["RELEASEVERSION"].InnerText;
						Version version = System.Version.Parse(mainVersion + "." + subVersion);
						if (version > info.Version)
						{
							info.Version = version;
							info.ChangeLog = new Uri(releases[i].Attributes["CHANGELOG"].InnerText);
							info.DownloadLink = new Uri(releases[i].Attributes["DOWNLOAD"].InnerText);
						}
					}
				}
				// UpdateInfo stays null unless a newer release was found.
				if (info.Version > this.Version)
					this.UpdateInfo = info;

			}
			catch (Exception ex)
			{
				ExceptionLogger.logException(ex);
			}
		}
		/// <summary>
		/// Zeit der letzten Lizenzprüfung. Wird beim Programstart geladen, sobald der Lizenzdialog angezeigt wird gespeichert.
		/// </summary>
		public DateTime LastLicenceCheck { get; private set; }
		/// <summary>
		/// Zeit der letzten Updatemeldung. Wird beim Programstart geladen, sobald der Lizenzdialog angezeigt wird gespeichert.
		/// </summary>
		public DateTime LastUpdateReport { get; private set; }

		public void ResetLicenceCheckDate()
		{
			// Writes only to the registry; the in-memory LastLicenceCheck keeps its startup value
			// until the next start.
			this._Registry.WriteDateTime("LastLicenceCheck", DateTime.Now);
		}

		public void ResetUpdateCheckDate()
		{
			this._Registry.WriteDateTime("LastUpdateReport", DateTime.Now);
		}

		/// <summary>
		/// Vollständiger Pfad zu der aktuellen Lizenzdatei.
		/// </summary>
		public string LicenceFilename
		{
			get
			{
				// Relies on AppFolder ending with a backslash, e.g.
				// "<AppFolder>License\<alias>-License_de.pdf".
				return this._Desc.AppFolder + @"License\" + this._Desc.AppAlias + "-License_" + this.CurrentLanguageAlias + ".pdf";
			}
		}
		/// <summary>
		/// Vollständiger Pfad zur HASP_SRM.xml Datei.
		/// </summary>
		public string HASP_SRM_Filename
		{
			get
			{
				return this._Desc.DataFolder + this._Desc.AppAlias + @"_HASP_SRM.xml";
			}
		}
		/// <summary>
		/// EMS Adresse
		/// </summary>
		public Uri EMSAddress { get; }
		/// <summary>
		/// Der aktuell verwendete Pfad der BarDef-Bibliothek.
		/// </summary>
		/// <returns></returns>
		public string BarDefLibPath
		{
			get
			{
				return this._BarDefLibPath;
			}
			set
			{
				// Writes to HKCU only when the value actually changes.
				if (this._BarDefLibPath != value)
				{
					this._BarDefLibPath = value;
					this._Registry.WriteString(@"BarDefLibPath", this._BarDefLibPath);
				}
			}
		}
		/// <summary>
		/// Der aktuell verwendete Pfad der Bibliothek für parametrische Profile.
		/// </summary>
		public string ParametricProfileLibPath
		{
			get
			{
				return this._ParametricProfileLibPath;
			}
			set
			{
				if (this._ParametricProfileLibPath != value)
				{
					this._ParametricProfileLibPath = value;
					this._Registry.WriteString(@"ParametricProfileLibPath", this._ParametricProfileLibPath);
				}
			}
		}

		/// <summary>
		/// Bestimmt, ob online- oder Offline-Hilfe verwendet werden soll
		/// </summary>
		public bool UseOnlineHelp
		{
			get
			{
				return this._UseOnlineHelp;
			}
			set
			{
				if (this._UseOnlineHelp != value)
				{
					this._UseOnlineHelp = value;
					this._Registry.WriteBool(@"UseOnlineHelp", this._UseOnlineHelp);
				}
			}
		}
		/// <summary>
		/// Sprachverkürzung der aktuellen Sprachversion: z.B. Deutsch: "de"
		/// </summary>
		public string CurrentLanguageAlias
		{
			get
			{
				return this._CurrentLanguageAlias;
			}
			private set
			{
				this._CurrentLanguageAlias = value;
				this.GenerateHelpLink();
			}
		}
		/// <summary>
		/// Returns or sets the active theme for the application.
		/// </summary>
		public Theme ActiveTheme { get; set; }

		/// <summary>
		/// Ordner der Webhilfe des Anbieters
		/// </summary>
		public string WebHelpFolder { get; private set; }

		/// <summary>
		/// Unternehmenswebsite
		/// </summary>
		public string CompanyWebsite { get; private set; }

		/// <summary>
		/// Link zur Hilfe des aktiven Kommandos
		/// </summary>
		public string HelpLink => this._HelpLink;

		/// <summary>
		/// Vollstandige Pfad der Datei der gespeicherten Viewsettings
		/// </summary>
		public string ViewSettingsFileName
		{
			// DataFolder is expected to end with a separator; no separator is added here.
			get { return this.DataFolder + "ViewSettings.xml"; }
		}

		/// <summary>
		/// Bei nicht Null ist ein Update verfügbar
		/// </summary>
		public UpdateInfo UpdateInfo { get; private set; }
		/// <summary>
		/// Farbe_Schnittfehatursymbol
		/// </summary>
		public Color CutContourColor
		{
			get { return this._CutContourColor; }
			set
			{
				if (this._CutContourColor != value)
				{
					this._CutContourColor = value;
					this._Registry.WriteString("CutContourColor", ColorTranslator.ToHtml(this._CutContourColor));
				}
			}
		}
		/// <summary>
		/// Farbe_Deckelfehatursymbol
		/// </summary>
		public Color NotchContourColor
		{
			get { return this._NotchContourColor; }
			set
			{
				if (this._NotchContourColor != value)
				{
					this._NotchContourColor = value;
					this._Registry.WriteString("NotchContourColor", ColorTranslator.ToHtml(this._NotchContourColor));
				}
			}
		}
		/// <summary>
		/// Farbe_Hilfsfahrtursymbol
		/// </summary>
		public Color HelpContourColor
		{
			get { return this._HelpContourColor; }
			set
			{
				if (this._HelpContourColor != value)
				{
					this._HelpContourColor = value;
					this._Registry.WriteString("HelpContourColor", ColorTranslator.ToHtml(this._HelpContourColor));
				}
			}
		}

		#region forwarding

		/// <summary>
		/// The people for whom this Software has been made by
		/// </summary>
		public string CompanyName => this._Desc.CompanyName;
		/// <summary>
		/// Short name of the program
		/// </summary>
		public string AppShortname => this._Desc.AppShortname;
		/// <summary>
		/// Long application name
		/// </summary>
		public string AppFullname => this._Desc.AppFullname;
		/// <summary>
		/// Application alias (e.g. cph, tbm)
		/// </summary>
		public string AppAlias => this._Desc.AppAlias;
		/// <summary>
		/// Returns the version of the software which is used to register the program
		/// </summary>
		public Version Version => this._Desc.Version;
		/// <summary>
		/// Current application folder including "\" at the end
		/// </summary>
		public string AppFolder => this._Desc.AppFolder;
		/// <summary>
		/// Returns or sets the data folder. This folder should be changed by any client depending on different settigs (Desktop application or web service)
		/// </summary>
		public string DataFolder => this._Desc.DataFolder;
		/// <summary>
		/// The registry key
		/// </summary>
		public string RegKey => this._Desc.RegKey;
		/// <summary>
		/// Returns the Windows Registry uninstall key for the current application in the system.
		/// </summary>
		public RegistryKey UninstallRegkey => this._Desc.UninstallRegkey;
		
		#endregion
	}
}
