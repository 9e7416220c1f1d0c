/*
 * Keeps the list's selection mirrored into the view model's SelectedNotches collection, and
 * selects a list item whenever focus moves into it.
 */
using System.Windows;
using System.Windows.Controls;
using PRIBEREN.ViewModels.CommandVMs.CutBar;

namespace PRIBEREN.Views.CommandViews
{
    public partial class NotchView : CommandView
    {
        public NotchView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// GotFocus bubbles up from controls inside the item, so focusing any of them selects the
        /// item, which then raises NotchesSelectionChanged.
        /// </summary>
        private void ListBoxItemGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// The notches chosen in the list are the ones whose axis gaps the fields show and change.
        /// </summary>
        private void NotchesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without a NotchesVM data context or an active notch set, there is nothing to keep in
            // step.
            if (!(DataContext is NotchesVM vm) || vm.ActiveCutClassNotches == null)
            {
                return;
            }
            foreach (NotchViewData item in e.RemovedItems)
            {
                vm.ActiveCutClassNotches.SelectedNotches.Remove(item);
            }
            // The Contains check keeps the collection free of duplicates when an item is already
            // present.
            foreach (NotchViewData item in e.AddedItems)
            {
                if (!vm.ActiveCutClassNotches.SelectedNotches.Contains(item))
                {
                    vm.ActiveCutClassNotches.SelectedNotches.Add(item);
                }
            }
        }
    }
}
