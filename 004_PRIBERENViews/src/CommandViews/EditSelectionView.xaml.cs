/*
 * Code-behind that just initializes its XAML content, inheriting expander tracking and saved
 * expander states from the CommandView base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for EditSelectionView.xaml
    /// </summary>
    public partial class EditSelectionView : CommandView
    {
        public EditSelectionView()
        {
            InitializeComponent();
        }
    }
}
