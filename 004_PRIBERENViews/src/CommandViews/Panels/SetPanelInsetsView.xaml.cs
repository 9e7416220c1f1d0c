/*
 * Code-behind for a CommandView whose content comes from its XAML, loaded by InitializeComponent
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.Panels
{
    /// <summary>
    /// Interaction logic for SetPanelInsetsView.xaml
    /// </summary>
    public partial class SetPanelInsetsView : CommandView
    {
        public SetPanelInsetsView()
        {
            this.InitializeComponent();
        }
    }
}
