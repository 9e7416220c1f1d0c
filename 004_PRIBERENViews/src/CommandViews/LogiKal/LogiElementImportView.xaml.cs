namespace PRIBEREN.Views.CommandViews.LogiKal
{
    /// <summary>
    /// Interaction logic for LogiElementImportView.xaml
    /// </summary>
    public partial class LogiElementImportView : CommandView
    {
        /// <summary>
        /// The import panel is defined in XAML; the constructor only loads it.
        /// </summary>
        public LogiElementImportView()
        {
            InitializeComponent();
        }
    }
}
