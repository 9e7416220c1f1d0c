/*
 * Code-behind whose sole work is loading its markup, with expander discovery and state saving
 * inherited from CommandView.
 */
using System.Windows;
using System.Windows.Controls;

using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for CreateOrEditCutClassView.xaml
    /// </summary>
    public partial class CreateOrEditCutClassView : CommandView
    {
        public CreateOrEditCutClassView()
        {
            InitializeComponent();
        }
    }
}
