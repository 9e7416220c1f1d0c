namespace PRIBEREN.Views.CommandViews.Bars
{
    /// <summary>
    /// Interaction logic for CreateBarView.xaml
    /// </summary>
    public partial class CreateBarView : CommandView
    {
        /// <summary>
        /// The create bar panel is defined in XAML; this only loads it.
        /// </summary>
        public CreateBarView()
        {
            InitializeComponent();
        }
    }
}
