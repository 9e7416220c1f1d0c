/*
 * Attached-property behavior for editing ListBox entries in place. A read-only element marked with
 * IsNonEditableTextBoxProperty puts its ListBox into edit mode when it is clicked while its item
 * is the only selected one. The IsInEditMode flag inherits down the ListBox's element tree, so
 * every descendant can read it. A TextBox marked with IsInPlaceEditTextBox selects its text and
 * remembers it once visible. It commits its Text binding on Enter or when it loses keyboard focus
 * during edit mode, and restores the remembered text on Escape; each of these clears edit mode.
 * FileDragDropHelper reads the same flag so that no drag starts during an edit.
 */
using PRIBEREN.ViewModels.CommandVMs.ProfileDefinitionCenter;
using PRIBEREN.Views.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIBEREN.Views.CommandViews.ProfileDefinitionCenter.Behaviors
{
    class InPlaceEditListBoxItem
    {
        /// <summary>
        /// One shared instance serves all marked elements. The added and removed handler delegates
        /// are therefore identical, and _OldText is a single slot shared by every text box.
        /// </summary>
        private static readonly Lazy<InPlaceEditListBoxItem> _Instance = new Lazy<InPlaceEditListBoxItem>(() => new InPlaceEditListBoxItem());
        private static InPlaceEditListBoxItem Instance => _Instance.Value;

        #region IsNonEditableTextBox Attached Property

        public static readonly DependencyProperty IsNonEditableTextBoxPropertyProperty = DependencyProperty.RegisterAttached(
            "IsNonEditableTextBoxProperty", typeof(bool), typeof(InPlaceEditListBoxItem), new PropertyMetadata(false, IsNonEditableTextBoxPropertyChanged));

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
        /// The handler runs on an element inside the item before the event bubbles up to the
        /// ListBoxItem, so IsSelected reflects the state before this click. The first click only
        /// selects the item, and a second click on the sole selected item enters edit mode. With
        /// two items selected, clicking either one never starts editing.
        /// </summary>
        private void DragSource_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem currentListBoxItem = (e.OriginalSource as DependencyObject).FindParent<ListBoxItem>();
            ListBox currentListBox = (e.OriginalSource as DependencyObject).FindParent<ListBox>();

            if (currentListBoxItem.IsSelected && currentListBox.SelectedItems.Count == 1)
            {
                setListBoxEditingMode(sender, true);
                e.Handled = true;
            }
        }
        #endregion IsNonEditableTextBox Attached Property

        #region IsInPlaceEditTextBox Attached Property

        public static readonly DependencyProperty IsInPlaceEditTextBoxProperty = DependencyProperty.RegisterAttached(
            "IsInPlaceEditTextBox", typeof(bool), typeof(InPlaceEditListBoxItem), new PropertyMetadata(false, IsInPlaceEditTextBoxChanged));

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
        /// Only clears the flag and does not commit; committing happens in the keyboard-focus
        /// handler, which checks the flag first.
        /// </summary>
        private void DragSource_LostFocus(object sender, RoutedEventArgs e)
        {
            setListBoxEditingMode(sender, false);
        }

        private void DragSource_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // End Edit on TextBox lost focus
            ListBox listBox = (sender as DependencyObject).FindParent<ListBox>();

            // Commits only while the ListBox is still in edit mode. After Enter or Escape has
            // cleared the flag, a later focus loss does not push the text again.
            if (listBox != null && GetIsInEditMode(listBox))
            {
                TextBox snd = sender as TextBox;
                setListBoxEditingMode(sender, false);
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
            TextBox snd = sender as TextBox;
            // Edit mode is cleared before Text is pushed to the source, so a following
            // LostKeyboardFocus sees the flag off and skips a second commit.
            if (e.Key == Key.Return)
            {
                setListBoxEditingMode(sender, false);
                snd.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                e.Handled = true;
            }

            // Writes back the remembered text instead of pushing the edit, then leaves edit mode.
            if (e.Key == Key.Escape)
            {
                snd.Text = _OldText;
                setListBoxEditingMode(sender, false);
                e.Handled = true;
            }
        }


        private void DragSource_Loaded(object sender, RoutedEventArgs e)
        {
            SelectAndBackUpTextBox(sender);
        }

        /// <summary>
        /// Handles both an editor that is visible when loaded and one that becomes visible later.
        /// Hidden editors are ignored, so hiding the editor leaves _OldText intact.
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

        #endregion IsInPlaceEditTextBox Attached Property

        #region IsInEditMode Attached Property

        /// <summary>
        /// Inherits, so a value set on the ListBox is read by every element below it, including the
        /// editor TextBoxes.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.RegisterAttached(
            "IsInEditMode", typeof(bool), typeof(InPlaceEditListBoxItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsInEditMode(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInEditModeProperty);
        }

        /// <summary>
        /// SetCurrentValue changes the effective value without replacing a binding or style setter
        /// that supplies it.
        /// </summary>
        public static void SetIsInEditMode(DependencyObject obj, bool value)
        {
            obj.SetCurrentValue(IsInEditModeProperty, value);
        }


        /// <summary>
        /// Sets the flag on the nearest ListBox above the element; an element outside any ListBox
        /// changes nothing.
        /// </summary>
        private void setListBoxEditingMode(object depObj, bool isInEditMode)
        {
            ListBox listBox = (depObj as DependencyObject).FindParent<ListBox>();
            if (listBox != null)
                SetIsInEditMode(listBox, isInEditMode);
        }

        #endregion IsInEditMode Attached Property
    }
}
