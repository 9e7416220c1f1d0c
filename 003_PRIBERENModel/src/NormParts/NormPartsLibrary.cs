/*
 * Gives static access to norm part data read through BRAVATEC.Common from the running assembly's
 * folder. Fastener and profile trees load on first request and stay in static fields for later
 * calls. Both load paths share one flag, so the geometry database is initialised once between
 * them. Geometry queries turn library results into model types, and the debug tree is rebuilt on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using BRAVATEC.Common;

using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.Data.Units;
using PRIBEREN.Model.NormParts;

using PRIBEREN.NetMath;

namespace PRIBEREN.Model.NormParts
{
    /// <summary>
    /// Holds a profile's segment list plus its insertion points and positions, each list kept as
    /// GetGeometryData built it.
    /// </summary>
    public class NormProfileDefinitionGeometryData
    {
        internal NormProfileDefinitionGeometryData(List<ISegment2D> profileData, List<Point2D> insertionPoints, List<NormBarInsertPosition> insertionPositions)
        {
            this.ProfileData = profileData;
            this.InsertionPoints = insertionPoints;
            this.InsertPositions = insertionPositions;
        }

        public List<ISegment2D> ProfileData { get; }
        public List<Point2D> InsertionPoints { get; }
        public List<NormBarInsertPosition> InsertPositions { get; }
    }

    public static class NormPartsLibrary
    {
        private static FastenerDataTree _FastenerDefinitions = null;
        private static ProfileDataTree _ProfileDefinitions = null;
        /// <summary>
        /// Set only by the profile path; a null alias keeps the stored one.
        /// </summary>
        private static string _LanguageAlias = null;
        /// <summary>
        /// Shared by both load paths, so whichever runs first calls InitDB and the other skips it.
        /// </summary>
        private static bool _DBInitialized = false;
        public static bool DebugMode = false;

        /// <summary>
        /// The alias counts only on the first load; later calls return the cached tree even with
        /// another alias. This path never touches _LanguageAlias.
        /// </summary>
        public static FastenerDataTree GetFastenerDefinitions(string languageAlias = "")
        {
            if(_FastenerDefinitions == null)
            {
                if(_DBInitialized == false)
                {
                    //initialize DB
                    BRAVATEC.Common.InterfaceNormGeometryData.InitDB(GetAssemblyFolder());
                    _DBInitialized = true;
                }

                _FastenerDefinitions = new FastenerDataTree(BRAVATEC.Common.InterfaceNormParts.GetFastenerDefinitions(GetAssemblyFolder(), languageAlias));                       
            }

            return _FastenerDefinitions;
        }

        /// <summary>
        /// A default empty alias is not null, so it is stored as given; only an explicit null falls
        /// back to the stored alias.
        /// </summary>
        private static void InitProfileDefinitions(string languageAlias)
        {
            if(_ProfileDefinitions == null)
            {
                if(_DBInitialized == false)
                {
                    //initialize DB
                    BRAVATEC.Common.InterfaceNormGeometryData.InitDB(GetAssemblyFolder());
                    _DBInitialized = true;
                }

                _LanguageAlias = languageAlias ?? _LanguageAlias;
                _ProfileDefinitions = new ProfileDataTree(BRAVATEC.Common.InterfaceNormParts.GetProfileDefinitions(GetAssemblyFolder(), _LanguageAlias));
            }
        }

        public static ProfileDataTree GetProfileDefinitions(string languageAlias = "")
        {
            InitProfileDefinitions(languageAlias);
            return _ProfileDefinitions;
        }

        /// <summary>
        /// A null stack returns null before anything loads. Otherwise Find searches from the root
        /// and gives null when no family has that stack.
        /// </summary>
        public static NormProfileDefinitionFamily GetProfileDefinitionFamily(string stack, string languageAlias = "")
        {
            if(stack == null) return null;

            InitProfileDefinitions(languageAlias);
            return _ProfileDefinitions?.Find(stack);
        }

        /// <summary>
        /// Builds a fresh tree from debug data on each call, bypassing the cache. MaterialLib is
        /// initialised first because building the tree maps material codes through Materials, which
        /// reads MaterialLib.
        /// </summary>
        public static FastenerDataTree GetNormPartsDebug()
        {
            bool showChains = true;
            // shows old norm parts or norm parts missing material classification
            bool showOldAndErrorParts = false;

            BRAVATEC.Common.NormDataTree dataTree = BRAVATEC.Common.InterfaceNormParts.GetNormPartsDebug(GetAssemblyFolder(), showChains, showOldAndErrorParts);
            try
            {
                Libraries.MaterialLib.Init("");
                return new FastenerDataTree(dataTree);
            }
            catch(System.Exception e)
            {
                // Only an exception whose message is exactly "No library instance" becomes a null
                // result; any other is rethrown with its stack trace intact.
                if(e.Message == "No library instance") return null; else throw;

            }
        }

        public static string GetVariantDisplayName(string stack, string variantInternalName)
        {
            return BRAVATEC.Common.InterfaceNormParts.GetVariantDisplayNameFromInternalLabel(stack, variantInternalName);
        }

        /// <summary>
        /// A single definition always adds its list, even if empty. A multiple definition adds one
        /// list per part and skips empty ones, and any other type yields an empty result. Length
        /// and clamp size go to the library in inches for inch families, otherwise as millimetre
        /// values.
        /// </summary>
        public static List<List<SolidOperation>> GetSolidData(FastenerDefinition definition)
        {
            var result = new List<List<SolidOperation>>();
            if(definition is SingleFastenerDefinition singleFastener)
            {
                var operationList = BRAVATEC.Common.InterfaceNormGeometryData.GetSolidOperations(singleFastener.Family.Stack, singleFastener.NomDimension, singleFastener.Variant, singleFastener.Family.IsInch ? singleFastener.Length.ToInch().Value : singleFastener.Length.Value, definition.Family.IsInch ? definition.ClampSize.ToInch().Value : definition.ClampSize.Value);
                result.Add(operationList);
            }
            else
            {
                if(definition is MultipleFastenerDefinition multipleFastener)
                {
                    // A part's length unit follows that part's family, while clamp size follows
                    // the outer definition's family. foreach casts each part, so a part of another
                    // type throws InvalidCastException.
                    foreach(SingleFastenerDefinition part in multipleFastener.Parts)
                    {
                        var operationList = BRAVATEC.Common.InterfaceNormGeometryData.GetSolidOperations(part.Family.Stack, part.NomDimension, part.Variant, part.Family.IsInch ? part.Length.ToInch().Value : part.Length.Value, definition.Family.IsInch ? definition.ClampSize.ToInch().Value : definition.ClampSize.Value);
                        if(operationList.Count > 0)
                        {
                            result.Add(operationList);
                        }
                    }
                }
            }

            return result;
        }

        public static NormProfileDefinitionGeometryData GetGeometryData(NormProfileDefinition normProfile)
        {
            // Null or invalid profiles return null without calling the library.
            if(normProfile == (NormProfileDefinition)null || !normProfile.Valid) return null;

            string stack = normProfile.Family.Stack;
            string nomDimension = normProfile.NominalSize;
            // A missing radius is sent as 0 and a missing variant as an empty string, so the
            // library gets no null arguments.
            double size = normProfile.Radius == (Millimeter)null ? 0 : normProfile.Radius.Value;

            BRAVATEC.Common.ProfileGeometryData profileData = BRAVATEC.Common.InterfaceNormGeometryData.GetProfileGeometryData(stack, nomDimension, normProfile.Variant == null ? "" : normProfile.Variant, size);

            List<Point2D> insertionPoints = new List<Point2D>();
            List<NormBarInsertPosition> insertPositions;
            foreach(var item in profileData._InsertionPoints)
            {
                insertionPoints.Add(new Point2D(item.X, item.Y));
            }

            insertPositions = new List<NormBarInsertPosition>();
            foreach(InsertionPositions item in profileData._InsertionPositions)
            {
                insertPositions.Add(TransformInsertPosition(item));
            }

            return new NormProfileDefinitionGeometryData(profileData._SegmentList, insertionPoints, insertPositions);
        }

        /// <summary>
        /// NULL_POINT and any unlisted value map to NullPoint; this mapping never yields Different.
        /// </summary>
        private static NormBarInsertPosition TransformInsertPosition(InsertionPositions insertPosition)
        {
            switch(insertPosition)
            {
                //bottom
                case InsertionPositions.BOTTOM_LEFT:
                    return NormBarInsertPosition.BottomLeft;
                case InsertionPositions.BOTTOM_MIDDLE:
                    return NormBarInsertPosition.BottomCenter;
                case InsertionPositions.BOTTOM_RIGHT:
                    return NormBarInsertPosition.BottomRight;
                //center
                case InsertionPositions.CENTER_LEFT:
                    return NormBarInsertPosition.CenterLeft;
                case InsertionPositions.CENTER_MIDDLE:
                    return NormBarInsertPosition.Center;
                case InsertionPositions.CENTER_RIGHT:
                    return NormBarInsertPosition.CenterRight;
                //top
                case InsertionPositions.TOP_LEFT:
                    return NormBarInsertPosition.TopLeft;
                case InsertionPositions.TOP_MIDDLE:
                    return NormBarInsertPosition.TopCenter;
                case InsertionPositions.TOP_RIGHT:
                    return NormBarInsertPosition.TopRight;
                //null point
                case InsertionPositions.NULL_POINT:
                default:
                    return NormBarInsertPosition.NullPoint;
            }
        }

        /// <summary>
        /// CodeBase is a file URI whose Path is still percent-escaped, so it is unescaped first
        /// (%20 becomes a space). GetDirectoryName then drops the assembly's file name.
        /// </summary>
        public static string GetAssemblyFolder()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
