/*
 * A TextBox subclass that adds a placeholder string and the brush for it as dependency properties.
 * It also listens for changes to its own Text value only while it is in the visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// WatermarkTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class WatermarkTextBox : TextBox
    {
        #region DependencyProperty
        /// <summary>
        /// Defaults to an empty string, so no placeholder text exists until one is set.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string), typeof(WatermarkTextBox),
            new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// Brushes.Red is a shared frozen brush, so every instance starts with the same object.
        /// </summary>
        public static readonly DependencyProperty PlaceholderForegroundProperty =
            DependencyProperty.Register("PlaceholderForeground", typeof(Brush), typeof(WatermarkTextBox),
            new FrameworkPropertyMetadata(Brushes.Red));
        #endregion DependencyProperty

        #region Property
        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public Brush PlaceholderForeground
        {
            get { return (Brush)GetValue(PlaceholderForegroundProperty); }
            set { SetValue(PlaceholderForegroundProperty, value); }
        }
        #endregion Property

        public WatermarkTextBox()
        {
            InitializeComponent();

            // TextBox has no overridable hook for every Text change, including binding updates, so
            // a descriptor listener is attached while loaded and removed on unload, as it refers to this instance.
            System.ComponentModel.DependencyPropertyDescriptor dp =
                System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(WatermarkTextBox));
            Loaded += (s, e) =>
            {
                // Loaded can fire again after the control is re-parented, and removing first keeps
                // exactly one subscription.
                dp.RemoveValueChanged(this, OnTextChanged);
                dp.AddValueChanged(this, OnTextChanged);
            };
            // Removing the handler on unload stops the descriptor from holding a reference to this
            // instance after the control leaves the tree.
            Unloaded += (s, e) => dp.RemoveValueChanged(this, OnTextChanged);
        }

        private void OnTextChanged(object sender, System.EventArgs e)
        {
        }
    }
}
