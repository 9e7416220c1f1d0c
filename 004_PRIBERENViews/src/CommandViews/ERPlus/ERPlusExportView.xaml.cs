/*
 * Command view code-behind whose constructor only loads the XAML layout, with no handlers or state
 * of its own.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.ERPlus
{
    /// <summary>
    /// Interaction logic for ERPlusExportView.xaml
    /// </summary>
    public partial class ERPlusExportView : CommandView
    {
        #region Constructors

        public ERPlusExportView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
