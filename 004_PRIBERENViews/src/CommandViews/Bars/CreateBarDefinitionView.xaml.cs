namespace PRIBEREN.Views.CommandViews.Bars
{
    /// <summary>
    /// Interaction logic for CreateBarDefinitionView.xaml
    /// </summary>
    public partial class CreateBarDefinitionView : CommandView
    {
        /// <summary>
        /// The bar definition panel is defined in XAML; this constructor only loads it.
        /// </summary>
        public CreateBarDefinitionView()
        {
            InitializeComponent();
        }
    }
}
