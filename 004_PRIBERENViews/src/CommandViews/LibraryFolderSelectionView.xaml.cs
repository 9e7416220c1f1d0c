namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// The choice of a library folder for the bar or part definitions.
    /// </summary>
    public partial class LibraryFolderSelectionView : CommandView
    {
        public LibraryFolderSelectionView()
        {
            InitializeComponent();
        }
    }
}
