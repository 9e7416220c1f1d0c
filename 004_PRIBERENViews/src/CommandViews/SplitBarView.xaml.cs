/*
 * Code-behind for a CommandView whose only logic selects a list box item when that item gains
 * focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for SplitBarView.xaml
    /// </summary>
    public partial class SplitBarView : CommandView
    {
        public SplitBarView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus reaching an item, for example by Tab, also selects it, so selection follows focus;
        /// other senders are ignored.
        /// </summary>
        private void ListBoxItemGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ListBoxItem listBoxItem)
                listBoxItem.IsSelected = true;
        }
    }
}
