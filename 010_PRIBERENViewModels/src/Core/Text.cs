using DalreLor;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// Texts of the user interface, read from the program's message table by key; the given
    /// default is used where the table has no entry.
    /// </summary>
    public static class Text
    {
        public static TextDB DB { get; } = new TextDB();

        /// <summary>Shown where the selected objects hold different values.</summary>
        public static string Different => DB["PLT_Text_Different", "Unterschiedlich"];

        public static string Unknown => DB["PLT_Text_Unknown", "Unbekannt"];

        public sealed class TextDB
        {
            public string this[string key, string fallback] => new Message(key, fallback).Resolve();
        }
    }
}
