namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for VisibilityFilterView.xaml
    /// </summary>
    public partial class VisibilityFilterView : CommandView
    {
        /// <summary>
        /// The visibility filter panel is defined in XAML; the constructor only loads it.
        /// </summary>
        public VisibilityFilterView()
        {
            InitializeComponent();
        }
    }
}
