using System.Windows;
using System.Windows.Controls;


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
    }
}
