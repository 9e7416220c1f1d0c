using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.Bars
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
        /// Selecting an item when it or one of its children gets focus keeps the list selection in
        /// step with the field being edited.
        /// </summary>
        private void ListBoxItemGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                item.IsSelected = true;
            }
        }
    }
}
