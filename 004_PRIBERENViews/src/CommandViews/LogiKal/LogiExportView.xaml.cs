/*
 * Code-behind for the export view that only loads its XAML layout in the constructor. No handlers
 * or state are defined here.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.LogiKal
{
    /// <summary>
    /// Interaction logic for LogiExportView.xaml
    /// </summary>
    public partial class LogiExportView : CommandView
    {
        #region Constructors

        public LogiExportView()
        {
            InitializeComponent();
        }
        
        #endregion
    }
}
