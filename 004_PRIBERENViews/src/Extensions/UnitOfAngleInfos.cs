/*
 * Defines the supported angle units and parses text such as "45 deg" into a magnitude plus the
 * unit found at its end. Each unit's name, symbol and alternative symbols are tried as a
 * case-insensitive suffix. The first match is stripped, and the rest of the text goes to
 * ParsingHelper.TryParseNumber.
 */
using PRIBEREN.ViewModels.Core;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PRIBEREN.Views.Extensions;

public static class UnitOfAngleInfos
{
    public static AngularUnit Degree { get; } = new AngularUnit(AngleUnit.Degrees, "°", PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfAngleInfos_001", "degree"], "deg");
    public static AngularUnit Radian { get; } = new AngularUnit(AngleUnit.Radians, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfAngleInfos_002", "radian"], "rad");

    public static IList<AngularUnit> AllUnits { get; } = new List<AngularUnit>
    {
        Degree,
        Radian,
    };

    /// <summary>
    /// Returns NaN with a null unit for blank input; when no unit suffix matches, the whole text is
    /// parsed and the unit stays null.
    /// </summary>
    public static (double, AngleUnit?) TryParse(string magnitudeAndUnit)
    {
        if (string.IsNullOrWhiteSpace(magnitudeAndUnit))
        {
            return (double.NaN, default);
        }

        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        const NumberStyles style = NumberStyles.Any;
        var culture = CultureInfo.InvariantCulture;

        var magnitudeAsText = string.Empty;
        AngleUnit? unit = default;

        // Commas become dots, so "1,5 rad" parses as 1.5 under the invariant culture; only spaces
        // are trimmed.
        magnitudeAndUnit = magnitudeAndUnit.Replace(',', '.');
        magnitudeAndUnit = magnitudeAndUnit.TrimStart(' ').TrimEnd(' ');

        foreach (var currentUnit in AllUnits)
        {
            var symbols = new List<string> { currentUnit.Name, currentUnit.Symbol };
            symbols.AddRange(currentUnit.AlternativeSymbols);

            foreach (var symbol in symbols)
            {
                // The suffix is anchored at the end of the text; Degree is listed first, so its
                // forms are tried before Radian's.
                var pattern = "(?:" + symbol + ")$";

                if (Regex.IsMatch(magnitudeAndUnit, pattern, options))
                {
                    magnitudeAsText = Regex.Replace(magnitudeAndUnit, pattern, string.Empty, options);
                    unit = currentUnit.Unit;
                    break;
                }
            }

            if (unit != null)
            {
                break;
            }
        }

        if (!unit.HasValue)
        {
            magnitudeAsText = magnitudeAndUnit;
        }

        return (ParsingHelper.TryParseNumber(magnitudeAsText, options, style, culture), unit);
    }
}

/// <summary>
/// TryParse tries Name, Symbol and AlternativeSymbols alike as suffixes.
/// </summary>
public readonly struct AngularUnit
{
    public AngleUnit Unit { get; }
    public string Name { get; }
    public string Symbol { get; }
    public IReadOnlyCollection<string> AlternativeSymbols { get; }

    public AngularUnit(AngleUnit unit, string name, string symbol, params string[] alternativeSymbols)
    {
        Unit = unit;
        Name = name;
        Symbol = symbol;
        AlternativeSymbols = alternativeSymbols;
    }
}
