/*
 * Defines cut classes, named categories of bar parts with display labels per language, and pairs
 * of panel side and cut class collected in a hash set. Five built-in classes are created from
 * label strings of the form language|label joined by semicolons, and a lazily built dictionary of
 * them answers IsDefault. Equality and hashing of CutClass use only Name, so instances with equal
 * names but different labels count as the same class; EqualsNameAndLabels compares labels as well.
 * A static language code, set for all instances at once, picks the label DisplayName shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions.Properties
{
	[DataContract(Namespace = "")]
	public class CutClass
	{
		public static CutClass Base { get; } = new CutClass(_BASE, "de|Basisprofil;en|Main part");
		public static CutClass Sealing { get; } = new CutClass(_SEALING, "de|Dichtung;en|Gasket");
		public static CutClass Cover { get; } = new CutClass(_COVER, "de|Deckschale;en|Cover");
		public static CutClass Isolator { get; } = new CutClass(_ISOLATOR, "de|Isolator;en|Insulator");
		public static CutClass Additional { get; } = new CutClass(_ADDITIONAL, "de|Zusatzteil;en|Additional part");

		private const string _BASE = "BASE";
		private const string _SEALING = "SEALING";
		private const string _COVER = "COVER";
		private const string _ISOLATOR = "ISOLATOR";
		private const string _SHEET = "SHEET";
		private const string _ADDITIONAL = "ADDITIONAL";

		private Dictionary<string, string> _Labels;
		private static Dictionary<string, CutClass> _DefaultClasses = null;

		private static Dictionary<string, CutClass> CreateDefaultClasses()
		{
			return new Dictionary<string, CutClass>
			{
				{ Base.Name, Base },
				{ Sealing.Name, Sealing },
				{ Cover.Name, Cover },
				{ Isolator.Name, Isolator },
				{ Additional.Name, Additional }
			};
		}

		/// <summary>
		/// Built on first access from the five static instances, keyed by Name.
		/// </summary>
		internal static IReadOnlyCollection<CutClass> DefaultClasses
		{
			get
			{
				if (_DefaultClasses == null)
				{
					_DefaultClasses = CreateDefaultClasses();
				}
				return _DefaultClasses.Values;
			}
		}

		/// <summary>
		/// Parses e.g. de|Dichtung;en|Gasket into {de: Dichtung, en: Gasket}. A segment without a
		/// bar is stored under en and ends parsing, dropping later segments. Segments with more
		/// than one bar are skipped, and a repeated language makes Dictionary.Add throw.
		/// </summary>
		private static Dictionary<string, string> CreateDisplayNames(string displayNames)
		{
			var dict = new Dictionary<string, string>();
			foreach (var item in displayNames.Split(';'))
			{
				var parts = item.Split('|');
				switch (parts.Count())
				{
					case 1:
						dict.Add("en", parts[0]);
						return dict;

					case 2:
						dict.Add(parts[0], parts[1]);
						break;
				}
			}
			return dict;
		}

		private static string _Lang = "de";

		public static void SetDisplayLanguage(string lang)
		{
			_Lang = lang;
		}

		private CutClass(string internalName, string labels)
		{
			Name = internalName;
			_Labels = CreateDisplayNames(labels);
		}

		internal CutClass(string internalName, Dictionary<string, string> labels)
		{
			Name = internalName;
			_Labels = labels;
		}

		//!Important: Don't create CutClass without name(aka null) because of null errors in comparing (e.g. hash)    	
		[DataMember] public string Name { get; internal set; }

		/// <summary>
		/// Falls back to Name when the current language has no non-blank label.
		/// </summary>
		public string DisplayName
		{
			get => GetDisplayName(_Lang) ?? Name;
		}

		public string GetDisplayName(string lang)
		{
			if (_Labels != null)
			{
				if (_Labels.TryGetValue(lang, out string label))
				{
					// Whitespace-only labels count as missing, but a present label is returned
					// untrimmed.
					if (!string.IsNullOrEmpty(label.Trim()))
						return label;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the live dictionary; LabelsCopy gives a shallow copy for callers outside the
		/// assembly.
		/// </summary>
		internal Dictionary<string, string> Labels
		{
			get => _Labels;
		}

		public Dictionary<string, string> LabelsCopy
		{
			get
			{
				if (_Labels != null)
					return new Dictionary<string, string>(_Labels);
				return null;
			}
		}

		/// <summary>
		/// Membership is checked by Name equality, so a library class named BASE with other labels
		/// also counts as default.
		/// </summary>
		public bool IsDefault
		{
			get => DefaultClasses.Contains(this);
		}

		/// <summary>
		/// Hash and Equals both use Name only, so classes that are equal always share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override bool Equals(object other)
		{
			if (other is CutClass cutClass)
			{
				return Name == cutClass.Name;
			}
			return false;
		}

		/// <summary>
		/// Casting to object avoids recursing into this operator; two nulls are equal, and null
		/// against non-null is not.
		/// </summary>
		public static bool operator ==(CutClass first, CutClass second)
		{
			if ((object)first == null)
				return (object)second == null;
			return first.Equals(second);
		}

		public static bool operator !=(CutClass first, CutClass second)
		{
			if ((object)first == null)
				return (object)second != null;
			return !first.Equals(second);
		}

		/// <summary>
		/// Stricter than Equals: after the names, labels are compared, and a dictionary whose
		/// values are all null or empty counts as empty. Two empty sides match and one empty side
		/// does not; otherwise both must hold exactly the same language and label pairs.
		/// </summary>
		public bool EqualsNameAndLabels(string name, Dictionary<string, string> labels)
		{
			if (this.Name != name)
			{
				return false;
			}

			if (this.IsLabelsNullOrEmpty(_Labels) && this.IsLabelsNullOrEmpty(labels)) {
				return true;
			}

			if (this.IsLabelsNullOrEmpty(_Labels) || this.IsLabelsNullOrEmpty(labels))
			{
				return false;
			}

			if (_Labels.Count != labels.Count)
			{
				return false;
			}

			foreach (var pair in _Labels)
			{
				if (!labels.Contains(pair))
				{
					return false;
				}
			}
			return true;
		}

		private bool IsLabelsNullOrEmpty(Dictionary<string,string> labels)
		{
			if (labels == null || labels.Count == 0)
			{
				return true;
			}

			foreach (var pair in labels) {
				if (!string.IsNullOrEmpty(pair.Value)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Null is ignored; the passed dictionary itself is stored, not a copy.
		/// </summary>
		internal void ChangeLabels(Dictionary<string, string> newLanguageLabels)
		{
			if (newLanguageLabels != null)
			{
				_Labels = newLanguageLabels;
			}
		}
	}

	/// <summary>
	/// Pairs a panel side with a cut class. Equals needs both to match, while the hash uses only
	/// the cut class name, so equal pairs always share a hash.
	/// </summary>
	[DataContract]
	public class CutClassData : Tuple<Enums.PanelSide, CutClass>
	{
		public CutClassData(Enums.PanelSide panelSide, CutClass cutClass) : base(panelSide, cutClass)
		{ }

		public Enums.PanelSide PanelSide { get => Item1; }
		public CutClass CutClass { get => Item2; }
		/// <summary>
		/// Cut class display name, a space, then the panel side's enum name; a null cut class
		/// leaves only the space before it.
		/// </summary>
		public string DisplayName { get => this.CutClass?.DisplayName + " " + PanelSide.ToString() ; }

		public override int GetHashCode()
		{
			return Item2.Name.GetHashCode();
		}

		public override bool Equals(object other)
		{
			if (other is CutClassData cutClassData)
			{
				return Item1 == cutClassData.Item1 && Item2 == cutClassData.Item2;
			}
			return false;
		}

		public static bool operator ==(CutClassData first, CutClassData second)
		{
			if ((object)first == null)
				return (object)second == null;
			return first.Equals(second);
		}

		public static bool operator !=(CutClassData first, CutClassData second)
		{
			if ((object)first == null)
				return (object)second != null;
			return !first.Equals(second);
		}
	}

	/// <summary>
	/// As a hash set, it holds each combination of side and cut class name once, and adding a
	/// duplicate is ignored.
	/// </summary>
	public class CutClassList : HashSet<CutClassData>
	{
		public CutClassList()
		{ }

		public CutClassList(IEnumerable<CutClassData> cutClassData) : base(cutClassData)
		{ }
	}
}
