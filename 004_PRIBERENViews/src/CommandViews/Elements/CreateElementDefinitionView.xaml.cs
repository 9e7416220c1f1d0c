namespace PRIBEREN.Views.CommandViews.Elements
{
    /// <summary>
    /// Interaction logic for CreateElementDefinitionView.xaml
    /// </summary>
    public partial class CreateElementDefinitionView : CommandView
    {
        /// <summary>
        /// The panel for creating element definitions is defined in XAML; this only loads it.
        /// </summary>
        public CreateElementDefinitionView()
        {
            InitializeComponent();
        }
    }
}
