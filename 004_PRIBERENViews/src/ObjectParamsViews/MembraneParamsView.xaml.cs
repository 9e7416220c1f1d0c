using System.Windows.Controls;

namespace PRIBEREN.Views.ObjectParamsViews;

/// <summary>
/// Interaction logic for MembraneParamsView.xaml
/// </summary>
public partial class MembraneParamsView : UserControl
{
    public MembraneParamsView()
    {
        // InitializeComponent loads the XAML; named elements stay null before it runs.
        InitializeComponent();
    }
}
