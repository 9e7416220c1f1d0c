/*
 * Gives the display text for a LogiExportSelectionMode through Text.DB, using PLT_LogikalExport
 * keys with German defaults. Only Visibility and ObjectSelection have text.
 */
using PRIBEREN.ViewModels.CommandVMs.LogiKal;
using PRIBEREN.ViewModels.Core;
using System;
using System.Windows.Data;

namespace PRIBEREN.Views.CommandViews.LogiKal.Converters
{
    public class SelectionModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LogiExportSelectionMode mode;
            if (value is LogiExportSelectionMode converterValue)
            {
                mode = converterValue;
            }
            else
            {
                // Input that is not a LogiExportSelectionMode, null included, shows as an empty
                // string.
                return string.Empty;
            }

            switch (mode)
            {
                case LogiExportSelectionMode.Visibility:
                    return Text.DB["PLT_LogikalExport_014", "Sichtbarkeitsfilter"];
                case LogiExportSelectionMode.ObjectSelection:
                    return Text.DB["PLT_LogikalExport_004", "Objektwahl"];
                // Any other mode gets an empty string, so a mode shows text only once it has a
                // case here.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, since converting back throws NotImplementedException.
            throw new NotImplementedException();
        }
    }
}
