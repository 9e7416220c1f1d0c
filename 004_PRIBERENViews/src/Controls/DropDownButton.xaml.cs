/*
 * Uses a ComboBox as a command menu: each item is expected to be a Tuple of an ICommand and a
 * string. Choosing an item runs its command if the command can run with a null parameter, then
 * clears the selection so the same entry can be chosen again.
 */
namespace PRIBEREN.Views.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for DropDownButton.xaml
    /// </summary>
    public partial class DropDownButton : ComboBox
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(string), typeof(DropDownButton), new PropertyMetadata(string.Empty));

        public DropDownButton()
        {
            InitializeComponent();
        }

        public string Content
        {
            get
            {
                return (string)GetValue(ContentProperty);
            }

            set
            {
                SetValue(ContentProperty, value);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Items that are not such tuples, or whose command is null or refuses to run, are
            // passed over without error.
            if(SelectedItem is Tuple<ICommand, string> valueTuple && valueTuple.Item1 != null && valueTuple.Item1.CanExecute(null))
            {
                valueTuple.Item1.Execute(null);
            }

            // Clearing the selection enters this override again with no selected item, which
            // matches no tuple and so runs nothing.
            SelectedItem = null;
            e.Handled = true;
        }
    }
}
