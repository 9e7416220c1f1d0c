using System;
using System.Globalization;
using System.Windows.Data;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Views.Converters
{
    /// <summary>
    /// Shows an item number as its text and makes typed text an item number of ItemNumberType
    /// (ItemNumber or one of its kinds, each built from its text).
    /// </summary>
    internal class ItemNumberConverter : IValueConverter
    {
        public Type ItemNumberType { get; set; } = typeof(ItemNumber);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ItemNumber itemNumber ? itemNumber.Value : value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Type type = ItemNumberType ?? typeof(ItemNumber);
            if (!typeof(ItemNumber).IsAssignableFrom(type))
            {
                return value;
            }

            return Activator.CreateInstance(type, (value as string)?.Trim() ?? string.Empty);
        }
    }
}
