namespace PRIBEREN.Views.CommandViews.Bars
{
    /// <summary>
    /// Interaction logic for CutBarsView.xaml
    /// </summary>
    public partial class CutBarsView : CommandView
    {
        #region Constructors

        /// <summary>
        /// The cut bars panel is defined in XAML; the constructor only loads it.
        /// </summary>
        public CutBarsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
