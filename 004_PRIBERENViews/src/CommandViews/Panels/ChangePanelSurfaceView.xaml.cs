/*
 * Code-behind for the panel surface command view. Besides loading the XAML layout in its
 * constructor, it adds no logic.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews.Panels
{
    /// <summary>
    /// Interaction logic for ChangePanelSurfaceView.xaml
    /// </summary>
    public partial class ChangePanelSurfaceView : CommandView
    {
        #region Constructors

        public ChangePanelSurfaceView()
        {
            InitializeComponent();
        }

        #endregion //Constructors
    }
}
