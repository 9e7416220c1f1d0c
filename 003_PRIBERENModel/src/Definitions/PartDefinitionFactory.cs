/*
 * Builds bar part definitions. CreatePart maps a BarPartType to a concrete part class, applies the
 * cut class and item number, and clears the profile definition key. CreateNormPart and
 * CreateParametricPart build on CreatePart by wrapping one material profile and then setting the
 * name, profile key and panel sides. MergeNormParts combines two norm parts, keeping only the key
 * fields and values they share, and GetPartType maps a part back to its BarPartType.
 */
using System.Collections.Generic;
using System.Linq;
using PRIBEREN.Model.Geometry;
using PRIBEREN.Model.Libraries;
using PRIBEREN.Model.Enums;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model.Definitions
{
	public static class PartDefinitionFactory
	{
		/// <summary>
		/// Main, Sealing and Additional each map to their own part class; any other type returns
		/// null before the item number is set. A null cutClass leaves the part's own cut class in
		/// place.
		/// </summary>
		public static IBarPartDefinition CreatePart(PRIBEREN.Model.Enums.BarPartType type, Properties.ProfileItemNumber itemNumber, BarPartDefinitionGeometry geometry, CutClass cutClass = null)
		{
			BarPartDefinition part;
			switch (type)
			{
				case BarPartType.Main:
					part = new MainPartDefinition(geometry);
					break;
				case BarPartType.Sealing:
					part = new PanelConnectorPartDefinition(geometry);
					break;
				case BarPartType.Additional:
					part = new ExtenderPartDefinition(geometry);
					break;
				default:
					return null;
			}
			if (cutClass != null)
				part.CutClass = cutClass;
			BarPartDefinition.ChangeItemNumber(part, itemNumber);
			// The key is always cleared here, so callers that need one set it afterwards, as the
			// norm and parametric builders do.
			BarPartDefinition.SetProfileDefinitionKey(part, null);

			return part;
		}

		/// <summary>
		/// A null geometry passes null profile data through. With a null normProfileDefinition, no
		/// name or key is set here, though the panel sides are still Both with default Inside.
		/// </summary>
		internal static IBarPartDefinition CreateNormPart(NormProfileDefinition normProfileDefinition, NormProfileDefinitionGeometryData geometry, Material material, Properties.ProfileItemNumber itemNumber)
		{
			MaterialProfiles profiles = new MaterialProfiles();

			profiles.Add(new MaterialProfile(geometry?.ProfileData, material));

			var part = CreatePart(BarPartType.Main, itemNumber, new BarPartDefinitionGeometry(profiles, geometry?.ProfileData), null) as BarPartDefinition;

			if (normProfileDefinition != null)
			{
				part.Name = $"{normProfileDefinition.Family.NormText} {normProfileDefinition.NominalSize}";
				BarPartDefinition.SetProfileDefinitionKey(part, normProfileDefinition.Key);
			}
			part.PanelSide = PanelSide.Both;
			part.DefaultPanelSide = PanelSide.Inside;

			return part;
		}

		public static IBarPartDefinition CreateParametricPart(ParametricProfile parametricProfile, string name, Properties.ProfileItemNumber itemNumber, Material material)
		{
			MaterialProfiles profiles = new MaterialProfiles();
			// GetGeometry supplies the material profile, while GetCutGeometry supplies the second
			// geometry argument of the bar geometry.
			var data = parametricProfile.GetGeometry();
			profiles.Add(new MaterialProfile(data, material));
			var part = CreatePart(BarPartType.Main, itemNumber, new BarPartDefinitionGeometry(profiles, parametricProfile.GetCutGeometry()), null) as BarPartDefinition;
			if (parametricProfile != null)
				BarPartDefinition.SetProfileDefinitionKey(part, parametricProfile.Key);
			part.Name = name;
			part.PanelSide = PanelSide.Both;
			part.DefaultPanelSide = PanelSide.Inside;
			return part;
		}

		/// <summary>
		/// If only one part is null, that same instance is returned, not a copy; if both are null,
		/// the result is null. The merged part gets a null material when the two materials differ,
		/// and ProfileItemNumber.Different when the item numbers differ.
		/// </summary>
		public static IBarPartDefinition MergeNormParts(IBarPartDefinition part1, IBarPartDefinition part2)
		{
			if (part1 == null || part2 == null)
				return part1 ?? part2;

			NormProfileDefinition normProfileDefinition = null;
			NormProfileDefinitionGeometryData profileDefinitionGeometryData = null;

			if (part1.ProfileDefinitionKey == part2.ProfileDefinitionKey)
			{
				// With equal keys, the definition is rebuilt from the key, and the geometry is
				// taken from the segments of part1's first profile.
				normProfileDefinition = GetNormProfileDefinition(part1.ProfileDefinitionKey as NormProfileDefinitionKey);
				profileDefinitionGeometryData = new NormProfileDefinitionGeometryData(part1.Profiles.First().Segments.ToList(), null, null);
			}
			else
			{
				var key1 = part1?.ProfileDefinitionKey as NormProfileDefinitionKey;
				var key2 = part2?.ProfileDefinitionKey as NormProfileDefinitionKey;

				// Matching is chained: variant and nominal size count only if the stack matches,
				// and radius only if the nominal size matched. For example, keys with the same
				// stack and size but different variants give a null variant and keep the size. In
				// this branch no geometry is carried over.
				string stack = key1 != null && key2 != null && key1.Stack == key2.Stack ? key1.Stack : null;
				string variant = stack != null && key1.Variant == key2.Variant ? key1.Variant : null;
				string nominalSize = stack != null && key1.NominalSize == key2.NominalSize ? key1.NominalSize : null;
				var radius = nominalSize != null && key1.Radius == key2.Radius ? key1.Radius : null;


				var family = stack == null ? null : NormPartsLibrary.GetProfileDefinitionFamily(stack, "");
				if (family != null)
					normProfileDefinition = new NormProfileDefinition(family, nominalSize, variant, radius);
			}


			return CreateNormPart(normProfileDefinition, profileDefinitionGeometryData, part1.Material == part2.Material ? part1.Material : null, part1.ProfileItemNumber == part2.ProfileItemNumber ? part1.ProfileItemNumber : Properties.ProfileItemNumber.Different);
		}

		/// <summary>
		/// A null key or an empty Stack returns null. Otherwise a new definition is built from the
		/// family looked up by stack and the key's size, variant and radius.
		/// </summary>
		public static NormProfileDefinition GetNormProfileDefinition(NormProfileDefinitionKey key)
		{
			if (string.IsNullOrEmpty(key?.Stack))
				return null;
			return new NormProfileDefinition(NormPartsLibrary.GetProfileDefinitionFamily(key.Stack, ""), key.NominalSize, key.Variant, key.Radius);
		}

		/// <summary>
		/// The interfaces are tested in the order Main, Extender, Sealing, so a part implementing
		/// several gets the first match. Anything else is Undefined.
		/// </summary>
		public static PRIBEREN.Model.Enums.BarPartType GetPartType(IBarPartDefinition part)
		{
			if (part is IMainPartDefinition)
				return BarPartType.Main;
			if (part is IExtenderPartDefinition)
				return BarPartType.Additional;
			if (part is ISealingPartDefinition)
				return BarPartType.Sealing;
			return BarPartType.Undefined;
		}
	}
}
