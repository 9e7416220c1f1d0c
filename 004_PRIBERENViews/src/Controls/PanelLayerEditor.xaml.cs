/*
 * Code-behind that only loads this editor's XAML-defined content when it is constructed.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls
{
    public partial class PanelLayerEditor : UserControl
    {
        public PanelLayerEditor()
        {
            InitializeComponent();
        }
    }
}
