/*
 * Code-behind for a plain user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    public partial class BarPartDefinitionSelection : UserControl
    {
        public BarPartDefinitionSelection()
        {
            InitializeComponent();
        }
    }
}
