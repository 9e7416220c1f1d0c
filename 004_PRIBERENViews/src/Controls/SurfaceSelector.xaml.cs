using System.Windows.Controls;

namespace PRIBEREN.Views.Controls
{
    /// <summary>
    /// Logika interakcji dla klasy SurfaceSelector.xaml
    /// </summary>
    public partial class SurfaceSelector : UserControl
    {
        /// <summary>
        /// Creates the surface selector; its XAML currently defines no content.
        /// </summary>
        public SurfaceSelector()
        {
            InitializeComponent();
        }
    }
}
