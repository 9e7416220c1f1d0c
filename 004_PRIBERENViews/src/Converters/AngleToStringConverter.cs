using System;
using System.Globalization;
using System.Windows.Data;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.Views.Extensions;

namespace PRIBEREN.Views.Converters
{
    /// <summary>
    /// Shows an angle (a Degree, a Radian, or a number of degrees) in the document's angle unit
    /// and reads typed text back as the type it was given.
    /// </summary>
    internal class AngleToStringConverter : IValueConverter
    {
        private Type _SourceType;

        public bool IsUnitAttached { get; set; }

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

            if (value == null)
            {
                return string.Empty;
            }

            _SourceType = value.GetType();
            double degrees = value switch
            {
                Degree degree => degree.Value,
                Radian radian => radian.ToDegree().Value,
                _ => System.Convert.ToDouble(value, CultureInfo.InvariantCulture)
            };
            if (double.IsNaN(degrees))
            {
                return Text.Different;
            }

            AngleUnit unit = DocumentSettingsVM.Instance.AngleUnit;
            string result = FromDegrees(degrees, unit).ToString(DocumentSettingsVM.Instance.AngleStringFormat, CultureInfo.InvariantCulture);
            return IsUnitAttached ? result + Suffix(unit) : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? degrees = Parse(value as string);
            if (degrees == null)
            {
                return Binding.DoNothing;
            }

            Type type = _SourceType ?? targetType;
            if (type == typeof(Radian))
            {
                return new Degree(degrees.Value).ToRadian();
            }

            return type == typeof(Degree) ? new Degree(degrees.Value) : degrees.Value;
        }

        /// <summary>
        /// Degrees of the text; a number without a unit is in the document's angle unit. Null when
        /// the text is no angle.
        /// </summary>
        internal static double? Parse(string text)
        {
            var (magnitude, unit) = UnitOfAngleInfos.TryParse(text);
            if (double.IsNaN(magnitude) || double.IsInfinity(magnitude))
            {
                return null;
            }

            return ToDegrees(magnitude, unit ?? DocumentSettingsVM.Instance.AngleUnit);
        }

        private static double FromDegrees(double degrees, AngleUnit unit) => unit switch
        {
            AngleUnit.Radians => degrees * Math.PI / 180.0,
            AngleUnit.Gradient => degrees * 400.0 / 360.0,
            _ => degrees
        };

        private static double ToDegrees(double magnitude, AngleUnit unit) => unit switch
        {
            AngleUnit.Radians => magnitude * 180.0 / Math.PI,
            AngleUnit.Gradient => magnitude * 360.0 / 400.0,
            _ => magnitude
        };

        private static string Suffix(AngleUnit unit) => unit switch
        {
            AngleUnit.Radians => " " + UnitOfAngleInfos.Radian.Symbol,
            AngleUnit.Gradient => " gon",
            _ => UnitOfAngleInfos.Degree.Name
        };
    }
}
