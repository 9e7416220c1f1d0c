/*
 * Loads fastener and profile norm data through the wrapper library and turns it into model types.
 * NormPartsLibrary caches one fastener tree and one profile tree, each built on first request from
 * data in the executing assembly's folder. ProfileDataTree mirrors the wrapper tree: it rounds
 * nominal size radii, pairs variant names by index, and can build a default profile definition or
 * find a family by stack. Geometry requests pass a definition's stack, nominal size, variant and
 * length or radius to the geometry wrapper and map the results into model types.
 */
namespace PRIBEREN.Model.Libraries
{
    using BRAVATEC.Wrappers;
    using PRIBEREN.Model.Data.Units;
    using PRIBEREN.Model.Definitions;
    using PRIBEREN.NetMath;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public class NormProfileVariant
    {
        /// <summary>
        /// Pairs the name used in lookups, such as the geometry queries, with the label meant for
        /// display.
        /// </summary>
        internal NormProfileVariant(string internalName, string displayName)
        {
            InternalName = internalName;
            DisplayName = displayName;
        }

        public string InternalName { get; }

        public string DisplayName { get; }

        /// <summary>
        /// One shared instance whose two names are both Texts.Different.
        /// </summary>
        public static NormProfileVariant Undefined { get; } = new NormProfileVariant(Texts.Different, Texts.Different);
    }

    public class NormProfileDimension
    {
        public NormProfileDimension(string nomDimension, Millimeter radiusMin, Millimeter radiusMax)
        {
            Label = nomDimension;
            RadiusMin = radiusMin;
            RadiusMax = radiusMax;
        }

        public string Label { get; }

        public Millimeter RadiusMin { get; }

        public Millimeter RadiusMax { get; }

        /// <summary>
        /// A radius counts as present only when min and max differ. GetDefaultProfileDefinition
        /// passes RadiusMax only in that case.
        /// </summary>
        public bool HasRadius => RadiusMin != RadiusMax;

        /// <summary>
        /// Both radii are null here.
        /// </summary>
        public static NormProfileDimension Undefined { get; } = new NormProfileDimension(Texts.Different, null, null);
    }

    public class ProfileDataTree : NormDataTree
    {
        /// <summary>
        /// Follows the same pattern as FastenerDataTree. A node without metadata gets default type
        /// and filter values and a null DefinitionFamily.
        /// </summary>
        internal ProfileDataTree(BRAVATEC.Wrappers.NormDataTree data, ProfileDataTree parent = null) : base(data._MetaData?._Type ?? default, data._MetaData?._NormFilter ?? default)
        {
            Parent = parent;

            DataContainerMetaData dataContMeta = data._MetaData;
            if (dataContMeta != null)
            {
                Definitions.Properties.Material material = ConvertMaterial(dataContMeta._Material);


                // The inch flag comes from the first nominal size only. A null or empty list
                // leaves the family metric.
                bool isInch = false;
                if (data._NominalSize?.Count > 0)
                {
                    isInch = data._NominalSize.First()._UnitType == AthUnitTypes.Inch;
                }
                // Unlike the fastener family, this one takes the mark and the obsolete flag.
                DefinitionFamily = new NormProfileDefinitionFamily(dataContMeta._Stack, dataContMeta._Prefix, dataContMeta._Mark, dataContMeta._NormText, material, isInch, data._MetaData._IsObsolete);
            }

            if (data._NominalSize != null)
            {
                NominalSizes = new List<NormProfileDimension>();
                foreach (DataContainerNominalSize nomSize in data._NominalSize)
                {
                    // Radii are rounded to two decimals, so 3.14159 becomes 3.14.
                    NominalSizes.Add(new NormProfileDimension(nomSize._nominalSizeName, new Millimeter(Math.Round(nomSize._radiusMin, 2)), new Millimeter(Math.Round(nomSize._radiusMax, 2))));
                }
            }

            // Internal names and display texts are paired by index. When their counts differ, no
            // variants are built and Variants stays null.
            if (data._Variants != null && data._Variants._DisplayTexts.Count == data._Variants._InternalNames.Count)
            {
                Variants = new List<NormProfileVariant>();
                for (int i = 0; i < data._Variants._DisplayTexts.Count; i++)
                {
                    Variants.Add(new NormProfileVariant(data._Variants._InternalNames[i], data._Variants._DisplayTexts[i]));
                }
            }

            // A leaf keeps Nodes as null.
            if (data._Nodes != null)
            {
                Nodes = new List<ProfileDataTree>();
                foreach (BRAVATEC.Wrappers.NormDataTree node in data._Nodes)
                {
                    Nodes.Add(new ProfileDataTree(node, this));
                }
            }
        }

        /// <summary>
        /// Builds a valid profile defintion for the data tree element.
        /// </summary>
        public NormProfileDefinition GetDefaultProfileDefinition()
        {
            // Only nodes of type Norm build a definition. Any other type, or a node without
            // metadata, returns null.
            var family = NormType == NormDataType.Norm ? DefinitionFamily : null;
            if (family != null)
            {
                // This expects at least one nominal size. With none, no definition is built.
                var nominalDimension = NominalSizes?.FirstOrDefault();
                if (nominalDimension == null)
                {
                    return null;
                }
                // Uses the first nominal size and the first variant's internal name, which is null
                // when there are no variants.
                return new NormProfileDefinition(family, nominalDimension.Label, Variants?.FirstOrDefault()?.InternalName, nominalDimension.HasRadius ? nominalDimension.RadiusMax : null);
            }
            return null;
        }

        public List<ProfileDataTree> Nodes { get; }

        public ProfileDataTree Parent { get; }

        public NormProfileDefinitionFamily DefinitionFamily { get; }

        public List<NormProfileDimension> NominalSizes { get; }

        public List<NormProfileVariant> Variants { get; }

        /// <summary>
        /// Searches the family recusivly with the given stack number.
        /// </summary>
        internal NormProfileDefinitionFamily Find(string stack)
        {
            // Depth-first search. A node is checked before its children, and the first match in
            // child order wins.
            return Find(this, stack);
        }

        private static NormProfileDefinitionFamily Find(ProfileDataTree node, string stack)
        {
            // The static string.Equals compares ordinally and is case-sensitive.
            if (string.Equals(node.DefinitionFamily.Stack, stack))
            {
                return node.DefinitionFamily;
            }
            if (node.Nodes == null)
            {
                return null;
            }
            foreach (var child in node.Nodes)
            {
                var result = Find(child, stack);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Profile outline segments plus the insertion points and positions that GetGeometryData builds
    /// for a norm profile.
    /// </summary>
    public class NormProfileDefinitionGeometryData
    {
        internal NormProfileDefinitionGeometryData(List<ISegment2D> profileData, List<Point2D> insertionPoints, List<NormBarInsertPosition> insertionPositions)
        {
            ProfileData = profileData;
            InsertionPoints = insertionPoints;
            InsertPositions = insertionPositions;
        }

        public List<ISegment2D> ProfileData { get; }

        public List<Point2D> InsertionPoints { get; }

        /// <summary>
        /// Elements are parallel to <see cref="InsertionPoints"/>.
        /// </summary>
        public List<NormBarInsertPosition> InsertPositions { get; }
    }

    public static class NormPartsLibrary
    {
        /// <summary>
        /// Built lazily and kept for the life of the process.
        /// </summary>
        private static FastenerDataTree _FastenerDefinitions;
        private static ProfileDataTree _ProfileDefinitions;
        /// <summary>
        /// Language alias used when the profile tree was loaded.
        /// </summary>
        private static string _LanguageAlias;

        public static bool DebugMode;

        /// <summary>
        /// Reflects only the fastener tree. The profile tree may still be unloaded.
        /// </summary>
        public static bool IsLoaded => _FastenerDefinitions != null;

        public static FastenerDataTree GetFastenerDefinitions(string languageAlias = "")
        {
            // The alias matters only on the first call. Later calls return the cached tree
            // whatever alias they pass.
            if (_FastenerDefinitions == null)
            {
                _FastenerDefinitions = new FastenerDataTree(InterfaceNormParts.GetFastenerDefinitions(GetAssemblyFolder(), languageAlias), null);
            }
            return _FastenerDefinitions;
        }

        private static void InitProfileDefinitions(string languageAlias)
        {
            if (_ProfileDefinitions == null)
            {
                // The stored alias is used only when the caller passes null explicitly. The
                // default argument is an empty string, not null, so it is passed on as given.
                _LanguageAlias = languageAlias ?? _LanguageAlias;
                _ProfileDefinitions = new ProfileDataTree(InterfaceNormParts.GetProfileDefinitions(GetAssemblyFolder(), _LanguageAlias));
            }
        }

        public static ProfileDataTree GetProfileDefinitions(string languageAlias = "")
        {
            InitProfileDefinitions(languageAlias);
            return _ProfileDefinitions;
        }

        public static NormProfileDefinitionFamily GetProfileDefinitionFamily(string stack, string languageAlias = "")
        {
            // A null stack returns null before anything is loaded.
            if (stack == null)
            {
                return null;
            }
            InitProfileDefinitions(languageAlias);
            return _ProfileDefinitions?.Find(stack);
        }

        /// <summary>
        /// Not cached, so each call queries the wrapper again.
        /// </summary>
        public static List<DataContainerScordPart> LoadAdditionalScordMetaData(string stackMainFastener, string nominalSizeMainFastener, double lengthMainFastener)
        {
            return InterfaceNormParts.GetScordPartsData(GetAssemblyFolder(), stackMainFastener, nominalSizeMainFastener, lengthMainFastener);
        }

        public static string GetVariantDisplayName(string stack, string variantInternalName)
        {
            // Runs the index initialisation before every lookup.
            InterfaceNormParts.InitNormDex(GetAssemblyFolder());
            return InterfaceNormParts.GetVariantDisplayNameFromInternalLabel(stack, variantInternalName);
        }

        public static List<List<SolidOperation>> GetSolidData(FastenerDefinition definition)
        {
            List<List<SolidOperation>> result = new List<List<SolidOperation>>();

            // Length and clamp size are converted to inches when the family is inch-based, so the
            // values match the family's unit.
            if (definition is SingleFastenerDefinition)
            {
                result.Add(InterfaceNormGeometryData.GetSolidOperations(GetAssemblyFolder(), definition.Family.Stack, definition.NomDimension, definition.Variant, definition.Family.IsInch ? definition.Length.ToInch().Value : definition.Length.Value, definition.Family.IsInch ? definition.ClampSize.ToInch().Value : definition.ClampSize.Value));
            }
            else if (definition is MultipleFastenerDefinition mpfDefinition)
            {
                // Each part is queried on its own. The clamp size and its inch conversion come
                // from the outer definition, not the part. Empty operation lists are dropped, so
                // the result can hold fewer lists than there are parts.
                foreach (SingleFastenerDefinition sfDefinition in mpfDefinition.Parts)
                {
                    List<SolidOperation> solidOperations = InterfaceNormGeometryData.GetSolidOperations(GetAssemblyFolder(), sfDefinition.Family.Stack, sfDefinition.NomDimension, sfDefinition.Variant, sfDefinition.Family.IsInch ? sfDefinition.Length.ToInch().Value : sfDefinition.Length.Value, definition.Family.IsInch ? definition.ClampSize.ToInch().Value : definition.ClampSize.Value);
                    if (solidOperations.Count > 0)
                    {
                        result.Add(solidOperations);
                    }
                }
            }

            return result;
        }

        public static NormProfileDefinitionGeometryData GetGeometryData(NormProfileDefinition normProfile)
        {
            // A null or invalid definition returns null without calling the wrapper.
            if (normProfile == null || !normProfile.Valid)
            {
                return null;
            }
            string stack = normProfile.Family.Stack;
            string nominalSize = normProfile.NominalSize;
            // A missing radius is sent as 0, and a null variant as an empty string.
            double radius = normProfile.Radius == null ? 0 : normProfile.Radius.Value;
            ProfileGeometryData data = InterfaceNormGeometryData.GetProfileGeometryData(GetAssemblyFolder(), stack, nominalSize, normProfile.Variant == null ? "" : normProfile.Variant, radius);
            List<Point2D> insertionPoints2D = new List<Point2D>();
            // The Z coordinate is dropped, and the points keep their order.
            foreach (Point3D insertionPoints in data._InsertionPoints)
            {
                insertionPoints2D.Add(new Point2D(insertionPoints.X, insertionPoints.Y));
            }

            List<NormBarInsertPosition> insertPositions = new List<NormBarInsertPosition>();
            // Kept in wrapper order so that each position lines up with the insertion point at the
            // same index.
            foreach (InsertionPositions insertPosition in data._InsertionPositions)
            {
                insertPositions.Add(TransformInsertPosition(insertPosition));
            }

            return new NormProfileDefinitionGeometryData(data._SegmentList, insertionPoints2D, insertPositions);
        }

        /// <summary>
        /// Maps the wrapper's horizontal-first names to the model's vertical-first names, so
        /// LeftBottom becomes BottomLeft. Any other value falls back to NullPoint.
        /// </summary>
        private static NormBarInsertPosition TransformInsertPosition(InsertionPositions insertPosition)
        {
            switch (insertPosition)
            {
                case InsertionPositions.LeftBottom:
                    return NormBarInsertPosition.BottomLeft;
                case InsertionPositions.CenterBottom:
                    return NormBarInsertPosition.BottomCenter;
                case InsertionPositions.RightBottom:
                    return NormBarInsertPosition.BottomRight;
                case InsertionPositions.LeftCenter:
                    return NormBarInsertPosition.CenterLeft;
                case InsertionPositions.Center:
                    return NormBarInsertPosition.Center;
                case InsertionPositions.RightCenter:
                    return NormBarInsertPosition.CenterRight;
                case InsertionPositions.LeftTop:
                    return NormBarInsertPosition.TopLeft;
                case InsertionPositions.CenterTop:
                    return NormBarInsertPosition.TopCenter;
                case InsertionPositions.RightTop:
                    return NormBarInsertPosition.TopRight;
                case InsertionPositions.NullPoint:
                    return NormBarInsertPosition.NullPoint;
            }
            return NormBarInsertPosition.NullPoint;
        }

        /// <summary>
        /// Returns the assembly folder.
        /// </summary>
        public static string GetAssemblyFolder()
        {
            // CodeBase is a file URI whose path is percent-escaped. Unescaping turns %20 back into
            // a space before the directory part is taken.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
