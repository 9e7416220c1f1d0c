/*
 * Code-behind that only loads its markup; everything else comes from CommandView.
 */
using PRIBEREN.ViewModels.CommandVMs;

namespace PRIBEREN.Views.CommandViews
{
    public partial class ImportPartView : CommandView
    {
        public ImportPartView()
        {
            InitializeComponent();
        }
    }
}
