namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for ParametricProfileView.xaml
    /// </summary>
    public partial class ParametricProfileView : CommandView
    {
        /// <summary>
        /// The parametric-profile bar panel is defined in XAML; this only loads it.
        /// </summary>
        public ParametricProfileView()
        {
            InitializeComponent();
        }
    }
}
