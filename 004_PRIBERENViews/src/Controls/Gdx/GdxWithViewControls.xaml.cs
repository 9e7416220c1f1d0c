/*
 * Hosts a GdxView named GdxViewControl and provides two button handlers. Each looks up a context
 * menu among that view's resources, one keyed "ContextMenu" and one keyed "ViewTypeContextMenu",
 * and opens it anchored to the clicked button.
 */
using PRIBEREN.Model.Geometry;
using PRIBEREN.ViewModels.GdxFolder;
using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls.Gdx
{
    /// <summary>
    /// Interaction logic for GdxWithViewControls.xaml
    /// </summary>
    public partial class GdxWithViewControls : UserControl
    {
        public GdxWithViewControls()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Setting PlacementTarget before IsOpen makes the resource menu pop up at the clicked
        /// button rather than at a default position.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var value = this.GdxViewControl.FindResource("ContextMenu");
            if (value == null)
                return;
            var menu = value as ContextMenu;
            menu.PlacementTarget = sender as Button;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Same pattern as Button_Click, but for the view-type menu resource.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var value = this.GdxViewControl.FindResource("ViewTypeContextMenu");
            if (value == null)
                return;
            var menu = value as ContextMenu;
            menu.PlacementTarget = sender as Button;
            menu.IsOpen = true;
        }
    }
}
