/*
 * Gives named access to materials held in MaterialLib. Each string constant is a lookup key, and
 * each property calls MaterialLib.Find with its key on every read. Nothing is cached here, so the
 * result depends on what the library holds at the time of the call. General materials are public,
 * while the glass and Ins groups are internal.
 */
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Data.Units;

namespace PRIBEREN.Model.Definitions.Properties
{
    public static class Materials
    {
        /// <summary>
        /// The keys are internal, so other code in this assembly can query MaterialLib directly
        /// with the same strings the properties use.
        /// </summary>
        internal const string _Multi  = "Multi";
        internal const string _Unknown = "Unknown";
        internal const string _Generic = "Generic";
        internal const string _Alu  = "Alu";
        internal const string _Rubber = "Rubber";
        internal const string _PlasticBlack = "PlasticBlack";
        internal const string _Nylon = "Nylon";
        internal const string _Glass = "Glass";
        internal const string _Steel = "Steel";
        /// <summary>
        /// The A2 key is plain "StainlessSteel" with no suffix, unlike the A4 and A5 keys. Changing
        /// it changes which library entry StainlessSteel_A2 resolves to.
        /// </summary>
        internal const string _StainlessSteel_A2 = "StainlessSteel";
        internal const string _StainlessSteel_A4 = "StainlessSteel_A4";
        internal const string _StainlessSteel_A5 = "StainlessSteel_A5";
        internal const string _Copper = "Copper";
        internal const string _NiCu_400 = "NiCu_400";

        internal const string _Float = "Float";
        internal const string _Float_ScreenPrint = "Float_ScreenPrint";

        internal const string _ESG = "ESG";
        /// <summary>
        /// This key and every key below it keep the leading underscore of the constant name in
        /// their value, unlike the keys above. Lookups for these materials therefore pass the
        /// underscore-prefixed string to Find.
        /// </summary>
        internal const string _ESG_polished = "_ESG_polished";
        internal const string _ESG_lined = "_ESG_lined";

        internal const string _VSG_Float_0_38 = "_VSG_Float_0_38";
        internal const string _VSG_Float_0_76 = "_VSG_Float_0_76";
        internal const string _VSG_TVG_0_38 = "_VSG_TVG_0_38";
        internal const string _VSG_TVG_0_76 = "_VSG_TVG_0_76";

        internal const string _Ins_Thermix_TX_Pro = "_Ins_Thermix_TX_Pro";
        internal const string _Ins_Thermix_low_Psi = "_Ins_Thermix_low_Psi";
        internal const string _Ins_Swiss_Spacer = "_Ins_Swiss_Spacer";
        internal const string _Ins_Swiss_Spacer_V = "_Ins_Swiss_Spacer_V";
        internal const string _Ins_TPS = "_Ins_TPS";
        internal const string _Ins_ITS = "_Ins_ITS";
        internal const string _Ins_Alu = "_Ins_Alu";
        internal const string _Ins_Wood = "_Ins_Wood";

        /// <summary>
        /// Each getter runs a fresh Find on every read, so reading Multi twice performs two
        /// lookups.
        /// </summary>
        public static Material Multi { get { return MaterialLib.Find(_Multi); } }
        public static Material Generic { get { return MaterialLib.Find(_Generic); } }
        /// <summary>
        /// Unknown and Generic are separate keys; NormDataTree.ConvertMaterial returns Generic, not
        /// Unknown, for unlisted codes.
        /// </summary>
        public static Material Unknown { get { return MaterialLib.Find(_Unknown); } }
        public static Material Alu { get { return MaterialLib.Find(_Alu); } }
        public static Material Rubber { get { return MaterialLib.Find(_Rubber); } }
        public static Material PlasticBlack { get { return MaterialLib.Find(_PlasticBlack); } }
        public static Material Nylon { get { return MaterialLib.Find(_Nylon); } }
        public static Material Glass { get { return MaterialLib.Find(_Glass); } }

        public static Material Steel { get { return MaterialLib.Find(_Steel); } }

        public static Material StainlessSteel_A2 { get { return MaterialLib.Find(_StainlessSteel_A2); } }
        public static Material StainlessSteel_A4 { get { return MaterialLib.Find(_StainlessSteel_A4); } }
        public static Material StainlessSteel_A5 { get { return MaterialLib.Find(_StainlessSteel_A5); } }

        public static Material Copper { get { return MaterialLib.Find(_Copper); } }
        public static Material NiCu_400 { get { return MaterialLib.Find(_NiCu_400); } }

        /// <summary>
        /// These glass properties are internal, like the Ins properties below, so code outside this
        /// assembly cannot reach them by name.
        /// </summary>
        internal static Material Float { get { return MaterialLib.Find(_Float); } }
        internal static Material Float_ScreenPrint { get { return MaterialLib.Find(_Float_ScreenPrint); } }
        internal static Material ESG { get { return MaterialLib.Find(_ESG); } }
        internal static Material ESG_polished { get { return MaterialLib.Find(_ESG_polished); } }
        internal static Material ESG_lined { get { return MaterialLib.Find(_ESG_lined); } }

        internal static Material VSG_Float_0_38 { get { return MaterialLib.Find(_VSG_Float_0_38); } }
        internal static Material VSG_Float_0_76 { get { return MaterialLib.Find(_VSG_Float_0_76); } }
        internal static Material VSG_TVG_0_38 { get { return MaterialLib.Find(_VSG_TVG_0_38); } }
        internal static Material VSG_TVG_0_76 { get { return MaterialLib.Find(_VSG_TVG_0_76); } }

        internal static Material Ins_Thermix_TX_Pro { get { return MaterialLib.Find(_Ins_Thermix_TX_Pro); } }
        internal static Material Ins_Thermix_low_Psi { get { return MaterialLib.Find(_Ins_Thermix_low_Psi); } }
        internal static Material Ins_Swiss_Spacer { get { return MaterialLib.Find(_Ins_Swiss_Spacer); } }
        internal static Material Ins_Swiss_Spacer_V { get { return MaterialLib.Find(_Ins_Swiss_Spacer_V); } }
        internal static Material Ins_TPS { get { return MaterialLib.Find(_Ins_TPS); } }
        internal static Material Ins_ITS { get { return MaterialLib.Find(_Ins_ITS); } }
        internal static Material Ins_Alu { get { return MaterialLib.Find(_Ins_Alu); } }
        internal static Material Ins_Wood { get { return MaterialLib.Find(_Ins_Wood); } }

    }
}
