namespace PRIBEREN.Views.CommandViews.Elements
{
    /// <summary>
    /// Interaction logic for ConnectElementView.xaml
    /// </summary>
    public partial class ConnectElementView : CommandView
    {
        /// <summary>
        /// The connect element panel is defined in XAML; this only loads it.
        /// </summary>
        public ConnectElementView()
        {
            InitializeComponent();
        }
    }
}
