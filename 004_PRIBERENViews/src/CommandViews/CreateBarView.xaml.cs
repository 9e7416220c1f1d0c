using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for CreateBarView.xaml
    /// </summary>
    public partial class CreateBarView : CommandView
    {
        public CreateBarView()
        {
            // Builds the visual tree from XAML before the view is used.
            InitializeComponent();
        }
    }
}
