using System.Windows;
using System.Windows.Controls;
using PRIBEREN.ViewModels.CommandVMs.BarEdit;
using PRIBEREN.ViewModels.CommandVMs.SplitBar;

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

        /// <summary>
        /// The bars chosen in the list are the ones whose cut class values the rows below show and change.
        /// </summary>
        private void BarsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(DataContext is SplitBarVM vm) || vm.SelectedBars == null)
            {
                return;
            }
            vm.SelectedBars.Clear();
            foreach (BarEditData bar in ((ListBox)sender).SelectedItems)
            {
                vm.SelectedBars.Add(bar);
            }
        }
    }
}
