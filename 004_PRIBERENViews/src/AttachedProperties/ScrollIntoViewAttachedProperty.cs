/*
 * Provides an attached property that makes a DataGrid scroll its selected item into view whenever
 * the property's value changes. Only the change matters: the new value itself is never used for
 * scrolling. The class is generic over the item type, and ScrollIntoViewCutClassGui closes it for
 * CutClassGui, which gives XAML a non-generic type to name.
 */
using System.Windows;
using Controls = System.Windows.Controls;
using PRIBEREN.ViewModels.CommandVMs.EditCutClassLib;

namespace PRIBEREN.Views.AttachedProperties
{
    public class ScrollIntoViewAttachedProperty<TItem>
    {
        public static readonly DependencyProperty ScrollToItemProperty =
            DependencyProperty.RegisterAttached("ScrollToItem",
                typeof(TItem),
                typeof(ScrollIntoViewAttachedProperty<TItem>),
                new PropertyMetadata(default(TItem), OnScrollToItemChanged));


        public static TItem GetScrollToItem(DependencyObject target)
        {
            return (TItem) target.GetValue(ScrollToItemProperty);
        }

        public static void SetScrollToItem(DependencyObject target, TItem value)
        {
            target.SetValue(ScrollToItemProperty, value);
        }


        /// <summary>
        /// The callback runs only on a real value change, so setting the same item twice does not
        /// scroll again. It ignores any target that is not a DataGrid and any grid with no
        /// selection, and it scrolls to SelectedItem rather than to e.NewValue.
        /// </summary>
        private static void OnScrollToItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = sender as System.Windows.Controls.DataGrid;
            if (dataGrid == null)
            {
                return;
            }

            if (dataGrid.SelectedItem == null)
            {
                return;
            }

            dataGrid.ScrollIntoView(dataGrid.SelectedItem, null);
        }
    }

    public class ScrollIntoViewCutClassGui : ScrollIntoViewAttachedProperty<CutClassGui>
    {
    }
}
