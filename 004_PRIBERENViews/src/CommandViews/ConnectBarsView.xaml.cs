using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for ConnectBarsView.xaml
  /// </summary>
  public partial class ConnectBarsView : CommandView
  {
    public ConnectBarsView()
    {
      // Loads the markup first; named controls are unset before this call.
      this.InitializeComponent();
    }
  }
}
