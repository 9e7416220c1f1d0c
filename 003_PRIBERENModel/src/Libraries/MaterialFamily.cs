/*
 * Describes one material family: an internal name compared against the constants below, display
 * names per language, a platform name and render style, and two preview colours. Display names
 * arrive as one string and are parsed into a map keyed by language id. DisplayName reads them back
 * with language fallbacks, and DisplayNames writes them back in the same string format. The Can*
 * properties decide from the internal name alone which kinds of part the family may be used for.
 */
using PRIBEREN.Model;
using System.Collections.Generic;
using System.Linq;

namespace PRIBEREN.Model.Libraries
{
    public class MaterialFamily
    {
        internal const string Generic = "Generic";

        internal const string Alu = "Alu";
        
        internal const string EPDM = "EPDM";
        
        internal const string Plastic = "Plastic";
        
        internal const string Nylon = "Nylon";
        
        internal const string GlassFloat = "GlassFloat";
        
        internal const string GlassESG = "GlassESG";
        
        internal const string GlassVSG = "GlassVSG";
        
        internal const string GlassSpacer = "GlassSpacer";
        
        internal const string PanelInsulation = "PanelInsulation";
        
        internal const string PanelSpacer = "PanelSpacer";
        
        internal const string Steel = "Steel";
        
        internal const string StainlessSteel = "StainlessSteel";
        
        internal const string Copper = "Copper";
        
        internal const string NiCu = "NiCu";

        private const string DefaultDisplayLanguageId = "en";

        /// <summary>
        /// The language DisplayName tries first; it is shared by every instance.
        /// </summary>
        internal static string DisplayLanguageId { get; set; } = "de";

        internal static object SetDisplayLanguageId;
        
        private readonly Dictionary<string, string> _DisplayNames;

        /// <summary>
        /// Parses "id|name" entries separated by ';', e.g. "de|Stahl;en|Steel;" gives de→Stahl and
        /// en→Steel. An entry without '|' is stored under "en" and ends parsing, so
        /// "Steel;de|Stahl" yields only en→Steel. Entries with more than one '|' are skipped, and a
        /// repeated language id makes Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, string> CreateDisplayNames( string displayNames )
        {
            var result = new Dictionary<string, string>();

            foreach ( string displayName in displayNames.Split( ';' ) )
            {
                if ( string.IsNullOrEmpty( displayName ) )
                {
                    continue;
                }

                string[] dn = displayName.Split( '|' );
                switch ( dn.Count() )
                {
                    case 1:
                        result.Add( DefaultDisplayLanguageId, dn[0] );
                        return result; // All remaining entries will be ignored
                    case 2:
                        result.Add( dn[0], dn[1] );
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        internal MaterialFamily( string internalName, string displayNames, string platformName, string platformRenderStyleName, System.Drawing.Color previewColorLight, System.Drawing.Color previewColorDark )
        {
            InternalName = internalName;
            _DisplayNames = CreateDisplayNames( displayNames );
            PlatformName = platformName;
            PlatformRenderStyleName = platformRenderStyleName;
            PreviewColorLight = previewColorLight;
            PreviewColorDark = previewColorDark;
        }

        public string InternalName { get; }

        /// <summary>
        /// Falls back from DisplayLanguageId to "en" and then to the first stored entry. With no
        /// entries, e.g. after parsing an empty string, InternalName is shown.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if ( _DisplayNames.Count > 0 )
                {
                    if ( _DisplayNames.TryGetValue( DisplayLanguageId, out string match ) )
                    {
                        return match;
                    }

                    if ( _DisplayNames.TryGetValue( DefaultDisplayLanguageId, out match ) )
                    {
                        return match;
                    }

                    return _DisplayNames.First().Value;
                }
                return InternalName;
            }
        }

        /// <summary>
        /// Writes every entry as "id|name;", trailing separator included, so the result parses back
        /// into the same map.
        /// </summary>
        public string DisplayNames
        {
            get
            {
                string result = "";
                foreach ( var kp in _DisplayNames )
                {
                    result += $"{kp.Key}|{kp.Value};";
                }
                return result;
            }
        }

        public string PlatformName { get; internal set; }
        public string PlatformRenderStyleName { get; internal set; }

        public System.Drawing.Color PreviewColorLight { get; }
        public System.Drawing.Color PreviewColorDark { get; }

        /// <summary>
        /// Each Can* check is an exact, case-sensitive match against a fixed set of internal names.
        /// PanelInsulation appears in none of them, and Generic appears only in CanFastener.
        /// </summary>
        internal bool CanBar
        {
            get
            {
                return InternalName == Alu ||
                    InternalName == Steel ||
                    InternalName == StainlessSteel ||
                    InternalName == Copper ||
                    InternalName == Plastic ||
                    InternalName == Nylon ||
                    InternalName == NiCu ||
                    InternalName == EPDM;
            }
        }

        internal bool CanFastener
        {
            get
            {
                return InternalName == Generic ||
                    InternalName == Alu ||
                    InternalName == Steel ||
                    InternalName == StainlessSteel ||
                    InternalName == Copper ||
                    InternalName == Plastic ||
                    InternalName == Nylon;
            }
        }

        internal bool CanGlass
        {
            get
            {
                return InternalName == GlassFloat ||
                    InternalName == GlassESG ||
                    InternalName == GlassVSG;
            }
        }

        internal bool CanGlassSpacer
        {
            get
            {
                return InternalName == GlassSpacer;
            }
        }

        internal bool CanPanel
        {
            get
            {
                return InternalName == Alu ||
                    InternalName == Steel ||
                    InternalName == StainlessSteel ||
                    InternalName == Copper;
            }
        }

        internal bool CanPanelSpacer
        {
            get
            {
                return InternalName == PanelSpacer;
            }
        }
    }
}
