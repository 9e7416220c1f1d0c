/*
 * Command view code-behind that holds no logic of its own. Its constructor only builds the layout
 * defined in XAML.
 */
namespace PRIBEREN.Views.CommandViews.Elements
{
    /// <summary>
    /// Interaction logic for ReplaceWithElementCopyView.xaml
    /// </summary>
    public partial class ReplaceWithElementCopyView : CommandView
    {
        #region Constructors

        public ReplaceWithElementCopyView()
        {
            InitializeComponent();
        }
        #endregion //Constructors


    }
}
