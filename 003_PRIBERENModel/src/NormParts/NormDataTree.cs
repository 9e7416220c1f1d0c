/*
 * Serves as the base for the norm part trees. It turns a node type string into a NormDataType and
 * keeps the norm filter. It also offers the derived trees a shared mapping from material codes to
 * Materials entries.
 */
using BRAVATEC.Common;

using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;
using PRIBEREN.Model.NormParts;

using TxtRes = PRIBEREN.Model.Texts;

namespace PRIBEREN.Model.NormParts
{
    public class NormDataTree
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "steel" or "Al" fall through to Generic, as do
        /// null and any unlisted code. Several codes share a target: V2A, 1.4301, A2 and CNS all
        /// give StainlessSteel_A2, and CU and COPPER both give Copper. Each result comes from a
        /// Materials property, so it is looked up in MaterialLib when this method is called.
        /// </summary>
        internal static Material ConvertMaterial(string matStr)
        {
            switch (matStr)
            {
                case "STEEL":
                    return Materials.Steel;
                case "PA 6.6":
                    return Materials.Nylon;
                case "AL":
                    return Materials.Alu;
                case "V2A":
                case "1.4301":
                case "A2":
                    return Materials.StainlessSteel_A2;
                case "V4A":
                case "1.4404":
                case "A4":
                    return Materials.StainlessSteel_A4;
                case "1.4571":
                case "A5-1.4529":
                    return Materials.StainlessSteel_A5;
                case "CU":
                    return Materials.Copper;
                case "COPPER":
                    return Materials.Copper;
                case "SYNTHETIC":
                    return Materials.PlasticBlack;
                case "CNS":
                    return Materials.StainlessSteel_A2;
                case "":
                    return Materials.Steel;
                case "SYSTEM":
                    return Materials.Steel;

                default:
                    return Materials.Generic;
            }
        }

        internal NormDataTree(string dataType, NORM_FILTER filter)
        {
            this.NormType = GetNormType(dataType);
            this.NormFilter = filter;
        }

        /// <summary>
        /// Only the exact strings CATEGORY, GROUP and NORM are recognised; anything else, null
        /// included, becomes None.
        /// </summary>
        private static NormDataType GetNormType(string type)
        {
            switch (type)
            {
                case "CATEGORY":
                    return NormDataType.Category;
                case "GROUP":
                    return NormDataType.Group;
                case "NORM":
                    return NormDataType.Norm;

                default:
                    return NormDataType.None;
            }
        }

        public NormDataType NormType { get; }
        public NORM_FILTER NormFilter { get; }
    }
}
