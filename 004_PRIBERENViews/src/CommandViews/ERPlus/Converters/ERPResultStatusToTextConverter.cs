/*
 * Turns a ResultStatus value into display text for a binding by asking Text.DB for a
 * PLT_ERPlusExport key, with a German default, for each of the eight named statuses. The
 * conversion runs one way only.
 */
using PRIBEREN.Model;
using PRIBEREN.ViewModels.Core;
using System;
using System.Windows.Data;

namespace PRIBEREN.Views.CommandViews.ERPlus.Converters
{
    internal class ERPResultStatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ResultStatus status;

            if(value is ResultStatus cValue)
            {
                status = cValue;
            }
            else
            {
                // Any value that is not a ResultStatus, null included, yields null here, while the
                // selection mode converters return an empty string.
                return null;
            }

            switch (status)
            {
                case ResultStatus.InvalidProperty:
                    return Text.DB["PLT_ERPlusExport_024", "Ungültige Eigenschaft"];
                case ResultStatus.InvalidArtikelnumber:
                    return Text.DB["PLT_ERPlusExport_025", "Fehlende Artikelnummer"];
                case ResultStatus.FalseArtikelnumber:
                    return Text.DB["PLT_ERPlusExport_026", "Falsche Artikelnummer"];
                case ResultStatus.Valid:
                    return Text.DB["PLT_ERPlusExport_027", "Gültig"];
                case ResultStatus.EmptyProject:
                    return Text.DB["PLT_ERPlusExport_028", "Projekt ist leer"];
                case ResultStatus.NotFound:
                    return Text.DB["PLT_ERPlusExport_029", "Projekt nicht gefunden"];
                case ResultStatus.ProjectCompleted:
                    return Text.DB["PLT_ERPlusExport_030", "Projekt abgeschlossen"];
                case ResultStatus.Error:
                    return Text.DB["PLT_ERPlusExport_031", "Fehler"];
                // A status outside the eight handled cases shows as an empty string.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way, since converting back throws.
            throw new NotImplementedException();
        }
    }
}
