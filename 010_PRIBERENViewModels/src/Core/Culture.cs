/*
 * Maps culture codes to display names read from Text.DB, and FR has no entry. DE_Name and EN_Name
 * are read once at type initialization, so replacing DisplayNames later does not change them.
 */
using System.Collections.Generic;

namespace PRIBEREN.ViewModels.Core
{
    public static class Culture
    {
        public const string DE = "de";
        public const string EN = "en";
        public const string FR = "fr";

        public static IReadOnlyDictionary<string, string> DisplayNames { get; set; } = new Dictionary<string, string>
        {
            { DE, Text.DB["PLT_Culture_German", "Deutsch"] },
            { EN, Text.DB["PLT_Culture_English", "Englisch"] },
        };

        public static string DE_Name = DisplayNames[DE];
        public static string EN_Name = DisplayNames[EN];
    }
}
