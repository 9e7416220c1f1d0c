/*
 * Loads the XAML layout and, once the Loaded event fires, lifts the view's height limit.
 */
using System.Windows;

namespace PRIBEREN.Views.CommandViews.ERPlus
{
    /// <summary>
    /// Interaction logic for ERplusExportedDataView.xaml
    /// </summary>
    public partial class ERplusExportedDataView : CommandView
    {
        public ERplusExportedDataView()
        {
            InitializeComponent();

        }

        private void CommandView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is CommandView command)
            {
                // A local MaxHeight of infinity overrides any finite MaxHeight set on the view
                // before it loaded.
                command.MaxHeight = double.PositiveInfinity;
            }
        }
    }
}
