/*
 * Shows placeholder text over an empty TextBox by putting a WaterMarkAdorner into the box's
 * adorner layer. The behavior's own dependency properties give the adorner's text, font size, font
 * family and brush. A change to Text or Foreground builds a new adorner, while font changes take
 * effect only at the next rebuild or attach. The adorner is added when the box loads unfocused and
 * empty, or loses focus while empty, and is removed when the box gets focus or its text changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.ComponentModel;
using System.Windows.Media;

namespace PRIBEREN.Views.Behaviors
{
    public class WatermarkBehaviorTextBox : Behavior<TextBox>
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string),
            typeof(WatermarkBehaviorTextBox),
            new PropertyMetadata("Watermark"));

        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize",
            typeof(double),
            typeof(WatermarkBehaviorTextBox),
            new PropertyMetadata((double)12));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground",
            typeof(Brush),
            typeof(WatermarkBehaviorTextBox),
            new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily",
            typeof(string),
            typeof(WatermarkBehaviorTextBox),
            new PropertyMetadata("Segoe UI"));

        /// <summary>
        /// The single adorner instance that is shown and hidden; it is replaced rather than updated
        /// when Text or Foreground changes, and a replaced instance still in the layer is cleared
        /// only by AddAdornerRemoveExisting.
        /// </summary>
        private WaterMarkAdorner _Adorner;

        public WatermarkBehaviorTextBox()
        {
        }

        /// <summary>
        /// Replaces the adorner with one built from the current property values without touching
        /// the layer; before attach AssociatedObject is null and nothing is built.
        /// </summary>
        private void OnForegroundChanged(object sender, EventArgs e)
        {
            if (AssociatedObject != null)
            {
                _Adorner = new WaterMarkAdorner(AssociatedObject, Text, FontSize, FontFamily, Foreground);
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Same rebuild as for Foreground, here triggered by a change of Text.
        /// </summary>
        private void OnPlaceholdeTextChanged(object sender, EventArgs e)
        {
            if (AssociatedObject != null)
            {
                _Adorner = new WaterMarkAdorner(AssociatedObject, Text, FontSize, FontFamily, Foreground);
            }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// Starts from the property values at attach time; the value-changed hooks are registered
        /// against this behavior instance and are taken off with the same pair in OnDetaching.
        /// </summary>
        protected override void OnAttached()
        {
            _Adorner = new WaterMarkAdorner(AssociatedObject, Text, FontSize, FontFamily, Foreground);

            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(WatermarkBehaviorTextBox))
                                        .AddValueChanged(this, OnPlaceholdeTextChanged);
            DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(WatermarkBehaviorTextBox))
                                        .AddValueChanged(this, OnForegroundChanged);

            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.GotFocus += OnFocus;
            AssociatedObject.LostFocus += OnLostFocus;
            AssociatedObject.TextChanged += OnTextChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.GotFocus -= OnFocus;
            AssociatedObject.LostFocus -= OnLostFocus;
            AssociatedObject.TextChanged -= OnTextChanged;

            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(WatermarkBehaviorTextBox))
                                        .RemoveValueChanged(this, OnPlaceholdeTextChanged);
            DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(WatermarkBehaviorTextBox))
                                        .RemoveValueChanged(this, OnForegroundChanged);

            base.OnDetaching();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only an empty, unfocused box gets the watermark at load; a box loaded with text or
            // already focused waits for a later LostFocus.
            if (AssociatedObject.IsFocused == false && string.IsNullOrEmpty(AssociatedObject.Text))
            {
                AddAdornerToLayer();
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            AddAdornerRemoveExisting();
        }

        private void OnFocus(object sender, RoutedEventArgs e)
        {
            RemoveAdornerFromLayer();
        }

        /// <summary>
        /// Any text change hides the watermark, including one that empties the box; it comes back
        /// only on the next LostFocus.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            RemoveAdornerFromLayer();
        }


        /// <summary>
        /// Clears every adorner on the text box, not just _Adorner, so one left from before a
        /// rebuild cannot stay visible, and then adds the current one; nothing happens if the box
        /// has text.
        /// </summary>
        private void AddAdornerRemoveExisting()
        {
            if (string.IsNullOrEmpty(AssociatedObject.Text))
            {
                try
                {
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);

                    Adorner[] adorners = adornerLayer.GetAdorners(AssociatedObject);
                    if (adorners != null)
                    {
                        foreach (Adorner ador in adorners)
                        {
                            adornerLayer.Remove(ador);
                        }
                    }

                    adornerLayer.Add(_Adorner);
                }
                catch (Exception ex)
                {
                    // Exceptions, including the one raised when no adorner layer is found, are
                    // logged and not rethrown.
                    DalreLor.ExceptionLogger.logException(ex);
                }
            }
        }

        private void AddAdornerToLayer()
        {
            // Unlike AddAdornerRemoveExisting, this checks for a missing layer and adds _Adorner
            // without clearing other adorners.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);
            if (adornerLayer != null)
            {
                adornerLayer.Add(_Adorner);
            }
        }

        private void RemoveAdornerFromLayer()
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);
            if (adornerLayer != null)
            {
                // Removes only the current _Adorner instance.
                adornerLayer.Remove(_Adorner);
            }
        }
    }
}
