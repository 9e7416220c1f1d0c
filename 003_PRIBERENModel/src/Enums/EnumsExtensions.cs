/*
 * Extension helpers over the model enums. They invert and classify bar cut kinds against axis join
 * types, map definition types to glass sides and give display strings for component types. They
 * also convert languages to and from short codes, and the string lookups fall back to English for
 * anything unknown.
 */
using System;
using PRIBEREN.Model.Application;

namespace PRIBEREN.Model.Enums
{
    public static class EnumsExtensions
    {
        /// <summary>
        /// Maps a cut to its counterpart on the other bar of a joint. Butt cuts swap with
        /// continuous ones, T-join variants swap V and H, and mitred and diagonal cuts map to
        /// themselves. CLINCHED_THROUGHOUT and every unlisted kind, including PLAIN_BUTT_AXIS, give
        /// NONE.
        /// </summary>
        public static BarCutKind Invert(this BarCutKind cutKind)
        {
            switch (cutKind)
            {
                case BarCutKind.PROFILED_BUTT: return BarCutKind.CONTINUOUS_PROFILED;
                case BarCutKind.CONTINUOUS_PROFILED: return BarCutKind.PROFILED_BUTT;
            
                case BarCutKind.PLAIN_BUTT: return BarCutKind.CONTINUOUS_PLAIN;
                case BarCutKind.CONTINUOUS_PLAIN: return BarCutKind.PLAIN_BUTT;

                case BarCutKind.MITERED: return BarCutKind.MITERED;
                case BarCutKind.DIAGONAL: return BarCutKind.DIAGONAL;
                case BarCutKind.CLINCHED_THROUGHOUT: return BarCutKind.NONE;
                
                case BarCutKind.CLINCHED_T_JOIN_V: return BarCutKind.CLINCHED_T_JOIN_H;
                case BarCutKind.CLINCHED_T_JOIN_H: return BarCutKind.CLINCHED_T_JOIN_V;
            
            }
            return BarCutKind.NONE;
        }

        /// <summary>
        /// Only the two element facade types have a side. Any other type throws.
        /// </summary>
        public static GlassAlignment ToGlassAlignment(this Definitions.BarDefinitionType type)
        {
            switch (type)
            {
                case Definitions.BarDefinitionType.ElementFassadeLeft:
                    return GlassAlignment.LEFT;
                case Definitions.BarDefinitionType.ElementFassadeRight:
                    return GlassAlignment.RIGHT;
            }
            throw new Exception("No GlassAlignment for this BarDefinitionType");
        }

        /// <summary>
        /// L and cross joins are the ones where the same pair of axes does not single out which bar
        /// runs through.
        /// </summary>
        public static bool IsAmbiguous(this AxisJoinType joinType)
        {
            return joinType == AxisJoinType.LJoin || joinType == AxisJoinType.CrossJoin;
        }

        public static bool IsSymmetric(this BarCutKind cutKind)
        {
            return cutKind == BarCutKind.MITERED || cutKind == BarCutKind.DIAGONAL || cutKind == BarCutKind.NONE ;
        }

        /// <summary>
        /// Any cut is allowed at an L join. T joins allow only the butt and clinched-throughout
        /// kinds, and cross joins only clinched-throughout. A join of None allows nothing.
        /// </summary>
        public static bool IsPossibleFor(this BarCutKind cutKind, AxisJoinType joinType)
        {
            switch (joinType)
            {
                case AxisJoinType.LJoin:
                    return true;

                case AxisJoinType.TJoinH:
                case AxisJoinType.TJoinV:
                    return (cutKind == BarCutKind.PLAIN_BUTT || cutKind == BarCutKind.PLAIN_BUTT_AXIS || cutKind == BarCutKind.PROFILED_BUTT || cutKind == BarCutKind.CLINCHED_THROUGHOUT);

                case AxisJoinType.CrossJoin:
                    return (cutKind == BarCutKind.CLINCHED_THROUGHOUT);
            }
            return false;
        }

        public static string DisplayString(this ElementComponentType type)
        {
            switch (type)
            {
                case ElementComponentType.Bar: return "Bar";
                case ElementComponentType.Panel: return "Panel";
                case ElementComponentType.Fastener: return "Fastener";
                case ElementComponentType.MultipleFastener: return "Fastener";
                case ElementComponentType.PanelPart: return "Part";
                case ElementComponentType.BarPart: return "Part";
                case ElementComponentType.BarMultiplePart: return "MPart";
                case ElementComponentType.Element: return "Element";
                case ElementComponentType.Facade: return "Facade";
                default: return "";
            }
        }

        /// <summary>
        /// Only mitred and diagonal cuts need a cut plane of their own.
        /// </summary>
        public static bool NeedOwnCutPlane(this BarCutKind Kind)
        {
            if (Kind == BarCutKind.MITERED || Kind == BarCutKind.DIAGONAL)
            {
                return true;
            }
            return false;
        }

        public static string ConvertToString(this Language l)
        {
            switch(l)
            {
                case Language.En:
                    return "en";
                case Language.De:
                    return "de";
                case Language.Fr:
                    return "fr";
                case Language.Es:
                    return "es";
                case Language.It:
                    return "it";
                case Language.Nl:
                    return "nl";
                case Language.Pl:
                    return "pl";
                case Language.Ru:
                    return "ru";
                case Language.Cn:
                    return "cn";
                case Language.Cz:
                    return "cz";
                case Language.Ro:
                    return "ro";
                case Language.Bg:
                    return "bg";
                default:
                    throw new Exception("Unknown language");
            }
        }

        /// <summary>
        /// The match ignores case and surrounding spaces, and it reverses ConvertToString. Unknown
        /// codes give En, and a null string throws at ToLower.
        /// </summary>
        public static Language StringToLanguage(string s)
        {
            switch (s.ToLower().Trim())
            {
                case "en":
                    return Language.En;
                case "de":
                    return Language.De;
                case "fr":
                    return Language.Fr;
                case "es":
                    return Language.Es;
                case "it":
                    return Language.It;
                case "nl":
                    return Language.Nl;
                case "pl":
                    return Language.Pl;
                case "ru":
                    return Language.Ru;
                case "cn":
                    return Language.Cn;
                case "cz":
                    return Language.Cz;
                case "ro":
                    return Language.Ro;
                case "bg":
                    return Language.Bg;
                default:
                    return Language.En;
            }
        }

        /// <summary>
        /// Accepts the listed numeric codes, plus "es". Anything else, after trimming and
        /// lower-casing, gives En.
        /// </summary>
        public static Language CountryCodeToLanguage(string s)
        {
            switch (s.ToLower().Trim())
            {
                case "61":
                    return Language.En;
                case "49":
                    return Language.De;
                case "33":
                    return Language.Fr;
                case "34":
                case "es":
                    return Language.Es;
                case "39":
                    return Language.It;
                case "31":
                    return Language.Nl;
                case "48":
                    return Language.Pl;
                case "07":
                    return Language.Ru;
                case "86":
                    return Language.Cn;
                case "42":
                    return Language.Cz;
                case "40":
                    return Language.Ro;
                case "359":
                    return Language.Bg;
                default:
                    return Language.En;
            }
        }
    }
}
