/*
 * Code-behind for a CommandView whose content comes from its XAML, loaded by InitializeComponent
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.Panels
{
    /// <summary>
    /// Interaction logic for CreatePanelView.xaml
    /// </summary>
    public partial class CreatePanelView : CommandView
    {
        public CreatePanelView()
        {
            this.InitializeComponent();
        }
    }
}
