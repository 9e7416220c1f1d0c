using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for ChangeBarAxisView.xaml
  /// </summary>
  public partial class ChangeBarAxisView : CommandView
  {
    public ChangeBarAxisView()
    {
      // Builds the XAML tree; code using named elements must follow this.
      this.InitializeComponent();
    }
  }
}
