using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for CutBarsView.xaml
    /// </summary>
    public partial class CutBarsView : CommandView
    {
        public CutBarsView()
        {
            // Builds the visual tree from XAML before the view is used.
            InitializeComponent();
        }
    }
}
