using System.Windows.Controls;

namespace PRIBEREN.Views.ObjectParamsViews;

/// <summary>
/// Interaction logic for InsulationParamsView.xaml
/// </summary>
public partial class InsulationParamsView : UserControl
{
    public InsulationParamsView()
    {
        // InitializeComponent loads the XAML; named elements stay null before it runs.
        InitializeComponent();
    }
}
