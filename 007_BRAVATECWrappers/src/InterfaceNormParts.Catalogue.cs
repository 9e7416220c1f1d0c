/*
 * Builds managed views of the norm-part catalogue: the fastener and profile trees, the extra parts
 * of fastener sets, and variant display texts. BuildNode walks Node elements recursively and fills
 * variants and sizes only on NORM nodes, while Filter and Units parse enum names from attributes
 * before passing them to converters. NormDex.Language is shared state: each tree call stores its
 * alias, and GetScordPartsData and GetVariantDisplayNameFromInternalLabel read it later. Their
 * texts therefore follow the last tree read, and before any tree is read Text falls back to each
 * element's first text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using priberen.norm_parts;

namespace BRAVATEC.Wrappers
{
    public partial class InterfaceNormParts
    {
        /// <summary>
        /// Reads the catalogue index of the folder, once.
        /// </summary>
        public static void InitNormDex(string folder)
        {
            // Roots are cached by combined path, compared case-insensitively, so repeated calls
            // reuse the parsed root; a missing NormParts.xml throws FileNotFoundException.
            NormDex.Load(folder);
        }

        /// <summary>
        /// Fastener tree; only DIN/EN/ISO and manufacturer filters are passed on.
        /// </summary>
        public static NormDataTree GetFastenerDefinitions(string folder, string languageAlias)
        {
            // The alias is stored for later calls, with null turned into an empty string.
            NormDex.Language = languageAlias ?? "";
            return BuildNode(NormDex.Load(folder).Element("Fasteners"), NormDex.Language, true);
        }

        public static NormDataTree GetProfileDefinitions(string folder, string languageAlias)
        {
            NormDex.Language = languageAlias ?? "";
            return BuildNode(NormDex.Load(folder).Element("Profiles"), NormDex.Language, false);
        }

        /// <summary>
        /// The additional parts of a set (the main fastener excluded), each with its placement
        /// matrix (4x4, row by row) for the main fastener's size and length. Empty when the
        /// fastener is no set.
        /// </summary>
        public static List<DataContainerScordPart> GetScordPartsData(string folder, string stack, string nominalSize, double length)
        {
            var result = new List<DataContainerScordPart>();
            XElement root = NormDex.Load(folder);
            XElement norm = NormDex.FindNorm(root, stack);
            XElement size = NormDex.FindSize(norm, nominalSize);
            // An unknown stack gives a null norm, and FindSize passes that null through, so both
            // an unknown stack and an unknown size end here with an empty list.
            if (size == null)
                return result;

            // Dimensions are evaluated in attribute order and may refer to earlier ones: d="10"
            // followed by k="d*0.7" gives k=7. The clamp size and radius are 0 here, so
            // expressions that use C or R see 0.
            var variables = NormDex.Variables(size, length, 0, 0);
            foreach (XElement scordPart in norm.Elements("ScordPart"))
            {
                string partStack = (string)scordPart.Attribute("stack");
                XElement partNorm = NormDex.FindNorm(root, partStack);
                // A set part whose stack is not in this same catalogue is skipped rather than
                // reported.
                if (partNorm == null)
                    continue;

                // The size defaults to the main fastener's size. A length of "L-10" with length 50
                // gives a standard length of 40, and an absent length gives 0. The matrix string
                // is split on whitespace and each entry is evaluated with the same variables.
                result.Add(new DataContainerScordPart
                {
                    _Stack = partStack,
                    _Material = (string)partNorm.Attribute("material") ?? "",
                    _NominalSize = (string)scordPart.Attribute("size") ?? nominalSize,
                    _Variant = (string)scordPart.Attribute("variant") ?? "",
                    _PrefixDIN = (string)partNorm.Attribute("prefix") ?? "",
                    _Label = NormDex.Text(partNorm, NormDex.Language),
                    _StdLength = scordPart.Attribute("length") == null ? 0 : NormDex.Evaluate((string)scordPart.Attribute("length"), variables),
                    _INSUNIT = Units(partNorm),
                    _ScordMatrix = NormDex.Values((string)scordPart.Attribute("matrix"), variables),
                    _IsMultiMaterial = (bool?)scordPart.Attribute("multiMaterial") ?? false
                });
            }
            return result;
        }

        /// <summary>
        /// The variant's text in the language of the last tree read; the internal label itself when
        /// the loaded catalogues do not know it.
        /// </summary>
        public static string GetVariantDisplayNameFromInternalLabel(string stack, string variantInternalName)
        {
            // Only catalogues already loaded are searched, and the first one holding the stack
            // wins; an unloaded stack and an unknown variant name both return the internal name.
            XElement variant = NormDex.FindLoaded(stack)?.Elements("Variant").FirstOrDefault(v => (string)v.Attribute("name") == variantInternalName);
            return variant == null ? variantInternalName : NormDex.Text(variant, NormDex.Language);
        }

        private static NormDataTree BuildNode(XElement element, string language, bool useOnlyDIN_EN_ISO_MANUFACTURER)
        {
            string type = (string)element.Attribute("type") ?? "";
            var metaData = new DataContainerMetaData
            {
                _Prefix = (string)element.Attribute("prefix") ?? "",
                _Mark = (string)element.Attribute("mark") ?? "",
                _NormText = NormDex.Text(element, language),
                _Stack = (string)element.Attribute("stack") ?? "",
                _Type = type,
                _Material = (string)element.Attribute("material") ?? "",
                _NormFilter = Filter(element, useOnlyDIN_EN_ISO_MANUFACTURER),
                _IsObsolete = (bool?)element.Attribute("obsolete") ?? false,
                IsScord = (bool?)element.Attribute("scord") ?? false
            };

            DataContainerVariants variants = null;
            List<DataContainerNominalSize> nominalSizes = null;
            // Only NORM nodes carry variants and sizes; other nodes pass null for both.
            if (type == "NORM")
            {
                variants = new DataContainerVariants();
                foreach (XElement variant in element.Elements("Variant"))
                {
                    // Internal names and display texts form parallel lists, matched index for
                    // index.
                    variants._InternalNames.Add((string)variant.Attribute("name"));
                    variants._DisplayTexts.Add(NormDex.Text(variant, language));
                }

                nominalSizes = new List<DataContainerNominalSize>();
                foreach (XElement size in element.Elements("Size"))
                {
                    nominalSizes.Add(new DataContainerNominalSize
                    {
                        _nominalSizeName = (string)size.Attribute("name"),
                        _UnitType = Units(element),
                        _lengthEntries = NormDex.Values((string)size.Attribute("lengths"), new Dictionary<string, double>()),
                        _KLM_Entries = size.Elements("Clamp").Select(clamp => new KLMInfos(NormDex.Number((string)clamp.Attribute("length")), NormDex.Number((string)clamp.Attribute("min")), NormDex.Number((string)clamp.Attribute("max")))).ToList(),
                        _radiusMin = size.Attribute("radiusMin") == null ? 0 : NormDex.Number((string)size.Attribute("radiusMin")),
                        _radiusMax = size.Attribute("radiusMax") == null ? 0 : NormDex.Number((string)size.Attribute("radiusMax")),
                        _IsScord = metaData.IsScord
                    });
                }
            }

            var node = new NormDataTree(metaData, variants, nominalSizes);
            // Child nodes recurse with the same language and filter flag.
            foreach (XElement child in element.Elements("Node"))
                node.Add(BuildNode(child, language, useOnlyDIN_EN_ISO_MANUFACTURER));
            return node;
        }

        private static unsafe NORM_FILTER Filter(XElement element, bool useOnlyDIN_EN_ISO_MANUFACTURER)
        {
            string name = (string)element.Attribute("filter");
            // Enum.Parse here is case-sensitive and throws ArgumentException for an unknown name;
            // a missing filter attribute means NONE.
            NORM_FILTER_N filter = name == null ? NORM_FILTER_N.NONE : (NORM_FILTER_N)System.Enum.Parse(typeof(NORM_FILTER_N), name);
            return ConvertNormFilter(&filter, useOnlyDIN_EN_ISO_MANUFACTURER);
        }

        private static unsafe AthUnitTypes Units(XElement norm)
        {
            string name = (string)norm.Attribute("unit");
            // A missing unit attribute means millimetres; a given name must match an lUnit member
            // exactly.
            Bravatec.lUnit unit = name == null ? Bravatec.lUnit.millimeters : (Bravatec.lUnit)System.Enum.Parse(typeof(Bravatec.lUnit), name);
            return ConvertUnits(&unit);
        }
    }
}
