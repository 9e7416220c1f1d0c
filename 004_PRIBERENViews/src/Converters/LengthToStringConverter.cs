using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalreLor;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Views.Extensions;

namespace PRIBEREN.Views.Converters
{
    /// <summary>
    /// Shows a length held in millimeters (a Millimeter or a number) in the document unit and
    /// reads typed text back, in any unit UnitOfLengthInfos knows, as millimeters of
    /// ConversionType.
    /// </summary>
    internal class LengthToStringConverter : IValueConverter
    {
        public bool IsUnitAttached { get; set; }

        public bool IsNegativeValueValid { get; set; } = true;

        public bool IsZeroValueValid { get; set; } = true;

        /// <summary>
        /// The type written back: Millimeter, or a number when null or double.
        /// </summary>
        public Type ConversionType { get; set; }

        /// <summary>
        /// Set while the user types, so that the text is not rewritten under the caret.
        /// </summary>
        public bool IsConverterLocked { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IsConverterLocked)
            {
                return Binding.DoNothing;
            }

            double millimeters;
            switch (value)
            {
                case null:
                    return string.Empty;
                case Millimeter length:
                    millimeters = length.Value;
                    break;
                case string text:
                    if (!double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out millimeters))
                    {
                        return text;
                    }
                    break;
                default:
                    millimeters = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;
            }

            if (double.IsNaN(millimeters))
            {
                return Text.Different;
            }

            lUnit unit = DocumentUnit;
            double magnitude = millimeters;
            Main.acad_unit_cv(ref magnitude, lUnit.millimeters, unit);
            string result = magnitude.ToString(DocumentSettingsVM.Instance.DecimalStringFormat, CultureInfo.InvariantCulture);
            return IsUnitAttached ? result + " " + UnitOfLengthInfos.GetUnitInfo(unit).Symbol : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? millimeters = Parse(value as string);
            if (millimeters == null
                || (!IsNegativeValueValid && millimeters < 0)
                || (!IsZeroValueValid && millimeters == 0))
            {
                return Binding.DoNothing;
            }

            if (ConversionType == typeof(Millimeter) || (ConversionType == null && targetType == typeof(Millimeter)))
            {
                return new Millimeter(millimeters.Value);
            }

            return ConversionType == typeof(string)
                ? millimeters.Value.ToString(CultureInfo.InvariantCulture)
                : millimeters.Value;
        }

        /// <summary>
        /// Millimeters of the text; a number without a unit is in the document unit. Null when
        /// the text is no length.
        /// </summary>
        internal static double? Parse(string text)
        {
            var (magnitude, unit) = UnitOfLengthInfos.TryParse(text);
            if (double.IsNaN(magnitude) || double.IsInfinity(magnitude))
            {
                return null;
            }

            if (!Main.acad_unit_cv(ref magnitude, unit == lUnit.Default ? DocumentUnit : unit, lUnit.millimeters))
            {
                return null;
            }

            return magnitude;
        }

        private static lUnit DocumentUnit
            => DocumentSettingsVM.Instance.Unit == lUnit.Default ? lUnit.millimeters : DocumentSettingsVM.Instance.Unit;
    }
}
