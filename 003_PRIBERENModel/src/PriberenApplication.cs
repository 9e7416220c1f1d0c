/*
 * Abstract application base that owns the settings and the libraries a platform works with, and
 * leaves platform parts such as the current object, window handle and drawings to subclasses. The
 * constructor builds the settings, ensures the data folder exists, creates the item-number and
 * cut-class managers and reads the material library. It then runs ApplySettings(null), which also
 * loads the parametric profile and panel libraries. The bar definition library and the LogiKal
 * library are loaded lazily on first access, and ApplySettings drops each one when its source path
 * no longer matches the settings. Commands are kept in a set and looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PRIBEREN.Model.Application;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Interfaces;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;

namespace PRIBEREN.Model
{
    public abstract class PriberenApplication : IApplication
    {
        private PRIBEREN.Model.Libraries.BarDefLibrary _CurrentBarDefLibrary;
        /// <summary>
        /// Library saved by SetLogiKalAsCurrentLibrary and put back by
        /// RestorePreviousCurrentLibrary; null when no swap is pending.
        /// </summary>
        private PRIBEREN.Model.Libraries.BarDefLibrary _PreviuosCurrentLib;
        private PRIBEREN.Model.Libraries.BarDefLibrary _LogiKalLibrary;
        public PRIBEREN.Model.Libraries.ParametricProfileLib CurrentParametricProfileLib { get; } = new Model.Libraries.ParametricProfileLib();
        public PRIBEREN.Model.Libraries.PanelDefinitionLib CurrentPanelDefinitionLib { get; } = new Model.Libraries.PanelDefinitionLib();
        abstract public IElementRef CurrentObject { get; }
        abstract public PRIBEREN.Model.Definitions.IBarPartDefinition CurrentBarPartDefinition { get; set; }
        abstract public BlockEditMode ActiveBlockEditMode { get; set; }
        abstract public object PlatformApplication { get; }
        abstract public int MainWindowHandle { get; }

        public abstract void ResetCurrentElement();

        protected PriberenApplication(PRIBEREN.Model.Application.ApplicationDescription appDescription)
        {
            // Settings must exist first, since the data folder, the material library and
            // ApplySettings all read from it.
            Settings = new PRIBEREN.Model.Application.ApplicationSettings(appDescription);
            // Any error while creating the data folder is swallowed, so construction goes on even
            // if the folder is missing.
            try
            {
                if (!Directory.Exists(Settings.DataFolder))
                    Directory.CreateDirectory(Settings.DataFolder);
            }
            catch { }
            ItemNumbersManager = new Model.Application.ItemNumbersManager(this);
            CutClassesManager = new Model.Application.CutClassesManagement.CutClassLibManager(this);
            this.CurrentMaterialLib = Model.Libraries.MaterialLib.Read(Settings.DataFolder);
            Model.Libraries.CutClassLib.InitApp(this);
            // As long as Settings.DataFolder is not null, passing null keeps the folder but still
            // reads the parametric profile and panel libraries and resets both managers. Because
            // ApplySettings and ApplySettingsInternal are virtual and are called here, a subclass
            // override runs before that subclass's constructor body.
            ApplySettings(null);
        }

        /// <summary>
        /// Maps each supported language to a fixed culture; any other value throws.
        /// </summary>
        protected static System.Globalization.CultureInfo GetCulture(PRIBEREN.Model.Application.Language lang)
        {
            switch (lang)
            {
                case PRIBEREN.Model.Application.Language.De:
                    return System.Globalization.CultureInfo.GetCultureInfo("de-DE");
                case PRIBEREN.Model.Application.Language.Fr:
                    return System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
                case PRIBEREN.Model.Application.Language.En:
                    return System.Globalization.CultureInfo.GetCultureInfo("en-US");
                case PRIBEREN.Model.Application.Language.Es:
                    return System.Globalization.CultureInfo.GetCultureInfo("es-ES");
                case PRIBEREN.Model.Application.Language.It:
                    return System.Globalization.CultureInfo.GetCultureInfo("it-IT");
                case PRIBEREN.Model.Application.Language.Nl:
                    return System.Globalization.CultureInfo.GetCultureInfo("nl-NL");
                case PRIBEREN.Model.Application.Language.Pl:
                    return System.Globalization.CultureInfo.GetCultureInfo("pl-PL");
                case PRIBEREN.Model.Application.Language.Ru:
                    return System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
                case PRIBEREN.Model.Application.Language.Cn:
                    return System.Globalization.CultureInfo.GetCultureInfo("zh-CN");
                case PRIBEREN.Model.Application.Language.Cz:
                    return System.Globalization.CultureInfo.GetCultureInfo("cs-CZ");
                case PRIBEREN.Model.Application.Language.Ro:
                    return System.Globalization.CultureInfo.GetCultureInfo("ro-RO");
                case PRIBEREN.Model.Application.Language.Bg:
                    return System.Globalization.CultureInfo.GetCultureInfo("bg-BG");
                default:
                    throw new Exception("Unknown language");
            }
        }

        public Model.Libraries.BarDefLibrary CurrentBarDefLibrary {
            get
            {
                // Loaded on first access: from BarDefLibPath if that file exists and LoadFrom
                // returns true, otherwise a new library is built.
                if (_CurrentBarDefLibrary == null)
                {
                    // load saved one
                    _CurrentBarDefLibrary = new Model.Libraries.BarDefLibrary();

                    bool createdNewOne = true;
                    if (File.Exists(Settings.BarDefLibPath))
                    {
                        createdNewOne = !_CurrentBarDefLibrary.LoadFrom(Settings.BarDefLibPath);
                    }
                    if (createdNewOne)
                    {
                        // A new library gets one folder under the main folder, which becomes
                        // current, and a temporary .pdlx path as its Source. Since that Source
                        // differs from BarDefLibPath, the next ApplySettings drops this library.
                        _CurrentBarDefLibrary.CreateFolder(_CurrentBarDefLibrary.MainFolder, null);
                        _CurrentBarDefLibrary.SetCurrentFolder(_CurrentBarDefLibrary.MainFolder.Folders.First());
                        _CurrentBarDefLibrary.Source = Path.GetTempFileName() + ".pdlx";
                    }
                }
                return _CurrentBarDefLibrary;
            }
        }

        public void SetLogiKalAsCurrentLibrary()
        {
            // Reading CurrentBarDefLibrary forces the lazy load first. A second call before a
            // restore overwrites the saved library with the LogiKal one. If LogiKalLibrary is
            // null, the current library becomes null and is reloaded on next access.
            _PreviuosCurrentLib = CurrentBarDefLibrary;
            _CurrentBarDefLibrary = LogiKalLibrary;
        }

        public void RestorePreviousCurrentLibrary()
        {
            // One restore per swap: the saved library is cleared, so a second restore throws.
            if (_PreviuosCurrentLib == null) throw new Exception("No previous library");
            _CurrentBarDefLibrary = _PreviuosCurrentLib;
            _PreviuosCurrentLib = null;
        }

        string LogikalLibPath
        {
            // Plain concatenation, so DataFolder is expected to end with a backslash;
            // ApplySettings adds one through AddBackslash when the folder changes.
            get { return Settings.DataFolder + @"Logikal.pdlx"; }
        }
        public Model.Libraries.BarDefLibrary LogiKalLibrary
        {
            get
            {
                // Null while the platform offers no LogiKal link, which is the case in this base
                // class.
                if (LogiKal == null)
                    return null;
                if (_LogiKalLibrary == null)
                {
                    // load saved one
                    _LogiKalLibrary = new Model.Libraries.BarDefLibrary();
                    // Source is set before loading, so the path check in ApplySettings keeps this
                    // instance whatever LoadFrom returns.
                    _LogiKalLibrary.Source = LogikalLibPath; 
                    _LogiKalLibrary.LoadFrom(_LogiKalLibrary.Source);
                }
                return _LogiKalLibrary;
            }
        }
        public Model.Libraries.MaterialLib CurrentMaterialLib { get; private set; }
        public Model.Application.ICutClassLibManager CutClassesManager { get; }
        public IItemNumbersManager ItemNumbersManager { get; }
        public Model.Application.ApplicationSettings Settings { get; }

        private readonly ISet<IApplicationCommand> _Commands = new HashSet<IApplicationCommand>();

        public System.Version Version
        {
            get
            {
                return Settings.Version;
            }
        }

        /// <summary>
        /// Defaults report no ERP system and no LogiKal link; with LogiKal null, LogiKalLibrary
        /// also returns null.
        /// </summary>
        virtual public IERPSystem ERPSystem { get { return null; } }
        virtual public IPriviTia LogiKal { get { return null; } }

        virtual public bool ApplySettings(string newDataFolder)
        {
            SetLanguage(Settings.CurrentLanguage);
            ApplySettingsInternal();
        
            // Runs whenever the argument differs from the current folder, including null; a null
            // or empty argument keeps the folder and only reloads the libraries and resets the
            // managers.
            if (newDataFolder != Settings.DataFolder)
            {
                if (!string.IsNullOrEmpty(newDataFolder))
                {
                    // A missing folder returns false after the language and platform settings are
                    // already applied, but before any library or manager changes.
                    if (!Directory.Exists(newDataFolder))
                        return false;
                    Settings.DataFolder = PRIBEREN.Model.Application.PathUtils.AddBackslash(newDataFolder);
                    CurrentMaterialLib = Model.Libraries.MaterialLib.Read(Settings.DataFolder);
                }
                CurrentParametricProfileLib.ReadFrom(Settings.ParametricProfileLibPath);
                CurrentPanelDefinitionLib.ReadFrom(Settings.PanelDefinitionLibPath);
                ItemNumbersManager.Reset();
                CutClassesManager.Reset();
            }

            // Reading CurrentBarDefLibrary may load it first. A library whose Source differs from
            // the possibly new BarDefLibPath is dropped and reloaded on next access.
            if(CurrentBarDefLibrary.Source != Settings.BarDefLibPath)
                _CurrentBarDefLibrary = null;
            // With no LogiKal library loaded, the null-conditional gives null, which differs from
            // the path, so the field is set to null again with no effect.
            if(_LogiKalLibrary?.Source != LogikalLibPath)
                _LogiKalLibrary = null;

            return true;
        }

        /// <summary>Applies the settings that concern the platform (e.g. contour colours).</summary>
        virtual protected void ApplySettingsInternal() { }

        /// <summary>Manufacturing drawings of the element; only a platform with drawings makes them.</summary>
        virtual public IReadOnlyCollection<IManufacturingDrawing> CreateManufacturingDrawings(IElementRef elementRef, ManufacturingDrawingSettings settings, IProgressReporter progressReporter)
            => throw new NotSupportedException("This platform makes no manufacturing drawings.");

        /// <summary>Updates the platform's active manufacturing drawing.</summary>
        virtual public IManufacturingDrawing UpdateManufacturingDrawing(ManufacturingDrawingObjectsFilter mdoFilter, bool doDelete, IProgressReporter progressReporter)
            => throw new NotSupportedException("This platform makes no manufacturing drawings.");

        virtual protected void SetLanguage(Model.Application.Language lang)
        {
            // The language goes into static display settings, so it affects every use of these
            // types in the process.
            PRIBEREN.Model.Definitions.Properties.Material.SetDisplayLanguage(lang.ConvertToString());
            PRIBEREN.Model.Definitions.Properties.CutClass.SetDisplayLanguage(lang.ConvertToString());
            PRIBEREN.Model.Libraries.MaterialFamily.DisplayLanguageId = lang.ConvertToString();
        }
        
        public void RegisterCommand(IApplicationCommand cmd)
        {
            // A set, so adding a command equal to one already registered has no effect.
            _Commands.Add(cmd); 
        }
        
        public void UnregisterCommand(IApplicationCommand cmd)
        {
            _Commands.Remove(cmd);
        }

        public IApplicationCommand GetCommandByName(string name)
        {
            // Linear, case-sensitive match on Name; if two commands share a name, which one is
            // found depends on the set's enumeration order.
            foreach (IApplicationCommand cmd in _Commands)
            {
                if (cmd.Name == name)
                    return cmd;
            }
            return null;
        }
    }
}
