/*
 * Attached-property behavior for editing TreeView item text in place, built on the pattern of
 * InPlaceEditListBoxItem but keyed to the TreeView. A click on a marked read-only element inside
 * an already selected TreeViewItem sets IsInPlaceEditMode on the enclosing TreeView. The flag
 * inherits to all descendants. A marked TextBox focuses itself, selects its text and backs it up
 * once visible. Enter or losing keyboard focus during edit mode commits the Text binding, and
 * Escape restores the backup; each of these clears the TreeView's flag.
 */
using PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter;
using PRIBEREN.Views.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Behaviors
{
    class InPlaceEditTreeViewItem
    {
        /// <summary>
        /// One shared instance serves every marked element, so handler delegates match on removal
        /// and _OldText is a single slot shared by all editors.
        /// </summary>
        private static readonly Lazy<InPlaceEditTreeViewItem> _Instance = new Lazy<InPlaceEditTreeViewItem>(() => new InPlaceEditTreeViewItem());
        private static InPlaceEditTreeViewItem Instance => _Instance.Value;

        #region IsNonEditableTextBox Attached Property

        public static readonly DependencyProperty IsNonEditableTextBoxPropertyProperty = DependencyProperty.RegisterAttached(
            "IsNonEditableTextBoxProperty", typeof(bool), typeof(InPlaceEditTreeViewItem), new PropertyMetadata(false, IsNonEditableTextBoxPropertyChanged));

        public static bool IsNonEditableTextBoxProperty(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsNonEditableTextBoxPropertyProperty);
        }

        public static void SetIsNonEditableTextBoxProperty(DependencyObject obj, bool value)
        {
            obj.SetValue(IsNonEditableTextBoxPropertyProperty, value);
        }

        private static void IsNonEditableTextBoxPropertyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;

            if (frameworkElement == null) return;

            if (Object.Equals(e.NewValue, true))
                frameworkElement.MouseLeftButtonDown += Instance.DragSource_MouseLeftButtonDown;
            else
                frameworkElement.MouseLeftButtonDown -= Instance.DragSource_MouseLeftButtonDown;
        }

        /// <summary>
        /// Unlike the list version there is no selection-count condition. A click on an already
        /// selected TreeViewItem enters edit mode, while a click on an unselected item falls
        /// through and selects it. Marking the event handled keeps the click from doing more.
        /// </summary>
        private void DragSource_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem currentTreeViewItem = (e.OriginalSource as DependencyObject).FindParent<TreeViewItem>();
            if (currentTreeViewItem.IsSelected)
            {
                setTreeViewItemEditingMode(sender, true);
                e.Handled = true;
            }
        }

        #endregion IsNonEditableTextBox Attached Property

        #region IsInPlaceEditTextBox Attached Property

        public static readonly DependencyProperty IsInPlaceEditTextBoxProperty = DependencyProperty.RegisterAttached(
            "IsInPlaceEditTextBox", typeof(bool), typeof(InPlaceEditTreeViewItem), new PropertyMetadata(false, IsInPlaceEditTextBoxChanged));

        public static bool GetIsInPlaceEditTextBoxProperty(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInPlaceEditTextBoxProperty);
        }

        public static void SetIsInPlaceEditTextBoxProperty(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInPlaceEditTextBoxProperty, value);
        }

        /// <summary>
        /// Subscribes to every event that shows, commits or cancels the editor; clearing the
        /// property removes the same instance handlers.
        /// </summary>
        private static void IsInPlaceEditTextBoxChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;

            if (frameworkElement == null) return;

            if (Object.Equals(e.NewValue, true))
            {
                frameworkElement.IsVisibleChanged += Instance.DragSource_IsVisibleChanged;
                frameworkElement.Loaded += Instance.DragSource_Loaded;
                frameworkElement.KeyDown += Instance.DragSource_KeyDown;
                frameworkElement.LostKeyboardFocus += Instance.DragSource_LostKeyboardFocus;
                frameworkElement.LostFocus += Instance.DragSource_LostFocus;
            }
            else
            {
                frameworkElement.IsVisibleChanged -= Instance.DragSource_IsVisibleChanged;
                frameworkElement.Loaded -= Instance.DragSource_Loaded;
                frameworkElement.KeyDown -= Instance.DragSource_KeyDown;
                frameworkElement.LostKeyboardFocus -= Instance.DragSource_LostKeyboardFocus;
                frameworkElement.LostFocus -= Instance.DragSource_LostFocus;
            }
        }

        /// <summary>
        /// Only clears the flag and does not commit; committing is left to the keyboard-focus
        /// handler, which checks the flag first.
        /// </summary>
        private void DragSource_LostFocus(object sender, RoutedEventArgs e)
        {
            setTreeViewItemEditingMode(sender, false);
        }

        private void DragSource_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // End Edit on TextBox lost focus
            TreeView treeview = ((sender as DependencyObject).FindParent<TreeView>());

            // Commits only while the TreeView is still in edit mode, so focus loss after Enter or
            // Escape has cleared the flag does not push the text again.
            if (treeview != null && GetIsInPlaceEditMode(treeview))
            {
                TextBox snd = sender as TextBox;
                setTreeViewItemEditingMode(sender, false);
                snd.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                e.Handled = true;
            }

        }

        /// <summary>
        /// Text captured when the editor became visible; Escape writes it back.
        /// </summary>
        private string _OldText = string.Empty;
        private void DragSource_KeyDown(object sender, KeyEventArgs e)
        {
            // End Edit on Enter or escape
            if (e.Key == Key.Return)
            {
                TextBox snd = sender as TextBox;
                // The flag is cleared before the commit, so a following LostKeyboardFocus sees
                // edit mode off and skips a second UpdateSource.
                setTreeViewItemEditingMode(sender, false);
                snd.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                e.Handled = true;
            }

            // Escape restores the backed-up text instead of pushing the edit, then leaves edit
            // mode.
            if (e.Key == Key.Escape)
            {
                (sender as TextBox).Text = _OldText;
                setTreeViewItemEditingMode(sender, false);
                e.Handled = true;
            }
        }

        private void DragSource_Loaded(object sender, RoutedEventArgs e)
        {
            SelectAndBackUpTextBox(sender);
        }

        /// <summary>
        /// Runs on Loaded and on every visibility change. Only a visible editor takes focus and
        /// overwrites _OldText, so hiding the editor keeps the backup.
        /// </summary>
        private void SelectAndBackUpTextBox(object sender)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.IsVisible)
            {
                textBox.Focus();
                textBox.SelectAll();
                _OldText = textBox.Text;
            }
        }

        private void DragSource_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SelectAndBackUpTextBox(sender);
        }

        /// <summary>
        /// Sets the flag on the nearest TreeView above the element; an element outside any TreeView
        /// changes nothing.
        /// </summary>
        private void setTreeViewItemEditingMode(object depObj, bool isInEditMode)
        {
            TreeView treeview = ((depObj as DependencyObject).FindParent<TreeView>());
            if (treeview != null)
                SetIsInPlaceEditMode(treeview, isInEditMode);
        }

        #endregion IsInPlaceEditTextBox Attached Property

        #region IsInPlaceEditMode Attached Property

        /// <summary>
        /// Inherits, so a value set on the TreeView is seen by every element in it, including each
        /// item's editor.
        /// </summary>
        public static readonly DependencyProperty IsInPlaceEditModeProperty = DependencyProperty.RegisterAttached(
            "IsInPlaceEditMode", typeof(bool), typeof(InPlaceEditTreeViewItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsInPlaceEditMode(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInPlaceEditModeProperty);
        }

        /// <summary>
        /// SetCurrentValue changes the effective value without replacing a binding or style setter
        /// that supplies it.
        /// </summary>
        public static void SetIsInPlaceEditMode(DependencyObject obj, bool value)
        {
            obj.SetCurrentValue(IsInPlaceEditModeProperty, value);
        }

        #endregion IsInPlaceEditMode Attached Property
    }
}
