namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for NormBarView.xaml
    /// </summary>
    public partial class NormBarView : CommandView
    {
        /// <summary>
        /// The norm-profile bar panel is defined in XAML; this only loads it.
        /// </summary>
        public NormBarView()
        {
            InitializeComponent();
        }
    }
}
