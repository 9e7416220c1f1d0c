/*
 * Groups the entries of a parametric profile library into one category per profile type and lets
 * the user pick one entry. The constructor fills the categories once from the library, and later
 * deletions are applied to both the library and the matching category. Applying passes the
 * selected entry to the callback supplied at construction. The read-only flag only gates the
 * delete command.
 */
using PRIBEREN.Model;
using PRIBEREN.Model.Libraries;
using PRIBEREN.ViewModels.Core;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIBEREN.ViewModels.ControlVMs
{
    public class ParametricProfileCategory
    {
        /// <summary>
        /// Gives a localized label for the profile type, falling back to the unknown text for
        /// Unknown and for any value not listed.
        /// </summary>
        public string DisplayName
        {
            get
            {
                switch (ProfileType)
                {
                    case ParametricProfileType.Unknown:
                        return Text.Unknown;
                    case ParametricProfileType.IBeam:
                        return Text.DB["PLT_ParametricProfile_004", "I-Profil"];
                    case ParametricProfileType.LBeam:
                        return Text.DB["PLT_ParametricProfile_008", "Winkel"];
                    case ParametricProfileType.TBeam:
                        return Text.DB["PLT_ParametricProfile_009", "T-Profil"];
                    case ParametricProfileType.UBeam:
                        return Text.DB["PLT_ParametricProfile_005", "U-Profil"];
                    case ParametricProfileType.ZBeam:
                        return Text.DB["PLT_ParametricProfile_010", "Z-Profil"];
                    case ParametricProfileType.SquareSolid:
                        return Text.DB["PLT_ParametricProfile_006", "Vierkant"];
                    case ParametricProfileType.SquareTube:
                        return Text.DB["PLT_ParametricProfile_007", "Vierkantrohr"];
                    case ParametricProfileType.CircleSolid:
                        return Text.DB["PLT_ParametricProfile_011", "Rund"];
                    case ParametricProfileType.CircleTube:
                        return Text.DB["PLT_ParametricProfile_012", "Rundrohr"];
                    case ParametricProfileType.TwoChamberTube:
                        return Text.DB["PLT_ParametricProfile_013", "Zweikammer-Profil"];
                    default:
                        return Text.Unknown;
                }
            }
        }
        public ParametricProfileType ProfileType { get; }
        public ObservableCollection<ParametricProfileLibEntry> LibraryEntries { get; } = new ObservableCollection<ParametricProfileLibEntry>();
        public ParametricProfileCategory(ParametricProfileType profileType)
        {
            ProfileType = profileType;
        }
    }

    public class ParametricProfileDatabaseVM : CommandVM
    {
        #region Variables
        private ParametricProfileLib _ParametricProfileLib;
        private readonly bool _IsLibraryReadonly;

        private Action<ParametricProfileLibEntry> _LoadLibEntry;
        #endregion Variables
        public ObservableCollection<ParametricProfileCategory> ParametricProfileCategories { get; } = new ObservableCollection<ParametricProfileCategory>();
        /// <summary>
        /// Both library and callback are required; the constructor throws ArgumentNullException if
        /// either is null.
        /// </summary>
        internal ParametricProfileDatabaseVM(ParametricProfileLib parametricProfileLib, Action<ParametricProfileLibEntry> loadLibEntry, bool isLibReadonly)
        {
            _ParametricProfileLib = parametricProfileLib ?? throw new ArgumentNullException("parametricProfileLib");
            _LoadLibEntry = loadLibEntry ?? throw new ArgumentNullException("loadLibEntry");
            _IsLibraryReadonly = isLibReadonly;

            // Categories are created in the order their type first appears. For entry types IBeam,
            // UBeam, IBeam this gives two categories, with IBeam holding the first and third
            // entries.
            foreach (var entry in parametricProfileLib.Entries)
            {
                if (!ParametricProfileCategories.Any(item => item.ProfileType == entry.Type))
                    ParametricProfileCategories.Add(new ParametricProfileCategory(entry.Type));

                // A category for this type exists at this point, either found by the Any check or
                // just added, so First cannot fail.
                ParametricProfileCategories.Where(item => item.ProfileType == entry.Type).First().LibraryEntries.Add(entry);
            }
        }

        /// <summary>
        /// Typed as object because the selection may be something other than a library entry;
        /// CanApply and OnApply check the type.
        /// </summary>
        public object SelectedEntry { get; set; }
        #region CmdDeleteEntry
        public System.Windows.Input.ICommand _CmdDeleteEntry;
        /// <summary>DeleteEntry</summary>
        public System.Windows.Input.ICommand CmdDeleteEntry
        {
            // Creates the command on first access and reuses it after that. It can run only when
            // the library was not opened read-only.
            get
            {
                if (_CmdDeleteEntry == null)
                    _CmdDeleteEntry = new RelayCommand(
                        o => { DeleteEntry(); },
                        o => { return !_IsLibraryReadonly; });
                return _CmdDeleteEntry;
            }
        }

        private void DeleteEntry()
        {
            // Anything other than a library entry, including null, is ignored.
            if (!(SelectedEntry is ParametricProfileLibEntry instance)) return;
            _ParametricProfileLib.Delete(instance.Id);

            // The containing category is found by matching the selected object itself, not its Id.
            // A category left empty by the removal stays in the list.
            var cat = ParametricProfileCategories.Where(item => item.LibraryEntries.Contains<object>(SelectedEntry));
            if (cat.FirstOrDefault() != null)
                cat.FirstOrDefault().LibraryEntries.Remove(instance);
            NotifyPropertyChanged("ParametricProfileCategories");
        }
        #endregion CmdDeleteEntry

        #region CommandVM
        /// <summary>
        /// Gives a separate message for "nothing selected" and for "selection is not a profile
        /// entry", so the user sees why applying is blocked.
        /// </summary>
        protected override bool CanApply(out string errorMessage)
        {
            errorMessage = "";
            if (SelectedEntry == null)
            {
                errorMessage = Text.DB["PLT_ParametricProfileDatabase_013", "Keinen Eintrag ausgewählt"];
                return false;
            }
            if (!(SelectedEntry is ParametricProfileLibEntry))
            {
                errorMessage = Text.DB["PLT_CreateParametricProfile_009", "Kein Profil ausgewählt"];
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true even when the selection is not an entry, in which case the callback is not
        /// called.
        /// </summary>
        protected override bool OnApply()
        {
            if (SelectedEntry is ParametricProfileLibEntry instance)
                _LoadLibEntry.Invoke(instance);
            return true;
        }
        #endregion CommandVM
    }
}
