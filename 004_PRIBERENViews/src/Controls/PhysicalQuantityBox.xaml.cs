/*
 * A UserControl that edits a length or angle held in its own Text property through a TextBox that
 * raises its events into the handlers below. When that TextBox loads, AddConverter binds its Text
 * two-way to this control's Text. The binding gets a converter and a validation rule chosen by
 * PhysicalQuantity, and the current sign, zero and conversion settings are copied into them. A key
 * press sets the converter's IsConverterLocked flag, and a text change or focus loss clears it. On
 * focus loss the value may also be pushed to the source and the displayed text refreshed from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using PRIBEREN.Views.Converters;
using PRIBEREN.Views.Validators;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// PhysicalQuantityBox.xaml の相互作用ロジック
    /// </summary>
    public partial class PhysicalQuantityBox : UserControl
    {
        /// <summary>
        /// Selects which converter and rule AddConverter builds; any value outside these two
        /// members makes AddConverter throw NotImplementedException.
        /// </summary>
        public enum PhysicalQuantityType
        {
            Length,
            Angle,
        }

        #region DependencyProperty
        /// <summary>
        /// Typed as object with a null default, so it accepts whatever the converter hands back; it
        /// is the source end of the binding AddConverter places on the TextBox.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(object), typeof(PhysicalQuantityBox), new PropertyMetadata(null));
        /// <summary>
        /// The binding copies this value when it is built, while TextBoxLostFocus reads the current
        /// value on every focus loss, so a later change affects only the explicit UpdateSource call
        /// there.
        /// </summary>
        public static readonly DependencyProperty UpdateSourceTriggerProperty =
            DependencyProperty.Register("UpdateSourceTrigger", typeof(UpdateSourceTrigger), typeof(PhysicalQuantityBox),
            new PropertyMetadata(UpdateSourceTrigger.PropertyChanged, null));

        /// <summary>
        /// Read only when the TextBox loads; changing it afterwards does not rebuild the binding
        /// until Loaded fires again.
        /// </summary>
        public static readonly DependencyProperty PhysicalQuantityProperty =
            DependencyProperty.Register("PhysicalQuantity", typeof(PhysicalQuantityType), typeof(PhysicalQuantityBox),
            new PropertyMetadata(PhysicalQuantityType.Length));
        /// <summary>
        /// Copied into both the converter and the rule at build time for either quantity type.
        /// </summary>
        public static readonly DependencyProperty IsNegativeValueValidProperty =
            DependencyProperty.Register("IsNegativeValueValid", typeof(bool), typeof(PhysicalQuantityBox),
            new PropertyMetadata(false));
        /// <summary>
        /// Copied only on the Length path; the angle converter and rule built in AddConverter are
        /// not given it.
        /// </summary>
        public static readonly DependencyProperty IsZeroValueValidProperty =
            DependencyProperty.Register("IsZeroValueValid", typeof(bool), typeof(PhysicalQuantityBox),
            new PropertyMetadata(true));
        /// <summary>
        /// Passed only to the length converter; the angle path ignores it.
        /// </summary>
        public static readonly DependencyProperty ConversionTypeProperty =
            DependencyProperty.Register("ConversionType", typeof(Type), typeof(PhysicalQuantityBox),
            new PropertyMetadata(typeof(double)));

        public static readonly DependencyProperty MeasureCommandProperty =
            DependencyProperty.Register("MeasureCommand", typeof(ICommand), typeof(PhysicalQuantityBox),
            new PropertyMetadata(null));
        public static readonly DependencyProperty MeasureCommandParameterProperty =
            DependencyProperty.Register("MeasureCommandParameter", typeof(object), typeof(PhysicalQuantityBox),
            new PropertyMetadata(null));
        public static readonly DependencyProperty MeasureButtonVisibilityProperty =
            DependencyProperty.Register("MeasureButtonVisibility", typeof(Visibility), typeof(PhysicalQuantityBox),
            new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Checked by AttachUnit, so with false the typed text is left as is after focus loss
        /// instead of being rewritten from the bound value.
        /// </summary>
        public static readonly DependencyProperty AttachUnitAutomaticallyProperty =
            DependencyProperty.Register("AttachUnitAutomatically", typeof(bool), typeof(PhysicalQuantityBox),
            new PropertyMetadata(true));
        public static readonly DependencyProperty WarningTextProperty =
            DependencyProperty.Register("WarningText", typeof(string), typeof(PhysicalQuantityBox),
            new PropertyMetadata(null));

        public static readonly DependencyProperty HasValidationErrorsProperty =
            DependencyProperty.Register("HasValidationErrors", typeof(bool), typeof(PhysicalQuantityBox),
            new PropertyMetadata(false));
        public static readonly DependencyProperty ErrorBrushProperty =
            DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(PhysicalQuantityBox),
            new PropertyMetadata(new SolidColorBrush(Colors.Red)));
        public static readonly DependencyProperty TriangleBrushProperty =
            DependencyProperty.Register("TriangleBrush", typeof(Brush), typeof(PhysicalQuantityBox),
            new PropertyMetadata(new SolidColorBrush(Colors.DarkGray)));

        /// <summary>
        /// Each brush default is parsed once when the type initialises, and that single object is
        /// the default shared by every instance of the control.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundBrushProperty =
            DependencyProperty.Register("MouseOverBackgroundBrush", typeof(object), typeof(PhysicalQuantityBox),
            new PropertyMetadata(new BrushConverter().ConvertFromString("#1F26A0DA")));
        public static readonly DependencyProperty MouseOverBorderBrushProperty =
            DependencyProperty.Register("MouseOverBorderBrush", typeof(object), typeof(PhysicalQuantityBox),
            new PropertyMetadata(new BrushConverter().ConvertFromString("#A826A0DA")));
        public static readonly DependencyProperty PressedBackgroundBrushProperty =
            DependencyProperty.Register("PressedBackgroundBrush", typeof(Brush), typeof(PhysicalQuantityBox),
            new PropertyMetadata(new BrushConverter().ConvertFromString("#3D26A0DA")));
        public static readonly DependencyProperty PressedBorderBrushProperty =
            DependencyProperty.Register("PressedBorderBrush", typeof(Brush), typeof(PhysicalQuantityBox),
            new PropertyMetadata(new BrushConverter().ConvertFromString("#FF26A0DA")));
        #endregion DependencyProperty

        #region Property
        public object Text
        {
            get { return GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public UpdateSourceTrigger UpdateSourceTrigger
        {
            get { return (UpdateSourceTrigger)GetValue(UpdateSourceTriggerProperty); }
            set { SetValue(UpdateSourceTriggerProperty, value); }
        }

        public PhysicalQuantityType PhysicalQuantity
        {
            get { return (PhysicalQuantityType)GetValue(PhysicalQuantityProperty); }
            set { SetValue(PhysicalQuantityProperty, value); }
        }

        public bool IsNegativeValueValid
        {
            get { return (bool)GetValue(IsNegativeValueValidProperty); }
            set { SetValue(IsNegativeValueValidProperty, value); }
        }

        public bool IsZeroValueValid
        {
            get { return (bool)GetValue(IsZeroValueValidProperty); }
            set { SetValue(IsZeroValueValidProperty, value); }
        }

        public Type ConversionType
        {
            get { return (Type)GetValue(ConversionTypeProperty); }
            set { SetValue(ConversionTypeProperty, value); }
        }

        public ICommand MeasureCommand
        {
            get { return (ICommand)GetValue(MeasureCommandProperty); }
            set { SetValue(MeasureCommandProperty, value); }
        }

        public object MeasureCommandParameter
        {
            get { return GetValue(MeasureCommandParameterProperty); }
            set { SetValue(MeasureCommandParameterProperty, value); }
        }

        public Visibility MeasureButtonVisibility
        {
            get { return (Visibility)GetValue(MeasureButtonVisibilityProperty); }
            set { SetValue(MeasureButtonVisibilityProperty, value); }
        }

        public bool AttachUnitAutomatically
        {
            get { return (bool)GetValue(AttachUnitAutomaticallyProperty); }
            set { SetValue(AttachUnitAutomaticallyProperty, value); }
        }

        public string WarningText
        {
            get { return (string)GetValue(WarningTextProperty); }
            set { SetValue(WarningTextProperty, value); }
        }

        public bool HasValidationErrors
        {
            get { return (bool)GetValue(HasValidationErrorsProperty); }
            set { SetValue(HasValidationErrorsProperty, value); }
        }

        public Brush ErrorBrush
        {
            get { return (Brush)GetValue(ErrorBrushProperty); }
            set { SetValue(ErrorBrushProperty, value); }
        }

        public Brush TriangleBrush
        {
            get { return (Brush)GetValue(TriangleBrushProperty); }
            set { SetValue(TriangleBrushProperty, value); }
        }

        public Brush MouseOverBackgroundBrush
        {
            get { return (Brush)GetValue(MouseOverBackgroundBrushProperty); }
            set { SetValue(MouseOverBackgroundBrushProperty, value); }
        }

        public Brush MouseOverBorderBrush
        {
            get { return (Brush)GetValue(MouseOverBorderBrushProperty); }
            set { SetValue(MouseOverBorderBrushProperty, value); }
        }

        public Brush PressedBackgroundBrush
        {
            get { return (Brush)GetValue(PressedBackgroundBrushProperty); }
            set { SetValue(PressedBackgroundBrushProperty, value); }
        }

        public Brush PressedBorderBrush
        {
            get { return (Brush)GetValue(PressedBorderBrushProperty); }
            set { SetValue(PressedBorderBrushProperty, value); }
        }
        #endregion Property

        /// <summary>
        /// These metadata overrides change the defaults for this type only; values set locally, by
        /// styles or by bindings still take precedence.
        /// </summary>
        static PhysicalQuantityBox()
        {
            BackgroundProperty.OverrideMetadata(typeof(PhysicalQuantityBox),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White)));
            BorderBrushProperty.OverrideMetadata(typeof(PhysicalQuantityBox),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.LightGray)));
            BorderThicknessProperty.OverrideMetadata(typeof(PhysicalQuantityBox),
                new FrameworkPropertyMetadata(new Thickness(1.0)));
            UseLayoutRoundingProperty.OverrideMetadata(typeof(PhysicalQuantityBox),
                new FrameworkPropertyMetadata(true));
        }

        public PhysicalQuantityBox()
        {
            InitializeComponent();
        }

        // https://stackoverflow.com/questions/10235365/passing-parameters-in-a-binding-and-using-them-in-a-valueconverter
        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            // Only a TextBox sender gets a binding; any other sender is ignored without error.
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // Building the binding at Loaded rather than in the constructor means properties
                // set in markup on this control are already applied when they are copied into the
                // converter and rule. If Loaded fires again, a fresh binding with new converter
                // and rule replaces the old one.
                AddConverter(textBox);
            }
        }

        private void AddConverter(TextBox textBox)
        {
            if (textBox == null)
            {
                // Callers in this class pass a checked TextBox, so this guard fires only on direct
                // misuse.
                throw new ArgumentNullException($"the {nameof(textBox)} parameter cannot be null.");
            }

            IValueConverter converter;
            ValidationRule rule;
            switch (PhysicalQuantity)
            {
            case PhysicalQuantityType.Length:
                // Units are always requested from the converter here, whatever
                // AttachUnitAutomatically holds.
                converter = new LengthToStringConverter()
                {
                    IsUnitAttached = true,
                    IsNegativeValueValid = IsNegativeValueValid,
                    IsZeroValueValid = IsZeroValueValid,
                    ConversionType = ConversionType
                };
                // RawProposedValue makes the rule check the raw typed string before the
                // converter's ConvertBack runs, so malformed input never reaches the converter.
                rule = new UnitOfLengthValidationRule(ValidationStep.RawProposedValue, true)
                {
                    IsNegativeValueValid = IsNegativeValueValid,
                    IsZeroValueValid = IsZeroValueValid
                };
                break;
            case PhysicalQuantityType.Angle:
                // The angle converter is given only IsUnitAttached; its sign, zero and conversion
                // settings keep whatever the converter class defaults to.
                converter = new AngleToStringConverter()
                {
                    IsUnitAttached = true
                };
                // Only the negative-value flag is carried over for angles; IsZeroValueValid is not
                // applied to this rule.
                rule = new UnitOfAngleValidationRule(ValidationStep.RawProposedValue, true)
                {
                    IsNegativeValueValid = IsNegativeValueValid
                };
                break;
            default:
                // Reached only for a PhysicalQuantity outside the enum's two members, such as an
                // integer cast to the enum.
                throw new NotImplementedException("No suitable converter or validaton rule was found.");
            }

            // Source is this control and the path is its own Text, so the TextBox binds to the
            // control and not to the outer data context; outer bindings attach to the control's
            // Text instead.
            var binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(nameof(Text)),
                //WRITE/READはUpdateSourceTriggerを使う
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger,
                Converter = converter,
            };
            // The rule runs on each source update; when it fails the source keeps its previous
            // value and the binding expression reports HasValidationError.
            binding.ValidationRules.Add(rule);
            // Makes WPF raise the attached Validation.Error event from the TextBox when the rule
            // fails, so ancestors can react to the error.
            binding.NotifyOnValidationError = true;

            // Replaces any binding the TextBox already had on its Text property.
            textBox.SetBinding(TextBox.TextProperty, binding);
        }

        /// <summary>
        /// Runs before the key reaches the TextBox, so the lock is set before any text change the
        /// key causes.
        /// </summary>
        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // Confirm and cancel keys leave the flag untouched, so they do not set a lock that
                // no text change would later clear.
                if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Escape)
                {
                    return;
                }

                // With no binding, the null-conditional chain yields null, both casts fail and the
                // handler does nothing.
                var converter = textBox
                    .GetBindingExpression(TextBox.TextProperty)?.ParentBinding?.Converter;
                var length = converter as LengthToStringConverter;
                if (length != null)
                {
                    // The flag stays set from a key press until the next TextChanged or LostFocus;
                    // for example, an arrow key changes no text, so it stays set until focus
                    // leaves.
                    length.IsConverterLocked = true;
                    return;
                }
                var angle = converter as AngleToStringConverter;
                if (angle != null)
                {
                    angle.IsConverterLocked = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Also fires when UpdateTarget rewrites the text, which clears the flag as well.
        /// </summary>
        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                var converter = textBox
                    .GetBindingExpression(TextBox.TextProperty)?.ParentBinding?.Converter;
                var length = converter as LengthToStringConverter;
                if (length != null)
                {
                    length.IsConverterLocked = false;
                    return;
                }
                var angle = converter as AngleToStringConverter;
                if (angle != null)
                {
                    angle.IsConverterLocked = false;
                    return;
                }
            }
        }

        /// <summary>
        /// The flag is cleared first so that both binding calls below run with the converter
        /// unlocked.
        /// </summary>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                var converter = textBox
                    .GetBindingExpression(TextBox.TextProperty)?.ParentBinding?.Converter;
                var length = converter as LengthToStringConverter;
                if (length != null)
                {
                    length.IsConverterLocked = false;
                }
                else
                {
                    var angle = converter as AngleToStringConverter;
                    if (angle != null)
                    {
                        angle.IsConverterLocked = false;
                    }
                }

                // Pushes the value only when the current trigger is LostFocus; with
                // PropertyChanged the source is already updated on each edit.
                if (UpdateSourceTrigger == UpdateSourceTrigger.LostFocus)
                {
                    UpdateBindingSource(textBox);
                }

                AttachUnit(textBox);
            }
        }

        /// <summary>
        /// UpdateSource reruns the validation rule and the converter's ConvertBack before writing
        /// Text; it is skipped while an error is present, so invalid text is never written.
        /// </summary>
        private void UpdateBindingSource(TextBox textBox)
        {
            if (textBox == null)
            {
                return;
            }

            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression == null || bindingExpression.HasValidationError)
            {
                return;
            }

            //Updating Binding Sources
            //https://docs.microsoft.com/ja-jp/dotnet/framework/wpf/data/walkthrough-updating-binding-sources
            bindingExpression.UpdateSource();
        }

        /// <summary>
        /// UpdateTarget reruns the converter's Convert on the current Text, replacing what was
        /// typed with the converter's rendering. It is skipped during a validation error so the
        /// user's invalid input stays visible for correction.
        /// </summary>
        private void AttachUnit(TextBox textBox)
        {
            if (textBox == null || !AttachUnitAutomatically)
            {
                return;
            }

            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression == null || bindingExpression.HasValidationError)
            {
                return;
            }

            bindingExpression.UpdateTarget();
        }
    }
}
