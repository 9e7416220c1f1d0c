namespace PRIBEREN.Views.CommandViews.Elements
{
    /// <summary>
    /// Interaction logic for DetachFromSurfaceView.xaml
    /// </summary>
    public partial class DetachFromSurfaceView : CommandView
    {
        /// <summary>
        /// The detach panel is defined in XAML; the constructor only loads it.
        /// </summary>
        public DetachFromSurfaceView()
        {
            InitializeComponent();
        }
    }
}
