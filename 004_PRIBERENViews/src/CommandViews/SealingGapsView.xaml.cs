/*
 * Code-behind that only initializes its XAML, inheriting expander handling from CommandView.
 */
using System.Windows;
using System.Windows.Controls;

using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    public partial class SealingGapsView : CommandView
    {
        public SealingGapsView()
        {
            InitializeComponent();
        }
    }
}
