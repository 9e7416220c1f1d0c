namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// Interaction logic for FastenersView.xaml
    /// </summary>
    public partial class FastenersView : CommandView
    {
        /// <summary>
        /// The fastener panel is defined in XAML; this only loads it.
        /// </summary>
        public FastenersView()
        {
            InitializeComponent();
        }
    }
}
