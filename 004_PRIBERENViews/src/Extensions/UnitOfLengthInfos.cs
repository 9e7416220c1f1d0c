/*
 * Catalogs the supported length units and parses strings such as "12 mm" or "5' 6\"" into a
 * magnitude and an lUnit. GetUnitInfo maps an lUnit to its descriptor. AllUnits fixes the order in
 * which suffixes are tried, and TryParse strips the first matching suffix and passes the remaining
 * number to ParsingHelper. Text containing both an apostrophe and a double quote is treated as
 * feet and inches and is reported in inches. Unit names come from Text.DB, so which names match
 * depends on its entries.
 */
using DalreLor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PRIBEREN.Views.Extensions;

public static class UnitOfLengthInfos
{
    /// <summary>
    /// Returns the descriptor for each of the twenty listed units; any other lUnit value throws
    /// NotSupportedException.
    /// </summary>
    public static UnitOfLength GetUnitInfo(lUnit unit)
    {
        return unit switch
        {
            lUnit.inches => Inch,
            lUnit.feet => Foot,
            lUnit.miles => Mile,
            lUnit.millimeters => Millimeter,
            lUnit.centimeters => Centimeter,
            lUnit.meters => Meter,
            lUnit.kilometers => Kilometer,
            lUnit.microinches => Microinch,
            lUnit.thousandthOfAnInch => ThousandthOfAnInch,
            lUnit.yards => Yard,
            lUnit.angstrom => Angstrom,
            lUnit.nanometers => Nanometer,
            lUnit.micrometers => Micrometer,
            lUnit.decimeters => Decimeter,
            lUnit.dekameters => Dekameter,
            lUnit.hectometers => Hectometer,
            lUnit.gigameters => Gigameter,
            lUnit.astronomicalUnit => AstronomicalUnit,
            lUnit.lightYear => LightYear,
            lUnit.parsec => Parsec,
            _ => throw new NotSupportedException("The unit unit is not supported.")
        };
    }

    /// <summary>
    /// Inch and Foot also accept the double quote and the apostrophe, which is how TryParse detects
    /// "6\"" or "5'" with no letters.
    /// </summary>
    public static UnitOfLength Inch { get; } = new UnitOfLength(lUnit.inches, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_001", "inch"], "in", "\"");
    public static UnitOfLength Foot { get; } = new UnitOfLength(lUnit.feet, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_002", "foot"], "ft", "'");
    public static UnitOfLength Mile { get; } = new UnitOfLength(lUnit.miles, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_003", "mile"], "mi");
    public static UnitOfLength Millimeter { get; } = new UnitOfLength(lUnit.millimeters, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_004", "millimeter"], "mm");
    public static UnitOfLength Centimeter { get; } = new UnitOfLength(lUnit.centimeters, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_005", "centimeter"], "cm");
    public static UnitOfLength Meter { get; } = new UnitOfLength(lUnit.meters, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_006", "meter"], "m");
    public static UnitOfLength Kilometer { get; } = new UnitOfLength(lUnit.kilometers, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_007", "kilometer"], "km");
    public static UnitOfLength Microinch { get; } = new UnitOfLength(lUnit.microinches, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_008", "microinch"], "µin");
    public static UnitOfLength ThousandthOfAnInch { get; } = new UnitOfLength(lUnit.thousandthOfAnInch, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_009", "thou"], "mil");
    public static UnitOfLength Yard { get; } = new UnitOfLength(lUnit.yards, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_010", "yard"], "yd");
    public static UnitOfLength Angstrom { get; } = new UnitOfLength(lUnit.angstrom, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_011", "angstrom"], "Å");
    public static UnitOfLength Nanometer { get; } = new UnitOfLength(lUnit.nanometers, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_012", "nanometer"], "nm");
    public static UnitOfLength Micrometer { get; } = new UnitOfLength(lUnit.micrometers, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_013", "micrometer"], "μm");
    public static UnitOfLength Decimeter { get; } = new UnitOfLength(lUnit.decimeters, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_014", "decimeter"], "dm");
    public static UnitOfLength Dekameter { get; } = new UnitOfLength(lUnit.dekameters, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_015", "decameter"], "dam");
    public static UnitOfLength Hectometer { get; } = new UnitOfLength(lUnit.hectometers, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_016", "hectometer"], "hm");
    public static UnitOfLength Gigameter { get; } = new UnitOfLength(lUnit.gigameters, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_017", "gigameter"], "Gm");
    public static UnitOfLength AstronomicalUnit { get; } = new UnitOfLength(lUnit.astronomicalUnit, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_018", "astronomical unit"], "au");
    public static UnitOfLength LightYear { get; } = new UnitOfLength(lUnit.lightYear, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_019", "light-year"], "ly");
    public static UnitOfLength Parsec { get; } = new UnitOfLength(lUnit.parsec, PRIBEREN.ViewModels.Core.Text.DB["PLT_UnitOfLengthInfos_020", "parsec"], "pc");

    /// <summary>
    /// Order matters to TryParse: the first unit with a matching suffix wins, and the loop stops
    /// there.
    /// </summary>
    public static IList<UnitOfLength> AllUnits { get; } = new List<UnitOfLength>
    {
        Inch,
        Foot,
        Mile,
        Millimeter,
        Centimeter,
        Meter,
        Kilometer,
        Microinch,
        ThousandthOfAnInch,
        Yard,
        Angstrom,
        Nanometer,
        Micrometer,
        Decimeter,
        Dekameter,
        Hectometer,
        Gigameter,
        AstronomicalUnit,
        LightYear,
        Parsec,
    };

    /// <summary>
    /// Name holds the Text.DB text, Symbol the short abbreviation and AlternativeSymbols any extra
    /// suffixes; TryParse treats all three the same.
    /// </summary>
    public readonly struct UnitOfLength
    {
        public lUnit Unit { get; }
        public string Name { get; }
        public string Symbol { get; }
        public IReadOnlyCollection<string> AlternativeSymbols { get; }

        public UnitOfLength(lUnit unit, string name, string symbol, params string[] alternativeSymbols)
        {
            Unit = unit;
            Name = name;
            Symbol = symbol;
            AlternativeSymbols = alternativeSymbols;
        }
    }

    /// <summary>
    /// Returns NaN with lUnit.Default for blank input. If no suffix matches, the whole text is
    /// parsed and lUnit.Default is returned, so a bare number carries no unit.
    /// </summary>
    public static (double, lUnit) TryParse(string magnitudeAndUnit)
    {
        if (string.IsNullOrWhiteSpace(magnitudeAndUnit))
        {
            return (double.NaN, lUnit.Default);
        }

        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        const NumberStyles style = NumberStyles.Any;
        var culture = CultureInfo.InvariantCulture;

        var magnitudeAsText = string.Empty;
        var unit = lUnit.Default;

        // Commas are turned into dots before parsing with the invariant culture, so "2,5 cm" reads
        // as 2.5.
        magnitudeAndUnit = magnitudeAndUnit.Replace(',', '.');
        magnitudeAndUnit = magnitudeAndUnit.TrimStart(' ').TrimEnd(' ');

        foreach (var currentUnit in AllUnits)
        {
            var symbols = new List<string> { currentUnit.Name, currentUnit.Symbol };
            symbols.AddRange(currentUnit.AlternativeSymbols);

            foreach (var symbol in symbols)
            {
                // The lookbehind stops a suffix from matching at the end of a longer word. In "5
                // km", Meter's "m" is preceded by the letter k and fails, so Kilometer's "km"
                // matches later.
                var pattern = @"(?<!\p{L})(?:" + symbol + ")$";

                if (Regex.IsMatch(magnitudeAndUnit, pattern, options))
                {
                    magnitudeAsText = Regex.Replace(magnitudeAndUnit, pattern, string.Empty, options);
                    unit = currentUnit.Unit;
                    break;
                }
            }

            // Relies on lUnit.Default differing from every listed unit; the outer loop ends once a
            // suffix has set unit.
            if (unit != lUnit.Default)
            {
                break;
            }
        }

        // Checked after the loop, so it overrides the loop's result. "5' 6\"" first matches Inch's
        // double quote, but the whole text goes to TryParseFootAndInchNumber, giving 5 * 12 + 6 =
        // 66 inches.
        if (magnitudeAndUnit.Contains("'") && magnitudeAndUnit.Contains("\""))
        {
            return (ParsingHelper.TryParseFootAndInchNumber(magnitudeAndUnit, options, style, culture), lUnit.inches);
        }

        // Without a recognized suffix, magnitudeAsText is still empty, so the full trimmed text is
        // parsed instead; fractions like "3/4" are still accepted by TryParseNumber.
        if (unit == lUnit.Default)
        {
            magnitudeAsText = magnitudeAndUnit;
        }

        return (ParsingHelper.TryParseNumber(magnitudeAsText, options, style, culture), unit);
    }
}
