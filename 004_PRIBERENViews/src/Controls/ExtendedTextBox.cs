/*
 * Extends TextBox so that a bound numeric value is shown through a unit converter chosen by
 * ContentType, and so that the value is written back only when the user actually typed something.
 * When keyboard focus arrives, the text is either cleared or fully selected. When focus leaves, an
 * edit is pushed to the binding source with UpdateSource. Escape restores the text as it was
 * before focus. Enter moves focus down to the next ExtendedTextBox. Changes to unit, format or
 * precision settings in DocumentSettingsVM.Instance make every instance re-read its value from the
 * source so that it is redisplayed with the new settings.
 */
using PRIBEREN.Views.Converters;
using PRIBEREN.Views.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using PRIBEREN.ViewModels.Core;
using System.ComponentModel;

namespace PRIBEREN.Views.Controls
{
    public class ExtendedTextBox : TextBox
    {
        /// <summary>
        /// Read once per Loaded event to pick the converter. NotSpecified leaves the Text binding
        /// as it is.
        /// </summary>
        public static readonly DependencyProperty ContentTypeProperty = DependencyProperty.Register("ContentType", 
                                                                                                                               typeof(TextBoxContentType),
                                                                                                                               typeof(ExtendedTextBox),
                                                                                                                               new FrameworkPropertyMetadata(TextBoxContentType.NotSpecified));

        /// <summary>
        /// When true, the box is emptied on focus and the source value is shown again when focus
        /// leaves.
        /// </summary>
        public static readonly DependencyProperty ClearOnFocusProperty = DependencyProperty.Register("ClearOnFocus",
                                                                                                                           typeof(bool), 
                                                                                                                           typeof(ExtendedTextBox), 
                                                                                                                           new FrameworkPropertyMetadata(false));

        /// <summary>
        /// True while the box has keyboard focus. Only text changes made while it is true mark the
        /// text as edited.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", 
                                                                                                                           typeof(bool), 
                                                                                                                           typeof(ExtendedTextBox),
                                                                                                                           new FrameworkPropertyMetadata(IsActiveChangedCallback, IsActiveValueCallback));

        /// <summary>
        /// The text shown before focus arrived, restored when Escape is pressed.
        /// </summary>
        private string _TextBeforeFocus = "";


        public ExtendedTextBox() : base()
        {
            // PropertyChangedEventManager holds only a weak reference to this listener, so the
            // singleton settings object does not keep the text box alive. The finalizer removes
            // the registration.
            PropertyChangedEventManager.AddHandler(DocumentSettingsVM.Instance, DocumentSettingsVM_PropertyChanged, string.Empty);
            Loaded += AttachNecessaryConverter;
            GotKeyboardFocus += OnGotKeyboardFocus;
            LostKeyboardFocus += OnLostKeyboardFocus;
            TextChanged += OnTextChanged;
        }

        ~ExtendedTextBox()
        {
            PropertyChangedEventManager.RemoveHandler(DocumentSettingsVM.Instance, DocumentSettingsVM_PropertyChanged, string.Empty);
        }

        /// <summary>
        /// Runs on every Loaded event and rebuilds the Text binding with a new converter instance.
        /// Any ContentType not listed here throws.
        /// </summary>
        private void AttachNecessaryConverter(object sender, RoutedEventArgs e)
        {
            switch (ContentType)
            {
                case TextBoxContentType.Length:
                    SetTextConverter(new LengthToStringConverter());
                    break;

                case TextBoxContentType.Weight:
                    SetTextConverter(new WeightToStringConverter());
                    break;

                case TextBoxContentType.Area:
                    SetTextConverter(new AreaToStringConverter());
                    break;

                case TextBoxContentType.ModifiedArea:
                    SetTextConverter(new ModifiedAreaToStringConverter());
                    break;

                case TextBoxContentType.Volume:
                    SetTextConverter(new VolumeToStringConverter());
                    break;

                case TextBoxContentType.ModifiedVolume:
                    SetTextConverter(new ModifiedVolumeToStringConverter());
                    break;

                default:
                    throw new NotImplementedException("A converter for type " + ContentType.ToString() + " is not implemented in ExtendedTextBox yet!");

                case TextBoxContentType.NotSpecified:
                    break;
            }
        }

        /// <summary>
        /// When Text has no binding, CopyBinding yields null and nothing changes. Otherwise the
        /// binding is re-applied with the given converter.
        /// </summary>
        private void SetTextConverter(IValueConverter converter)
        {
            Binding existing = this.CopyBinding(TextProperty);

            if (existing != null)
            {
                existing.Converter = converter;
                this.SetBinding(TextProperty, existing);
            }
        }

        /// <summary>
        /// When the unit system, unit, format or precision changes, the displayed value is re-read
        /// from the source. An edit that has not yet been sent is discarded.
        /// </summary>
        private void DocumentSettingsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DocumentSettingsVM.IsUnitImperial):
                case nameof(DocumentSettingsVM.Unit):
                case nameof(DocumentSettingsVM.Format):
                case nameof(DocumentSettingsVM.Precision):
                    UpdateTextBindingTarget();
                    break;
            }
        }

        public TextBoxContentType ContentType
        {
            get => (TextBoxContentType)GetValue(ContentTypeProperty);
            set => SetValue(ContentTypeProperty, value);
        }

        public bool ClearOnFocus 
        { 
            get => (bool)GetValue(ClearOnFocusProperty);
            set => SetValue(ClearOnFocusProperty, value);
        }

        public bool IsActive 
        { 
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        /// <summary>
        /// Each time IsActive changes and it is bound, the target is refreshed from its source, so
        /// the displayed value follows what the source holds.
        /// </summary>
        private static void IsActiveChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingExpression bindingExpression = BindingOperations.GetBindingExpression(d, IsActiveProperty);
            if (bindingExpression == null)
            {
                return;
            }

            bindingExpression.UpdateTarget();
        }

        private static object IsActiveValueCallback(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        /// <summary>
        /// Set by typing while active, and cleared whenever the binding is updated in either
        /// direction.
        /// </summary>
        private bool TextEdited { get; set; }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Saved here so that Escape can restore it.
            _TextBeforeFocus = this.Text;

            if (ClearOnFocus)
            {
                this.Text = "";
            }
            else
            {
                TextBox TextBox = (TextBox)sender;
                // Queued on the dispatcher so that SelectAll runs after the current focus handling
                // has finished.
                TextBox.Dispatcher.BeginInvoke(new Action(TextBox.SelectAll));
            }

            // Reset after the optional clearing, so emptying the box on focus does not count as an
            // edit.
            TextEdited = false;
            IsActive = true;
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (TextEdited == true)
            {
                UpdateTextBindingSource();
            }

            // Example: with ClearOnFocus, a box showing 12.5 is emptied on focus. If the user
            // leaves without typing, TextEdited stays false, no source update happens, and this
            // refresh shows 12.5 again.
            if (ClearOnFocus)
            {
                UpdateTextBindingTarget();
            }

            TextEdited = false;
            IsActive = false;
        }

		private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsActive)
            {
                TextEdited = true;
            }
        }
	    
        /// <summary>
        /// TextEdited is reset only after the update, because setting Text raises TextChanged and
        /// would otherwise mark the box as edited while it is active.
        /// </summary>
        private void UpdateTextBindingTarget()
        {
            BindingOperations.GetBindingExpression(this, TextProperty)?.UpdateTarget();
            TextEdited = false;
        }
	    
        private void UpdateTextBindingSource()
        {
            BindingOperations.GetBindingExpression(this, TextProperty)?.UpdateSource();
            TextEdited = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Enter looks downward for the next ExtendedTextBox and focuses it. The key is marked
            // handled in every case.
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                FrameworkElement nextElement = PredictFocus(FocusNavigationDirection.Down) as FrameworkElement;

                ////Für den Fall, dass unabsichtlich auf eine Endlosschleife gestoßen wird. 
                List<FrameworkElement> loopList = new List<FrameworkElement>();

                // Moves down one predicted element at a time, skipping anything that is not an
                // ExtendedTextBox. Any element already visited ends the search, which stops a
                // focus cycle from looping forever.
                while (nextElement != null)
                {
                    if (nextElement is ExtendedTextBox)
                    {
                        nextElement.Focus();
                        break;
                    }
                    if (nextElement != null)
                    {
                        loopList.Add(nextElement);
                        nextElement = nextElement.PredictFocus(FocusNavigationDirection.Down) as FrameworkElement;
                        if (loopList.Contains(nextElement))
                        {
                            nextElement = null;
                            break;
                        }
                    }
                }

                // When no ExtendedTextBox lies below, focus is removed from this box instead.
                if (nextElement == null)
                {
                    WPFHelper.UnfocusElement(this);
                }

                e.Handled = true;
            }
            else
            {
                if (e.Key == Key.Escape)
                {
                    // Restoring the text raises TextChanged and sets TextEdited. It is reset right
                    // after, so the focus loss that follows does not push the restored text to the
                    // source.
                    Text = _TextBeforeFocus;
                    TextEdited = false;
                    WPFHelper.UnfocusElement(this);
                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
