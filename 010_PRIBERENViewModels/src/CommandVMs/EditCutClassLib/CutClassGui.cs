/*
 * Editable row for one cut class in a library editor: name, English and German display names,
 * library, and permissions for renaming and deleting. Each text setter records whether the trimmed
 * value differs from the trimmed value given to the constructor, so HasChanges reflects real
 * edits. CanApply combines HasChanges with validity. Name edits also update the empty-name check,
 * feed IDataErrorInfo and raise NameEdited_Event. HasDuplicateName is set from inside the
 * assembly, and removal is handed to a callback supplied by the creator.
 */
using System;
using System.Windows;
using System.Windows.Input;

using PRIBEREN.Model.Application.CutClassesManagement;
using PRIBEREN.ViewModels.Core;



namespace PRIBEREN.ViewModels.CommandVMs.EditCutClassLib
{
    internal static class Helper
    {
        /// <summary>
        /// Trims leading and trailing whitespace; a null name stays null.
        /// </summary>
        internal static string MakeNameValid(string name)
        {
            return name?.Trim();
        }
    }

    public class CutClassGui : BaseVM, System.ComponentModel.IDataErrorInfo
    {
        #region Members

        internal CutClassInfo CutClassInfo { get; }

        public bool NameIsNullOrWhiteSpace { get; private set; }

        public string ErrorMsg_EmptyName { get; }
        public string ErrorMsg_DuplicateName { get; }

        /// <summary>
        /// Invoked by CmdRemove with this row as its argument.
        /// </summary>
        readonly Action<CutClassGui> _DeleteCb;

        #region Library

        string _Library;
        public string Library
        {
            get
            {
                return _Library;
            }
            set
            {
                if (_Library != value)
                {
                    _Library = value;
                    NotifyPropertyChanged(nameof(Library));
                }
            }
        }

        #endregion

        internal bool NameHasChanged { get; private set; }

        internal event EventHandler NameEdited_Event;

        /// <summary>
        /// The name given to the constructor; it is the baseline NameHasChanged compares against.
        /// </summary>
        readonly string _NameLoaded;

        #region Name

        string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    NotifyPropertyChanged(nameof(Name));
                    // The comparison uses trimmed text, so loading "Frame" and editing it to
                    // "Frame " leaves NameHasChanged false.
                    NameHasChanged = !Helper.MakeNameValid(_Name).Equals(Helper.MakeNameValid(_NameLoaded));
                    NameIsNullOrWhiteSpace = string.IsNullOrWhiteSpace(value);
                    // HasValidationErrors reflects only the empty-name check. Duplicate names are
                    // reported through the indexer and IsValid instead.
                    HasValidationErrors = NameIsNullOrWhiteSpace;
                    // Raised after all flags are updated, so handlers see the new state. During
                    // construction no handler is attached yet, so nothing observes that first
                    // call.
                    NameEdited_Event?.Invoke(this, new EventArgs());
                }
            }
        }

        #endregion

        readonly string _EnglishLoaded;
        /// <summary>
        /// Recomputed from trimmed text on every English change; it raises no property notification
        /// of its own.
        /// </summary>
        bool _EnglishHasChanged;
        #region English

        string _English;
        public string English
        {
            get
            {
                return _English;
            }
            set
            {
                if (_English != value)
                {
                    _English = value;
                    NotifyPropertyChanged(nameof(English));
                    _EnglishHasChanged = !Helper.MakeNameValid(_English).Equals(Helper.MakeNameValid(_EnglishLoaded));
                }
            }
        }

        #endregion

        readonly string _GermanLoaded;
        bool _GermanHasChanged;
        #region German

        string _German;
        public string German
        {
            get
            {
                return _German;
            }
            set
            {
                if (_German != value)
                {
                    _German = value;
                    NotifyPropertyChanged(nameof(German));
                    _GermanHasChanged = !Helper.MakeNameValid(_German).Equals(Helper.MakeNameValid(_GermanLoaded));
                }
            }
        }

        #endregion

        #region CanRenameName

        bool _CanRenameName;
        public bool CanRenameName
        {
            get
            {
                return _CanRenameName;
            }
            set
            {
                if (_CanRenameName != value)
                {
                    _CanRenameName = value;
                    NotifyPropertyChanged(nameof(CanRenameName));
                }
            }
        }

        #endregion

        #region CanRenameDisplayNames

        bool _CanRenameDisplayNames;
        public bool CanRenameDisplayNames
        {
            get
            {
                return _CanRenameDisplayNames;
            }
            set
            {
                if (_CanRenameDisplayNames != value)
                {
                    _CanRenameDisplayNames = value;
                    NotifyPropertyChanged(nameof(CanRenameDisplayNames));
                }
            }
        }

        #endregion

        #region DeleteVisibility

        Visibility _DeleteVisibility;
        public Visibility DeleteVisibility
        {
            get
            {
                return _DeleteVisibility;
            }
            set
            {
                if (_DeleteVisibility != value)
                {
                    _DeleteVisibility = value;
                    NotifyPropertyChanged(nameof(DeleteVisibility));
                }
            }
        }

        #endregion

        #region CmdRemove

        ICommand _CmdRemove;
        public ICommand CmdRemove
        {
            get
            {
                if (_CmdRemove == null)
                {
                    _CmdRemove = new RelayCommand(
                        param =>
                        {
                            _DeleteCb.Invoke(this);
                        }
                        );
                }
                return _CmdRemove;
            }
        }

        #endregion

        /// <summary>
        /// The object-level error is always empty; errors are reported per property through the
        /// indexer.
        /// </summary>
        public string Error { get { return string.Empty; } }

        bool _HasDuplicateName;
        public bool HasDuplicateName
        {
            get { return _HasDuplicateName; }
            // Also raises a change for Name, so bindings query the Name error again after the
            // duplicate state flips.
            internal set
            {
                if (_HasDuplicateName != value)
                {
                    _HasDuplicateName = value;
                    NotifyPropertyChanged(nameof(HasDuplicateName));
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Only Name can have an error. An empty or whitespace name takes precedence over a
        /// duplicate name, and null means no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                if (columnName == nameof(Name))
                {
                    if (NameIsNullOrWhiteSpace)
                    {
                        result = ErrorMsg_EmptyName;
                    }
                    else if (HasDuplicateName)
                    {
                        result = ErrorMsg_DuplicateName;
                    }
                }

                return result;
            }
        }


        #endregion Members

        /// <summary>
        /// Each loaded value is stored before its property is assigned, so the setter compares the
        /// value with itself and leaves the changed flags false. A freshly built row therefore has
        /// no changes.
        /// </summary>
        public CutClassGui(
            CutClassInfo cutClassInfo,
            string name,
            string english,
            string german,
            bool canRenameName,
            bool canRenameDisplayNames,
            bool canDelete,
            Action<CutClassGui> removeCb, string errorMsg_emptyName, string errorMsg_duplicateName, string library)
        {
            CutClassInfo = cutClassInfo;

            _NameLoaded = name;
            Name = name;
            _EnglishLoaded = english;
            English = english;
            _GermanLoaded = german;
            German = german;

            CanRenameName = canRenameName;
            CanRenameDisplayNames = canRenameDisplayNames;

            // canDelete only controls whether the delete control is shown; CmdRemove itself stays
            // available.
            DeleteVisibility = canDelete ? Visibility.Visible : Visibility.Collapsed;

            _DeleteCb = removeCb;
            ErrorMsg_EmptyName = errorMsg_emptyName;
            ErrorMsg_DuplicateName = errorMsg_duplicateName;
            Library = library;
        }

        internal bool HasChanges()
        {
            return NameHasChanged || _GermanHasChanged || _EnglishHasChanged;
        }

        /// <summary>
        /// Adds the empty-name and duplicate-name checks to the validity defined in BaseVM.
        /// </summary>
        public override bool IsValid()
        {
            return base.IsValid() && !NameIsNullOrWhiteSpace && !HasDuplicateName;
        }

        /// <summary>
        /// True only when at least one trimmed text differs from its loaded value and the row is
        /// valid. An unedited row cannot be applied, even when it is valid.
        /// </summary>
        internal bool CanApply()
        {
            return HasChanges() && IsValid();
        }
    }
}
