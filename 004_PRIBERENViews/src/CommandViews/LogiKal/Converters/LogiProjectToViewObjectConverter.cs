/*
 * Wraps a LogiProjectDataVM in a BRAVATECComboBoxViewObject built from the project's Name, an
 * empty string, true and the view model itself. It converts one way only.
 */
using PRIBEREN.ViewModels.CommandVMs.LogiKal;
using PRIBEREN.Views.Controls;
using System;
using System.Windows.Data;

namespace PRIBEREN.Views.CommandViews.LogiKal.Converters
{
    internal class LogiProjectToViewObjectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is LogiProjectDataVM converterValue)
            {
                return new BRAVATECComboBoxViewObject(converterValue.Name, string.Empty, true, converterValue);
            }

            // Any other input, null included, throws ArgumentException rather than yielding a
            // fallback, so every bound item must be a LogiProjectDataVM.
            throw new ArgumentException(string.Format("{0} has to be of type {1}", nameof(value), typeof(LogiProjectDataVM)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
