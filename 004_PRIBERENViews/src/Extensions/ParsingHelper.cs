/*
 * Parses numbers that plain double parsing rejects: simple or mixed fractions, and feet-and-inches
 * values converted to inches. Failures return double.NaN instead of throwing.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PRIBEREN.Views.Extensions;

public class ParsingHelper
{
    public static double TryParseNumber(string numberAsText, RegexOptions options, NumberStyles style, CultureInfo culture)
    {
        if (double.TryParse(numberAsText, style, culture, out double magnitude))
        {
            return magnitude;
        }

        // Matches an optional sign, an optional whole part followed by whitespace, then
        // numerator/denominator; e.g. "-1 3/4" gives 1 + 3/4 = 1.75, negated to -1.75.
        const string pattern = @"^\s*([+-]?)(?:(\d+)\s+)?(\d+)/(\d+)\s*$";

        var match = Regex.Match(numberAsText, pattern, options);

        if (match.Success == false)
        {
            return double.NaN;
        }

        if (match.Groups[3].Value == string.Empty || match.Groups[4].Value == string.Empty)
        {
            return double.NaN;
        }

        var sign = match.Groups[1].Value;

        // With no whole part, group 2 is empty, TryParse fails and integerPart is left at 0.
        double.TryParse(match.Groups[2].Value, style, culture, out double integerPart);
        double.TryParse(match.Groups[3].Value, style, culture, out double numerator);
        double.TryParse(match.Groups[4].Value, style, culture, out double denominator);

        if (denominator == 0)
        {
            return double.NaN;
        }

        var fractionalPart = integerPart + (numerator / denominator);

        return sign == "-" ? fractionalPart * -1 : fractionalPart;
    }

    public static double TryParseFootAndInchNumber(string numberAsText, RegexOptions options, NumberStyles style, CultureInfo culture)
    {
        if (!(numberAsText.Contains("'") && numberAsText.Contains("\"")))
        {
            return double.NaN;
        }

        // Feet, an apostrophe, whitespace or a hyphen, then an inch part that may be a decimal or
        // a fraction, closed by a double quote.
        const string pattern = @"^\s*([+-]?)(\d+)'(?:\s+|-)(\d*\s*\d*[.,/]?\d+)\""\s*$";

        var match = Regex.Match(numberAsText, pattern, options);

        if (!match.Success)
        {
            return double.NaN;
        }

        var sign = match.Groups[1].Value;

        var footValue = TryParseNumber(match.Groups[2].Value, options, style, culture);
        var inchValue = TryParseNumber(match.Groups[3].Value, options, style, culture);
        if (double.IsNaN(footValue) || double.IsNaN(inchValue))
        {
            return double.NaN;
        }

        // E.g. "5'-6 1/2\"": feet 5, inches "6 1/2" = 6.5, so 5 * 12 + 6.5 = 66.5 inches.
        var magnitude = footValue * 12 + inchValue;

        return sign == "-" ? magnitude * -1 : magnitude;
    }
}
