/*
 * Code-behind for a CommandView subclass; the constructor only loads the markup and adds no
 * behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for CreatePanelView.xaml
    /// </summary>
    public partial class CreatePanelView : CommandView
    {
        public CreatePanelView()
        {
            InitializeComponent();
        }
    }
}
