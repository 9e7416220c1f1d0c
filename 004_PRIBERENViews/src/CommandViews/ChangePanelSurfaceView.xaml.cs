using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for ChangePanelSurfaceView.xaml
  /// </summary>
  public partial class ChangePanelSurfaceView : CommandView
  {
    public ChangePanelSurfaceView()
    {
      // Loads the XAML markup; named elements stay null until this runs.
      this.InitializeComponent();
    }
  }
}
