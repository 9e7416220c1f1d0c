/*
 * A text box for an item number whose appearance defaults (white background, light-gray one-pixel
 * border, layout rounding) are set once for the type. When its inner TextBox loads, the code binds
 * that box's Text two-way to the ItemNumber property through an ItemNumberConverter created for
 * the current ItemNumberType. Each keystroke is converted and written to ItemNumber, and
 * conversion failures surface as validation errors. The command, icon, validity and
 * button-visibility properties are exposed for the XAML to bind to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Views.Converters;

namespace PRIBEREN.Views.Controls
{
    public partial class ItemNumberBox : UserControl
    {
        /// <summary>
        /// Typed as object so the converter can store whatever item-number type it produces from
        /// the text.
        /// </summary>
        public static readonly DependencyProperty ItemNumberProperty = DependencyProperty.Register("ItemNumber", typeof(object), typeof(ItemNumberBox), new PropertyMetadata(null));

        /// <summary>
        /// Determines the type the converter parses text into. It is captured when the text box
        /// loads, so a later change applies only after the next load.
        /// </summary>
        public static readonly DependencyProperty ItemNumberTypeProperty = DependencyProperty.Register("ItemNumberType", typeof(Type), typeof(ItemNumberBox), new PropertyMetadata(typeof(ItemNumber)));

        public static readonly DependencyProperty GetItemNumberCommandProperty = DependencyProperty.Register("GetItemNumberCommand", typeof(ICommand), typeof(ItemNumberBox), new PropertyMetadata(null));

        public static readonly DependencyProperty GetItemNumberIconProperty = DependencyProperty.Register("GetItemNumberIcon", typeof(ImageSource), typeof(ItemNumberBox), new PropertyMetadata(null));

        public static readonly DependencyProperty IsItemNumberValidProperty = DependencyProperty.Register("IsItemNumberValid", typeof(bool), typeof(ItemNumberBox), new PropertyMetadata(true));

        public static readonly DependencyProperty ButtonVisibilityProperty = DependencyProperty.Register("ButtonVisibility", typeof(Visibility), typeof(ItemNumberBox), new PropertyMetadata(Visibility.Visible));

        static ItemNumberBox()
        {
            // These metadata overrides change only this type's defaults; styles and local values
            // still take precedence.
            Control.BackgroundProperty.OverrideMetadata(typeof(ItemNumberBox), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White)));
            Control.BorderBrushProperty.OverrideMetadata(typeof(ItemNumberBox), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.LightGray)));
            Control.BorderThicknessProperty.OverrideMetadata(typeof(ItemNumberBox), new FrameworkPropertyMetadata(new Thickness(1.0)));
            FrameworkElement.UseLayoutRoundingProperty.OverrideMetadata(typeof(ItemNumberBox), new FrameworkPropertyMetadata(true));
        }

        public ItemNumberBox()
        {
            InitializeComponent();
        }

        public object ItemNumber
        {
            get
            {
                return GetValue(ItemNumberProperty);
            }
            set
            {
                SetValue(ItemNumberProperty, value);
            }
        }

        public Type ItemNumberType
        {
            get
            {
                return (Type)GetValue(ItemNumberTypeProperty);
            }
            set
            {
                SetValue(ItemNumberTypeProperty, value);
            }
        }

        public ICommand GetItemNumberCommand
        {
            get
            {
                return (ICommand)GetValue(GetItemNumberCommandProperty);
            }
            set
            {
                SetValue(GetItemNumberCommandProperty, value);
            }
        }

        public ImageSource GetItemNumberIcon
        {
            get
            {
                return (ImageSource)GetValue(GetItemNumberIconProperty);
            }
            set
            {
                SetValue(GetItemNumberIconProperty, value);
            }
        }

        public bool IsItemNumberValid
        {
            get
            {
                return (bool)GetValue(IsItemNumberValidProperty);
            }
            set
            {
                SetValue(IsItemNumberValidProperty, value);
            }
        }

        public Visibility ButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ButtonVisibilityProperty);
            }
            set
            {
                SetValue(ButtonVisibilityProperty, value);
            }
        }

        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            // Any sender that is not a TextBox is ignored. Because each load rebuilds the binding,
            // reloading also picks up a new ItemNumberType.
            if (sender is TextBox textBox)
            {
                AddConverter(textBox);
            }
        }

        private void AddConverter(TextBox textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            // A fresh converter is made for each binding so that it carries the ItemNumberType
            // current at this moment.
            IValueConverter converter = new ItemNumberConverter
            {
                ItemNumberType = ItemNumberType
            };

            // PropertyChanged makes every keystroke go through ConvertBack into ItemNumber.
            // NotifyOnValidationError raises Validation.Error on the text box when a conversion or
            // validation fails.
            var binding = new Binding
            {
                Source = this,
                Path = new PropertyPath("ItemNumber"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = converter,
                NotifyOnValidationError = true
            };

            // This replaces any binding already set on the box's Text.
            textBox.SetBinding(TextBox.TextProperty, binding);
        }
    }
}
