using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for CreateElementView.xaml
  /// </summary>
  public partial class CreateElementView : CommandView
  {
    public CreateElementView()
    {
      // Constructs the XAML content; touch named controls only after this.
      this.InitializeComponent();
    }
  }
}
