/*
 * Code-behind that only loads the control's XAML-defined content when it is constructed.
 */
using System.Windows.Controls;

namespace PRIBEREN.Views.Controls
{
    public partial class BarDefinitionSelector : UserControl
    {
        public BarDefinitionSelector()
        {
            InitializeComponent();
        }
    }
}
