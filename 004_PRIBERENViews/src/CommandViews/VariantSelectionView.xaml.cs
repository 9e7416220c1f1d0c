namespace PRIBEREN.Views.CommandViews
{
    /// <summary>
    /// The variants of a part of a bar definition: the library's parts that may take its place.
    /// </summary>
    public partial class VariantSelectionView : CommandView
    {
        public VariantSelectionView()
        {
            InitializeComponent();
        }
    }
}
