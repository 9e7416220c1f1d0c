/*
 * Wraps a CutClassInfo for display in a list, with a command that hands that info to a
 * caller-supplied edit action and a rename button whose visibility follows the pointer. The mouse
 * enter and leave commands set a private hover flag and then recompute VisibilityRenameEnabled.
 * That value is Visible only when the item was built with renaming allowed and the pointer is over
 * it; otherwise it is Collapsed.
 */
using System;

using System.Windows;
using System.Windows.Input;

using PRIBEREN.Model.Application.CutClassesManagement;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.ViewModels.CommandVMs
{
    public class CutClassItem : BaseVM
    {
        private Visibility _VisibilityRenameEnabled;

        public CutClassInfo CutClassInfo { get; }

        public String DisplayName { get; }

        private Boolean CanRename { get; }

        public Visibility VisibilityRenameEnabled
        {
            get
            {
                return _VisibilityRenameEnabled;
            }
            set
            {
                if (_VisibilityRenameEnabled != value)
                {
                    _VisibilityRenameEnabled = value;
                    NotifyPropertyChanged("VisibilityRenameEnabled");
                }
            }
        }

        private Boolean _IsMouseOver;
        private ICommand _CmdCutClassMouseEnter;

        public ICommand CmdCutClassMouseEnter
        {
            get
            {
                if (_CmdCutClassMouseEnter == null)
                {
                    // Created on first read and reused afterwards, so every binding gets the same
                    // command instance.
                    _CmdCutClassMouseEnter = new RelayCommand((o) =>
                    {
                        _IsMouseOver = true;
                        CheckRenameEnabled();
                    });
                }
                return _CmdCutClassMouseEnter;
            }
        }

        private ICommand _CmdCutClassMouseLeave;

        public ICommand CmdCutClassMouseLeave
        {
            get
            {
                if (_CmdCutClassMouseLeave == null)
                {
                    _CmdCutClassMouseLeave = new RelayCommand((o) =>
                    {
                        _IsMouseOver = false;
                        CheckRenameEnabled();
                    });
                }
                return _CmdCutClassMouseLeave;
            }
        }

        public Action<CutClassInfo> EditCutClass { get; }

        public ICommand CmdEditCutClass { get; }

        public CutClassItem(CutClassInfo cutClassInfo, String displayName, Boolean canRename, Action<CutClassInfo> editCutClass)
        {
            CutClassInfo = cutClassInfo;
            DisplayName = displayName;
            CanRename = canRename;
            // The hover flag is still false at this point, so the rename button always starts
            // collapsed.
            CheckRenameEnabled();

            EditCutClass = editCutClass;
            // The lambda passes this item's CutClassInfo to the action supplied at construction
            // each time the command runs.
            CmdEditCutClass = new RelayCommand(o => EditCutClass.Invoke(CutClassInfo));
        }

        internal void HideRenameButton()
        {
            // Collapses the button without clearing the hover flag, so the next enter, leave or
            // CheckRenameEnabled call can show it again if renaming is allowed.
            VisibilityRenameEnabled = Visibility.Collapsed;
        }

        internal void CheckRenameEnabled()
        {
            VisibilityRenameEnabled = CanRename && _IsMouseOver ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
