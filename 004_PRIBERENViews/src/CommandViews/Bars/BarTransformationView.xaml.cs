namespace PRIBEREN.Views.CommandViews.Bars
{
    /// <summary>
    /// Interaction logic for BarTransformationView.xaml
    /// </summary>
    public partial class BarTransformationView : CommandView
    {
        /// <summary>
        /// The bar transformation panel is defined in XAML; the constructor only loads it.
        /// </summary>
        public BarTransformationView()
        {
            InitializeComponent();
        }
    }
}
