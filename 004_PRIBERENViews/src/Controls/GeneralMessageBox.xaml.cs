/*
 * Shows a modal WPF dialog in place of the standard message box. The public ShowMessage overloads
 * fill in defaults and all pass to Show, which builds the window, picks an owner, wires the Loaded
 * and PreviewKeyDown handlers, sets the button grid and image, then blocks in ShowDialog and
 * returns Result. Result is written by Button_Click just before it closes the window, so a box
 * closed any other way reports its initial Cancel. MsgBoxType must be set before
 * SetVisibilityOfButtons and the two handlers run, because it decides which button grid is visible
 * and whether Escape, Alt+F4 or the system menu may close the box.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DalreLor;
using PRIBEREN.Views.Extensions;
using PRIBEREN.Views.Properties;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// General message box interaction logic
    /// </summary>
    public partial class GeneralMessageBox
    {

        #region Win32
        /// <summary>
        /// Used by Show to find the window currently in front when the caller passes no parent
        /// handle.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// With bRevert false this returns the window's own system menu handle, which
        /// MessageBox_Loaded edits in place.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        #endregion

        #region Types

        /// <summary>
        /// Possible messagebox buttons types
        /// </summary>
        public enum MessageBoxType
        {
            /// <summary>
            /// YesNo and Custom have no close path other than their buttons; the other three allow
            /// closing without a click, see IsCloseButtonActive.
            /// </summary>
            YesNo,
            YesNoCancel,
            OkCancel,
            Ok,
            Custom
        }

        /// <summary>
        /// Possible messagebox images
        /// </summary>
        public enum MessageBoxImage
        {
            None,
            Warning,
            Question,
            Information,
            Error,
            Alert,
        }

        /// <summary>
        /// Possible messagebox results
        /// </summary>
        public enum MessageBoxResult
        {
            /// <summary>
            /// CustomButton1 to CustomButton3 match the left, centre and right custom buttons; None
            /// is produced only when a clicked button matches no known name.
            /// </summary>
            Ok,
            Cancel,
            Yes,
            No,
            CustomButton1,
            CustomButton2,
            CustomButton3,
            None
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Starts as Cancel, so a dialog closed without any button click reports Cancel;
        /// Button_Click overwrites it.
        /// </summary>
        private MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;
        /// <summary>
        /// Set in the object initializer in Show before any handler runs; read by
        /// SetVisibilityOfButtons and, through IsCloseButtonActive, by both event handlers.
        /// </summary>
        private MessageBoxType MsgBoxType { get; set; }

        #endregion

        #region Ctor and init

        /// <summary>
        /// Private, so instances are only created through Show, which sets up owner, handlers,
        /// buttons and image.
        /// </summary>
        private GeneralMessageBox()
        {
            InitializeComponent();
        }

        #endregion

        #region Static ShowMessage methods

        #region No custom button text
        /// <summary>
        /// Overloads without a title pass an empty caption, overloads without a type use Ok, and
        /// all overloads without an image use None, which hides the image element.
        /// </summary>
        public static MessageBoxResult ShowMessage(string message, Icon windowIcon = null, IntPtr parent = default)
        {
            return Show(string.Empty, message, MessageBoxType.Ok, MessageBoxImage.None, windowIcon, parent);
        }

        public static MessageBoxResult ShowMessage(string title, string message, Icon windowIcon = null, IntPtr parent = default)
        {
            return Show(title, message, MessageBoxType.Ok, MessageBoxImage.None, windowIcon, parent);
        }

        public static MessageBoxResult ShowMessage(string message, MessageBoxType type, Icon windowIcon = null, IntPtr parent = default)
        {
            return Show(string.Empty, message, type, MessageBoxImage.None, windowIcon, parent);
        }

        public static MessageBoxResult ShowMessage(string title, string message, MessageBoxType type, Icon windowIcon = null, IntPtr parent = default)
        {
            return Show(title, message, type, MessageBoxImage.None, windowIcon, parent);
        }

        public static MessageBoxResult ShowMessage(string title, string message, MessageBoxType type, MessageBoxImage image, Icon windowIcon = null, IntPtr parent = default)
        {
            return Show(title, message, type, image, windowIcon, parent);
        }
        #endregion

        #region With custom button text
        /// <summary>
        /// Always uses MessageBoxType.Custom; each Message is cast to string and becomes the
        /// caption of the left, centre or right custom button.
        /// </summary>
        public static MessageBoxResult ShowMessage(string title, string message, Message buttonText1, Message buttonText2, Message buttonText3, MessageBoxImage image = MessageBoxImage.None, Icon windowIcon = null, IntPtr parent = default)
        {
            return Show(title, message, MessageBoxType.Custom, image, windowIcon, parent, (string)buttonText1, (string)buttonText2, (string)buttonText3);
        }
        #endregion

        #region General
        /// <summary>
        /// Generic static show method
        /// </summary>
        /// <param name="caption">Messagebox title</param>
        /// <param name="text">Messagebox text</param>
        /// <param name="button">Messagebox button type</param>
        /// <param name="image">Messagebox image type</param>
        /// <param name="windowIcon">Messagebox application icon</param>
        /// <param name="parent">Parent window</param>
        /// <param name="buttonText1">Custom button text 1 (Left)</param>
        /// <param name="buttonText2">Custom button text 2 (Center)</param>
        /// <param name="buttonText3">Custom button text 3 (Right)</param>
        /// <returns></returns>
        private static MessageBoxResult Show(
            string caption,
            string text,
            MessageBoxType button,
            MessageBoxImage image,
            Icon windowIcon = null,
            IntPtr parent = default,
            string buttonText1 = null,
            string buttonText2 = null,
            string buttonText3 = null)
        {
            // Without a windowIcon the logo resource is used; TextMessage and MessageTitle are
            // XAML elements whose properties are set through nested initializers.
            var msgBox = new GeneralMessageBox
            {
                TextMessage = { Text = text },
                MessageTitle = { Title = caption },
                MsgBoxType = button,
                Icon = windowIcon == null ? Properties.Resources.NORSADEX_Logo.ToImageSource() : windowIcon.ToImageSource(),
            };

            // Read before the dialog is shown, so it cannot return the dialog itself.
            var ownerHandle = GetForegroundWindow();
            Window owner = null;
            // A non-zero parent takes precedence over the foreground window; in both branches a
            // handle with a WPF HwndSource becomes Owner as a Window, while any other handle is
            // attached as a native owner instead.
            if (parent != IntPtr.Zero)
            {
                if (HwndSource.FromHwnd(parent) == null)
                {
                    //when parent isn't wpf window
                    SetOwnerAsNonWindowType(msgBox, parent);
                }
                else
                {
                    // If RootVisual is not a Window, owner stays null and Owner is set to null
                    // below.
                    owner = HwndSource.FromHwnd(parent)?.RootVisual as Window;
                }
            }
            else
            {
                if (HwndSource.FromHwnd(ownerHandle) == null)
                {
                    //when parent isn't wpf window
                    SetOwnerAsNonWindowType(msgBox, ownerHandle);
                }
                else
                {
                    owner = HwndSource.FromHwnd(ownerHandle)?.RootVisual as Window;
                }
            }

            msgBox.Owner = owner;
            // Both handlers are static and recover the box from sender.
            msgBox.Loaded += MessageBox_Loaded;
            msgBox.PreviewKeyDown += MessageBox_PreviewKeyDown;

            //when custom button type; set setting for button text values
            if (button == MessageBoxType.Custom)
            {
                // For other types the custom buttons keep their XAML content, but their grid is
                // collapsed anyway.
                msgBox.CustomButton1.Content = buttonText1;
                msgBox.CustomButton2.Content = buttonText2;
                msgBox.CustomButton3.Content = buttonText3;
            }

            //set button visibility
            msgBox.SetVisibilityOfButtons();
            //set image
            msgBox.SetImageOfMessageBox(image);

            // Blocks until Button_Click or a close path ends the dialog; buttons and image are
            // already set, so the first render is complete.
            msgBox.ShowDialog();

            // Cancel unless a button click replaced it.
            return msgBox.Result;
        }

        #endregion
        #endregion

        #region Private helper methods

        /// <summary>
        /// EnsureHandle creates the HWND ahead of ShowDialog, so the Win32 owner is set on an
        /// existing window handle.
        /// </summary>
        private static void SetOwnerAsNonWindowType(Window window, IntPtr parent)
        {
            var helper = new WindowInteropHelper(window);
            helper.EnsureHandle();
            helper.Owner = parent;
        }

        /// <summary>
        /// For types without a close path, swallows Alt+F4 so the keyboard cannot close the dialog;
        /// for the others Escape closes it and Result stays Cancel.
        /// </summary>
        private static void MessageBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not GeneralMessageBox msgBox)
            {
                return;
            }

            if (!msgBox.IsCloseButtonActive())
            {
                // Key state is read from Keyboard rather than e.Key because with Alt held WPF
                // reports the pressed key as Key.System.
                if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.F4))
                {
                    e.Handled = true;
                }
            }
            else
            {
                if (e.Key == Key.Escape)
                {
                    msgBox.Close();
                }
            }
        }

        /// <summary>
        /// Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void MessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not GeneralMessageBox msgBox)
            {
                return;
            }

            // By Loaded the window handle exists, so the system menu can be fetched.
            var hWndSource = new WindowInteropHelper(msgBox).Handle;
            var hWndSysMenu = GetSystemMenu(hWndSource, false);

            // Only YesNo and Custom boxes get the fixed menu item and flag values passed to
            // EnableMenuItem; Ok, OkCancel and YesNoCancel leave the menu untouched.
            if (hWndSysMenu != IntPtr.Zero)
            {
                if (!msgBox.IsCloseButtonActive())
                {
                    EnableMenuItem(hWndSysMenu, 0xF060, 0x00000001);
                }
            }
        }

        /// <summary>
        /// True for YesNoCancel, OkCancel and Ok; false for YesNo and Custom, whose dialogs can
        /// then only be ended by a button.
        /// </summary>
        private bool IsCloseButtonActive()
        {
            if (MsgBoxType == MessageBoxType.YesNoCancel ||
                MsgBoxType == MessageBoxType.OkCancel ||
                MsgBoxType == MessageBoxType.Ok)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set button visibility
        /// </summary>
        private void SetVisibilityOfButtons()
        {
            // Every grid is collapsed first, so for each defined type exactly one grid, chosen by
            // MsgBoxType, ends up visible and focused.
            OkButtonGrid.Visibility = Visibility.Collapsed;
            OkCancelButtonGrid.Visibility = Visibility.Collapsed;
            YesNoButtonGrid.Visibility = Visibility.Collapsed;
            YesNoCancelButtonGrid.Visibility = Visibility.Collapsed;
            CustomButtonGrid.Visibility = Visibility.Collapsed;

            switch (MsgBoxType)
            {
                case MessageBoxType.OkCancel:
                    OkCancelButtonGrid.Visibility = Visibility.Visible;
                    OkCancelButtonGrid.Focus();
                    break;
                case MessageBoxType.Ok:
                    OkButtonGrid.Visibility = Visibility.Visible;
                    OkButtonGrid.Focus();
                    break;
                case MessageBoxType.YesNo:
                    YesNoButtonGrid.Visibility = Visibility.Visible;
                    YesNoButtonGrid.Focus();
                    break;
                case MessageBoxType.YesNoCancel:
                    YesNoCancelButtonGrid.Visibility = Visibility.Visible;
                    YesNoCancelButtonGrid.Focus();
                    break;
                case MessageBoxType.Custom:
                    CustomButtonGrid.Visibility = Visibility.Visible;
                    CustomButtonGrid.Focus();
                    break;
            }
        }

        /// <summary>
        /// Set image
        /// </summary>
        /// <param name="image"></param>
        private void SetImageOfMessageBox(MessageBoxImage image)
        {
            // The five defined images other than None go to SetImage; None and any undefined value
            // collapse the image element so it takes no space.
            switch (image)
            {
                case MessageBoxImage.Warning:
                    SetImage(MessageBoxImage.Warning);
                    break;
                case MessageBoxImage.Question:
                    SetImage(MessageBoxImage.Question);
                    break;
                case MessageBoxImage.Information:
                    SetImage(MessageBoxImage.Information);
                    break;
                case MessageBoxImage.Error:
                    SetImage(MessageBoxImage.Error);
                    break;
                case MessageBoxImage.Alert:
                    SetImage(MessageBoxImage.Alert);
                    break;
                default:
                    img.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Callback invoked when a button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are told apart by Name: Ok, Yes, No and Cancel are compared with the names
            // of Button resources looked up by key, the custom ones with the named XAML buttons,
            // and the first match wins.
            if (sender is not Button btn)
            {
                return;
            }

            var okButtonKey = this.TryFindResource("OkButtonKey") as Button;
            var yesButtonKey = this.TryFindResource("YesButtonKey") as Button;
            var noButtonKey = this.TryFindResource("NoButtonKey") as Button;
            var cancelButtonKey = this.TryFindResource("CancelButtonKey") as Button;

            // Example: clicking a button whose Name equals the YesButtonKey resource's Name sets
            // Result to Yes; Close then ends ShowDialog and Show returns Yes.
            if (btn.Name == okButtonKey.Name)
            {
                Result = MessageBoxResult.Ok;
            }
            else if (btn.Name == yesButtonKey.Name)
            {
                Result = MessageBoxResult.Yes;
            }
            else if (btn.Name == noButtonKey.Name)
            {
                Result = MessageBoxResult.No;
            }
            else if (btn.Name == cancelButtonKey.Name)
            {
                Result = MessageBoxResult.Cancel;
            }
            else if (btn.Name == CustomButton1.Name)
            {
                Result = MessageBoxResult.CustomButton1;
            }
            else if (btn.Name == CustomButton2.Name)
            {
                Result = MessageBoxResult.CustomButton2;
            }
            else if (btn.Name == CustomButton3.Name)
            {
                Result = MessageBoxResult.CustomButton3;
            }
            else
            {
                Result = MessageBoxResult.None;
            }

            // Closing ends ShowDialog in Show, which then reads Result.
            Close();
        }

        /// <summary>
        /// Maps the image type to a status icon resource and converts it into the source of img;
        /// SetImageOfMessageBox calls it only with the five defined images.
        /// </summary>
        private void SetImage(MessageBoxImage imageType)
        {
            Icon icon = null;

            switch (imageType)
            {
                case MessageBoxImage.Warning:
                    {
                        icon = Properties.Resources.StatusWarning;
                        break;
                    }
                case MessageBoxImage.Question:
                    {
                        icon = Properties.Resources.StatusHelp;
                        break;
                    }
                case MessageBoxImage.Information:
                    {
                        icon = Properties.Resources.StatusInformation;
                        break;
                    }
                case MessageBoxImage.Error:
                    {
                        icon = Properties.Resources.StatusCriticalError;
                        break;
                    }
                case MessageBoxImage.Alert:
                    {
                        icon = Properties.Resources.StatusAlert;
                        break;
                    }
                default:
                    {
                        img.Visibility = Visibility.Collapsed;
                        break;
                    }
            }

            img.Source = icon.ToImageSource();
        }

        #endregion
    }
}
