using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for CreateBarDefinitionView.xaml
    /// </summary>
    public partial class CreateBarDefinitionView : CommandView
    {
        public CreateBarDefinitionView()
        {
            // Builds the visual tree from XAML before the view is used.
            InitializeComponent();
        }
    }
}
