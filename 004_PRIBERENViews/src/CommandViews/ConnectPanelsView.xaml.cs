using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for ConnectPanelsView.xaml
  /// </summary>
  public partial class ConnectPanelsView : CommandView
  {
    public ConnectPanelsView()
    {
      // Named XAML elements exist only after this call creates them.
      this.InitializeComponent();
    }
  }
}
