namespace PRIBEREN.Views.CommandViews.Panels
{
    /// <summary>
    /// Interaction logic for PanelDefinitionDatabaseView.xaml
    /// </summary>
    public partial class PanelDefinitionDatabaseView : CommandView
    {
        /// <summary>
        /// The panel definition database view is defined in XAML; this only loads it.
        /// </summary>
        public PanelDefinitionDatabaseView()
        {
            InitializeComponent();
        }
    }
}
