using System.Windows.Controls;

namespace PRIBEREN.Views.ObjectParamsViews;

/// <summary>
/// Interaction logic for GasketParamsView.xaml
/// </summary>
public partial class GasketParamsView : UserControl
{
    public GasketParamsView()
    {
        // InitializeComponent loads the XAML; named elements stay null before it runs.
        InitializeComponent();
    }
}
