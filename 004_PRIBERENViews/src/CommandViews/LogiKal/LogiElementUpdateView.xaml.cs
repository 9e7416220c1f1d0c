/*
 * Code-behind for a command view whose only logic is building its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.LogiKal
{
    /// <summary>
    /// Interaction logic for LogiElementUpdateView.xaml
    /// </summary>
    public partial class LogiElementUpdateView : CommandView
    {
        public LogiElementUpdateView()
        {
            InitializeComponent();
        }
    }
}
