/*
 * Maps model representation kinds to five shared appearance descriptors, each holding a colour, a
 * unique name and a display name, and finds or creates the matching appearance asset in a part or
 * assembly document. An existing asset is found by its stored name, which is the unique name
 * wrapped as "1:" + name + "\n". A new asset gets the first display name not already used in the
 * document. The descriptors are static state that every caller shares, so InitDisplayNames changes
 * the display name of assets created after it runs, while assets created before it keep their old
 * names.
 */
namespace Model.Impl.Inventor.Helpers
{
    using System;
    using global::Inventor;
    using PlatformObjects;
    using System.Windows.Media;
    using PRIBEREN.Model;

    using Color = System.Windows.Media.Color;

    public static partial class AssetChooser
    {
        /// <summary>
        /// Immutable apart from DisplayName, so a descriptor can be shared across documents and
        /// relabelled in one place.
        /// </summary>
        public sealed class AssetData
        {
            /// <summary>
            /// Null, empty or whitespace-only names throw ArgumentException; the colour is taken
            /// without checks.
            /// </summary>
            public AssetData(Color color, string uniqueName, string displayName)
            {
                if (string.IsNullOrWhiteSpace(uniqueName))
                {
                    throw new ArgumentException("invalid asset name");
                }
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    throw new ArgumentException("invalid display name");
                }
                Color = color;
                UniqueName = uniqueName;
                DisplayName = displayName;
            }

            public Color Color { get; }

            public string UniqueName { get; }

            /// <summary>
            /// The internal setter lets InitDisplayNames replace the label on the shared instances,
            /// and that path skips the constructor's whitespace check.
            /// </summary>
            public string DisplayName { get; internal set; }
        }
        /// <summary>
        /// Assigns straight through the internal setter, so null or empty strings are accepted
        /// here. Assets already present in a document are found by unique name and keep the display
        /// name they were created with.
        /// </summary>
        public static void InitDisplayNames(string defectObject, string invalidObject, string inactiveObject, string activeObject, string selectedObject)
        {
            DefectObject.DisplayName = defectObject;
            InvalidObject.DisplayName = invalidObject;
            InactiveObject.DisplayName = inactiveObject;
            ActiveObject.DisplayName = activeObject;
            SelectedObject.DisplayName = selectedObject;
        }

        /// <summary>
        /// Colours are ARGB with alpha first. For example, InactiveObject has alpha 128, which
        /// makes it a half-transparent grey.
        /// </summary>
        internal static AssetData InvalidObject { get; } = new AssetData(
                Color.FromArgb(255, 255, 165, 0), "APL_INVALID_OBJECT", "INVALID_OBJECT");

        internal static AssetData DefectObject { get; } = new AssetData(
                Color.FromArgb(255, 255, 0, 0), "APL_DEFECT_OBJECT", "DEFECT_OBJECT");

        internal static AssetData InactiveObject { get; } = new AssetData(
                Color.FromArgb(128, 100, 100, 100), "APL_INACTIVE_OBJECT", "INACTIVE_OBJECT");

        internal static AssetData SelectedObject { get; } = new AssetData(
                Color.FromArgb(240, 100, 200, 255), "APL_SELECTED_OBJECT", "SELECTED_OBJECT");

        internal static AssetData ActiveObject { get; } = new AssetData(
                Color.FromArgb(128, 5, 41, 255), "APL_ACTIVE_OBJECT", "ACTIVE_OBJECT");

        /// <summary>
        /// Error maps to DefectObject, and Deactivated maps to InactiveObject. Any kind without a
        /// case returns null, which the GetAsset(doc, kind) overload passes on as a null asset.
        /// </summary>
        internal static AssetData GetAssetData(RepresentationKind representationKind)
        {
            switch (representationKind)
            {
            case RepresentationKind.Error:
                return DefectObject;

            case RepresentationKind.Invalid:
                return InvalidObject;

            case RepresentationKind.Deactivated:
                return InactiveObject;

            case RepresentationKind.Selected:
                return SelectedObject;

            case RepresentationKind.Active:
                return ActiveObject;

            default:
                return null;
            }
        }

        /// <summary>
        /// Only part and assembly documents give an asset collection here; any other document type,
        /// or a null document, gives null.
        /// </summary>
        private static Assets GetDocumentAssets(Document doc)
        {
            return (doc as PartDocument)?.Assets ?? (doc as AssemblyDocument)?.Assets;
        }

        /// <summary>
        /// Returns null for a kind without a descriptor, and it drops the created flag.
        /// </summary>
        public static Asset GetAsset(Document doc, RepresentationKind representationKind)
        {
            var data = GetAssetData(representationKind);
            return data == null ? null : GetAsset(doc, data, out _);
        }

        /// <summary>
        /// Calling this twice with the same descriptor returns the asset created by the first call,
        /// with assetCreated false the second time. A document with no asset collection gives null
        /// and false.
        /// </summary>
        public static Asset GetAsset(Document doc, AssetData assetData, out bool assetCreated)
        {
            var assets = GetDocumentAssets(doc);

            if (assets == null)
            {
                assetCreated = false;
                return null;
            }

            // Matching on the unique name, not the display name, means relabelled display names
            // never lead to a second asset for the same kind.
            var asset = GetAsset(assets, assetData.UniqueName);
            if (asset != null)
            {
                assetCreated = false;
                return asset;
            }

            assetCreated = true;
            return CreateAsset(assets, assetData.Color, assetData.UniqueName, assetData.DisplayName);
        }

        /// <summary>
        /// The counter starts at 1 and is raised before its first use, so the suffixes begin at 2.
        /// If "ACTIVE_OBJECT" and "ACTIVE_OBJECT (2)" are both taken, the result is "ACTIVE_OBJECT
        /// (3)". Each attempt scans the whole collection again.
        /// </summary>
        private static string GetNextFreeName(Assets assets, string name)
        {
            var i = 1;
            var displayname = name;
            while (ContainsDisplayName(assets, displayname))
            {
                i++;
                displayname = $"{name} ({i})";
            }
            return displayname;
        }

        /// <summary>
        /// Adds an appearance asset under the stored form of the unique name that GetAsset looks
        /// for, with the first free display name.
        /// </summary>
        private static Asset CreateAsset(Assets assets, Color color, string uniqueName, string displayName)
        {
            // The stored name must use the same "1:" prefix and newline suffix that GetAsset
            // builds; if the two formats differ, lookups fail and every call adds another asset.
            var asset = new Asset { Name = "1:" + uniqueName + "\n", DisplayName = GetNextFreeName(assets, displayName) };
            assets.Add(asset);
            return asset;
        }

        private static bool ContainsDisplayName(Assets assets, string displayName)
        {
            foreach (Asset item in assets)
            {
                // This is an ordinal, case-sensitive comparison, so names that differ only in case
                // count as free.
                if (string.Equals(item.DisplayName, displayName))
                {
                    return true;
                }
            }

            return false;
        }

        private static Asset GetAsset(Assets assets, string name)
        {
            // The name is rebuilt in the stored form written by CreateAsset before comparing; the
            // comparison is ordinal and the first match wins.
            var realName = "1:" + name + "\n";
            foreach (Asset item in assets)
            {
                if (string.Equals(item.Name, realName))
                {
                    return item;
                }
            }
            return null;
        }
    }
}
