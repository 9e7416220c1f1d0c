/*
 * Code-behind that loads its XAML markup, with expander tracking and registry-saved expander
 * states supplied by CommandView.
 */
using System.Windows;
using System.Windows.Controls;

using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for SplitIntersectionsView.xaml
    /// </summary>
    public partial class SplitIntersectionsView : CommandView
    {
        public SplitIntersectionsView()
        {
            InitializeComponent();
        }
    }
}
