/*
 * Manages cut classes drawn from three sources: a local library read lazily from cutclasses.lib in
 * the data folder, the current bar definition library, and the current object. The direct
 * operations CreateCutClass, Rename and Delete change the libraries at once and save the local
 * file. The Mark* methods instead queue edits in three collections. GetTemporaryCutClasses
 * previews the list with those queued edits applied. ApplyChanges carries out deletions, then
 * renames, then creations, and DiscardChanges drops the queue. RenameInfo holds one queued rename.
 */
using System.Collections.Generic;
using System.Linq;

using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Libraries;

namespace PRIBEREN.Model.Application.CutClassesManagement
{
    public class CutClassLibManager : ICutClassLibManager
    {
        private readonly IApplication _OwnerApp;

        /// <summary>
        /// A null value means not yet loaded. Reset sets it back to null so that the next access
        /// reloads the library from disk.
        /// </summary>
        private CutClassLib _LocalLib;

        public void Reset()
        {
            _LocalLib = null;
        }

        /// <summary>
        /// Loads the library on first access. If LoadFrom returns null, an empty library is used
        /// instead; it reaches disk only on a later SaveLocalLib. The path is built by plain
        /// concatenation, so DataFolder must already end with a separator.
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

        /// <summary>
        /// Queued deletions. An entry is the original CutClassInfo, even when the class had a
        /// pending rename.
        /// </summary>
        private readonly ICollection<CutClassInfo> _CutClassesDel = new List<CutClassInfo>();
        /// <summary>
        /// Queued creations, keyed by internal name, with each value holding that class's language
        /// labels.
        /// </summary>
        private readonly IDictionary<string, Dictionary<string, string>> _CutClassesCreation = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Queued renames. Each entry keeps the original info plus the latest target name and
        /// labels.
        /// </summary>
        private readonly ICollection<RenameInfo> _CutClassesRename = new List<RenameInfo>();

        public CutClassLibManager(IApplication app)
        {
            _OwnerApp = app;
        }

        /// <summary>
        /// The name must be unused in all three sources. A clash returns null and changes nothing.
        /// Otherwise the class is added to the local library and saved.
        /// </summary>
        public CutClass CreateCutClass(string internalName, Dictionary<string, string> languageLabels)
        {
            if (LocalLib.ContainsName(internalName))
            {
                return null;
            }

            if (_OwnerApp.CurrentBarDefLibrary?.CutClassLib != null && _OwnerApp.CurrentBarDefLibrary.CutClassLib.ContainsName(internalName))
            {
                return null;
            }

            if (_OwnerApp.CurrentObject?.CutClassLib != null && _OwnerApp.CurrentObject.CutClassLib.ContainsName(internalName))
            {
                return null;
            }

            CutClass newCutClass = LocalLib.New(internalName, languageLabels);
            SaveLocalLib();
            return newCutClass;
        }

        /// <summary>
        /// Merges the sources by name. Local entries go in first through Dictionary.Add, which
        /// throws on a repeated local name. The bar-def library and then the current object add
        /// only names not yet present, so the earlier source wins.
        /// </summary>
        public IReadOnlyCollection<CutClass> CurrentItems
        {
            get
            {
                var actualCutClass = _OwnerApp.CurrentObject;
                var barDefLibrary = _OwnerApp.CurrentBarDefLibrary;

                Dictionary<string, CutClass> items = new Dictionary<string, CutClass>();
                foreach (CutClass cutClass in LocalLib.Items)
                {
                    items.Add(cutClass.Name, cutClass);
                }

                AddItems(items, barDefLibrary?.CutClassLib?.Items);
                AddItems(items, _OwnerApp.CurrentObject?.CutClassLib?.Items);

                return items.Values;
            }
        }

        public IReadOnlyCollection<CutClass> LocalItems
        {
            get
            {
                return LocalLib.Items;
            }
        }

        /// <summary>
        /// Unlike CurrentItems, this keeps same-named entries from different sources and tags each
        /// with its source. Default entries of the local library are tagged Default. Default
        /// entries from the other two sources are left out.
        /// </summary>
        public IReadOnlyCollection<CutClassInfo> GetCutClassesWithInfo()
        {
            var actualCutClass = _OwnerApp.CurrentObject;
            var barDefLibrary = _OwnerApp.CurrentBarDefLibrary;

            List<CutClassInfo> cutClassesWithInfo = new List<CutClassInfo>();
            foreach (var localCutClass in LocalLib.Items)
            {
                cutClassesWithInfo.Add(new CutClassInfo(localCutClass, localCutClass.IsDefault ? CutClassLibraryType.Default : CutClassLibraryType.Local));
            }

            if (barDefLibrary?.CutClassLib != null)
            {
                foreach (var barDefCutClass in barDefLibrary.CutClassLib.Items)
                {
                    if (!barDefCutClass.IsDefault)
                    {
                        cutClassesWithInfo.Add(new CutClassInfo(barDefCutClass, CutClassLibraryType.CurrentBarDefLibrary));
                    }
                }
            }

            if (actualCutClass?.CutClassLib != null)
            {
                foreach (var elementCutClass in actualCutClass.CutClassLib.Items)
                {
                    if (!elementCutClass.IsDefault)
                    {
                        cutClassesWithInfo.Add(new CutClassInfo(elementCutClass, CutClassLibraryType.CurrentElement));
                    }
                }
            }

            return cutClassesWithInfo;
        }

        /// <summary>
        /// Builds a preview of the list with the queued edits applied, without touching any
        /// library. Removal uses List.Contains and List.Remove, so it depends on how CutClassInfo
        /// compares for equality.
        /// </summary>
        public IReadOnlyCollection<CutClassInfo> GetTemporaryCutClasses()
        {
            var cutClassesWithInfo = GetCutClassesWithInfo().ToList();
            foreach (var cutClassToDelete in _CutClassesDel)
            {
                if (cutClassesWithInfo.Contains(cutClassToDelete))
                {
                    cutClassesWithInfo.Remove(cutClassToDelete);
                }
            }

            foreach (var cutClassToCreate in _CutClassesCreation)
            {
                // Queued creations show up as Local entries.
                cutClassesWithInfo.Add(new CutClassInfo(new CutClass(cutClassToCreate.Key, cutClassToCreate.Value), CutClassLibraryType.Local));
            }

            // For each queued rename, every entry with the rename's original name is replaced by a
            // new CutClass carrying the new name and a copy of the labels, keeping the entry's
            // library type. Matches are collected first so the list is not changed while it is
            // being enumerated. Replaced entries move to the end of the list.
            foreach (var cutClassConsumableRename in _CutClassesRename)
            {
                List<CutClassInfo> cutClassesThatNeedToBeRenamed = new List<CutClassInfo>();
                foreach (var cutClass in cutClassesWithInfo)
                {
                    if (cutClass.CutClass.Name == cutClassConsumableRename._CutClassInfo.CutClass.Name)
                    {
                        cutClassesThatNeedToBeRenamed.Add(cutClass);
                    }
                }

                if (cutClassesThatNeedToBeRenamed.Count > 0)
                {
                    foreach (var cutClass in cutClassesThatNeedToBeRenamed)
                    {
                        cutClassesWithInfo.Remove(cutClass);
                    }

                    foreach (var cutClass in cutClassesThatNeedToBeRenamed)
                    {
                        Dictionary<string, string> newLanguageLabels = new Dictionary<string, string>(cutClassConsumableRename._NewLanguageLabels.Count);
                        foreach (var labelKVP in cutClassConsumableRename._NewLanguageLabels)
                        {
                            newLanguageLabels.Add(labelKVP.Key, labelKVP.Value);
                        }
                        cutClassesWithInfo.Add(new CutClassInfo(new CutClass(cutClassConsumableRename._NewName, newLanguageLabels), cutClass.LibraryType));
                    }
                }
            }

            return cutClassesWithInfo;
        }

        /// <summary>
        /// Adds only names not already present, so the first source to supply a name keeps it.
        /// </summary>
        private void AddItems(Dictionary<string, CutClass> items, IReadOnlyCollection<CutClass> other)
        {
            if (other != null)
            {
                foreach (CutClass cutClass in other)
                {
                    if (!items.ContainsKey(cutClass.Name))
                    {
                        items.Add(cutClass.Name, cutClass);
                    }
                }
            }
        }

        /// <summary>
        /// Only local and bar-def-library classes can have their internal name changed.
        /// </summary>
        public bool CanRenameName(CutClassInfo cutClassInfo)
        {
            return cutClassInfo.LibraryType == CutClassLibraryType.Local || cutClassInfo.LibraryType == CutClassLibraryType.CurrentBarDefLibrary;
        }

        /// <summary>
        /// The result is true as soon as the argument and type checks pass. The library rename's
        /// own result is not passed back.
        /// </summary>
        public bool Rename(CutClassInfo cutClassInfo, string newName, IReadOnlyDictionary<string, string> newLanguageLabels)
        {
            if (cutClassInfo == null || string.IsNullOrWhiteSpace(newName) || newLanguageLabels == null)
            {
                return false;
            }

            if (!CanRenameName(cutClassInfo))
            {
                return false;
            }

            Dictionary<string, string> newLabels = newLanguageLabels.Select(pair => pair).ToDictionary(pair => pair.Key, pair => pair.Value);
            if (cutClassInfo.LibraryType == CutClassLibraryType.CurrentBarDefLibrary)
            {
                var barDef = _OwnerApp.CurrentBarDefLibrary;
                if (barDef != null && barDef.CutClassLib != null)
                {
                    // The old name and labels are captured before the rename, so the matching
                    // local copy can still be found by its old values afterwards.
                    var oldName = string.Copy(cutClassInfo.CutClass.Name);
                    var oldLabels = new Dictionary<string, string>(cutClassInfo.CutClass.Labels);
                    if (barDef.CutClassLib.Rename(cutClassInfo.CutClass, newName, newLabels))
                    {
                        // When the bar-def rename succeeds, a local class with the same old name
                        // and labels is renamed as well, which keeps the two in step.
                        TryRenameInLocal(oldName, oldLabels, newName, newLabels);
                    }
                }
            }

            if (cutClassInfo.LibraryType == CutClassLibraryType.Local)
            {
                LocalLib.Rename(cutClassInfo.CutClass, newName, newLabels);
                SaveLocalLib();
            }

            return true;
        }

        private void TryRenameInLocal(string oldName, Dictionary<string, string> oldLabels, string newName, Dictionary<string, string> newLabels)
        {
            var localCutClass = LocalLib.TryGetCutClassByNameAndLabels(oldName, oldLabels);
            if (localCutClass != null)
            {
                LocalLib.Rename(localCutClass, newName, newLabels);
                SaveLocalLib();
            }
        }

        /// <summary>
        /// Looks up every entry wrapping this CutClass that may be renamed. If several match, the
        /// last call's result is returned. If none match, the result is false.
        /// </summary>
        public bool Rename(CutClass cutClass, string newName, IReadOnlyDictionary<string, string> newLanguageLabels)
        {
            var availableItems = GetCutClassesWithInfo();
            bool result = false;

            foreach (var availableItem in availableItems)
            {
                if (availableItem.CutClass == cutClass && CanRenameName(availableItem))
                {
                    result = Rename(availableItem, newName, newLanguageLabels);
                }
            }
            return result;
        }

        public bool CanDelete(CutClassInfo cutClassInfo)
        {
            return cutClassInfo.LibraryType == CutClassLibraryType.Local;
        }

        /// <summary>
        /// Only Local entries are removed. Each removal is saved at once.
        /// </summary>
        public bool Delete(CutClassInfo cutClassInfo)
        {
            if (!CanDelete(cutClassInfo))
            {
                return false;
            }

            LocalLib.Delete(cutClassInfo.CutClass);
            SaveLocalLib();

            return true;
        }

        /// <summary>
        /// Display labels may be changed for every source except Default.
        /// </summary>
        public bool CanRenameDisplayNames(CutClassInfo cutClassInfo)
        {
            return cutClassInfo.LibraryType != CutClassLibraryType.Default;
        }

        private void SaveLocalLib()
        {
            LocalLib.Save(_OwnerApp.Settings.DataFolder + "cutclasses.lib");
        }

        /// <summary>
        /// A class that is only queued for creation never reached disk, so it is simply removed
        /// from the creation queue together with any queued rename of that name. Otherwise, if the
        /// class is the target of a queued rename, that rename is dropped and the original is
        /// queued for deletion. For example, after queuing A→B, deleting B drops the rename and
        /// queues A.
        /// </summary>
        public void MarkForDeletion(CutClassInfo cutClassToDelete)
        {
            if (_CutClassesCreation.ContainsKey(cutClassToDelete.CutClass.Name))
            {
                _CutClassesCreation.Remove(cutClassToDelete.CutClass.Name);
                RenameInfo toBeRemoved = null;
                foreach (var renameItem in _CutClassesRename)
                {
                    if (cutClassToDelete.CutClass.Name == renameItem._CutClassInfo.CutClass.Name)
                    {
                        toBeRemoved = renameItem;
                    }
                }

                if (toBeRemoved != null)
                {
                    _CutClassesRename.Remove(toBeRemoved);
                }
            }
            else
            {
                RenameInfo renamedItem = null;
                foreach (var renameItem in _CutClassesRename)
                {
                    if (renameItem._NewName == cutClassToDelete.CutClass.Name)
                    {
                        renamedItem = renameItem;
                    }
                }

                if (renamedItem != null)
                {
                    _CutClassesRename.Remove(renamedItem);
                    cutClassToDelete = renamedItem._CutClassInfo;
                }
                _CutClassesDel.Add(cutClassToDelete);
            }
        }

        /// <summary>
        /// Deletions run first, then renames, then creations, and each step saves the local file. A
        /// rename whose new name is also queued for creation is skipped. Creations go through
        /// CreateCutClass, so a name clash there is dropped without an error.
        /// </summary>
        public void ApplyChanges()
        {
            if (!HasChanges())
            {
                return;
            }

            foreach (var cutClassInfoToDelete in _CutClassesDel)
            {
                Delete(cutClassInfoToDelete);
            }
            _CutClassesDel.Clear();

            foreach (var cutClassConsumableRename in _CutClassesRename)
            {
                if (!_CutClassesCreation.ContainsKey(cutClassConsumableRename._NewName))
                {
                    Rename(cutClassConsumableRename._CutClassInfo, cutClassConsumableRename._NewName, cutClassConsumableRename._NewLanguageLabels);
                }
            }
            _CutClassesRename.Clear();

            foreach (var cutClassToCreate in _CutClassesCreation)
            {
                CreateCutClass(cutClassToCreate.Key, cutClassToCreate.Value);
            }
            _CutClassesCreation.Clear();
        }

        /// <summary>
        /// Dictionary.Add throws if the name is already queued for creation. The returned info is a
        /// preview object and belongs to no library.
        /// </summary>
        public CutClassInfo MarkForCreation(string name, IReadOnlyDictionary<string, string> newLanguageLabels)
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            foreach (var nameLabelPair in newLanguageLabels)
            {
                labels.Add(nameLabelPair.Key, nameLabelPair.Value);
            }
            _CutClassesCreation.Add(name, labels);
            return new CutClassInfo(new CutClass(name, labels), CutClassLibraryType.Local);
        }

        public bool HasChanges()
        {
            return _CutClassesCreation.Count > 0 || _CutClassesDel.Count > 0 || _CutClassesRename.Count > 0;
        }

        public void DiscardChanges()
        {
            _CutClassesCreation.Clear();
            _CutClassesDel.Clear();
            _CutClassesRename.Clear();
        }

        /// <summary>
        /// A class still only queued for creation has its queued creation replaced under the new
        /// name. A rename of a name that is already a rename target updates that entry in place, so
        /// A→B followed by B→C becomes a single A→C. Otherwise a new rename is queued.
        /// </summary>
        public void MarkForRenaming(CutClassInfo cutClassInfo, string newName, IReadOnlyDictionary<string, string> newLanguageLabels)
        {
            var cutClassName = cutClassInfo?.CutClass?.Name;
            if (cutClassName != null && _CutClassesCreation.ContainsKey(cutClassName))
            {
                _CutClassesCreation.Remove(cutClassName);
                MarkForCreation(newName, newLanguageLabels);
                return;
            }

            RenameInfo renameInfoAlreadyExists = null;
            foreach (var renameItem in _CutClassesRename)
            {
                if (renameItem._NewName == cutClassInfo.CutClass.Name)
                {
                    renameInfoAlreadyExists = renameItem;
                }
            }

            if (renameInfoAlreadyExists != null)
            {
                renameInfoAlreadyExists._NewName = newName;
                renameInfoAlreadyExists._NewLanguageLabels = newLanguageLabels;
                return;
            }

            _CutClassesRename.Add(new RenameInfo(cutClassInfo, newName, newLanguageLabels));
        }

        public bool IsMarkedForCreation(string name)
        {
            return _CutClassesCreation.ContainsKey(name);
        }
    }

    /// <summary>
    /// Its fields are mutable so that chained renames can retarget an existing entry rather than
    /// stack a new one.
    /// </summary>
    class RenameInfo
    {
        internal CutClassInfo _CutClassInfo;
        internal string _NewName;
        internal IReadOnlyDictionary<string, string> _NewLanguageLabels;

        public RenameInfo(CutClassInfo cutClassInfo, string newName, IReadOnlyDictionary<string, string> newLanguageLabels)
        {
            _CutClassInfo = cutClassInfo;
            _NewName = newName;
            _NewLanguageLabels = newLanguageLabels;
        }
    }
}
