namespace PRIBEREN.Views.CommandViews.Bars
{
    /// <summary>
    /// Interaction logic for ChangeBarAxisView.xaml
    /// </summary>
    public partial class ChangeBarAxisView : CommandView
    {
        /// <summary>
        /// The change bar axis panel is defined in XAML; this only loads it.
        /// </summary>
        public ChangeBarAxisView()
        {
            InitializeComponent();
        }
    }
}
