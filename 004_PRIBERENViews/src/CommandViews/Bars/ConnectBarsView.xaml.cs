namespace PRIBEREN.Views.CommandViews.Bars
{
    /// <summary>
    /// Interaction logic for ConnectBarsView.xaml
    /// </summary>
    public partial class ConnectBarsView : CommandView
    {
        /// <summary>
        /// The connect bars panel is defined in XAML; this only loads it.
        /// </summary>
        public ConnectBarsView()
        {
            InitializeComponent();
        }
    }
}
