/*
 * Merges cut classes from three sources: a local library file in the data folder, the current
 * bar-definition library and the current element. It creates, renames and deletes entries. The
 * local library is loaded lazily and rewritten to the same file after each change. The current
 * library and element are fetched from the owner application on every call, so results follow
 * whatever is active. Each entry's source tag decides whether it may be renamed or deleted.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;

namespace PRIBEREN.Model
{
    /// <summary>
    /// Pairs a cut class with the source it was found in; the Can... checks, Rename and Delete
    /// decide on this tag.
    /// </summary>
    public class CutClassInfo
    {
        public CutClass CutClass { get; }
        public CutClassLibraryType LibraryType { get; }

        public CutClassInfo(in CutClass cutClass, in CutClassLibraryType libraryType)
        {
            this.CutClass = cutClass;
            this.LibraryType = libraryType;
        }
    }

    public class CutClassLibManager : ICutClassLibManager
    {
        private readonly IApplication _OwnerApp;
        private CutClassLib _LocalLib;

        /// <summary>
        /// Loads "cutclasses.lib" on first access. If LoadFrom yields null, an empty library is
        /// used instead, so this getter does not return null.
        /// </summary>
        private CutClassLib LocalLib
        {
            get
            {
                if (_LocalLib == null)
                {
                    _LocalLib = CutClassLib.LoadFrom(_OwnerApp.Settings.DataFolder + "cutclasses.lib");
                    if (_LocalLib == null)
                    {
                        _LocalLib = new CutClassLib();
                    }
                }

                return _LocalLib;
            }
        }

        public CutClassLibManager(IApplication app)
        {
            _OwnerApp = app;
        }

        /// <summary>
        /// Returns null if the internal name already exists in any of the three sources. This keeps
        /// new names unique across all of them; otherwise the entry goes into the local library,
        /// which is saved at once.
        /// </summary>
        public CutClass CreateCutClass(string internalName, Dictionary<string, string> languageLabels)
        {
            if (LocalLib == null
                || LocalLib.ContainsName(internalName))
                return null;

            if (_OwnerApp.CurrentBarDefLibrary?.CutClassLib != null
                && _OwnerApp.CurrentBarDefLibrary.CutClassLib.ContainsName(internalName))
                return null;

            if (_OwnerApp.CurrentElement?.CutClassLib != null 
                && _OwnerApp.CurrentElement.CutClassLib.ContainsName(internalName))
                return null;

            var result = LocalLib.New(internalName, languageLabels);
            SaveLocalLib();

            return result;
        }

        /// <summary>
        /// Entries are merged by name and earlier sources win. A local entry hides a same-named
        /// bar-definition entry, which in turn hides an element entry.
        /// </summary>
        public IReadOnlyCollection<CutClass> CurrentItems
        {
            get
            {
                var currentElement = _OwnerApp.CurrentElement;
                var currentBarDefLibrary = _OwnerApp.CurrentBarDefLibrary;

                var items = new Dictionary<string, CutClass>();

                foreach (var cutClass in LocalLib.Items)
                {
                    items.Add(cutClass.Name, cutClass);
                }

                AddItems(items, currentBarDefLibrary?.CutClassLib?.Items);
                AddItems(items, currentElement?.CutClassLib?.Items);

                return items.Values;
            }
        }

        /// <summary>
        /// Unlike CurrentItems this does not merge by name, so one name can appear once per source.
        /// Only local defaults are kept (tagged Default); defaults in the bar-definition and
        /// element libraries are skipped.
        /// </summary>
        public IReadOnlyCollection<CutClassInfo> GetCutClassesWithInfo()
        {
            var currentElement = _OwnerApp.CurrentElement;
            var currentBarDefLibrary = _OwnerApp.CurrentBarDefLibrary;

            var items = new List<CutClassInfo>();

            foreach (var cutClass in LocalLib.Items)
            {
                items.Add(new CutClassInfo(cutClass,
                    cutClass.IsDefault ? CutClassLibraryType.Default : CutClassLibraryType.Local));
            }

            if (currentBarDefLibrary?.CutClassLib?.Items != null)
            {
                foreach (var cutClass in currentBarDefLibrary.CutClassLib.Items)
                {
                    if (!cutClass.IsDefault)
                    {
                        items.Add(new CutClassInfo(cutClass, CutClassLibraryType.CurrentBarDefLibrary));
                    }
                }
            }

            if (currentElement?.CutClassLib?.Items != null)
            {
                foreach (var cutClass in currentElement.CutClassLib.Items)
                {
                    if (!cutClass.IsDefault)
                    {
                        items.Add(new CutClassInfo(cutClass, CutClassLibraryType.CurrentElement));
                    }
                }
            }

            return items;
        }

        private void AddItems(Dictionary<string, CutClass> items, IReadOnlyCollection<CutClass> other)
        {
            if (other != null)
            {
                foreach (var cutClass in other)
                {
                    if (!items.ContainsKey(cutClass.Name))
                    {
                        items.Add(cutClass.Name, cutClass);
                    }
                }
            }
        }

        /// <summary>
        /// Only local and bar-definition entries may be renamed.
        /// </summary>
        public bool CanRenameName(CutClassInfo cutClassInfo)
        {
            return cutClassInfo.LibraryType == CutClassLibraryType.Local
                   || cutClassInfo.LibraryType == CutClassLibraryType.CurrentBarDefLibrary;
        }

        /// <summary>
        /// Returns false for null or blank input or a source that may not be renamed, and true once
        /// these checks pass.
        /// </summary>
        public bool Rename(CutClassInfo cutClassInfo, string newName, IReadOnlyDictionary<string, string> newLanguageLabels)
        {
            if (cutClassInfo == null
                || string.IsNullOrWhiteSpace(newName)
                || newLanguageLabels == null)
                return false;

            if (!CanRenameName(cutClassInfo))
                return false;

            var newLabels = newLanguageLabels.Select(pair => pair)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            // A successful bar-definition rename is also applied to a matching local entry, so
            // both copies keep the same name.
            if (cutClassInfo.LibraryType == CutClassLibraryType.CurrentBarDefLibrary)
            {
                var barDefLibrary = _OwnerApp.CurrentBarDefLibrary;
                if (barDefLibrary != null
                    && barDefLibrary.CutClassLib != null
                    && barDefLibrary.CutClassLib.Rename(cutClassInfo.CutClass, newName, newLabels))
                {
                    TryRenameInLocal(cutClassInfo, newName, newLabels);
                }
            }

            if (cutClassInfo.LibraryType == CutClassLibraryType.Local)
            {
                _LocalLib.Rename(cutClassInfo.CutClass, newName, newLabels);
                SaveLocalLib();
            }

            return true;
        }

        /// <summary>
        /// Finds a local entry equal to the given class by name and labels; if there is none,
        /// nothing changes and nothing is saved.
        /// </summary>
        private void TryRenameInLocal(CutClassInfo cutClassInfo, string newName, Dictionary<string, string> dictLangLabels)
        {
            var equalItem = _LocalLib.TryGetCutClassByNameAndLabels(cutClassInfo.CutClass);
            if (equalItem != null)
            {
                _LocalLib.Rename(equalItem, newName, dictLangLabels);
                SaveLocalLib();
            }
        }

        /// <summary>
        /// Renames every renamable entry holding this exact instance; the return value comes from
        /// the last attempt, or false if none matched.
        /// </summary>
        public bool Rename(PRIBEREN.Model.Definitions.Properties.CutClass cutClass, string newName, IReadOnlyDictionary<string, string> newLanguageLabels)
        {
            var cutClassInfos = GetCutClassesWithInfo();
            bool result = false;
            foreach (var item in cutClassInfos)
            {
                if (item.CutClass ==  cutClass && CanRenameName(item))
                {
                    result = Rename(item, newName, newLanguageLabels);
                }
            }
            return result;
        }

        /// <summary>
        /// Only local entries can be deleted; defaults and entries from other sources are never
        /// removed here.
        /// </summary>
        public bool CanDelete(CutClassInfo cutClassInfo)
        {
            return cutClassInfo.LibraryType == CutClassLibraryType.Local;
        }

        public bool Delete(CutClassInfo cutClassInfo)
        {
            if (!CanDelete(cutClassInfo))
                return false;

            _LocalLib.Delete(cutClassInfo.CutClass);
            SaveLocalLib();
            return true;
        }

        /// <summary>
        /// Every source except defaults allows display-name changes, including element entries that
        /// cannot be renamed.
        /// </summary>
        public bool CanRenameDisplayNames(CutClassInfo cutClassInfo)
        {
            return cutClassInfo.LibraryType != CutClassLibraryType.Default;
        }

        /// <summary>
        /// Writes to the same path LocalLib loads from, so the next lazy load sees the changes.
        /// </summary>
        private void SaveLocalLib()
        {
            LocalLib.Save(_OwnerApp.Settings.DataFolder + "cutclasses.lib");
        }
    }
}
