/*
 * Maps a SelectionModeERP value to display text through Text.DB, using a PLT_ERPlusExport key and
 * a German default for each of the None, Visibility and All modes. It converts one way only.
 */
using PRIBEREN.ViewModels.CommandVMs;
using PRIBEREN.ViewModels.Core;
using System;
using System.Windows.Data;

namespace PRIBEREN.Views.CommandViews.ERPlus.Converters
{
    internal class SelectionModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SelectionModeERP mode;
            if(value is SelectionModeERP cValue)
            {
                mode = cValue;
            }
            else
            {
                // Input that is not a SelectionModeERP, null included, shows as an empty string
                // instead of failing.
                return string.Empty;
            }

            switch (mode)
            {
                case SelectionModeERP.None:
                    return Text.DB["PLT_ERPlusExport_013", "Keine"];
                case SelectionModeERP.Visibility:
                    return Text.DB["PLT_ERPlusExport_012", "Sichtbarkeitsfilter"];
                case SelectionModeERP.All:
                    return Text.DB["PLT_ERPlusExport_014", "Alles"];
                default:
                    // Any other mode value also yields an empty string.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
