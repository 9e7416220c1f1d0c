/*
 * Describes a bar-shaped part through its material profiles, cut and notch contours and optional
 * help geometry. It also holds a cut class, panel sides, an item number, and a profile key that
 * can be rebuilt from a single profile's segments. The abstract base keeps identity, name,
 * material and timestamps; the Name, CutClass and DefaultPanelSide setters call UpdateChangedTime
 * on change, which also issues a new version id. Static helpers let loading code replace geometry,
 * pin the profile key and swap the cut class for a library instance. Both classes upgrade or
 * repair their fields in OnDeserialized, and an extension finds a definition in a collection by
 * id.
 */
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Libraries;
using PRIBEREN.NetMath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIBEREN.Model.Definitions
{
	[DataContract(Namespace = "")]
	[KnownType(typeof(LineSegment2D))]
	[KnownType(typeof(Arc2D))]
	[KnownType(typeof(NormProfileDefinitionKey))]
	[KnownType(typeof(ParametricProfileDefinitionKey))]
	public class BarPartDefinition : PartDefinition, IBarPartDefinition
	{
		static readonly uint _CurrentDataVersion = 3;
		/// <summary>
		/// Field initializers do not run when DataContractSerializer creates an object, so a loaded
		/// part keeps its stored version number until OnDeserialized raises it to 3.
		/// </summary>
		[DataMember]
		uint _DataVersion = _CurrentDataVersion;
		/// <summary>
		/// Single-profile geometry of version 1 data; OnDeserialized moves it into _Profiles and
		/// clears it.
		/// </summary>
		[DataMember] [Obsolete] MaterialProfile _Geometry = null;
		[DataMember] MaterialProfiles _Profiles = null;
		[DataMember] MaterialRegion _CutContour = null;
		[DataMember] MaterialRegions _NotchContours = null;
		[DataMember] List<ISegment2D> _HelpGeometry = null;
		/// <summary>
		/// Read only for version 3 data, where OnDeserialized moves it into _ProfileDefinitionKey
		/// and clears it.
		/// </summary>
		[DataMember] [Obsolete] NormProfileDefinitionKey _NormPartDefinitionKey;
		[DataMember] ProfileDefinitionKey _ProfileDefinitionKey;
		[DataMember] ProfileItemNumber _ProfileItemNumber = ProfileItemNumber.Empty;
		[DataMember] CutClass _CutClass;
		[DataMember(Name = nameof(DefaultPanelSide))] PanelSide _DefaultPanelSide;
		/// <summary>
		/// Not serialized, so it is false after loading and the ProfileDefinitionKey getter may try
		/// once to rebuild a missing key.
		/// </summary>
		bool _TriedToReconstructParametricKey;

		public static void ChangeItemNumber(BarPartDefinition definition, ProfileItemNumber itemNumber)
		{
			definition._ProfileItemNumber = itemNumber;
		}

		/// <summary>
		/// Replaces all geometry of a BarPartDefinition with copies from geometryData; other
		/// implementations are left untouched. A null geometryData clears profiles, contours and
		/// help geometry, and the changed time and version id are renewed afterwards.
		/// </summary>
		public static void ImportGeometry(IBarPartDefinition partDefinition, BarPartDefinitionGeometry geometryData)
		{
			if (partDefinition is BarPartDefinition barPartDefinition)
			{
				barPartDefinition._Profiles = geometryData?.MaterialProfiles?.Copy();
				barPartDefinition._CutContour = geometryData?.CutContour?.Copy();
				barPartDefinition.NotchContours = geometryData?.NotchContours;
				barPartDefinition.HelpGeometry = geometryData?.HelpGeometry;
				barPartDefinition.UpdateChangedTime();
			}
		}

		/// <summary>
		/// Fixes the key a loaded part has, reconstructing it first where the getter can.
		/// </summary>
		internal static void SetProfileDefinitionKey(BarPartDefinition part)
		{
			if (part != null)
				SetProfileDefinitionKey(part, part.ProfileDefinitionKey);
		}

		/// <summary>
		/// Setting the flag stops the getter from later replacing this key with one rebuilt from
		/// the profile segments, even when key is null.
		/// </summary>
		internal static void SetProfileDefinitionKey(BarPartDefinition part, ProfileDefinitionKey key)
		{
			part._TriedToReconstructParametricKey = true;
			part._ProfileDefinitionKey = key;
		}

		/// <summary>
		/// Makes the part share the library's instance for its cut class name. A name unknown to
		/// the library is first added from the part's own instance, then the part takes whatever
		/// the library returns. With a null library the part keeps its own cut class, and any other
		/// IBarPartDefinition implementation throws.
		/// </summary>
		internal static void RestoreCutClass(IBarPartDefinition part, CutClassLib cutClassLib)
		{
			if (part is BarPartDefinition barPartDefinition)
			{
				if (cutClassLib?.Get(barPartDefinition.CutClass?.Name) == null && cutClassLib != null)
				{
					cutClassLib.Add(barPartDefinition.CutClass);
				}
				barPartDefinition._CutClass = cutClassLib?.Get(barPartDefinition.CutClass?.Name) ?? barPartDefinition._CutClass;
			}
			else
				throw new Exception("Wrong impl");
		}

		/// <summary>
		/// Passes no material to the base, since Material is derived from the profiles; a null
		/// geometryData leaves all geometry null.
		/// </summary>
		public BarPartDefinition(BarPartDefinitionGeometry geometryData)
			: base(null)
		{
			_Profiles = geometryData?.MaterialProfiles?.Copy();
			_CutContour = geometryData?.CutContour?.Copy();
			NotchContours = geometryData?.NotchContours;
			HelpGeometry = geometryData?.HelpGeometry;
			_CutClass = GetDefaultCutClass();
		}

		public ProfileItemNumber ProfileItemNumber
		{
			get => _ProfileItemNumber;
		}

		public override ItemNumber ItemNumber
		{
			get => ProfileItemNumber;
		}

		public CutClass CutClass
		{
			get => _CutClass;
			// Null falls back to GetDefaultCutClass. Comparison is by Name, so assigning a
			// different instance with the same name changes nothing and keeps the version id.
			set
			{
				if (_CutClass != value)
				{
					if (value == null)
					{
						_CutClass = GetDefaultCutClass();
					}
					else
					{
						_CutClass = value;
					}
					UpdateChangedTime();
				}
			}
		}

		public virtual CutClass GetDefaultCutClass()
		{
			return CutClass.Base;
		}

		public PanelSide DefaultPanelSide
		{
			get => _DefaultPanelSide;
			set
			{
				if (_DefaultPanelSide != value)
				{
					_DefaultPanelSide = value;
					UpdateChangedTime();
				}
			}
		}

		[DataMember] public PanelSide PanelSide { get; set; }

		public MaterialProfiles Profiles
		{
			get => _Profiles;
			internal set => _Profiles = value;
		}

		public MaterialRegion CutContour
		{
			get => _CutContour;
		    internal set => _CutContour = value;
		}

		public MaterialRegions NotchContours
		{
			get => _NotchContours;
			// Null and empty collections are both stored as null, so readers see null rather than
			// an empty collection; otherwise a copy is kept.
			set
			{
				if (value == null || value.Count == 0)
				{
					_NotchContours = null;
				}
				else
				{
					_NotchContours = value.Copy();
				}
			}
		}

		public override Material Material
		{
			// Returns the material shared by all profiles, Material.Multi as soon as two differ,
			// and null when there are no profiles; e.g. Alu, Alu gives Alu, while Alu, Rubber
			// gives Multi.
			get
			{
				Material material = null;
				foreach (var profile in _Profiles)
				{
					if (material == null)
						material = profile.Material;
					else if (material != profile.Material)
						return Material.Multi;
				}

				return material;
			}
			set
			{
				// Multi names no single material to assign, so it is ignored; any other value,
				// null included, is set on every profile.
				if (value == Material.Multi)
					return;

				foreach (var profile in _Profiles)
					profile.Material = value;
			}
		}

		/// <summary>
		/// Only profileswith a single material profile are supported
		/// </summary>
		public ProfileDefinitionKey ProfileDefinitionKey
		{
			get
			{
				// A key is rebuilt only when exactly one profile exists. The flag is set whether
				// or not that succeeds, so a failed attempt is not repeated on every read.
				if (_ProfileDefinitionKey is null && Profiles.Count == 1 && !_TriedToReconstructParametricKey)
				{
					var materialProfileSegments = Profiles?.First()?.Segments;
					if (materialProfileSegments != null)
					{
						var geom = ParametricProfileGenerator.TryCreateProfileDefinition(materialProfileSegments.ToList());
						if (geom != null)
						{
							_ProfileDefinitionKey = geom.Key;
						}
					}
					_TriedToReconstructParametricKey = true;
				}
				return _ProfileDefinitionKey;
			}
		}

		/// <summary>
		/// Special geometry. Not always available.
		/// </summary>
		public IReadOnlyCollection<ISegment2D> HelpGeometry
		{
			get => _HelpGeometry;
			// Keeps its own list built from the value instead of the caller's collection; null
			// clears the help geometry.
			set => _HelpGeometry = value?.ToList()?.Copy();
		}

		/// <summary>
		/// Applies mtx in place to every profile, the cut contour, each notch contour and each help
		/// segment; null contours and help geometry are skipped.
		/// </summary>
		public virtual void TransformGeometry(Matrix2D mtx)
		{
			foreach (var profile in _Profiles)
				profile.Transform(mtx);
			_CutContour?.Transform(mtx);
			if (_NotchContours != null)
			{
				foreach (var notchContour in _NotchContours)
					notchContour.Transform(mtx);
			}
			_HelpGeometry?.ForEach(segment => segment.Transform(mtx));
		}

		/// <summary>
		/// Copies geometry, cut class, key, item number, panel sides and created time into dest.
		/// The Name and DefaultPanelSide setters renew dest's version id on change, so copying the
		/// source Id and VersionID must come last to stick; without copyID a fresh version id is
		/// issued instead. Reading source.ProfileDefinitionKey may first rebuild the source's key.
		/// </summary>
		protected static IBarPartDefinition Copy(BarPartDefinition source, BarPartDefinition dest, bool copyID)
		{
			if (source == null || dest == null)
				throw new Exception("No source or dest");

			dest.Name = source.Name;
			dest.Profiles = source.Profiles.Copy();
			dest.CutContour = source.CutContour?.Copy();
			dest.NotchContours = source.NotchContours?.Copy();
			dest._CutClass = source.CutClass;
			dest._HelpGeometry = source._HelpGeometry?.Select(segment => segment.Copy()).ToList();
			SetProfileDefinitionKey(dest, source.ProfileDefinitionKey?.Copy());
			dest._ProfileItemNumber = source.ProfileItemNumber;
			dest.PanelSide = source.PanelSide;
			dest.DefaultPanelSide = source.DefaultPanelSide;
			dest.CreatedTime = source.CreatedTime;
			if (copyID)
			{
				dest.Id = source.Id;
				dest.VersionID = source.VersionID;
			}
			else
			{
				dest.UpdateVersionId();
			}

			return dest;
		}

		/// <summary>
		/// A dest that is not a BarPartDefinition turns null through the cast and makes the static
		/// Copy throw.
		/// </summary>
		public virtual IBarPartDefinition Copy(bool copyID = false, IBarPartDefinition dest = null)
		{
			return Copy(this, dest == null ? new BarPartDefinition(null) : dest as BarPartDefinition, copyID);
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// Stored data may carry no cut class, so the default is filled in.
			if (_CutClass == null)
			{
				_CutClass = GetDefaultCutClass();
			}

			// Version 1 kept one geometry plus the material on the base class; both become a
			// single MaterialProfile.
			if (_DataVersion == 1)
			{
				_Profiles = new MaterialProfiles();
				_Profiles.Add(new MaterialProfile(_Geometry.Segments.ToList(), _Material));
				_Geometry = null;
				_Material = null;
			}
			// Versions 1 and 2 stored the item number as a plain string on the base class.
			if (_DataVersion == 1 || _DataVersion == 2)
			{
				_ProfileItemNumber = new ProfileItemNumber(_ItemNumber);
				_ItemNumber = null;
			}
			if (_DataVersion == 3 && _NormPartDefinitionKey != null)
			{
				_ProfileDefinitionKey = _NormPartDefinitionKey;
				_NormPartDefinitionKey = null;
			}
			// Stamping the current version keeps these upgrades from running again on the next
			// load.
			_DataVersion = _CurrentDataVersion;
		}

		public bool ContainsMaterial(Material material)
		{
			foreach (var profile in _Profiles)
			{
				if (profile.Material == material)
					return true;
			}
			return false;
		}
	}

	[DataContract(Namespace = "")]
	public abstract class PartDefinition : IPartDefinition
	{
		[DataMember] protected Material _Material = null;

		[DataMember(Name = nameof(Name))] public string _Name = null;

		/// <summary>
		/// Field initializers are skipped on deserialization, which is why OnDeserialized fills in
		/// a missing id.
		/// </summary>
		[DataMember]
		private PartDefinitionID _Id = new PartDefinitionID();
		[DataMember]
		private PartDefinitionVersionID _VersionID = PartDefinitionVersionID.Empty;
		[DataMember]
		private DateTime _ChangedTime = DateTime.MinValue;

		/// <summary>
		/// Sets the created and changed times to now and issues a first version id through
		/// UpdateChangedTime.
		/// </summary>
		protected PartDefinition(Material material)
		{
			_Material = material;
			CreatedTime = DateTime.UtcNow;
			UpdateChangedTime();
		}

		public virtual Material Material
		{
			get => _Material;
			set => _Material = value;
		}

		public string Name
		{
			get => _Name;
			set
			{
				if (_Name != value)
				{
					_Name = value;
					UpdateChangedTime();
				}
			}
		}

		public PartDefinitionID Id
		{
			get => _Id;
			// Stores a new PartDefinitionID built from the value, not the passed instance.
			protected set => _Id = new PartDefinitionID(value.Value);
		}

		DefinitionID IInstanceDefinition.Id => _Id;

		public PartDefinitionVersionID VersionID
		{
			get => _VersionID;
			protected set => _VersionID = new PartDefinitionVersionID(value.Value);
		}

		[DataMember]
		public DateTime CreatedTime { get; protected set; }

		public DateTime ChangedTime => _ChangedTime;

		public void UpdateVersionId()
		{
			_VersionID = new PartDefinitionVersionID();
		}

		/// <summary>
		/// Every recorded change also renews the version id, so VersionID differs after any change
		/// made through a tracking setter.
		/// </summary>
		public void UpdateChangedTime()
		{
			_ChangedTime = DateTime.UtcNow;
			UpdateVersionId();
		}

		[DataMember][Obsolete] protected string _ItemNumber = null;

		public abstract ItemNumber ItemNumber { get; }

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// A missing id gets a new one, since the field initializer does not run while loading.
			if (_Id == null)
				_Id = new PartDefinitionID();

			// Be sure that Material instances from libary are used.
			if (_Material != null)
				_Material = MaterialLib.Find(_Material.InternalName);

			// If for some reason the id was null...
			if (_VersionID == null)
				_VersionID = PartDefinitionVersionID.Empty;
		}
	}

	public static class BarPartDefinitionExtention
	{
		/// <summary>
		/// Linear search returning the first item whose Id equals id by ==, or null when none
		/// matches or the collection is empty.
		/// </summary>
		public static IBarPartDefinition Get(this ICollection<IBarPartDefinition> data, PartDefinitionID id)
		{
			foreach (var item in data)
			{
				if (item.Id == id)
					return item;
			}

			return null;
		}
	}
}
