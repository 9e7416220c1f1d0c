/*
 * Adapts the standard WPF MessageBox API to GeneralMessageBox. ShowMessageBox maps System.Windows
 * button and image values to the custom enums, shows the box with the stored icon and title, and
 * maps the result back. Init replaces the icon and title shared by every later call; until it
 * runs, the logo resource and an empty title are used.
 */
using System;
using System.Drawing;
using System.Windows;
using PRIBEREN.Views.Properties;
using MessageBox = System.Windows.MessageBox;

namespace PRIBEREN.Views.Controls
{
    public static class GeneralMessageBoxHelper
    {
        #region Properties
        /// <summary>
        /// Static state shared by all callers, so a second Init call changes the icon for every
        /// later box.
        /// </summary>
        private static Icon ApplicationIcon { get; set; } = Resources.NORSADEX_Logo;
        private static string DefaultTitle { get; set; } = string.Empty;
        #endregion

        #region Methods
        public static void Init(Icon appIcon, string defaultTitle)
        {
            ApplicationIcon = appIcon;
            DefaultTitle = defaultTitle;
        }

        /// <summary>
        /// Example: YesNo with Hand shows a YesNo box with the Error image, and a click on No comes
        /// back as MessageBoxResult.No.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(string message, MessageBoxButton buttonType, MessageBoxImage imageType, IntPtr parent)
        {
            var mappedType = GetMappedButtonType(buttonType);
            var mappedImageType = GetMappedImageType(imageType);
            return GetMappedResult(GeneralMessageBox.ShowMessage(DefaultTitle, message, mappedType, mappedImageType, ApplicationIcon, parent));
        }

        /// <summary>
        /// The custom-button results and None have no standard counterpart and become None.
        /// </summary>
        private static MessageBoxResult GetMappedResult(GeneralMessageBox.MessageBoxResult result)
        {
            switch (result)
            {
                case GeneralMessageBox.MessageBoxResult.Ok:
                    return MessageBoxResult.OK;
                case GeneralMessageBox.MessageBoxResult.Cancel:
                    return MessageBoxResult.Cancel;
                case GeneralMessageBox.MessageBoxResult.Yes:
                    return MessageBoxResult.Yes;
                case GeneralMessageBox.MessageBoxResult.No:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.None;
            }
        }

        /// <summary>
        /// Error and Stop share Hand's value, Information shares Asterisk's and Warning shares
        /// Exclamation's, so they map too; None and any other value give no image.
        /// </summary>
        private static GeneralMessageBox.MessageBoxImage GetMappedImageType(MessageBoxImage imageType)
        {
            switch (imageType)
            {
                case MessageBoxImage.Hand:
                    return GeneralMessageBox.MessageBoxImage.Error;
                case MessageBoxImage.Asterisk:
                    return GeneralMessageBox.MessageBoxImage.Information;
                case MessageBoxImage.Exclamation:
                    return GeneralMessageBox.MessageBoxImage.Warning;
                case MessageBoxImage.Question:
                    return GeneralMessageBox.MessageBoxImage.Question;
                default:
                    return GeneralMessageBox.MessageBoxImage.None;
            }
        }

        /// <summary>
        /// Any unlisted button value falls back to a single Ok button.
        /// </summary>
        private static GeneralMessageBox.MessageBoxType GetMappedButtonType(MessageBoxButton buttonType)
        {
            switch (buttonType)
            {
                case MessageBoxButton.OK:
                    return GeneralMessageBox.MessageBoxType.Ok;
                case MessageBoxButton.OKCancel:
                    return GeneralMessageBox.MessageBoxType.OkCancel;
                case MessageBoxButton.YesNo:
                    return GeneralMessageBox.MessageBoxType.YesNo;
                case MessageBoxButton.YesNoCancel:
                    return GeneralMessageBox.MessageBoxType.YesNoCancel;
                default:
                    return GeneralMessageBox.MessageBoxType.Ok;
            }
        }
        #endregion
    }
}
