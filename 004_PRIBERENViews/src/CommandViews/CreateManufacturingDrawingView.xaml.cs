/*
 * Code-behind that only builds its XAML content; expander tracking and registry persistence come
 * from the CommandView base.
 */
using PRIBEREN.ViewModels.CommandVMs;

using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for CreateManufacturingDrawingView.xaml
    /// </summary>
    public partial class CreateManufacturingDrawingView : CommandView
    {
        public CreateManufacturingDrawingView()
        {
            InitializeComponent();
        }
    }
}
