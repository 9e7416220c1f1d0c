/*
 * A UserControl whose code-behind only loads its markup and declares dependency properties for it.
 * These are a selection command and a removal command, each with a string parameter, a display
 * text, a text brush, and a brush and visibility for the remove button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// SelectionField.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectionField : UserControl
    {
        #region DependencyProperty
        /// <summary>
        /// The field name differs from the registered name "SelectionCommand"; markup and bindings
        /// use the registered name, while the wrapper below reaches the value through this field.
        /// No metadata is given, so the default is null.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register("SelectionCommand", typeof(ICommand), typeof(SelectionField));
        /// <summary>
        /// The parameter defaults to an empty string, so reading it before it is set gives ""
        /// rather than null.
        /// </summary>
        public static readonly DependencyProperty SelectionParameterProperty =
            DependencyProperty.Register("SelectionCommandParameter", typeof(string), typeof(SelectionField),
            new PropertyMetadata(string.Empty));
        /// <summary>
        /// Registered as "Text" behind a field named SelectionTextProperty; the Text wrapper is
        /// what ties the two names together.
        /// </summary>
        public static readonly DependencyProperty SelectionTextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SelectionField), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Registered as "RemoveCommand" with no metadata, so it is null until set.
        /// </summary>
        public static readonly DependencyProperty RemoveProperty =
            DependencyProperty.Register("RemoveCommand", typeof(ICommand), typeof(SelectionField));
        public static readonly DependencyProperty RemoveParameterProperty =
            DependencyProperty.Register("RemoveCommandParameter", typeof(string), typeof(SelectionField),
            new PropertyMetadata(string.Empty));
        /// <summary>
        /// Defaults to a transparent brush, and that one brush object is the default shared by
        /// every instance.
        /// </summary>
        public static readonly DependencyProperty TextBrushProperty =
            DependencyProperty.Register("TextBrush", typeof(Brush), typeof(SelectionField),
            new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public static readonly DependencyProperty RemoveButtonBrushProperty =
            DependencyProperty.Register("RemoveButtonBrush", typeof(Brush), typeof(SelectionField),
            new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));
        /// <summary>
        /// Defaults to Visible, so the remove button shows unless the user of the control hides it.
        /// </summary>
        public static readonly DependencyProperty RemoveButtonVisibilityProperty =
            DependencyProperty.Register("RemoveButtonVisibility", typeof(Visibility), typeof(SelectionField),
            new PropertyMetadata(Visibility.Visible));
        #endregion DependencyProperty

        #region Property
        public ICommand SelectionCommand
        {
            get { return (ICommand)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        public string SelectionCommandParameter
        {
            get { return (string)GetValue(SelectionParameterProperty); }
            set { SetValue(SelectionParameterProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(SelectionTextProperty); }
            set { SetValue(SelectionTextProperty, value); }
        }

        public ICommand RemoveCommand
        {
            get { return (ICommand)GetValue(RemoveProperty); }
            set { SetValue(RemoveProperty, value); }
        }

        public string RemoveCommandParameter
        {
            get { return (string)GetValue(RemoveParameterProperty); }
            set { SetValue(RemoveParameterProperty, value); }
        }

        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }

        public Brush RemoveButtonBrush
        {
            get { return (Brush)GetValue(RemoveButtonBrushProperty); }
            set { SetValue(RemoveButtonBrushProperty, value); }
        }

        public Visibility RemoveButtonVisibility
        {
            get { return (Visibility)GetValue(RemoveButtonVisibilityProperty); }
            set { SetValue(RemoveButtonVisibilityProperty, value); }
        }
        #endregion Property

        public SelectionField()
        {
            InitializeComponent();
        }
    }
}
