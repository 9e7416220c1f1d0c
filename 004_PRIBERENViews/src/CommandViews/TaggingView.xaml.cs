namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for TaggingView.xaml
    /// </summary>
    public partial class TaggingView : CommandView
    {
        /// <summary>
        /// The tagging panel is defined in XAML; the constructor only loads it.
        /// </summary>
        public TaggingView()
        {
            InitializeComponent();
        }
    }
}
