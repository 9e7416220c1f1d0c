using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.Views.Controls;
using System;
using System.Windows.Data;

namespace PRIBEREN.Views.CommandViews.ERPlus.Converters
{
    /// <summary>
    /// Converts a view model object to a view object
    /// </summary>
    /// <remarks>
    /// At the moment only able to convert <see cref="ERPProjectDataVM"/>
    /// </remarks>
    internal class ERPlusToViewObject : IValueConverter
    {
        /// <summary>
        /// Any value other than an ERPProjectDataVM, including null, throws an ArgumentException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ERPProjectDataVM converterValue)
            {
                // The name is the display text, and the view model is kept as the item's payload
                // for the selection.
                return new BRAVATECComboBoxViewObject(converterValue.Name, string.Empty, true, converterValue);
            }

            throw new ArgumentException(string.Format("{0} has to be of type {1}", nameof(value), typeof(ERPProjectDataVM)));
        }

        /// <summary>
        /// Only the forward direction exists, so bindings must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
