/*
 * Code-behind that loads its XAML; the CommandView base tracks its expanders and restores their
 * saved states.
 */
using System.Windows;
using System.Windows.Controls;

using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for DwgUpdateView.xaml
    /// </summary>
    public partial class DwgUpdateView : CommandView
    {
        public DwgUpdateView()
        {
            InitializeComponent();
        }
    }
}
