/*
 * Formats and parses volumes in cubic feet when the document unit is imperial and in cubic meters
 * otherwise. The work is delegated to one of two shared VolumeToStringConverter instances.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DalreLor;
using PRIBEREN.ViewModels.Core;

namespace PRIBEREN.Views.Converters
{
    internal class ModifiedVolumeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Both converters are created once and shared by every instance of this converter.
        /// </summary>
        private static readonly VolumeToStringConverter _ToCubicMeterConverter = new VolumeToStringConverter { ToUnit = lUnit.cub_met };

        private static readonly VolumeToStringConverter _ToCubicFeetConverter = new VolumeToStringConverter { ToUnit = lUnit.cub_ft };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unit is checked on every call, so changing the document unit affects the next
            // conversion without rebuilding the binding.
            return Main.acad_unit_imperial(DocumentSettingsVM.Instance.Unit) ? _ToCubicFeetConverter.Convert(value, targetType, parameter, culture) : _ToCubicMeterConverter.Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Main.acad_unit_imperial(DocumentSettingsVM.Instance.Unit) ? _ToCubicFeetConverter.ConvertBack(value, targetType, parameter, culture) : _ToCubicMeterConverter.ConvertBack(value, targetType, parameter, culture);
        }
    }
}
