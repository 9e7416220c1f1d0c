/*
 * Shows volumes held in cubic millimeters as numbers in cubic meters or cubic feet, and reads
 * typed numbers back as cubic millimeters; both directions use the same Factor, picked from
 * ToUnit.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DalreLor;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.Views.Converters
{
    /// <summary>
    /// Shows a volume held in cubic millimeters in cubic meters, or in cubic feet when ToUnit is
    /// lUnit.cub_ft; typed text is read back as cubic millimeters.
    /// </summary>
    internal class VolumeToStringConverter : IValueConverter
    {
        private const double _CubicMillimetersPerCubicMeter = 1e9;

        /// <summary>
        /// 304.8 mm per foot, cubed, gives about 28,316,847 mm³ per cubic foot.
        /// </summary>
        private const double _CubicMillimetersPerCubicFoot = 304.8 * 304.8 * 304.8;

        public lUnit ToUnit { get; set; } = lUnit.cub_met;

        /// <summary>
        /// Any ToUnit other than cub_ft falls back to the cubic-meter factor.
        /// </summary>
        private double Factor => ToUnit == lUnit.cub_ft ? _CubicMillimetersPerCubicFoot : _CubicMillimetersPerCubicMeter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            double cubicMillimeters = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(cubicMillimeters))
            {
                return Text.Different;
            }

            // Example: 2.5e9 mm³ shown in cubic meters gives 2.5, and the number format is picked
            // from that result.
            double result = cubicMillimeters / Factor;
            return result.ToString(DocumentSettingsVM.GetNumberFormat(result), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Commas become points, so "1,5" reads as 1.5 and not as 15 with the comma taken as a
            // thousands separator; text that is no number leaves the source as it is.
            if (!double.TryParse((value as string)?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
            {
                return Binding.DoNothing;
            }

            return result * Factor;
        }
    }
}
