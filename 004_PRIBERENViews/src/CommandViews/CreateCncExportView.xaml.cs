/*
 * Code-behind that loads its XAML and otherwise relies on CommandView for expander handling and
 * saved expander states.
 */
using System.Windows;
using System.Windows.Controls;

using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for CreateCncExportView.xaml
    /// </summary>
    public partial class CreateCncExportView : CommandView
    {
        public CreateCncExportView()
        {
            InitializeComponent();
        }
    }
}
