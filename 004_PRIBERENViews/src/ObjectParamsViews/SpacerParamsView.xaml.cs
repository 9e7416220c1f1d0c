using System.Windows.Controls;

namespace PRIBEREN.Views.ObjectParamsViews;

/// <summary>
/// Interaction logic for SpacerParamsView.xaml
/// </summary>
public partial class SpacerParamsView : UserControl
{
    public SpacerParamsView()
    {
        // InitializeComponent loads the XAML; named elements stay null before it runs.
        InitializeComponent();
    }
}
