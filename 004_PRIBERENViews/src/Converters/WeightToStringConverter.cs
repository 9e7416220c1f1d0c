/*
 * Shows a weight held in kilograms as text, in pounds when the document unit is imperial, and
 * parses text back into kilograms.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.Views.Converters
{
    internal class WeightToStringConverter : IValueConverter
    {
        private const double defaultValue = -1;

        /// <summary>
        /// Used as kilograms times 2.2046; for example, 10 kg is shown as 22.046 in imperial mode.
        /// </summary>
        private const double kilogramToPound_ConversionFactor = 2.2046;

        private const double poundToKilogram_ConversionFactor = 0.4535970244035199;

        /// <summary>
        /// The settings singleton is captured once and read again on every conversion, so unit
        /// changes still take effect.
        /// </summary>
        private static readonly DocumentSettingsVM _DocumentSettings = DocumentSettingsVM.Instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text that does not parse becomes -1, so it falls into the negative branch below.
            if (!double.TryParse(value.ToString(), out double result))
            {
                result = -1.0;
            }

            if (result < 0.0)
            {
                // Negative or unparseable values return the result of the Text.DB lookup for this
                // key instead of a number.
                return Text.DB["PLT_WeightToStringConverter_001", "ungültig"];
            }

            if (_DocumentSettings.IsUnitImperial)
            {
                result *= kilogramToPound_ConversionFactor;
            }

            // The format is chosen from the already converted value. The en-US culture always uses
            // a dot as the decimal separator, whatever the UI culture.
            string numberFormat = DocumentSettingsVM.GetNumberFormat(result);
            return result.ToString(numberFormat, CultureInfo.GetCultureInfo("en-US"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Commas become dots before an invariant parse, so "1,5" reads as 1.5 but "1,234.5"
            // becomes "1.234.5" and fails. A failure gives -1, which stays negative after any unit
            // scaling.
            if (!double.TryParse(value.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
            {
                result = -1.0;
            }

            if (_DocumentSettings.IsUnitImperial)
            {
                // For example, 22.046 lb times 0.453597 gives about 10.0 kg.
                result *= poundToKilogram_ConversionFactor;
            }

            return result;
        }
    }
}
