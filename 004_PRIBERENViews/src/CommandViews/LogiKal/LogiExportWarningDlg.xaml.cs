/*
 * A plain UserControl, not a CommandView, whose code-behind only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.LogiKal
{
    /// <summary>
    /// Interaction logic for LogiExportWarningDlg.xaml
    /// </summary>
    public partial class LogiExportWarningDlg : UserControl
    {
        public LogiExportWarningDlg()
        {
            InitializeComponent();
        }
    }
}
