/*
 * Represents a material identified by its InternalName, with optional display names per language
 * and a family. Static instances are created without display names or family, so their DisplayName
 * is the InternalName until SetData fills these in on the same instance. Equals, GetHashCode and
 * both operators compare only InternalName, so separately created instances with the same name
 * count as the same material. A static language code, changed for all instances at once, selects
 * the display name shown.
 */
using PRIBEREN.Model.Libraries;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions.Properties
{
	[DataContract(Namespace = "")]
	public class Material
	{
		public static Material Multi { get; } = new Material(_Multi);
		public static Material Unknown { get; } = new Material(_Unknown);
		public static Material Generic { get; } = new Material(_Generic);
		public static Material Steel { get; } = new Material(_Steel);
		public static Material Alu { get; } = new Material(_Alu);
		public static Material Rubber { get; } = new Material(_Rubber);
		public static Material PlasticBlack { get; } = new Material(_PlasticBlack);
		public static Material Nylon { get; } = new Material(_Nylon);
		public static Material StainlessSteel_A2 { get; } = new Material(_StainlessSteel_A2);
		public static Material StainlessSteel_A4 { get; } = new Material(_StainlessSteel_A4);
		public static Material StainlessSteel_A5 { get; } = new Material(_StainlessSteel_A5);
		public static Material Copper { get; } = new Material(_Copper);
		public static Material Float { get; } = new Material(_Float);
		public static Material Ins_Thermix_TX_Pro { get; } = new Material(_Ins_Thermix_TX_Pro);
		public static Material Ins_Wood { get; } = new Material(_Ins_Wood);
		public static Material PanelInsulation { get; } = new Material(_PanelInsulation);

		/// <summary>
		/// The string values, not the constant names, are what InternalName holds and what gets
		/// stored; e.g. StainlessSteel_A2 keeps the value of _StainlessSteel_A2.
		/// </summary>
		internal const string _Multi = "Multi";
		internal const string _Unknown = "Unknown";
		internal const string _Generic = "Generic";
		internal const string _Alu = "Alu";
		internal const string _AluMg1 = "AluMg1";
		internal const string _AluMg3 = "AluMg3";
		internal const string _Rubber = "Rubber";
		internal const string _PlasticBlack = "PlasticBlack";
		internal const string _Nylon = "Nylon";
		internal const string _Glass = "Glass";
		internal const string _Steel = "Steel";
		internal const string _SteelGalvanized = "SteelGalvanized";
		internal const string _StainlessSteel_A2 = "StainlessSteel";
		internal const string _StainlessSteel_A4 = "StainlessSteel_A4";
		internal const string _StainlessSteel_A5 = "StainlessSteel_A5";
		internal const string _Copper = "Copper";
		internal const string _NiCu_400 = "NiCu_400";
		internal const string _Float = "Float";
		internal const string _Float_ScreenPrint = "Float_ScreenPrint";
		internal const string _ESG = "ESG";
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
		internal const string _Ins_Plastic = "Ins_Plastic";
		internal const string _Ins_Purinit = "Ins_Purinit";
		internal const string _Ins_Styrodur = "Ins_Styrodur";
		internal const string _PanelInsulation = "PanelInsulation";

		/// <summary>
		/// Fallback language for DisplayName, and the key given to a display name written without a
		/// language.
		/// </summary>
		internal const string DefaultDisplayLanguageId = "en";

		/// <summary>
		/// Shared by all instances; stays de until SetDisplayLanguage changes it.
		/// </summary>
		private static string _DisplayLanguageId = "de";

		internal static string DisplayLanguageId => _DisplayLanguageId;

		public static void SetDisplayLanguage(string languageId)
		{
			_DisplayLanguageId = languageId;
		}

		/// <summary>
		/// Null input gives null rather than an empty dictionary. Empty segments, e.g. from a
		/// trailing semicolon, are skipped, and a segment without a bar is stored under en and ends
		/// parsing. Segments with more than one bar are ignored, and a repeated language makes
		/// Dictionary.Add throw.
		/// </summary>
		private static Dictionary<string, string> CreateDisplayNames(string displayNames)
		{
			if (displayNames == null)
				return null;

			var dict = new Dictionary<string, string>();
			foreach (var item in displayNames.Split(';'))
			{
				if (string.IsNullOrEmpty(item))
					continue;

				var parts = item.Split('|');
				switch (parts.Count())
				{
					case 1:
						dict.Add(DefaultDisplayLanguageId, parts[0]);
						return dict;
					case 2:
						dict.Add(parts[0], parts[1]);
						break;
				}
			}
			return dict;
		}
        private Dictionary<string, string> _DisplayNames;

		/// <summary>
		/// Overwrites display names and family on an existing instance, so every holder of that
		/// instance, the static ones included, sees the new data.
		/// </summary>
		internal static Material SetData(Material material, string displayNames, MaterialFamily family)
		{
			material._DisplayNames = CreateDisplayNames(displayNames);
			material.Family = family;
			return material;
		}

		private Material(string internalName) : this(internalName, null, null)
		{

		}

		internal Material(string internalName, string displayNames, MaterialFamily family)
		{
			InternalName = internalName;
			Family = family;
			_DisplayNames = CreateDisplayNames(displayNames);
		}

		[DataMember] public string InternalName { get; internal set; }
		public MaterialFamily Family { get; private set; }

		/// <summary>
		/// Looks up the current language, then en, then the dictionary's first entry, and finally
		/// InternalName. With names {de: A, en: B} and language fr it returns B; with only {de: A}
		/// it returns A.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (_DisplayNames?.Count > 0)
				{
					if (_DisplayNames.TryGetValue(DisplayLanguageId, out var displayName))
						return displayName;

					if (_DisplayNames.TryGetValue(DefaultDisplayLanguageId, out displayName))
						return displayName;

					return _DisplayNames.First().Value;
				}

				return InternalName;
			}
		}

		public override bool Equals(object other)
		{
			return other is Material otherMaterial && InternalName == otherMaterial.InternalName;
		}

		public override int GetHashCode()
		{
			return InternalName.GetHashCode();
		}

		/// <summary>
		/// Compares InternalName through string.Equals with null-conditional access, so two null
		/// references are equal and neither operand is dereferenced.
		/// </summary>
		public static bool operator ==(Material first, Material second)
		{
			return string.Equals(first?.InternalName, second?.InternalName);
		}

		public static bool operator !=(Material first, Material second)
		{
			return !string.Equals(first?.InternalName, second?.InternalName);
		}
	}
}
