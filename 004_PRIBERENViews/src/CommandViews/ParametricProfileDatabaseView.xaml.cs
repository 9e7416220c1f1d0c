/*
 * Code-behind for a CommandView subclass with no logic of its own; the constructor only loads the
 * view's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for ParametricProfileDatabaseView.xaml
    /// </summary>
    public partial class ParametricProfileDatabaseView : CommandView
    {
        public ParametricProfileDatabaseView()
        {
            InitializeComponent();
        }
    }
}
