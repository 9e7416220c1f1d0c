using System.Windows;

namespace PRIBEREN.Views.CommandViews
{
  /// <summary>
  /// Interaction logic for CreateInsertElementView.xaml
  /// </summary>
  public partial class CreateInsertElementView : CommandView
  {
    public CreateInsertElementView()
    {
      // Loads the markup; named elements are null before this line.
      this.InitializeComponent();
    }
  }
}
