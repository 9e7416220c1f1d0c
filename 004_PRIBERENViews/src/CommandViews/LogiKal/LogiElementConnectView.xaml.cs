/*
 * WPF code-behind for a CommandView whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.LogiKal
{
    /// <summary>
    /// Interaction logic for LogiElementConnectView.xaml
    /// </summary>
    public partial class LogiElementConnectView : CommandView
    {
        public LogiElementConnectView()
        {
            // Builds the controls declared in the XAML, so nothing can use them before this call.
            InitializeComponent();
        }
    }
}
