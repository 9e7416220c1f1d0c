/*
 * Command view code-behind whose constructor loads the XAML layout. It declares no handlers,
 * fields or other members.
 */
using PRIBEREN.Model.Enums;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.Panels
{
    /// <summary>
    /// Interaction logic for ConnectPanelsView.xaml
    /// </summary>
    public partial class ConnectPanelsView : CommandView
    {
        #region Constructors

        public ConnectPanelsView()
        {
            InitializeComponent();
        }
        #endregion //Constructors
    }
}
