/*
 * Converts areas between model values and display text for WPF bindings. AreaToStringConverter
 * turns its input into square millimeters, divides by a unit factor chosen by ToSquareFeet, and
 * formats the result with the document's number format. Reading text back multiplies by the same
 * factor and builds the requested target type. ModifiedAreaToStringConverter holds one converter
 * for each unit and passes every call to the one that matches the document's imperial setting.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.Views.Converters
{
    /// <summary>
    /// Shows an area (a Millimeter2, a Meter2 or a number of square millimeters) in square meters,
    /// or in square feet when ToSquareFeet is set; typed text is read back as square millimeters.
    /// </summary>
    internal class AreaToStringConverter : IValueConverter
    {
        private const double _SquareMillimetersPerSquareMeter = 1e6;

        /// <summary>
        /// One foot is 304.8 mm, so one square foot is 92903.04 mm².
        /// </summary>
        private const double _SquareMillimetersPerSquareFoot = 304.8 * 304.8;

        public bool ToSquareFeet { get; set; }

        private double Factor => ToSquareFeet ? _SquareMillimetersPerSquareFoot : _SquareMillimetersPerSquareMeter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            double squareMillimeters = value switch
            {
                Millimeter2 area => area.Value,
                Meter2 area => area.Value * _SquareMillimetersPerSquareMeter,
                _ => System.Convert.ToDouble(value, CultureInfo.InvariantCulture)
            };
            // NaN is shown as Text.Different instead of as a number.
            if (double.IsNaN(squareMillimeters))
            {
                return Text.Different;
            }

            // Example: a Meter2 of 2.5 becomes 2,500,000 mm², which shows as 2.5 in square meters
            // or about 26.91 in square feet.
            double result = squareMillimeters / Factor;
            return result.ToString(DocumentSettingsVM.GetNumberFormat(result), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Commas become dots so that either decimal mark is read, which means "1,000" reads as
            // 1, not 1000; text that does not parse leaves the bound source unchanged.
            if (!double.TryParse((value as string)?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
            {
                return Binding.DoNothing;
            }

            double squareMillimeters = result * Factor;
            if (targetType == typeof(Millimeter2))
            {
                return new Millimeter2(squareMillimeters);
            }

            // Any other target type receives a plain double in square millimeters.
            return targetType == typeof(Meter2) ? new Meter2(squareMillimeters / _SquareMillimetersPerSquareMeter) : squareMillimeters;
        }
    }

    /// <summary>
    /// Shows areas in square feet when the document unit is imperial, otherwise in square meters.
    /// </summary>
    internal class ModifiedAreaToStringConverter : IValueConverter
    {
        private static readonly AreaToStringConverter _ToSquareMeterConverter = new AreaToStringConverter();

        private static readonly AreaToStringConverter _ToSquareFeetConverter = new AreaToStringConverter { ToSquareFeet = true };

        /// <summary>
        /// The converter is picked on every call, so a change to the unit setting applies from the
        /// next conversion.
        /// </summary>
        private static AreaToStringConverter Current => DocumentSettingsVM.Instance.IsUnitImperial ? _ToSquareFeetConverter : _ToSquareMeterConverter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Current.Convert(value, targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Current.ConvertBack(value, targetType, parameter, culture);
    }
}
