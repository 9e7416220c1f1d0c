namespace PRIBEREN.Views.CommandViews.Elements
{
    /// <summary>
    /// Interaction logic for InsertElementView.xaml
    /// </summary>
    public partial class InsertElementView : CommandView
    {
        /// <summary>
        /// The insert element panel is defined in XAML; this only loads it.
        /// </summary>
        public InsertElementView()
        {
            InitializeComponent();
        }
    }
}
