using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIBEREN.ViewModels.ControlVMs;


namespace PRIBEREN.Views.CommandViews.Panels
{
    /// <summary>
    /// Interaction logic for PanelThicknessSelectionView.xaml
    /// </summary>
    public partial class PanelThicknessSelectionView : CommandView
    {
        public PanelThicknessSelectionView()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Keeps selection in step with keyboard focus, so tabbing or arrowing onto an item selects
        /// it. Other senders are ignored.
        /// </summary>
        private void ListBoxItemGotFocus(object sender, RoutedEventArgs e)
        {
            var lbi = sender as ListBoxItem;
            if(lbi != null)
            {
                lbi.IsSelected = true;
            }
        }

        /// <summary>
        /// A thickness switched on goes to the selected part, taken from any part that had it; one
        /// switched off leaves the thicknesses chosen (SelectedThicknesses).
        /// </summary>
        private void ThicknessClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is PanelThicknessSelectionVM vm && sender is ToggleButton button && button.DataContext is PanelThicknessSelectionVM.HighlightableNumber number)
            {
                vm.SelectedThicknesses.Remove(number);
                if (button.IsChecked == true)
                    vm.SelectedThicknesses.Add(number);
            }
        }
    }
}
