using System.Windows.Controls;

namespace PRIBEREN.Views.ObjectParamsViews;

/// <summary>
/// Interaction logic for SealParamsView.xaml
/// </summary>
public partial class SealParamsView : UserControl
{
    public SealParamsView()
    {
        // InitializeComponent loads the XAML; named elements stay null before it runs.
        InitializeComponent();
    }
}
