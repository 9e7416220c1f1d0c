/*
 * Shows placeholder text over a ComboBox, by way of an adorner, while the box has no text, and
 * hides it on focus or once an item is selected. OnAttached builds one WaterMarkAdorner from the
 * behavior's Text, FontSize, FontFamily and Foreground. It then subscribes to Loaded, focus and
 * selection events and to value changes of Text and Foreground, and OnDetaching removes those same
 * subscriptions. Showing always goes through AddAdornerRemoveExisting, which clears every adorner
 * on the ComboBox before adding the current one; hiding removes only this behavior's adorner.
 * WaterMarkAdorner draws the text at reduced opacity and lets clicks pass through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DalreLor;
using Interactivity = System.Windows.Interactivity;


namespace PRIBEREN.Views.Behaviors
{
    public class WatermarkBehavior : Interactivity.Behavior<ComboBox>
    {

        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text", typeof(string),
                typeof(WatermarkBehavior), new PropertyMetadata("Watermark"));

        public static readonly DependencyProperty FontSizeProperty
            = DependencyProperty.Register("FontSize", typeof(double),
                typeof(WatermarkBehavior), new PropertyMetadata(12d));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush),
                typeof(WatermarkBehavior), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(string),
                typeof(WatermarkBehavior), new PropertyMetadata("Segoe UI"));


        /// <summary>
        /// The one adorner this behavior shows. It is replaced, not mutated, when Text or
        /// Foreground change, and it is set in OnAttached before any handler can run.
        /// </summary>
        WaterMarkAdorner _Adorner = null;
        public WatermarkBehavior()
        {
        }

        /// <summary>
        /// Rebuilds the adorner with the new brush but does not add it to the layer. The new brush
        /// appears the next time AddAdornerRemoveExisting runs, such as on lost focus or when the
        /// selection is cleared.
        /// </summary>
        void OnForegroundChanged(object sender, EventArgs e)
        {
            if (AssociatedObject != null)
            {
                this._Adorner = new WaterMarkAdorner(AssociatedObject, this.Text, this.FontSize, this.FontFamily, this.Foreground);
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Unlike a Foreground change, this rebuilds the adorner and puts it in the layer at once,
        /// though the add still happens only while the ComboBox text is empty.
        /// </summary>
        void OnPlaceholderTextChanged(object sender, EventArgs e)
        {
            if (AssociatedObject != null)
            {
                this._Adorner = new WaterMarkAdorner(AssociatedObject, this.Text, this.FontSize, this.FontFamily, this.Foreground);
                this.AddAdornerRemoveExisting();
            }
        }

        /// <summary>
        /// Changes to FontSize and FontFamily are not watched; they are read only when the adorner
        /// is rebuilt on attach or on a Text or Foreground change.
        /// </summary>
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

        /// <summary>
        /// Passed as a family name to the Typeface constructor when the text is rendered.
        /// </summary>
        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

       
        /// <summary>
        /// The adorner is created here but not shown; it first appears from OnLoaded, once the
        /// ComboBox is in a visual tree with an adorner layer.
        /// </summary>
        protected override void OnAttached()
        {
            this._Adorner = new WaterMarkAdorner(AssociatedObject, this.Text, this.FontSize, this.FontFamily, this.Foreground);
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(WatermarkBehavior))
                .AddValueChanged(this, OnPlaceholderTextChanged);

            DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(WatermarkBehavior))
                .AddValueChanged(this, OnForegroundChanged);
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.GotFocus += OnFocus;
            AssociatedObject.LostFocus += OnLostFocus;
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        /// <summary>
        /// A selected item hides the watermark, and a cleared selection brings it back, provided
        /// the text is empty.
        /// </summary>
        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AssociatedObject.SelectedItem != null)
                RemoveAdornerFromLayer();
            else
                this.AddAdornerRemoveExisting();
            
        }

        /// <summary>
        /// Unsubscribes each of the six handlers OnAttached added, so the behavior stops reacting
        /// to the ComboBox and to its own property changes.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.GotFocus -= OnFocus;
            AssociatedObject.LostFocus -= OnLostFocus;
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(WatermarkBehavior))
                .RemoveValueChanged(this, OnPlaceholderTextChanged);
            DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(WatermarkBehavior))
                .RemoveValueChanged(this, OnForegroundChanged);
            base.OnDetaching();
        }

        /// <summary>
        /// A ComboBox that loads with focus or with text gets no watermark until a later lost-focus
        /// or selection event.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!AssociatedObject.IsFocused && string.IsNullOrEmpty(AssociatedObject.Text))
            {
                this.AddAdornerRemoveExisting();               
            }
        }

        /// <summary>
        /// No text check is needed here, since AddAdornerRemoveExisting does nothing when the
        /// ComboBox has text.
        /// </summary>
        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            this.AddAdornerRemoveExisting();
        }

        /// <summary>
        /// Hides the watermark on focus whatever the text is.
        /// </summary>
        void OnFocus(object sender, RoutedEventArgs e)
        {
            this.RemoveAdornerFromLayer();
        }

        /// <summary>
        /// Removing all current adorners first means repeated calls, such as several lost-focus
        /// events, leave a single copy of the watermark. GetAdornerLayer returns null when no layer
        /// is found, and the null-conditional calls then make the method a no-op. Any exception is
        /// logged and swallowed, so a failed add never reaches the event source.
        /// </summary>
        void AddAdornerRemoveExisting()
        {
            if (string.IsNullOrEmpty(AssociatedObject.Text))
            {
                try
                {
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);

                    // GetAdorners returns null when the element has no adorners, which is why the
                    // null check below is needed.
                    Adorner[] currentAdorners = adornerLayer
                                                ?.GetAdorners(AssociatedObject);
                    if (currentAdorners!=null)
                    {
                        foreach (Adorner adorner in currentAdorners)
                            adornerLayer?.Remove(adorner);
                    }

                    adornerLayer?.Add(this._Adorner);
                }
                catch(Exception exc)
                {
                    ExceptionLogger.logException(exc);
                }
            }
        }

        /// <summary>
        /// Removes only this behavior's current adorner; if there is no layer, nothing happens.
        /// </summary>
        void RemoveAdornerFromLayer()
        {
            AdornerLayer.GetAdornerLayer(AssociatedObject)?.Remove(this._Adorner);
        }
    }

    /// <summary>
    /// Draws the watermark text over its adorned element.
    /// </summary>
    public class WaterMarkAdorner : Adorner
    {
        string _Text;
        double _FontSize;
        string _FontFamily;
        Brush _Foreground;
        UIElement _TargetElement;

        /// <summary>
        /// Turning hit testing off lets clicks reach the ComboBox under the text; opacity 0.6 dims
        /// the text.
        /// </summary>
        public WaterMarkAdorner(UIElement element, string text, double fontsize, string font, Brush foreground) : base(element)
        {
            this.IsHitTestVisible = false;
            this.Opacity = 0.6;
            _Text = text;
            _FontSize = fontsize;
            _FontFamily = font;
            _Foreground = foreground;
            _TargetElement = element;

        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            FormattedText FormattedWatermarkText = new FormattedText(
                 _Text,
                 System.Globalization.CultureInfo.CurrentCulture,
                 FlowDirection.LeftToRight,
                 new Typeface(_FontFamily),
                 _FontSize,
                 _Foreground);

            // Centres the text's em height vertically, and the same value is used as the left
            // inset. For example, a height of 24 and a size of 12 give (24 - 12) / 2 = 6, so the
            // text is drawn at (4, 4) once TranslatePoint maps it from this adorner into the
            // element's coordinates.
            double posY = (_TargetElement.RenderSize.Height - _FontSize) / 2.0;

            drawingContext.DrawText(FormattedWatermarkText,
                                        this.TranslatePoint(new Point(posY - 2, posY - 2), _TargetElement));
        }

    }
}
