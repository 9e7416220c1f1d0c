/*
 * Turns a bound Func<Object, Object, Boolean> into the predicate delegate type nested in
 * TreeViewSelectionBehavior. It only supports one-way bindings, since ConvertBack throws.
 */
using PRIBEREN.ViewModels.CommandVMs.Interfaces;
using System;
using System.Globalization;
using System.Windows.Data;

namespace PRIBEREN.Views.Behaviors
{
    class HierarchyPredicateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value makes the as-cast yield null, so the Invoke access throws
            // NullReferenceException.
            return new TreeViewSelectionBehavior.IsChildOfPredicate((value as Func<Object, Object, Boolean>).Invoke);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public HierarchyPredicateConverter()
        {
        }
    }
}
