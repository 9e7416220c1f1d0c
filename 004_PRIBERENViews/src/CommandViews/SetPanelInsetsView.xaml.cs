using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for SetPanelInsetsView.xaml
  /// </summary>
  public partial class SetPanelInsetsView : CommandView
  {
    public SetPanelInsetsView()
    {
      // Named elements from the XAML exist only after this runs.
      this.InitializeComponent();
    }
  }
}
