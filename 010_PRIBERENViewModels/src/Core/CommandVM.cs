/*
 * Base view model for a dialog that reports to its host through settable callback delegates. OK
 * and Apply both run the subclass's OnApply. Apply then only refreshes the window, while OK also
 * runs the completion steps: it sets IsCompleting, calls OnComplete and invokes CompleteAction.
 * Cancel, the window's Closing event and exceptions all go through StartCancel, which runs
 * OnCancel and then the same completion steps. Once IsCompleting is set, ClosingHandler returns at
 * once, so a later Closing event does not start a second cancel.
 */
using DalreLor;
using PRIBEREN.ViewModels.ControlVMs;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.Core
{
    public abstract class CommandVM : BaseVM
    {
        private static Func<string, MessageBoxButton, MessageBoxImage, IntPtr, MessageBoxResult> _MessageBoxCallBack;
        private bool _IsEscapeCancelActive = true;
        private ICommand _CmdOk;
        private ICommand _CmdCancel;
        private ICommand _CmdApply;
        private string _ApplyTooltip = "";
        private Visibility _ApplyTooltipVisibility = Visibility.Collapsed;
        private ICommand _CmdHelp;
        private string _HelpTopic = string.Empty;
        private string _WindowTitle = string.Empty;

        public Action<object> CompleteAction { get; set; }
        public Action<object> RefreshAction { get; set; }
        public Action<object> RefreshWindowAction { get; set; }
        public Action<Exception> ExceptionAction { get; set; }
        public Action ShowWindowAction { get; set; }
        public Action HideWindowAction { get; set; }

        /// <summary>
        /// Passed to every message box call, so it stays IntPtr.Zero until the host assigns the
        /// window's handle.
        /// </summary>
        public IntPtr WindowHandle { get; set; } = IntPtr.Zero;
        public PersistentPropertyVM PersistentPropertyVM { get; protected set; }

        /// <summary>
        /// The callback is static and shared by all instances, and MessageBox throws until it has
        /// been set.
        /// </summary>
        public static void InitMessageBox(Func<string, MessageBoxButton, MessageBoxImage, IntPtr, MessageBoxResult> callBack)
        {
            _MessageBoxCallBack = callBack;
        }

        public MessageBoxResult MessageBox(string message, MessageBoxButton buttonType, MessageBoxImage imageType)
        {
            if (_MessageBoxCallBack == null) throw new Exception("No MessageBoxCallBack");
            return _MessageBoxCallBack(message, buttonType, imageType, WindowHandle);
        }

        protected abstract bool OnApply();

        protected virtual bool CanApply()
        {
            return true;
        }

        /// <summary>
        /// CmdApply's predicate calls this overload and shows errorMessage as ApplyTooltip. The
        /// default returns the parameterless CanApply result with an empty message, which keeps the
        /// tooltip collapsed.
        /// </summary>
        protected virtual bool CanApply(out string errorMessage)
        {
            errorMessage = "";
            return CanApply();
        }

        protected void RefreshWindow()
        {
            RefreshWindowAction?.Invoke(this);
        }

        public void OnException(Exception e)
        {
            try
            {
                // With skipConfirmation true, an exception cancels the dialog without asking
                // ConfirmCancel and is then reported. If cancelling itself throws, only that
                // second exception is logged and reported.
                this.StartCancel(0, true);
                ExceptionAction?.Invoke(e);
            }
            catch (Exception e1)
            {
                ExceptionLogger.logException(e1);
                ExceptionAction?.Invoke(e1);
            }
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnComplete()
        {
            if (this.PersistentPropertyVM != null)
                this.PersistentPropertyVM.Complete();
        }

        protected virtual bool ConfirmOk()
        {
            return true;
        }

        protected virtual bool ConfirmCancel(object param)
        {
            return true;
        }

        public bool IsEscapeCancelActive
        {
            get => _IsEscapeCancelActive;
            protected set
            {
                if (_IsEscapeCancelActive != value)
                {
                    _IsEscapeCancelActive = value;
                    NotifyPropertyChanged("IsEscapeCancelActive");
                }
            }
        }

        private bool IsCompleting { get; set; }

        public void ClosingHandler(object sender, CancelEventArgs e)
        {
            if (IsCompleting)
                return;
            // StartCancel returns false only when ConfirmCancel declines, and in that case the
            // close is vetoed through e.Cancel.
            bool wasCancelled = !StartCancel(0, false);
            if (wasCancelled)
            {
                this.IsCompleting = false;
                e.Cancel = true;
            }
        }

        private bool StartCancel(object param, bool skipConfirmation)
        {
            // Confirmation is asked before any state changes, so a declined cancel leaves the
            // model as it was.
            if(!skipConfirmation && !ConfirmCancel(param))
                return false;
            this.OnCancel();
            // Set before OnComplete and CompleteAction run. If either of them makes the window
            // close, ClosingHandler returns early instead of cancelling again.
            this.IsCompleting = true;
            this.OnComplete();
            this.CompleteAction?.Invoke(param);
            return true;
        }

        public ICommand CmdOk
        {
            get
            {
                if (_CmdOk == null)
                {
                    // OK asks ConfirmOk first. Its predicate delegates to CmdApply.CanExecute, so
                    // OK is enabled exactly when Apply is, and each query also refreshes
                    // ApplyTooltip.
                    void action(object o) { if (ConfirmOk()) TryApply(o, true); }
                    _CmdOk = new RelayCommand(action, (o) => CmdApply.CanExecute(o));
                }
                return _CmdOk;
            }
        }

        /// <summary>
        /// When OnApply returns false, nothing further happens, so the dialog stays open and the
        /// access time is not updated. Exceptions are logged and passed to OnException, which
        /// cancels without confirmation.
        /// </summary>
        private void TryApply(object obj, bool withComplete)
        {
            try
            {
                bool iscompleted = OnApply();
                if (iscompleted)
                {
                    if (withComplete)
                    {
                        this.IsCompleting = true;
                        this.OnComplete();
                        this.CompleteAction?.Invoke(obj);
                    }
                    else
                        RefreshWindowAction?.Invoke(this);
                    // Reached only after a successful apply, through either OK or Apply.
                    if (this.PersistentPropertyVM != null)
                        this.PersistentPropertyVM.UpdateAccessTime();
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.logException(e);
                OnException(e);
                return;
            }
        }

        public ICommand CmdCancel
        {
            get
            {
                if (_CmdCancel == null)
                {
                    // StartCancel's result is discarded, so a declined ConfirmCancel simply leaves
                    // the dialog as it is.
                    Action<object> action = (o) => this.StartCancel(o, false);
                    _CmdCancel = new RelayCommand(action);
                }
                return _CmdCancel;
            }
        }

        /// <summary>
        /// Reads the same backing field as ApplyTooltip, so it always shows the message from the
        /// latest CanApply query.
        /// </summary>
        public string CurrentApplyMessage
        {
            get => _ApplyTooltip;
        }

        public ICommand CmdApply
        {
            get
            {
                if (_CmdApply == null)
                {
                    // Captured by the predicate lambda and overwritten on every CanExecute query.
                    // As a side effect of each query, the tooltip tracks the most recent CanApply
                    // message.
                    string applyMessage = "";
                    Action<object> action = (o) => TryApply(o, false);
                    _CmdApply = new RelayCommand(action, (o) => {
                        var ret = CanApply(out applyMessage);
                        ApplyTooltip = applyMessage;
                        return ret;
                    });
                }
                return _CmdApply;
            }
        }

        public Visibility ApplyTooltipVisibility
        {
            get => _ApplyTooltipVisibility;
            set
            {
                if(_ApplyTooltipVisibility != value)
                {
                    _ApplyTooltipVisibility = value;
                    NotifyPropertyChanged("ApplyTooltipVisibility");
                }
            }
        }
        public string ApplyTooltip
        {
            get => _ApplyTooltip;
            set
            {
                if (_ApplyTooltip != value)
                {
                    _ApplyTooltip = value;
                    NotifyPropertyChanged("ApplyTooltip");
                    // Visibility follows the text. A null or empty message collapses the tooltip,
                    // and any other message makes it visible.
                    ApplyTooltipVisibility = string.IsNullOrEmpty(_ApplyTooltip) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        public ICommand CmdHelp
        {
            get
            {
                if (_CmdHelp == null)
                {
                    // HelpAction is read when the command executes, so a HelpTopic set after the
                    // command was created still takes effect. With no topic set, the command does
                    // nothing.
                    Action<object> action = (o) => { HelpAction?.Invoke(); };
                    _CmdHelp = new RelayCommand(action);
                }
                return _CmdHelp;
            }
        }

        public Action HelpAction { get; private set; }

        public string HelpTopic
        {
            get { return _HelpTopic; }
            set
            {
                if (_HelpTopic != value)
                {
                    _HelpTopic = value;
                    // A blank or whitespace-only topic clears HelpAction. Any other topic binds
                    // Execute of a new HelpAction built for it.
                    if (string.IsNullOrWhiteSpace(value))
                        this.HelpAction = null;
                    else
                        this.HelpAction = new HelpAction(_HelpTopic).Execute;
                }
            }
        }

        public string WindowTitle
        {
            get => _WindowTitle;
            set
            {
                if (value != _WindowTitle)
                {
                    _WindowTitle = value;
                    NotifyPropertyChanged("WindowTitle");
                }
            }
        }
    }

}
