using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for PanelDefinitionDatabaseView.xaml
  /// </summary>
  public partial class PanelDefinitionDatabaseView : CommandView
  {
    public PanelDefinitionDatabaseView()
    {
      // Builds the XAML tree; named controls are assigned by this call.
      this.InitializeComponent();
    }
  }
}
