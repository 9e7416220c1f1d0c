/*
 * Process-wide, settable display strings with defaults. The three alignment names can be replaced
 * together through InitAligmentTexts and are read by GetDisplayName.
 */
using System;

namespace PRIBEREN.Model
{
    public static class Texts
    {
        public static string Different { get; set; } = "Different";
        public static string Infill { get; set; } = "Infill";
        public static string UserDefined { get; set; } = "Benutzerdefiniert";
        public static string GlazingType { get; set; } = "-fach Verglassung";
        public static string SheetType { get; set; } = "Blechpaneel";

        public static string ActiveMachining { get; set; } = "[Übertragung activ]";


        private static string _AligmentNoneText = "None";
        private static string _AligmentLeftText = "Left";
        private static string _AligmentRightText = "Right";

        public static void InitAligmentTexts(string noneText, string leftText, string rightText)
        {
            _AligmentNoneText = noneText;
            _AligmentLeftText = leftText;
            _AligmentRightText = rightText;
        }

        /// <summary>
        /// Only NONE, LEFT and RIGHT have texts. Any other value, such as TOP, BOTTOM or BOTH,
        /// throws.
        /// </summary>
        public static string GetDisplayName(this Enums.GlassAlignment alignment)
        {
            switch (alignment)
            {
                case Enums.GlassAlignment.NONE:
                    return _AligmentNoneText;
                case Enums.GlassAlignment.LEFT:
                    return _AligmentLeftText;
                case Enums.GlassAlignment.RIGHT:
                    return _AligmentRightText;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
