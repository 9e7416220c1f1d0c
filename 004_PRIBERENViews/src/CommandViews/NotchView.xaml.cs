using System.Windows;
using System.Windows.Controls;

namespace PRIBEREN.Views.CommandViews
{
    public partial class NotchView : CommandView
    {
        /// <summary>
        /// Panel for the notch command.
        /// </summary>
        public NotchView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focusing an item, for example by tabbing into it, also selects it.
        /// </summary>
        private void ListBoxItemGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                item.IsSelected = true;
            }
        }
    }
}
