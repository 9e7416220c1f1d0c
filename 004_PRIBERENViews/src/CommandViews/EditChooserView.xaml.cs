/*
 * Loads its XAML markup and leaves expander discovery, height events and registry-saved states to
 * CommandView.
 */
using System.Windows;
using System.Windows.Controls;

using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for EditChooserView.xaml
    /// </summary>
    public partial class EditChooserView : CommandView
    {
        public EditChooserView()
        {
            InitializeComponent();
        }
    }
}
